/*
 * Builds a rectangular decal from a grid of 8-pixel tiles and removes it as soon as the player
 * leaves its room. Each tile is a looping sprite cut from one texture set. The constructor reads
 * the map data and splits the rectangle into cells. It gives each cell one of four animations,
 * plus a flip and rotation, chosen by whether the cell is an outer corner, outer edge, inner
 * corner, inner edge or fill, and by per-side flags. The entity is persistent, so Added records
 * its ID in the session's DoNotLoad set to stop a duplicate spawning. A transition out of the room
 * and the level ending each remove that entry and then remove the entity.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;

namespace Celeste.Mod.CrossoverCollab.Code.DecalAlt {
    [CustomEntity("CrossoverCollab/DecalAlt")]
    [Tracked(false)]
    public class DecalAlt : Entity {
        
        /// <summary>
        /// Grid dimensions in tiles, not pixels. They come from integer division of the map size by
        /// 8, so a 20-pixel-wide rectangle gives 2 columns and the leftover 4 pixels get no tile.
        /// </summary>
        private Vector2 size;
        /// <summary>
        /// Seconds per loop. Multiplied by totalLoops, it becomes the per-frame delay of the top,
        /// outercorner and innercorner animations.
        /// </summary>
        private float loopLength;
        /// <summary>
        /// Per-frame delay used only by the allinner fill animation.
        /// </summary>
        private float timePerFrame;
        private int totalLoops;
        /// <summary>
        /// Any value of 1 or more enables the border logic; any value below 1 makes every tile play
        /// the fill animation.
        /// </summary>
        private int mode;
        
        /// <summary>
        /// Identity of this placement, added to and removed from the session's DoNotLoad set.
        /// </summary>
        private EntityID id;
        /// <summary>
        /// Set in Added, so Level_End and OnOutThing both depend on Added having run first.
        /// </summary>
        private Level level;
        private TransitionListener listener;
        private LevelEndingHook levelEndingHook;
        public DecalAlt(EntityData data, Vector2 offset, EntityID Id)
            : base(data.Position + offset) {
            // Persistent keeps the entity through room transitions instead of unloading it with
            // the room; the listener and the DoNotLoad handling decide when it actually goes away.
            Tag = Tags.Persistent;
            size = new Vector2(data.Width / 8, data.Height / 8);
            // Defaults when the map omits a value: 1 loop, 0.6 seconds per loop, 0.1 seconds per
            // fill frame, mode 1.
            totalLoops = data.Int("tl", 1);
            loopLength = data.Float("tpl", 0.6f);
            timePerFrame = data.Float("tpf", 0.1f);
            mode = data.Int("mode", 1);
            listener = new TransitionListener();
            listener.OnOutBegin = OnOutThing;
            levelEndingHook = new LevelEndingHook(Level_End);
            Add(listener, levelEndingHook);
            
            id = Id;

            

            // Row i and column j visit every cell, and each cell gets its own Sprite, so a 5 by 4
            // grid adds 20 sprite components.
            for (int i = 0; i < size.Y; i++) {
                for (int j = 0; j < size.X; j++) {
                    // Every loop path is appended to this base path, so all four animations must
                    // exist as subtextures named decals/, then the outerTexture value, then the
                    // loop name.
                    Sprite image = new(GFX.Game, "decals/" + data.Attr("outerTexture"));
                    image.AddLoop("allinner", "allinner", timePerFrame);
                    // The delay is per frame: with the defaults, 0.6 times 1 makes each frame of
                    // these three loops last 0.6 seconds, while allinner advances every 0.1
                    // seconds.
                    image.AddLoop("top", "top", loopLength * totalLoops);
                    image.AddLoop("outercorner", "outercorner", loopLength * totalLoops);
                    image.AddLoop("innercorner", "innercorner", loopLength * totalLoops);
                    
                    
                    // True for cells within two of any side, that is rows 0, 1, Y-2, Y-1 and the
                    // same columns. In a 6 by 6 grid only (2,2), (2,3), (3,2) and (3,3) fail this
                    // test and fall to the fill branch at the end.
                    if ((i > 1 && j > 1 && i < size.Y - 2 && j < size.X - 2) == false) {
                        
                        
                        if (mode >= 1) {
                            
                            // Outer corners are tested first, so they take priority over the edge
                            // and inner-corner checks. The unflipped sprite is the top-left
                            // orientation, and the other three corners mirror it with FlipX and
                            // FlipY.
                            if (i == 0 && j == 0) {
                                

                                // A centred origin makes flips and rotations turn the tile about
                                // its own middle so it stays in its cell. It also means the tile's
                                // centre, not its top-left, sits at (j*8, i*8) from the entity
                                // position.
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                // Degrees are converted to radians; 0 leaves the tile upright.
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                
                                // When both flags are set, the horizontal one wins because it is
                                // tested first. Either flag replaces the corner art with the
                                // straight top piece.
                                if (data.Bool("leftCornersHorizontal", false) || data.Bool("topCornersHorizontal", false)) {
                                    image.Play("top");
                                } else if (data.Bool("leftCornersVertical", false) || data.Bool("topCornersVertical", false)) {
                                    // 270 degrees is 3π/2, about 4.71 radians, the same turn the
                                    // left edge gets under outerLeft.
                                    image.Rotation = 270f * (float) (Math.PI / 180.0);
                                    image.Play("top");
                                }
                                else {
                                    image.Play("outercorner");
                                }
                            }
                            else if (i == 0 && j == size.X - 1) {
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                // Mirrored horizontally for the top-right corner; its vertical
                                // variant turns 90 degrees, the turn outerRight uses.
                                image.FlipX = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                
                                if (data.Bool("rightCornersHorizontal", false) || data.Bool("topCornersHorizontal", false)) {
                                    image.Play("top");
                                } else if (data.Bool("rightCornersVertical", false) || data.Bool("topCornersVertical", false)) {
                                    image.Rotation = 90f * (float) (Math.PI / 180.0);
                                    image.Play("top");
                                }
                                else {
                                    image.Play("outercorner");
                                }
                            }
                            else if (i == size.Y - 1 && j == 0) {
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                // Combined with FlipY, the vertical variant of this corner turns
                                // 90 degrees rather than the 270 used at top-left.
                                image.FlipY = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                
                                if (data.Bool("leftCornersHorizontal", false) || data.Bool("bottomCornersHorizontal", false)) {
                                    image.Play("top");
                                } else if (data.Bool("leftCornersVertical", false) || data.Bool("bottomCornersVertical", false)) {
                                    image.Rotation = 90f * (float) (Math.PI / 180.0);
                                    image.Play("top");
                                }
                                else {
                                    image.Play("outercorner");
                                }
                            }
                            else if (i == size.Y - 1 && j == size.X - 1) {
                                
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                // Both flips apply here; the vertical variant goes back to 270
                                // degrees.
                                image.FlipY = true;
                                image.FlipX = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                
                                if (data.Bool("rightCornersHorizontal", false) || data.Bool("bottomCornersHorizontal", false)) {
                                    image.Play("top");
                                } else if (data.Bool("rightCornersVertical", false) || data.Bool("bottomCornersVertical", false)) {
                                    image.Rotation = 270f * (float) (Math.PI / 180.0);
                                    image.Play("top");
                                }
                                else {
                                    image.Play("outercorner");
                                }
                            }
                            else if (i == 1 && j == 1 && size.X > 3f && size.Y > 3f && data.Bool("inner", false)) {
                                
                                
                                // Inner corners sit one cell in from each outer corner. They need
                                // the inner flag and at least 4 cells in both directions; in a
                                // 3-wide grid, j=1 is also j=X-2, so the two corners would share a
                                // cell.
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                image.Play("innercorner");
                            }
                            else if (i == 1 && j == size.X - 2 && size.X > 3f && size.Y > 3f && data.Bool("inner", false)) {
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                image.FlipX = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                image.Play("innercorner");
                            }
                            else if (i == size.Y - 2 && j == 1 && size.X > 3f && size.Y > 3f && data.Bool("inner", false)) {
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                image.FlipY = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                image.Play("innercorner");
                            }
                            else if (i == size.Y - 2 && j == size.X - 2 && size.X > 3f && size.Y > 3f && data.Bool("inner", false)) {
                                
                                
                                image.JustifyOrigin(0.5f, 0.5f);
                                image.Position = new Vector2(j * 8f, i * 8f);
                                image.FlipY = true;
                                image.FlipX = true;
                                image.Rotation = 0f * (float) (Math.PI / 180.0);
                                image.Scale.X = 1f;
                                image.Scale.Y = 1f;
                                Add(image);
                                image.Play("innercorner");
                            }
                            else if ((i == size.Y - 2 || i == size.Y - 1 || i <= 1) && j < size.X - 1 && j != 0) {
                                
                                
                                // Reached for rows 0, 1, Y-2 and Y-1 outside the first and last
                                // columns, once corners and inner corners are ruled out. Branches
                                // are tried in order, so on a short grid where row 1 is also Y-2,
                                // the row-1 case wins.
                                if (i == 0 && data.Bool("outerTop", false)) {
                                    
                                    image.JustifyOrigin(0.5f, 0.5f);
                                    image.Position = new Vector2(j * 8f, i * 8f);
                                    image.Rotation = 0f * (float) (Math.PI / 180.0);
                                    image.Scale.X = 1f;
                                    image.Scale.Y = 1f;
                                    Add(image);
                                    image.Play("top");
                                }
                                else if (i == size.Y - 1 && data.Bool("outerBottom", false)) {
                                    
                                    image.JustifyOrigin(0.5f, 0.5f);
                                    image.Position = new Vector2(j * 8f, i * 8f);
                                    // 180 degrees turns the top piece upside down for the bottom
                                    // edge.
                                    image.Rotation = 180f * (float) (Math.PI / 180.0);
                                    image.Scale.X = 1f;
                                    image.Scale.Y = 1f;
                                    Add(image);
                                    image.Play("top");
                                }
                                else if (i == 1 && j > 1 && size.Y > 3f && data.Bool("inner", false)) {
                                    
                                    
                                    // Inner top edge. Requiring j > 1 keeps column 1, the
                                    // inner-corner cell, out of this case, and this piece uses
                                    // FlipY instead of a rotation.
                                    image.JustifyOrigin(0.5f, 0.5f);
                                    image.Position = new Vector2(j * 8f, i * 8f);
                                    image.FlipY = true;
                                    image.Rotation = 0f * (float) (Math.PI / 180.0);
                                    image.Scale.X = 1f;
                                    image.Scale.Y = 1f;
                                    Add(image);
                                    image.Play("top");
                                }
                                else if (i == size.Y - 2 && j > 1 && size.Y > 3f && data.Bool("inner", false)) {
                                    
                                    
                                    // FlipY together with 180 degrees amounts to a horizontal
                                    // mirror of the top piece.
                                    image.JustifyOrigin(0.5f, 0.5f);
                                    image.Position = new Vector2(j * 8f, i * 8f);
                                    image.FlipY = true;
                                    image.Rotation = 180f * (float) (Math.PI / 180.0);
                                    image.Scale.X = 1f;
                                    image.Scale.Y = 1f;
                                    Add(image);
                                    image.Play("top");
                                }
                                else {
                                    
                                    // Band cells whose flag is off, such as row 0 with outerTop
                                    // unset, fall back to the fill animation so the rectangle has
                                    // no holes.
                                    image.JustifyOrigin(0.5f, 0.5f);
                                    image.Position = new Vector2(j * 8f, i * 8f);
                                    image.FlipY = false;
                                    image.FlipX = false;
                                    image.Rotation = 0f * (float) (Math.PI / 180.0);
                                    image.Scale.X = 1f;
                                    image.Scale.Y = 1f;
                                    Add(image);
                                    image.Play("allinner");
                                }
                            } else {
                                
                                // Reached by the remaining band cells: columns 0, 1, X-2 and X-1
                                // in the middle rows, plus columns 0 and X-1 in rows 1 and Y-2.
                                if (i <= size.Y - 1 && (j <= 1 || (j == size.X - 2) || j == size.X - 1) == true) {
                                    if (j == 0 && data.Bool("outerLeft", false)) {
                                        
                                        // Outer left edge: the top piece turned 270 degrees.
                                        image.JustifyOrigin(0.5f, 0.5f);
                                        image.Position = new Vector2(j * 8f, i * 8f);
                                        image.Rotation = 270f * (float) (Math.PI / 180.0);
                                        image.Scale.X = 1f;
                                        image.Scale.Y = 1f;
                                        Add(image);
                                        image.Play("top");
                                    }
                                    else if (j == size.X - 1 && data.Bool("outerRight", false)) {
                                        
                                        image.JustifyOrigin(0.5f, 0.5f);
                                        image.Position = new Vector2(j * 8f, i * 8f);
                                        image.Rotation = 90f * (float) (Math.PI / 180.0);
                                        image.Scale.X = 1f;
                                        image.Scale.Y = 1f;
                                        Add(image);
                                        image.Play("top");
                                    }
                                    else if (j == 1 && size.X > 3f && data.Bool("inner", false)) {
                                        
                                        // The inner left edge turns 90 degrees, 180 away from the
                                        // outer left edge, so the piece faces the other way.
                                        // Unlike the inner rows, this check does not require
                                        // size.Y > 3.
                                        image.JustifyOrigin(0.5f, 0.5f);
                                        image.Position = new Vector2(j * 8f, i * 8f);
                                        
                                        image.Rotation = 90f * (float) (Math.PI / 180.0);
                                        
                                        image.Scale.X = 1f;
                                        image.Scale.Y = 1f;
                                        Add(image);
                                        image.Play("top");
                                    }
                                    else if (j == size.X - 2 && size.X > 3f && data.Bool("inner", false)) {
                                        
                                        // Inner right edge: 270 degrees, the opposite of the outer
                                        // right edge's 90.
                                        image.JustifyOrigin(0.5f, 0.5f);
                                        image.Position = new Vector2(j * 8f, i * 8f);
                                        
                                        image.Rotation = 270f * (float) (Math.PI / 180.0);
                                        
                                        image.Scale.X = 1f;
                                        image.Scale.Y = 1f;
                                        Add(image);
                                        image.Play("top");
                                    }
                                    else {
                                        
                                        image.JustifyOrigin(0.5f, 0.5f);
                                        image.Position = new Vector2(j * 8f, i * 8f);
                                        image.FlipY = false;
                                        image.FlipX = false;
                                        image.Rotation = 0f * (float) (Math.PI / 180.0);
                                        image.Scale.X = 1f;
                                        image.Scale.Y = 1f;
                                        Add(image);
                                        image.Play("allinner");
                                    }
                                }
                            }
                        } else {
                            
                            // Mode below 1: every band cell plays the fill animation, so the decal
                            // has no border art.
                            image.JustifyOrigin(0.5f, 0.5f);
                            image.Position = new Vector2(j * 8f, i * 8f);
                            image.FlipY = false;
                            image.FlipX = false;
                            image.Rotation = 0f * (float) (Math.PI / 180.0);
                            image.Scale.X = 1f;
                            image.Scale.Y = 1f;
                            Add(image);
                            image.Play("allinner");                            
                        }
                    }
                    else {
                       
                        // Cells at least two away from every side always show the fill animation,
                        // whatever the flags.
                        image.JustifyOrigin(0.5f, 0.5f);
                        image.Position = new Vector2(j * 8f, i * 8f);
                        image.FlipY = false;
                        image.FlipX = false;
                        image.Rotation = 0f * (float) (Math.PI / 180.0);
                        image.Scale.X = 1f;
                        image.Scale.Y = 1f;
                        Add(image);
                        image.Play("allinner");     
                    }
                }
            }
        }
        
        /// <summary>
        /// Called through LevelEndingHook when the level ends. It does the same cleanup as
        /// OnOutThing: clearing the ID from DoNotLoad so the room can spawn the decal again, then
        /// removing the entity.
        /// </summary>
        private void Level_End() {
            level.Session.DoNotLoad.Remove(id);
            level.Remove(this);
        }
        
        /// <summary>
        /// Only the base update runs, which updates the components, so the sprites keep advancing
        /// their animations.
        /// </summary>
        public override void Update() {
            base.Update();
        }
        
        /// <summary>
        /// Must be added to a Level. The as-cast yields null for any other scene, and the DoNotLoad
        /// access would then throw.
        /// </summary>
        public override void Added(Scene scene) {
            base.Added(scene);
            level = scene as Level;
            // While this persistent copy exists its ID stays in DoNotLoad, so loading the room
            // again does not create a second decal.
            level.Session.DoNotLoad.Add(id);
        }
        
        /// <summary>
        /// Runs when a transition out of the room begins. Without it, the Persistent tag would
        /// carry the decal into the next room; removing the ID first lets the decal spawn fresh on
        /// the next visit.
        /// </summary>
        private void OnOutThing() {
            level.Session.DoNotLoad.Remove(id);
            level.Remove(this);
        }
    }
}
