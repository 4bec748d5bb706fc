namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    // A caught fish kind in PointSaveData.fishes: how many are held (Value) and what they sell for (Price).
    public class Fish {
        public string Name;
        public int Value;
        public int Price;

        public Fish() { }

        /// <summary>
        /// Price is left at 0 here. AddFish sets it with an object initializer.
        /// </summary>
        public Fish(string name, int value)
        {
            Name = name;
            Value = value;
        }
    }
}
