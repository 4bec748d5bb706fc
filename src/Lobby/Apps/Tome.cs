/*
 * Shows an XML node's trimmed text in a Notepad window and then adds the node's name to the save
 * flags. Opening a node whose name is already flagged shows "You already have this" instead.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.Xml;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    class Tome : Notepad {
        public Tome(Lobby lobby, XmlNode file = null, Rectangle? windowDimensions = null)
            : base(lobby, file, windowDimensions) {
            WindowTitle = file?.Name ?? WindowTitle;
            MinimumSize = new Point(50, 64);
            WindowIcon = Framework.GetTexture("icons/notepad");
            UpperMenuBar = new AppComponent[][] { CreateButtonRow("File", "Edit", "About") };

            if(PointsModule.SaveData.Flags.Contains(file?.Name)) {
                Text = "You already have this";
                return;
            }
            // A null file gives empty text and adds no flag.
            Text = file?.InnerText?.Trim() ?? "";
            if (file != null) PointsModule.SaveData.Flags.Add(file.Name);

        }
    }
}
