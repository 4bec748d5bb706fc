using MonoMod.RuntimeDetour;
using System;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab
{
    public static class YumeNikkiHooks
    {
        /// <summary>
        /// The session SID must match this string exactly for the bike movement to apply.
        /// </summary>
        private const string YUMENIKKI_SID = "CrossoverCollab/2-Extras/JustADream";

        // Hook for Player.SwimUpdate to enable bike movement in JustADream
        private static int OnSwimUpdate(On.Celeste.Player.orig_SwimUpdate orig, Player self)
        {
            // Check if we're in the JustADream level and TAS mode is enabled
            if (YUMENIKKI_SID.Equals(self.SceneAs<Level>().Session.Area.SID) && CrossoverCollabModule.Settings.TASMode)
            {
                // Simple bike physics for TAS mode
                if (!self.SwimCheck())
                {
                    // Returning 0 leaves the swim state once no water is detected.
                    return 0;
                }
                
                if (self.CanUnDuck)
                {
                    self.Ducking = false;
                }
                
                Vector2 feather = Input.Feather.Value;
                float speed = (self.SceneAs<Level>().Session.GetFlag("hasBike") ? 100f : 60f);
                // Direction is normalized, so a diagonal moves at the same speed as a straight
                // input. With no input, SafeNormalize gives zero and the player stops instead of
                // drifting.
                self.Speed = feather.SafeNormalize() * speed;
                
                // Returning StSwim keeps the player in this state for the next frame.
                return Player.StSwim;
            }
            
            // Fall back to original behavior
            return orig(self);
        }

        public static void Hook()
        {
            On.Celeste.Player.SwimUpdate += OnSwimUpdate;
        }

        public static void Unhook()
        {
            On.Celeste.Player.SwimUpdate -= OnSwimUpdate;
        }
    }
}
