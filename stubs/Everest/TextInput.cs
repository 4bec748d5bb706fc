// Stand-in for Everest's TextInput: typed characters (fed by the host through ReceiveChar) and an in-memory clipboard.
using System;

namespace Celeste.Mod;

public static partial class TextInput
{
    public static event Action<char> OnInput;
    private static string clipboard = "";

    public static void ReceiveChar(char c) => OnInput?.Invoke(c);

    public static string GetClipboardText() => clipboard;

    public static void SetClipboardText(string text) => clipboard = text ?? "";
}
