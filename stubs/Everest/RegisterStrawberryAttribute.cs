// Stand-in for Everest's RegisterStrawberry attribute: marks a custom strawberry, whether it counts in the level's
// berry total (tracked) and whether it stops other berries being collected while it follows the player.
using System;

namespace Celeste.Mod;

[AttributeUsage(AttributeTargets.Class)]
public partial class RegisterStrawberryAttribute(bool tracked, bool blocksCollection) : Attribute
{
    public bool Tracked { get; } = tracked;
    public bool BlocksCollection { get; } = blocksCollection;
}
