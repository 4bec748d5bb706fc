/*
 * Shows the text of a key node once and records it as a saved flag, so later openings show only a
 * notice. The title and the flag both use the node name minus its last four characters.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    class DKey : Notepad
    {
        public DKey(Lobby lobby, XmlNode file = null, Rectangle? windowDimensions = null) : base(lobby, file, windowDimensions)
        {
            // For example, a node named "gate.txt" gives the title "Key - gate" and the flag
            // "gate".
            WindowTitle = "Key - " + file.Name.Substring(0, file.Name.Length - 4);
            MinimumSize = new Point(50, 64);
            WindowIcon = GetTexture("icons/notepad");

            UpperMenuBar = new AppComponent[][]
            {
                CreateButtonRow("File", "Edit", "About")
            };

            // The lookup uses the same trimmed name that is added below, so a second opening lands
            // here.
            if (PointsModule.SaveData.Flags.Contains(file.Name.Substring(0, file.Name.Length - 4)))
            {
                Text = "You already have this key";
            }
            else
            {
                Text = file?.InnerText?.Trim() ?? "";
                // The flag is added only after the text is set, so the first opening still shows
                // the key text.
                PointsModule.SaveData.Flags.Add(file.Name.Substring(0, file.Name.Length - 4));
            }
        }
    }
}
