using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Code.PointsStuff
{
    // Draws a saved FurnitureItem in its lobby level and follows the save data: moved, shown/hidden, removed.
    public class Furniture : Entity {
        public string Name;
        public string Level;

        public Furniture(string texture, Vector2 position, Vector2 scale, int depth, string name, string level) : base(position)
        {
            Name = name;
            Level = level;
            Depth = depth;
            Add(new Image(GFX.Game[texture]) { Scale = scale });
        }

        /// <summary>
        /// The item is looked up by Name every frame, so names must be unique. If the item is gone
        /// or is saved for another level, this entity removes itself.
        /// </summary>
        public override void Update()
        {
            base.Update();
            FurnitureItem item = PointsModule.SaveData.Furniture.FirstOrDefault(f => f.Name == Name);
            if (item == null || item.Level != Level)
            {
                RemoveSelf();
                return;
            }
            Position = new Vector2(item.Xpos, item.Ypos);
            Visible = item.Visible;
        }

        // PointsModule.SpawnedFurniture holds the pieces shown now: forget this one so it is spawned again when needed.
        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            PointsModule.Instance.SpawnedFurniture.RemoveWhere(f => f.Name == Name);
        }

        /// <summary>
        /// Does the same cleanup as Removed, for when the whole scene ends.
        /// </summary>
        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            PointsModule.Instance.SpawnedFurniture.RemoveWhere(f => f.Name == Name);
        }
    }
}
