/*
 * Shows a fixed-size lobby window that draws the save data's current point total against its
 * maximum as "points/max" text on a teal background.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps;

public class PointDisplay : LobbyApp
{
	public PointDisplay(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
	{
		WindowTitle = "Score v" + CrossoverCollabModule.Instance.Metadata.VersionString;
		MinimumSize = new Point(145, 75);

		WindowIcon = Framework.GetTexture("icons/points");
		WindowDimensions = windowDimensions ?? new Rectangle(386, 298, 150, 75);

		// This replaces the 145-pixel minimum set above, so the effective minimum matches the
		// default 150x75 window.
		MinimumSize = new Point(150, 75);

		CanResize = false;
	}

	public override void InnerRender(Rectangle innerDimensions)
	{
		Draw.Rect(innerDimensions, Calc.HexToColor("118475"));
		// The score text is drawn twice: first in blue two pixels further right, then in orange at
		// the base position, so the blue copy shows as a shadow behind it.
		Framework.Font4.Draw(PointsModule.SaveData.GetPoints().ToString() + "/" + PointsModule.SaveData.GetPointsMax().ToString(), new Point(innerDimensions.Left + 4, innerDimensions.Top + 4), Calc.HexToColor("0B188F"), innerDimensions);
		Framework.Font4.Draw(PointsModule.SaveData.GetPoints().ToString() + "/" + PointsModule.SaveData.GetPointsMax().ToString(), new Point(innerDimensions.Left + 2, innerDimensions.Top + 4), Calc.HexToColor("F99C23"), innerDimensions);
		base.InnerRender(innerDimensions);
	}
}
