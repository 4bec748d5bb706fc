/*
 * Copies a map entity's attributes into public fields and does nothing else on its own; being
 * tracked, it can be found in the level through the scene's tracker, where its fields can be read.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab
{
    // Adds a pause-menu button that sends the player to a room (read by CrossoverCollabModule.OnCreatePauseMenuButtons).
    [CustomEntity("CrossoverCollab/ReturnToRoomController")]
    [Tracked]
    public class ReturnToRoomController : Entity
    {
        public string preventionFlag, dialogID, flagsToUnset, sound, roomName;
        public int menuIndex;
        public bool loseFollowers;
        public Player.IntroTypes introType;
        public float closestSpawnX, closestSpawnY;

        public ReturnToRoomController(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            preventionFlag = data.Attr("preventionFlag");
            menuIndex = data.Int("menuIndex");
            dialogID = data.Attr("dialogID");
            flagsToUnset = data.Attr("flagsToUnset");
            sound = data.Attr("sound");
            loseFollowers = data.Bool("loseFollowers");
            roomName = data.Attr("roomName");
            // A missing introType attribute gives "Transition"; a value that names no
            // Player.IntroTypes member makes Enum.Parse throw, so the entity is never built.
            introType = Enum.Parse<Player.IntroTypes>(data.Attr("introType", "Transition"));
            closestSpawnX = data.Float("closestSpawnX");
            closestSpawnY = data.Float("closestSpawnY");
        }
    }
}
