using System.Collections.Generic;

namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    // A Strawberry Clicker upgrade: its cost (Value) and modifiers such as "clickPower * 2".
    public class StrawberryClickerUpgrade {
        public string Name;
        public List<string> Modifiers = new List<string>();
        public double Value;

        /// <summary>
        /// Leaves Modifiers as an empty list and Value at 0.
        /// </summary>
        public StrawberryClickerUpgrade() { }

        // PointSaveData.AvailableUpgrades also passes an id (such as "upgrade_doubleclick"), a description and two zeros: nothing reads them.
        public StrawberryClickerUpgrade(string name, string id, string description, List<string> modifiers, double value, int a, int b)
        {
            Name = name;
            // The caller's list is kept by reference, so later changes to it show up here. Passing
            // null replaces the empty default.
            Modifiers = modifiers;
            Value = value;
        }
    }
}
