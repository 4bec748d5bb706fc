/*
 * Keeps one save file's state for the collab's lobby features: points, spendable money, fish,
 * placed furniture, general flags, minigame records, settings and a strawberry clicker game. A
 * module exposes that save as a static SaveData and links it to gameplay through three hooks.
 * Collecting a heart gem in the submission or extras level sets records a "<chapter>_heart" flag
 * and, only on the first collection, awards points. AddPoints then turns point thresholds into
 * "pointsN" flags. Starting a collab map copies the heart flags into the session and spawns the
 * saved furniture, and each update keeps the spawned furniture and the pet in step with the save
 * and settings.
 */
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CrossoverCollab.Code.Pets;
using Celeste.Mod.XaphanHelper;
using FMOD;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    //All the points stuff is here!

    public class PointSaveData : EverestModuleSaveData {
        /// <summary>
        /// Holds the bought upgrade objects. CalculateTotalSPS reads their modifiers on every tick,
        /// while PurchasedUpgrades holds only their names for lookups.
        /// </summary>
        public HashSet<StrawberryClickerUpgrade> StrawberryClickerUpgrades = new HashSet<StrawberryClickerUpgrade>();
        /// <summary>
        /// Spendable balance, lowered by BuyUpgrade; StrawberryClickerTotal below only ever grows,
        /// so it counts everything ever produced.
        /// </summary>
        public double StrawberryClickerAmount = 0;
        public double StrawberryClickerTotal = 0;
        public List<StrawberryClickerBuilding> buildings = new List<StrawberryClickerBuilding>();
        public string[] BuildingTypes = Array.Empty<string>();
        /// <summary>
        /// Sum of the undivided per-second rates from the last IncrementClicker call, even when
        /// that call added only a sixtieth of them.
        /// </summary>
        public double currentSPS = 0;
        /// <summary>
        /// Below this value FormatNumberWithWords prints plain digits instead of a word suffix.
        /// </summary>
        public const double BillionThreshold = 1e9; // 1 billion
        public double clickPower = 1;
        /// <summary>
        /// Modifiers are strings of the form "target operator operand", split on spaces.
        /// ApplyUpgradeModifiers acts only on the target clickPower, and CalculateTotalSPS acts
        /// only on targets equal to a building name. BuyUpgrade charges each upgrade's Value.
        /// </summary>
        public List<StrawberryClickerUpgrade> AvailableUpgrades = new List<StrawberryClickerUpgrade>
        {
            new StrawberryClickerUpgrade("Double Click Power", "upgrade_doubleclick", "", new List<string> { "clickPower * 2" }, 500, 0, 0),
            new StrawberryClickerUpgrade("Triple Click Power", "upgrade_tripleclick", "", new List<string> { "clickPower * 3" }, 3000, 0, 0),
        };
        /// <summary>
        /// Names of bought upgrades; GetUnlockedUpgrades hides these and BuyUpgrade refuses to sell
        /// them again.
        /// </summary>
        public HashSet<string> PurchasedUpgrades = new HashSet<string>();
        public string GetSPS(){
            return FormatNumberWithWords(currentSPS);
        }

        /// <summary>
        /// Marks the clicker as started through the shared Flags set; Flags ignores a repeated Add
        /// anyway.
        /// </summary>
        public void InitializeClicker()
        {
            if (!Flags.Contains("Clicker"))
            {
                Flags.Add("Clicker");
            }
        }

        /// <summary>
        /// For an owned building type, this raises its count and sets the next cost to base cost ×
        /// 1.05^count, rounded up. For example, a base of 100 and a new count of 3 give
        /// ceil(115.7625) = 116.
        /// </summary>
        public void addBuilding(string type) {
            foreach (var b in buildings)
            {
                if (b.buildName == type)
                {
                    b.buildAmount += 1;
                    double costMultiplier = 1.05;
                    b.buildCost = (uint)Math.Ceiling(new BuildingType(type).buildCost * Math.Pow(costMultiplier, b.buildAmount));
                    return;
                }
            }
            // A type not yet owned is added as a fresh BuildingType, with its own starting count
            // and cost.
            buildings.Add(new BuildingType(type));
        }
        /// <summary>
        /// Adds each building type once its condition holds, and each check first confirms the type
        /// is absent, so repeated calls never duplicate one. The conditions read the current
        /// balance, not the lifetime total, so spending can delay an unlock but never undoes one.
        /// </summary>
        public void UnlockBuildings()
        {
            bool hasPatch = buildings.Any(b => b.buildName == "Strawberry Patch");
            if (StrawberryClickerAmount >= 10 && !hasPatch)
            {
                buildings.Add(new BuildingType("Strawberry Patch"));
            }
            bool hasPrinter = buildings.Any(b => b.buildName == "Troll Berry Printer");
            // Reads the click count through the module's static SaveData, the currently loaded
            // save, rather than through this instance.
            if (PointsModule.SaveData.berryTimesClicked >= 100 && !hasPrinter)
            {
                buildings.Add(new BuildingType("Troll Berry Printer"));
            }
            bool hasBakery = buildings.Any(b => b.buildName == "Pie Bakery");
            if (StrawberryClickerAmount >= 1000 && !hasBakery)
            {
                buildings.Add(new BuildingType("Pie Bakery"));
            }
            // Later buildings chain off earlier ones: a Farm needs 20 Patches, and a Factory needs
            // 5 Farms.
            var strawberryPatch = buildings.FirstOrDefault(b => b.buildName == "Strawberry Patch");
            bool hasFarm = buildings.Any(b => b.buildName == "Strawberry Farm");
            if (strawberryPatch != null && strawberryPatch.buildAmount >= 20 && !hasFarm)
            {
                buildings.Add(new BuildingType("Strawberry Farm"));
            }
            var strawberryFarm = buildings.FirstOrDefault(b => b.buildName == "Strawberry Farm");
            bool hasFactory = buildings.Any(b => b.buildName == "Wavedash Factory");
            if (strawberryFarm != null && strawberryFarm.buildAmount >= 5 && !hasFactory)
            {
                buildings.Add(new BuildingType("Wavedash Factory"));
            }
            bool hasUltra = buildings.Any(b => b.buildName == "Ultra Golden Berry");
            if (StrawberryClickerAmount >= 1000000 && !hasUltra)
            {
                buildings.Add(new BuildingType("Ultra Golden Berry"));
            }
        }
        /// <summary>
        /// Below one billion the number prints with one decimal, so 12345.67 becomes "12345.7".
        /// Otherwise it is divided by a billion and then by 1000 per suffix step. For example,
        /// 2.5e12 gives 2500 and then 2.5, shown as "2.5 trillion". Past the last suffix, at 1e66
        /// and above, it falls back to scientific notation such as "1.2E+066". Both formats follow
        /// the current culture's decimal separator.
        /// </summary>
        public string FormatNumberWithWords(double number)
        {
            if (number < BillionThreshold)
            {
                return number.ToString("F1"); 
            }

            string[] suffixes = { "billion", "trillion", "quadrillion", "quintillion", "sextillion", "septillion", "octillion", "nonillion", 
            "decillion", "undecillion", "duodecillion", "tredecillion", "quattuordecillion", "quindecillion", "sexdecillion", "septendecillion", 
            "octodecillion", "novemdecillion", "vigintillion" };
            int suffixIndex = 0;
            double original = number;
            number /= BillionThreshold;
            while (number >= 1000 && suffixIndex < suffixes.Length - 1)
            {
                number /= 1000;
                suffixIndex++;
            }

            if (number >= 1000)
            {
                return original.ToString("E1"); // Scientific notation
            }

            return $"{number:F1} {suffixes[suffixIndex]}";
        }

        /// <summary>
        /// With perSecond false, each call adds one sixtieth of every building's rate, so sixty
        /// such calls equal one per-second call. clickPower plays no part here; only buildings
        /// produce.
        /// </summary>
        public void IncrementClicker(bool perSecond = true) 
        {
            double newSPS = 0;
            int timeDivisor = perSecond ? 1 : 60; // Divide SPS by this to get the correct amount per sec or min

            if (timeDivisor == 0) // Avoid division by zero
                timeDivisor = 1;

            foreach (var building in buildings)
            {
                double actualSPS = CalculateTotalSPS(building);
                double increment = actualSPS / timeDivisor;

                // SafeAdd caps sums at double.MaxValue, so the balance, the total and the rate
                // never become infinity.
                StrawberryClickerAmount = SafeAdd(StrawberryClickerAmount, increment);
                StrawberryClickerTotal = SafeAdd(StrawberryClickerTotal, increment);
                newSPS = SafeAdd(newSPS, actualSPS);
            }

            if (currentSPS != newSPS)
            {
                currentSPS = newSPS;
            }
        }

        /// <summary>
        /// Rate is the per-unit rate times the count, then every owned modifier naming this
        /// building is applied. The operand must parse as an unsigned integer, so "X * 1.5" is
        /// skipped, and unknown operators are ignored. Modifiers apply in the set's enumeration
        /// order, so mixing * and + matters: with 10 units at rate 1, "*2" then "+5" gives 25, but
        /// "+5" then "*2" gives 30.
        /// </summary>
        private double CalculateTotalSPS(StrawberryClickerBuilding building)
        {
            double baseSPS = building.buildActualSPS * building.buildAmount;

            foreach (var upgrade in StrawberryClickerUpgrades)
            {
                foreach (var modifier in upgrade.Modifiers)
                {
                    var parts = modifier.Split(' ');
                    if (parts.Length == 3 && parts[0] == building.buildName)
                    {
                        string operation = parts[1];
                        if (uint.TryParse(parts[2], out uint value))
                        {
                            switch (operation)
                            {
                                case "*": baseSPS *= value; break;
                                case "+": baseSPS += value; break;
                            }
                        }
                    }
                }
            }

            return baseSPS;
        }



        /// <summary>
        /// Lists upgrades that are not yet bought and whose condition holds: Double needs at least
        /// 2 Patches, and Triple needs at least 4 Farms. An upgrade name without a case here never
        /// appears.
        /// </summary>
        public List<StrawberryClickerUpgrade> GetUnlockedUpgrades()
        {
            List<StrawberryClickerUpgrade> unlockedUpgrades = new List<StrawberryClickerUpgrade>();

            foreach (var upgrade in AvailableUpgrades)
            {
                if (!PurchasedUpgrades.Contains(upgrade.Name))
                {
                    switch (upgrade.Name)
                    {
                        case "Double Click Power":
                            var strawberryPatch = buildings.FirstOrDefault(b => b.buildName == "Strawberry Patch");
                            if (strawberryPatch != null && strawberryPatch.buildAmount >= 2)
                            {
                                unlockedUpgrades.Add(upgrade);
                            }
                            break;

                        case "Triple Click Power":
                            var strawberryFarm = buildings.FirstOrDefault(b => b.buildName == "Strawberry Farm");
                            if (strawberryFarm != null && strawberryFarm.buildAmount >= 4)
                            {
                                unlockedUpgrades.Add(upgrade);
                            }
                            break;
                    }
                }
            }

            return unlockedUpgrades;
        }

        /// <summary>
        /// An upgrade already bought returns silently, with no sound and no charge. A balance equal
        /// to the price is enough, leaving zero. A failed purchase changes nothing and only plays
        /// the laugh sound if sounds are on.
        /// </summary>
        public void BuyUpgrade(StrawberryClickerUpgrade upgrade)
        {
            if (PurchasedUpgrades.Contains(upgrade.Name))
                return; // Prevent rebuying

            if (StrawberryClickerAmount >= upgrade.Value)
            {
                StrawberryClickerAmount -= upgrade.Value;
                PurchasedUpgrades.Add(upgrade.Name);
                StrawberryClickerUpgrades.Add(upgrade);
                ApplyUpgradeModifiers(upgrade);
                if(Settings_Sounds)
                    Audio.Play("event:/CC/CC_Lobby/CC_money");
            }
            else
            {
                if (Settings_Sounds)
                    Audio.Play("event:/game/general/strawberry_laugh");
            }
        }




        /// <summary>
        /// Changes clickPower permanently, so applying one upgrade twice would compound it;
        /// BuyUpgrade's name check prevents that. Owning both upgrades gives 1 × 2 × 3 = 6. The
        /// operand parses as a double here, unlike in CalculateTotalSPS, and modifiers aimed at
        /// buildings are ignored.
        /// </summary>
        private void ApplyUpgradeModifiers(StrawberryClickerUpgrade upgrade)
        {
            foreach (var modifier in upgrade.Modifiers)
            {
                string[] parts = modifier.Split(' ');
                if (parts.Length == 3)
                {
                    string target = parts[0];
                    string operation = parts[1];
                    if (!double.TryParse(parts[2], out double value))
                        continue;

                    if (target == "clickPower")
                    {
                        switch (operation)
                        {
                            case "*": clickPower *= value; break;
                            case "+": clickPower += value; break;
                        }
                    }
                }
            }
        }
        public string GetStrawberryClickerAmount()
        {
            return FormatNumberWithWords(StrawberryClickerAmount);
        }
        public string GetStrawberryClickerTotal() 
        {
            return FormatNumberWithWords(StrawberryClickerTotal);
        }

        /// <summary>
        /// A finite sum passes through unchanged; an overflow to infinity is replaced by the
        /// largest finite double.
        /// </summary>
        private static double SafeAdd(double a, double b)
        {
            double result = a + b;
            if (double.IsInfinity(result) || result > double.MaxValue)
                return double.MaxValue; // Cap at max double value
            return result;
        }



        //Minesweeper
        public int?[] MinesweeperRecords = new int?[3];

        //Flags stuff
        public HashSet<string> Flags = new HashSet<string>();
        public bool IsFlagTrue(string flag)
        {
            return Flags.Contains(flag);
        }
        public void AddFlag(string flag)
        {
            Flags.Add(flag);
        }
        public void RemoveFlag(string flag)
        {
            if (IsFlagTrue(flag))
            {
                Flags.Remove(flag);
            }
        }

        //Points save data
        public int pointsTotal;
        public const int pointsMax = 1000;
        /// <summary>
        /// After the addition, every multiple of 50 up to 1000 that the total reaches becomes a
        /// "pointsN" flag, and the set skips ones already present. Going from 0 to 130 adds
        /// points50 and points100. Negative amounts lower the total but leave earlier flags, and
        /// totals above 1000 add no further flags.
        /// </summary>
        public void AddPoints(int points)
        {
            pointsTotal += points;
            for (int i = 50; i <= pointsMax; i += 50)
            {
                if (pointsTotal >= i)
                {
                    Flags.Add($"points{i}");
                }
            }
        }
        /// <summary>
        /// Inclusive check, so a total of exactly the requested amount passes.
        /// </summary>
        public bool CheckPoints(int points)
        {
            if(pointsTotal >= points)
            {
                return true;
            }
            return false;
        }
        public int GetPoints()
        {
            return pointsTotal;
        }
        public int GetPointsMax()
        {
            return pointsMax;
        }

        //Money save data
        public int moneyTotal;
        /// <summary>
        /// moneyTotal is lifetime income and moneySpent is lifetime spending; the spendable balance
        /// is their difference.
        /// </summary>
        public int moneySpent;
        public void AddMoney(int money)
        {
            moneyTotal += money;
        }
        /// <summary>
        /// Records spending without checking the balance, so CheckMoney is the check that comes
        /// before it.
        /// </summary>
        public void SpendMoney(int money)
        {
            moneySpent += money;
        }
        /// <summary>
        /// With 300 earned and 120 spent, 180 passes and 181 fails.
        /// </summary>
        public bool CheckMoney(int money)
        {
            if(money <= (moneyTotal - moneySpent))
            {
                return true;
            }
            return false;
        }
        public int GetMoney()
        {
            return moneyTotal - moneySpent;
        }
        //Fish save
        public HashSet<Fish> fishes = new HashSet<Fish>();
        /// <summary>
        /// Fish are keyed by name. A match adds to both its count and its accumulated Price, so
        /// Price is the combined worth of all fish caught under that name.
        /// </summary>
        public void AddFish(string name, int amount, int price = 0)
        {
            bool found = false;
            foreach (Fish fish in fishes)
            {
                if (string.Equals(fish.Name, name))
                {
                    found = true;
                    fish.Value += amount;
                    fish.Price += price;
                }
            }
            if (!found)
            {
                fishes.Add(new Fish(name, amount) { Price = price });
            }
        }
        /// <summary>
        /// Returns the first match's count, or 0 when no fish of that name is held.
        /// </summary>
        public int GetFishAmount(string name)
        {
            foreach(Fish fish in fishes)
            {
                if (string.Equals(fish.Name, name))
                {
                    return fish.Value;
                }
            }
            return 0;
        }
        /// <summary>
        /// The literal string "null" is the default and means every fish; any other name selects
        /// one entry, and an unknown name returns 0. Selling zeroes count and price but keeps the
        /// entry in the set. The returned value is not added to money here.
        /// </summary>
        public int TotalFishValue(bool sell, string name = "null")
        {
            int value = 0;
            if (name == "null")
            {
                foreach (Fish fish in fishes)
                {
                    value += fish.Price;
                    if (sell)
                    {
                        fish.Value = 0;
                        fish.Price = 0;
                    }
                }
            }
            else
            {
                var fish = fishes.FirstOrDefault(f => f.Name == name);
                if (fish != null)
                {
                    value = fish.Price;
                    if (sell)
                    {
                        fish.Value = 0;
                        fish.Price = 0;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Sums Price over every entry carrying the name, rather than stopping at the first match
        /// as GetFishAmount does.
        /// </summary>
        public int GetFishPrice(string name)
        {
            int value = 0;
            foreach (Fish fish in fishes)
            {
                if (string.Equals(fish.Name, name))
                {
                    value += fish.Price;
                }
            }
            return value;
        }
        //Furniture Stuff
        public HashSet<FurnitureItem> Furniture = new HashSet<FurnitureItem>();
        /// <summary>
        /// The level defaults to the lobby; the hooks spawn an item only in the map whose SID
        /// equals its Level.
        /// </summary>
        public void AddFurniture(string name, string texture, float Xpos, float Ypos, float Xscale, float Yscale, int depth, string level = "CrossoverCollab/0-Lobbies/0-Lobby")
        {
            Furniture.Add(new FurnitureItem(name, texture, Xpos, Ypos, Xscale, Yscale, depth, level));
        }
        /// <summary>
        /// Only the saved coordinates change; the hooks compare counts, so an entity already
        /// spawned is not moved by this.
        /// </summary>
        public void MoveFurniture(string name, float Xpos, float Ypos)
        {
            Furniture.FirstOrDefault(item => item.Name == name).Xpos = Xpos;
            Furniture.FirstOrDefault(item => item.Name == name).Ypos = Ypos;
        }

        /// <summary>
        /// Searches furniture in every level, not just the current one.
        /// </summary>
        public bool FurnitureCheck(string name)
        {
            if (Furniture.FirstOrDefault(item => item.Name == name) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the saved entry; on the next update in that map, Level_Update sees fewer saved
        /// items and stops tracking it.
        /// </summary>
        public void RemoveFurniture(string name)
        {
            Furniture.Remove(Furniture.FirstOrDefault(item => item.Name == name));
        }

        public bool IsFurnitureVisible(string name)
        {
            return Furniture.FirstOrDefault(item => item.Name == name).Visible;
        }

        /// <summary>
        /// Flips the saved Visible flag on the first item with that name.
        /// </summary>
        public void ShowHide(string name)
        {
            Furniture.FirstOrDefault(item => item.Name == name).Visible = !(Furniture.FirstOrDefault(item => item.Name == name).Visible);
        }

        /// <summary>
        /// Separate XaphanHelper save data for each game map, stored inside this save so it
        /// persists with it.
        /// </summary>
        public global::Celeste.Mod.XaphanHelper.XaphanModuleSaveData XaphanTerraria = new XaphanModuleSaveData();
        public global::Celeste.Mod.XaphanHelper.XaphanModuleSaveData XaphanHK = new XaphanModuleSaveData();
        public int terrariaBestPercent = 0;
        public global::Celeste.Mod.XaphanHelper.XaphanModuleSaveData XaphanTerracraft = new XaphanModuleSaveData();
        public string XaphanLastPlayed;
        public int PacmanRecord = 0;
        public int SnakeRecord = 0;
        public bool HasSeenStartCutscene;
        public bool Settings_SkipIntro = false;
        public bool Settings_MinDash = false;
        public bool Settings_Sounds = true;
        public bool Settings_Score = true;
        public bool HasAnyMoonberry;
        /// <summary>
        /// Each setting is a set of selected option names rather than a single value.
        /// </summary>
        public HashSet<string> Settings_Background = new HashSet<string>();
        public HashSet<string> Settings_Font = new HashSet<string>();
        public HashSet<string> Settings_Cursor = new HashSet<string>();

        public double clickerProgress;
        public double berryTimesClicked;
    }

    //Other stuff
    public class PointsModule : EverestModule {
        /// <summary>
        /// Set in the constructor; SaveData casts the module's loaded save, so it works only once a
        /// save is loaded.
        /// </summary>
        public static PointsModule Instance;
        public override Type SaveDataType => typeof(PointSaveData);
        public static PointSaveData SaveData => (PointSaveData)Instance._SaveData;
        /// <summary>
        /// Recomputed each update in collab maps as the larger of view height / 180 and 6, so a
        /// height of 1080 gives 6 and 1440 gives 8.
        /// </summary>
        public float lobbyScale;

        /// <summary>
        /// Tracks which saved items already have entities in the current level. It is a module
        /// field, so it is not written to the save.
        /// </summary>
        public HashSet<FurnitureItem> SpawnedFurniture = new HashSet<FurnitureItem>();
        public PointsModule() {
            Instance = this;
        }

        /// <summary>
        /// The delegates are kept in HookDelegates so Unload removes the same instances it added.
        /// </summary>
        public override void Load() {
            HookDelegates.registerHeartGem = SaveData_RegisterHeartGem;
            On.Celeste.SaveData.RegisterHeartGem += HookDelegates.registerHeartGem;
            HookDelegates.levelBegin = Level_Begin;
            On.Celeste.Level.Begin += HookDelegates.levelBegin;
            HookDelegates.levelUpdate = Level_Update;
            On.Celeste.Level.Update += HookDelegates.levelUpdate;
        }

        /// <summary>
        /// The original update runs first. With the pet setting on, a pet is added 10 pixels above
        /// the player whenever none exists; with it off, any pet is removed. In collab maps, a
        /// saved count above the tracked count spawns the untracked items, and a lower one drops
        /// tracking for items no longer saved in this map.
        /// </summary>
        private static void Level_Update(On.Celeste.Level.orig_Update orig, Level level)
        {
            orig(level);
            if (CrossoverCollabModule.Settings.PetEnabled) {
                if (level.Tracker.GetEntity<Pet>() == null) {
                    Player player = level.Tracker.GetEntity<Player>();
                    if (player != null) {
                        level.Add(new Pet(new Vector2(player.Position.X, player.Position.Y - 10f), player, 90, 200, 0.65f));
                    }
                }
            } else {
                if (level.Tracker.GetEntity<Pet>() != null) {
                    level.Remove(level.Tracker.GetEntity<Pet>());
                }
            }
            if (level.Session.Area.SID.Contains("CrossoverCollab/")) {
                Instance.lobbyScale = Calc.Max(Engine.ViewHeight / 180f, 6f);
                if (Instance.SpawnedFurniture.Count < SaveData.Furniture.Count(f => f.Level == level.Session.Area.SID))
                {
                    foreach (FurnitureItem item in SaveData.Furniture.Where(f => f.Level == level.Session.Area.SID))
                    {
                        if (!Instance.SpawnedFurniture.Contains(item))
                        {
                            Instance.SpawnedFurniture.Add(item);
                            level.Add(new Furniture(item.Texture, new(item.Xpos, item.Ypos), new(item.Xscale, item.Yscale), item.Depth, item.Name, item.Level));
                        }
                    }
                }
                else if (Instance.SpawnedFurniture.Count > SaveData.Furniture.Count(f => f.Level == level.Session.Area.SID))
                {
                    foreach (FurnitureItem item in Instance.SpawnedFurniture.ToList())
                    {
                        if (!SaveData.Furniture.Any(f => f.Name == item.Name && f.Level == level.Session.Area.SID))
                            Instance.SpawnedFurniture.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// After the level begins, every saved flag containing "_heart" is set on the session, and
        /// each saved furniture item for this map is spawned and tracked.
        /// </summary>
        private static void Level_Begin(On.Celeste.Level.orig_Begin orig, Level self) {
            orig(self);
            if (self.Session.Area.SID.Contains("CrossoverCollab/")) {
                foreach (string flag in SaveData.Flags) {
                    if (flag.Contains("_heart")) {
                        self.Session.SetFlag(flag);
                    }
                }

                foreach (FurnitureItem item in SaveData.Furniture.Where(f => f.Level == self.Session.Area.SID))
                {
                    Instance.SpawnedFurniture.Add(item);
                    self.Add(new Furniture(item.Texture, new(item.Xpos, item.Ypos), new(item.Xscale, item.Yscale), item.Depth, item.Name, item.Level));
                }
            }
        }

        /// <summary>
        /// Maps the last segment of a chapter's SID to its first-clear points. Chapters missing
        /// here still get their heart flag but no points.
        /// </summary>
        private static readonly Dictionary<string, int> HeartGemPoints = new Dictionary<string, int>
        {
            { "lorsator", 40 },
            { "Terraria", 65 },
            { "LastLocationUnknown", 45 },
            { "QueenOfThievesNew", 25 },
            { "lannemex", 35 },
            { "CatAndComparator", 35 },
            { "Ralnotro", 25 },
            { "GeometryDash", 45 },
            { "earthblade", 50 },
            { "vvvvvv", 50 },
            { "Echo", 25 },
            { "Ghajestis", 55 },
            { "Inferno_", 30 },
            { "Dadish", 20 },
            { "Brutal_Orchestra", 70 },
            { "Catbird", 15 },
            { "evaPortal", 35 },
            { "evaCelestris", 45 },
            { "Knight", 60 },
            { "NetscapeNavigator", 0 },
            { "puffleLaunchRace", 10 },
            { "JustADream", 15 },
            { "FIERecyclingPlant", 20 },
            { "curly", 10 },
            { "CCKids", 10 },
            { "Sample Author", 10 },
            { "pointside", 60 },
            { "Ralnotro_B", 30 },
            { "Terracraft", 20 },
            { "CatbirdDadish", 10 },
            { "evaFusion", 10 }
        };

        /// <summary>
        /// Runs before orig, so the chapter's HeartGem flag still shows the state before this
        /// collection; that is what limits points to the first clear. The chapter is the SID's last
        /// segment, so ".../1-Submissions/Foo" gives "Foo". The heart flag is added on every
        /// collection, and the set ignores repeats.
        /// </summary>
        private static void SaveData_RegisterHeartGem(On.Celeste.SaveData.orig_RegisterHeartGem orig, SaveData self, AreaKey area) {
            if (area.LevelSet == "CrossoverCollab/1-Submissions" || area.LevelSet == "CrossoverCollab/2-Extras") {
                string chapter = self.GetAreaStatsFor(area).SID.Split('/').Last();

                SaveData.AddFlag($"{chapter}_heart");

                if (!self.GetAreaStatsFor(area).Modes[(int)area.Mode].HeartGem &&
                    HeartGemPoints.TryGetValue(chapter, out int points))
                {
                    SaveData.AddPoints(points);
                }
            }

            // Called last so that the first-clear check above saw the old state.
            orig(self, area);
        }

        /// <summary>
        /// Console command; the amount goes straight to AddPoints, so threshold flags are updated
        /// the same way as for hearts.
        /// </summary>
        [Command("crossover_give_points", "Gives the specified amount of points in the Crossover Collab mod.")]
        private static void GivePoints(int points) {
            SaveData.AddPoints(points);
        }
        
        [Command("crossover_give_money", "Gives the specified amount of G in the Crossover Collab mod.")]
        private static void GiveMoney(int money) {
            SaveData.AddMoney(money);
        }

        /// <summary>
        /// Removes the stored delegates added in Load.
        /// </summary>
        public override void Unload() {
            On.Celeste.SaveData.RegisterHeartGem -= HookDelegates.registerHeartGem;
            On.Celeste.Level.Begin -= HookDelegates.levelBegin;
            On.Celeste.Level.Update -= HookDelegates.levelUpdate;
        }
        /// <summary>
        /// Holds the hook delegates between Load and Unload so the exact instances can be
        /// unsubscribed.
        /// </summary>
        private static class HookDelegates
        {
            public static On.Celeste.SaveData.hook_RegisterHeartGem registerHeartGem;
            public static On.Celeste.Level.hook_Begin levelBegin;
            public static On.Celeste.Level.hook_Update levelUpdate;
        }
    }
}
