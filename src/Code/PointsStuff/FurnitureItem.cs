namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    // A piece of furniture saved in PointSaveData.Furniture; the lobby shows it as a Furniture entity.
    public class FurnitureItem {
        public string Name;
        public string Texture;
        /// <summary>
        /// Entity position and image scale used when the Furniture entity is spawned.
        /// </summary>
        public float Xpos, Ypos, Xscale, Yscale;
        public int Depth;
        public string Level;
        /// <summary>
        /// ShowHide toggles this, and Furniture.Update copies it to the entity each frame.
        /// </summary>
        public bool Visible = true;

        public FurnitureItem() { }

        public FurnitureItem(string name, string texture, float Xpos, float Ypos, float Xscale, float Yscale, int depth, string level)
        {
            Name = name;
            Texture = texture;
            this.Xpos = Xpos;
            this.Ypos = Ypos;
            this.Xscale = Xscale;
            this.Yscale = Yscale;
            Depth = depth;
            Level = level;
        }
    }
}
