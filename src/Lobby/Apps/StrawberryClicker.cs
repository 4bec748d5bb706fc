/*
 * Runs a clicker game in a lobby window, where clicking the giant berry adds clickPower to the
 * saved strawberry count and the building and upgrade buttons spend that count. All game state
 * lives in PointsModule.SaveData, and the window reads and writes it directly. Rendering drives
 * the game: InnerRender draws the counters, berry, buttons and purchased-upgrade list, then calls
 * Update. Update ticks income, unlocks buildings, rebuilds the button lists when their counts
 * change, and refreshes the building labels.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using static Celeste.Mod.CrossoverCollab.Lobby.Apps.StrawberryClicker;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    public class StrawberryClicker : LobbyApp {
        private List<Button> buttons;
        private List<Button> upgradeButtons = new List<Button>();
        Button berryButton;
        float berryWiggleTimer;
        private const float WiggleDuration = 0.25f; // long enough to fade
        private const float WiggleIntensity = 5f; // max pixels of movement
        public StrawberryClicker(Lobby lobby, Rectangle? windowDimensions = null)
            : base(lobby, windowDimensions) {
            WindowTitle = "Strawberry Clicker";
            MinimumSize = new Point(252, 174);
            if(!PointsModule.SaveData.IsFlagTrue("Clicker")) {
                PointsModule.SaveData.InitializeClicker();
            }
            WindowIcon = Framework.GetTexture("icons/strawberryClicker");
            WindowDimensions = windowDimensions ?? new Rectangle(4, 4, 532, 369);
            berryButton = new Button(this, new Rectangle(60, 126, 100, 140), "", Framework.GetTexture("clicker/giantBerry"));
            berryButton.renderOnlyIcon = true;
            // Each click adds the current clickPower, counts the click, and restarts the wiggle
            // timer that InnerRender animates.
            berryButton.OnPressed += delegate {
                if(PointsModule.SaveData.Settings_Sounds) {
                    Audio.Play("event:/game/general/strawberry_touch");
                }
                PointsModule.SaveData.StrawberryClickerAmount += PointsModule.SaveData.clickPower;
                PointsModule.SaveData.berryTimesClicked++;
                berryWiggleTimer = WiggleDuration;
            };
            // Builds the building buttons up front because InnerRender loops over buttons before
            // its first Update call, and a null list would throw there.
            LoadButtons();
            CanResize = false;
        }
        public override void InnerRender(Rectangle innerDimensions) {
            Draw.Rect(innerDimensions, Color98.LightGray);
            // Above the billion threshold the text uses the save data's formatting getters; below
            // it the raw numbers are printed.
            if(PointsModule.SaveData.StrawberryClickerAmount > PointSaveData.BillionThreshold) {

                Font3.Draw(PointsModule.SaveData.GetStrawberryClickerAmount() + " strawberries\n" + PointsModule.SaveData.GetSPS() + " berries per second", new Point(innerDimensions.Left + 4, innerDimensions.Top + 4), Color98.Red, innerDimensions);
            } else {
                Font3.Draw(PointsModule.SaveData.StrawberryClickerAmount.ToString() + " strawberries\n" +
                    PointsModule.SaveData.currentSPS.ToString() + " berries per second", new Point(innerDimensions.Left + 4, innerDimensions.Top + 4), Color98.Red, innerDimensions);

            }

            Vector2 wiggleOffset = Vector2.Zero;
            if(berryWiggleTimer > 0f) {
                // t runs from 0 to 1 as the timer drains from 0.25, giving two full vertical
                // swings that shrink to nothing; at timer 0.21875, t is 0.125, sin(π/2) is 1, and
                // the offset is 5 × 0.875 = 4.375, cast to 4 px.
                float t = 1f - (berryWiggleTimer / WiggleDuration);
                // fade-out with sine curve
                float wiggle = (float)Math.Sin(t * Math.PI * 4f) * WiggleIntensity * (1f - t);
                wiggleOffset = new Vector2(0, wiggle);
                // The timer counts down once per rendered frame, so the animation runs about a
                // quarter second and stops once the timer dips to or below zero.
                berryWiggleTimer -= Engine.DeltaTime;
            }

            // Only the berry is drawn in the shifted rectangle; every other button uses the
            // unshifted innerDimensions.
            var wiggleRect = new Rectangle(
                innerDimensions.X + (int)wiggleOffset.X,
                innerDimensions.Y + (int)wiggleOffset.Y,
                innerDimensions.Width,
                innerDimensions.Height
            );

            berryButton.Render(wiggleRect, Side.TopLeft);
            foreach(Button button in buttons) {
                if(!button.Disabled) { button.Render(innerDimensions, Side.TopLeft); }
            }
            foreach(Button button in upgradeButtons) {
                button.Render(innerDimensions, Side.TopLeft);
            }
            // Purchased upgrade names stack upward from 20 px above the bottom, 16 px apart; a
            // null entry still uses a row.
            int offsetY = innerDimensions.Bottom - 20;
            foreach(string upgrade in PointsModule.SaveData.PurchasedUpgrades) {
                Font2.Draw(upgrade ?? "", new Point(innerDimensions.Left + 4, offsetY), Color98.DarkGreen, innerDimensions);
                offsetY -= 16;
            }

            base.InnerRender(innerDimensions);
            // Calling Update from render means the game only advances on frames where this window
            // is drawn.
            Update();
        }

        public void Update() {
            var data = PointsModule.SaveData;
            // Past one billion, income is applied on every call instead of once per second.
            if(data.StrawberryClickerAmount > 1000000000) {
                data.IncrementClicker(true);
            } else if(lobby.Scene.OnInterval(1.0f)) {
                data.IncrementClicker(true);
            }
            PointsModule.SaveData.UnlockBuildings();
            LoadButtons();
            LoadUpgradeButtons();

            // Labels are matched to buildings by index, which relies on LoadButtons having just
            // built exactly one button per building in list order.
            for(int i = 0; i < buttons.Count; i++) {
                var building = PointsModule.SaveData.buildings[i];
                buttons[i].Text = $"Amount: {building.buildAmount}" +
                                  $"\n{building.buildName}" +
                                  $"\nPrice: {building.buildCost}";
            }

        }

        public void LoadButtons() {
            // The buttons are rebuilt only when the building count changes, for example after
            // UnlockBuildings adds one.
            if(buttons != null && buttons.Count == PointsModule.SaveData.buildings.Count) {
                return;
            }

            buttons?.ForEach(b => b.Disabled = true);
            buttons = new List<Button>();

            int yOffset = 0;
            // Create one button per building
            foreach(var building in new List<StrawberryClickerBuilding>(PointsModule.SaveData.buildings)) {
                // The handler captures this building, so each button buys its own building.
                var localBuild = building;
                // Create a small purchase button at the right
                Button buyButton = new Button(
                    this,
                    new Rectangle(430, 2 + yOffset, 100, 50),
                    $"Amount: {localBuild.buildAmount}" +
                    $"\n{localBuild.buildName}" +
                    $"\nPrice: {localBuild.buildCost}"
                );
                buyButton.UnpressedColors = new Button.Colors() {
                    RectColors = new RectColors(Color98.White, Color98.Black, Color98.Black, Color98.DarkGray),
                    FillColor = Color98.Red,
                    TextColor = Color98.Black,
                };
                buyButton.PressedColors = new Button.Colors() {
                    RectColors = new RectColors(Color98.White, Color98.Black, Color98.Black, Color98.DarkGray),
                    FillColor = Color98.DarkRed,
                    TextColor = Color98.Black
                };
                buyButton.OnReleased += delegate {
                    // Clicks are ignored unless the window is selected and open.
                    if(!Selected || !appOpened) { return; }
                    // The cost is taken here before addBuilding; with 100 berries and a cost of
                    // 15, 85 remain. If there are too few berries, only the laugh sound plays.
                    if(PointsModule.SaveData.StrawberryClickerAmount >= localBuild.buildCost) {

                        PointsModule.SaveData.StrawberryClickerAmount -= localBuild.buildCost;
                        PointsModule.SaveData.addBuilding(localBuild.buildName);
                        if(PointsModule.SaveData.Settings_Sounds) {
                            Audio.Play("event:/CC/CC_Lobby/CC_money");
                        }
                    } else if(PointsModule.SaveData.Settings_Sounds) {
                        Audio.Play("event:/game/general/strawberry_laugh");

                    }
                };
                buttons.Add(buyButton);
                yOffset += 50;
            }
        }
        public void LoadUpgradeButtons() {
            var data = PointsModule.SaveData;
            var unlocked = data.GetUnlockedUpgrades();

            // Same count-based rebuild as LoadButtons. The upgrade list starts out empty, so
            // nothing is built until GetUnlockedUpgrades returns something.
            if(upgradeButtons != null && upgradeButtons.Count == unlocked.Count) {
                return;
            }

            upgradeButtons.ForEach(b => b.Disabled = true);
            upgradeButtons = new List<Button>();

            int yOffset = 0;

            foreach(var upgrade in unlocked) {
                // Upgrade buttons are 40 px tall and stacked 45 px apart at x 180, so the third
                // sits at y 2 + 90 = 92.
                Button buyButton = new Button(
                    this,
                    new Rectangle(180, 2 + yOffset, 120, 40), // custom size
                    $"{upgrade.Name}\nCost: {upgrade.Value}"
                );

                buyButton.UnpressedColors = new Button.Colors() {
                    RectColors = new RectColors(Color98.White, Color98.Black, Color98.Black, Color98.DarkGray),
                    FillColor = Color98.Orange,
                    TextColor = Color98.Black
                };

                buyButton.PressedColors = new Button.Colors() {
                    RectColors = new RectColors(Color98.White, Color98.Black, Color98.Black, Color98.DarkGray),
                    FillColor = Color98.DarkOrange,
                    TextColor = Color98.Black
                };

                buyButton.OnReleased += delegate {
                    if(!Selected || !appOpened) { return; }
                    // Uses the data reference and upgrade object captured when the buttons were
                    // built.
                    data.BuyUpgrade(upgrade);
                };

                upgradeButtons.Add(buyButton);
                yOffset += 45;
            }
        }
    }
}
