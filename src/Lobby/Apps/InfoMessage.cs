/*
 * Shows a small fixed-size lobby window with an icon chosen by message type and a block of text
 * lines centred vertically beside it.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps;
public class InfoMessage : LobbyApp {
    public string message;
    public MessageType MsgType;
    public MTexture Icon;
    /// <summary>
    /// Without explicit dimensions the window opens at 50,50 with size 250x100, the same as its
    /// minimum, and it cannot be resized.
    /// </summary>
    public InfoMessage(Lobby lobby, Rectangle? windowDimensions = null, MessageType msgType = MessageType.Info, string msg = "", string title = "Error") : base(lobby, windowDimensions) {
        WindowTitle = title;
        WindowDimensions = windowDimensions ?? new Rectangle(50, 50, 250, 100);
        MinimumSize = new(250, 100);
        CanResize = false;

        MsgType = msgType;
        message = msg;
        switch (MsgType) {
            case MessageType.Info: Icon = Framework.GetTexture("icons/info"); break;
            case MessageType.Warning: Icon = Framework.GetTexture("icons/warning"); break;
            // Error, or any other value, lands here, so the error sound plays once at construction
            // and only while the sounds setting is on.
            default: 
                if (PointsModule.SaveData.Settings_Sounds)
                    Audio.Play("event:/CC/CC_Lobby/CC_error");
                Icon = Framework.GetTexture("icons/error");
                break;
        }
    }

    public enum MessageType {
        Info,
        Warning,
        Error
    }

    public override void InnerRender(Rectangle innerDimensions) {
        Icon?.DrawCentered(new Vector2(innerDimensions.Left + Icon.Width * 0.75f, innerDimensions.Center.Y));

        // This splits on the two-character text backslash-n, not on a real newline character.
        var lines = message.Split("\\n");
        var area = new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width - 4, innerDimensions.Height - 4);

        int lineHeight = 14;
        int totalHeight = lines.Length * lineHeight;
        // Three lines give a total height of 42, so the first line starts 21 pixels above the
        // vertical centre.
        int startY = innerDimensions.Center.Y - totalHeight / 2;

        for (int i = 0; i < lines.Length; i++) {
            var line = lines[i];
            // Each line starts 64 pixels left of the horizontal centre, whatever its length.
            var pos = new Point(innerDimensions.Center.X - 64, startY + i * lineHeight);
            Framework.Font2.Draw(line, pos, Framework.Color98.Black, area);
        }
    }
}
