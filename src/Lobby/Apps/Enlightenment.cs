/*
 * Opens a Notepad-based window for an XML node: its title is the node's name, its menu bar is one
 * File/Edit/About row, and its text is the node's trimmed inner text, or empty.
 */
using Microsoft.Xna.Framework;
using System.Xml;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    class Enlightenment : Notepad
    {
        public Enlightenment(Lobby lobby, XmlNode file = null, Rectangle? windowDimensions = null) : base(lobby, file, windowDimensions)
        {
            WindowTitle = file.Name;
            MinimumSize = new Point(50, 64);
            WindowIcon = GetTexture("icons/notepad");

            UpperMenuBar = new AppComponent[][]
            {
                CreateButtonRow("File", "Edit", "About")
            };

            Text = file?.InnerText?.Trim() ?? "";
        }
    }
}
