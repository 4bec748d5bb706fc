using System;

namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    // A Strawberry Clicker building as saved: how many are owned, the price of the next one, berries per second of one.
    public class StrawberryClickerBuilding {
        public string buildName;
        public int buildAmount;
        public uint buildCost;
        public double buildActualSPS;
    }

    // A newly unlocked building (none owned yet) with its base price and income.
    public class BuildingType : StrawberryClickerBuilding {
        /// <summary>
        /// Only the six names below are accepted; any other name throws ArgumentException.
        /// buildAmount keeps its default of 0.
        /// </summary>
        public BuildingType(string type)
        {
            buildName = type;
            (buildCost, buildActualSPS) = type switch
            {
                "Strawberry Patch" => (10u, 0.1),
                "Troll Berry Printer" => (100u, 1.0),
                "Pie Bakery" => (1000u, 8.0),
                "Strawberry Farm" => (5000u, 40.0),
                "Wavedash Factory" => (50000u, 250.0),
                "Ultra Golden Berry" => (1000000u, 1500.0),
                _ => throw new ArgumentException("Unknown Strawberry Clicker building: " + type)
            };
        }
    }
}
