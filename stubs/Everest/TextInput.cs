// Stand-in for Everest's TextInput: typed characters (fed by the host through ReceiveChar; MInput sends the paste
// character 22 on Ctrl+V) and the system clipboard, through the SDL library MonoGame has loaded.
using System;
using System.Runtime.InteropServices;

namespace Celeste.Mod;

public static partial class TextInput
{
    public static event Action<char> OnInput;

    public static void ReceiveChar(char c) => OnInput?.Invoke(c);

    public static string GetClipboardText()
    {
        IntPtr text = sdl<getText>("SDL_GetClipboardText")();
        try { return Marshal.PtrToStringUTF8(text) ?? ""; }
        finally { sdl<free>("SDL_free")(text); }
    }

    public static void SetClipboardText(string text) => sdl<setText>("SDL_SetClipboardText")(text ?? "");

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr getText();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void free(IntPtr memory);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int setText([MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    private static T sdl<T>(string function) where T : Delegate
    {
        IntPtr library = (IntPtr)typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
        return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, function));
    }
}
