/*
 * Turns one XML element from the desktop file tree into an icon description, or returns null when
 * the element should not be shown. Visibility depends on two optional save flags, a hidden
 * attribute and a points threshold. The label comes from a name attribute or the dialog table. The
 * open attribute chooses which app the icon's action adds to lobby.Apps, and every returned action
 * runs that choice and then calls lobby.SelectNewApp.
 */
using System;
using System.Linq;
using System.Xml;

using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;

namespace Celeste.Mod.CrossoverCollab.Lobby
{
    public static class ReadFileSystemIcons
    {
        /// <summary>
        /// Plain data returned by CreateIcon: a texture name, a label and the action to run when
        /// the icon is used.
        /// </summary>
        public struct IconInfo
        {
            public string Icon;
            public string Name;
            public Action Action;
            public IconInfo(string icon, string name, Action action)
            {
                Icon = icon;
                Name = name;
                Action = action;
            }
        }

        /// <summary>
        /// explorer is non-null when the icon is listed inside an Explorer window. It changes both
        /// the label fallback and the default action.
        /// </summary>
        public static IconInfo? CreateIcon(XmlNode node, Lobby lobby, Apps.Explorer explorer = null)
        {
            if (node == null || node.Attributes == null) return null;

            string flagA = node.Attributes["flagA"]?.Value;
            string flagB = node.Attributes["flagB"]?.Value;
            string hidden = node.Attributes["hidden"]?.Value;
            string pointsRequired = node.Attributes["pointsRequired"]?.Value;

            // When present, flagA and flagB must each be true. An empty attribute counts as
            // absent.
            if (!string.IsNullOrEmpty(flagA) && !PointsModule.SaveData.IsFlagTrue(flagA)) return null;
            if (!string.IsNullOrEmpty(flagB) && !PointsModule.SaveData.IsFlagTrue(flagB)) return null;
            if (hidden == "true") return null;
            // A value that is not an integer hides the icon, just like having too few points. For
            // example, pointsRequired = 50 with 49 points returns null.
            if (!string.IsNullOrEmpty(pointsRequired) && (!int.TryParse(pointsRequired, out int points) || points > PointsModule.SaveData.GetPoints())) return null;

            string icon = node.Attributes["icon"]?.Value ?? "folder";
            string action = node.Attributes["open"]?.Value ?? "";
            // An explicit name attribute comes first. Otherwise, on the desktop (explorer null)
            // the dialog key CC_Lobby_Intro_Desktop_<element name> is always used. Inside an
            // explorer that key is used only if it exists, and the raw element name is shown if it
            // doesn't.
            string name = node.Attributes["name"] != null ? node.Attributes["name"].Value : (explorer == null || Dialog.Has("CC_Lobby_Intro_Desktop_" + node.Name) ? Dialog.Clean("CC_Lobby_Intro_Desktop_" + node.Name) : node.Name);
            string totalFrames = node.Attributes["totalFrames"]?.Value;
            string msg = node.Attributes["infoMessage"]?.Value;
            string type = node.Attributes["infoType"]?.Value;
            string title = node.Attributes["infoTitle"]?.Value;
            int typeIndex;
            // A missing or non-numeric infoType leaves typeIndex at 0, which the message case
            // casts to the MessageType with value 0.
            int.TryParse(type, out typeIndex);

            // The fallback for open values with no case. It adds an error message only while 7 or
            // fewer apps are open.
            Action actionToGo = () => { if (lobby.Apps.Count <= 7) lobby.Apps.Add(new Apps.InfoMessage(lobby, null, Apps.InfoMessage.MessageType.Error, Dialog.Clean("CC_Lobby_Intro_Error_NoAction"), "Error")); };
            switch (action)
            {
                case "app":
                    actionToGo = () => { lobby.Apps.Add(new LobbyApp(lobby, null)); };
                    break;
                case "notepad":
                    actionToGo = () => { lobby.Apps.Add(new Apps.Notepad(lobby, node, null)); };
                    break;
                case "explorer":
                    // For the MyMountain element the explorer opens at its fifth ancestor. Any
                    // other element opens itself.
                    actionToGo = () => { lobby.Apps.Add(new Apps.Explorer(lobby, node.Name == "MyMountain" ? node.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode : node, null)); };
                    break;
                case "minesweeper":
                    actionToGo = () => { lobby.Apps.Add(new Apps.Minesweeper(lobby, null)); };
                    break;
                case "map":
                    actionToGo = () => { lobby.Apps.Add(new Apps.Map(lobby, node.Attributes["map"]?.Value, null)); };
                    break;
                case "pointDisplay":
                    actionToGo = () => { lobby.Apps.Add(new Apps.PointDisplay(lobby, null)); };
                    break;
                case "dolphin":
                    actionToGo = () => { lobby.Apps.Add(new Apps.InfoMessage(lobby, null, Apps.InfoMessage.MessageType.Info, Dialog.Clean("CC_Lobby_Intro_Info_Starting"), "Wait")); };
                    break;
                case "settings":
                    // Existing DesktopSettings windows are closed before a new one is added.
                    actionToGo = () =>
                    { 
                        foreach (LobbyApp app in lobby.Apps)
                        {
                            if (app is Apps.DesktopSettings) app.Close();
                        }
                        lobby.Apps.Add(new Apps.DesktopSettings(lobby, null));
                    };
                    break;
                case "Key":
                    actionToGo = () => { lobby.Apps.Add(new DKey(lobby, node, null)); };
                    break;
                case "Tome":
                    actionToGo = () => { lobby.Apps.Add(new Tome(lobby, node, null)); };
                    break;
                case "Torch":
                    actionToGo = () => { lobby.Apps.Add(new DTorch(lobby, node, null)); };
                    break;
                case "Enlightenment":
                    actionToGo = () => { lobby.Apps.Add(new Enlightenment(lobby, node, null)); };
                    break;
                case "imageviewer":
                    // The frame count is parsed once, when the icon is built, and the closure
                    // captures it. A missing or invalid value gives 0. The image attribute is read
                    // each time the icon is used.
                    int.TryParse(totalFrames, out int frames);
                    actionToGo = () => { lobby.Apps.Add(new Apps.ImageDisplay(lobby, node.Attributes["image"]?.Value, frames, null)); };
                    break;
                case "strawberryclicker":
                    actionToGo = () => { lobby.Apps.Add(new Apps.StrawberryClicker(lobby, null)); };
                    break;
                case "calculator":
                    actionToGo = () => { lobby.Apps.Add(new Apps.SimpleCalculator(lobby, null)); };
                    break;
                case "berryChat":
                    actionToGo = () => { lobby.Apps.Add(new Apps.BerryChat(lobby, null)); };
                    break;
                case "berryPaint":
                    actionToGo = () => { lobby.Apps.Add(new Apps.BerryPaint(lobby, null)); };
                    break;
                case "message":
                    actionToGo = () => { lobby.Apps.Add(new Apps.InfoMessage(lobby, null, (Apps.InfoMessage.MessageType)typeIndex, msg, title)); };
                    break;
                case "music":
                    actionToGo = () => { lobby.Apps.Add(new Apps.MusicApp(lobby, null)); };
                    break;
                case "credits":
                    actionToGo = () => { lobby.Apps.Add(new Apps.CreditsAction(lobby, null)); };
                    break;
                default:
                    // Inside an explorer, any missing or unmatched open value navigates into this
                    // element. On the desktop the error fallback stays.
                    if (explorer != null)
                    {
                        actionToGo = () => { explorer.MoveToFolder(node, true); };
                    }
                    break;
            }



            // The wrapper always calls SelectNewApp after the chosen action, even when that action
            // added no app, as with the error fallback when 8 or more apps are open.
            return new IconInfo(icon, name, () => { actionToGo(); lobby.SelectNewApp(); });
        }
    }
}
