// Stand-in for Monocle's Facings (Celeste's engine): a horizontal direction usable as a sign.
namespace Monocle;

public enum Facings
{
    Right = 1,
    Left = -1
}
