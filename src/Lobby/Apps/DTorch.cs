/*
 * Shows a node's text once and then marks its full node name as a saved flag. Any later opening
 * finds that flag and shows a short notice instead.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    class DTorch : Notepad
    {
        public DTorch(Lobby lobby, XmlNode file = null, Rectangle? windowDimensions = null) : base(lobby, file, windowDimensions)
        {
            WindowTitle = file.Name;
            MinimumSize = new Point(50, 64);
            WindowIcon = GetTexture("icons/notepad");

            UpperMenuBar = new AppComponent[][]
            {
                CreateButtonRow("File", "Edit", "About")
            };

            // Unlike the key app, the flag is the untrimmed node name, so "torch.txt" is stored as
            // "torch.txt".
            if (PointsModule.SaveData.Flags.Contains(file.Name))
            {
                Text = "You already have this";
            }
            else
            {
                Text = file?.InnerText?.Trim() ?? "";
                // Adding the flag here makes every later opening take the branch above.
                PointsModule.SaveData.Flags.Add(file.Name);
            }
        }
    }
}
