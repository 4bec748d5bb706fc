// Stand-in for FMOD's RESULT: the answer of every FMOD call (no sound device here, so calls succeed unless the handle is gone).
namespace FMOD;

public enum RESULT
{
    OK,
    ERR_INVALID_HANDLE
}
