// Stand-in for Celeste's CutsceneEntity and CutsceneNode: a cutscene starts (OnBegin) when added to the level, can be
// skipped from the pause menu (then it ends as skipped) and ends once with OnEnd; nodes are named points in the map.
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public abstract partial class CutsceneEntity : Entity
{
    public bool WasSkipped;
    public bool RestoreTime;
    private float timeRateAtStart = 1f;
    public bool Running { get; private set; }
    public Level Level;

    public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false, bool restoreTime = false) => RestoreTime = restoreTime;

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Level = scene as Level;
        Running = true;
        timeRateAtStart = Engine.TimeRate;
        Level?.StartCutscene(SkipCutscene);
        OnBegin(Level);
    }

    private void SkipCutscene(Level level)
    {
        WasSkipped = true;
        EndCutscene(level);
    }

    /// <summary>Ends the cutscene (once): OnEnd, the level leaves cutscene mode, the time rate goes back to the one at the
    /// start when RestoreTime, and the entity goes unless told to stay.</summary>
    public void EndCutscene(Level level, bool removeSelf = true)
    {
        if (!Running) return;
        Running = false;
        OnEnd(level);
        level?.EndCutscene();
        if (RestoreTime) Engine.TimeRate = timeRateAtStart;
        if (removeSelf) RemoveSelf();
    }

    public abstract void OnBegin(Level level);
    public abstract void OnEnd(Level level);
}

[Tracked]
public partial class CutsceneNode : Entity
{
    public readonly string Name;

    public CutsceneNode(EntityData data, Vector2 offset) : base(data.Position + offset) => Name = data.Attr("nodeName");

    /// <summary>The node of the current scene with that name.</summary>
    public static CutsceneNode Find(string name) =>
        Engine.Scene?.Tracker.GetEntities<CutsceneNode>().Cast<CutsceneNode>().FirstOrDefault(node => node.Name == name);
}
