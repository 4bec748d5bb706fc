// Stand-in for Celeste's LevelLoader: the scene that makes the Level of a session, then (when it begins) loads the
// session's room into it and switches Engine.Scene to the level.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public partial class LevelLoader : Scene
{
    public Level Level { get; private set; }
    public Session Session { get; private set; }

    public LevelLoader(Session session, Vector2? startPosition = null) =>
        On.Celeste.LevelLoader.ctor_Hooks.Chain((self, s, at) => self.Create(s, at))(this, session, startPosition);

    private void Create(Session session, Vector2? startPosition)
    {
        Session = session;
        if (startPosition != null) session.RespawnPoint = startPosition;
        SaveData.Instance.CurrentSession = session;
        Level = new Level { Session = session };
    }

    public override void Begin()
    {
        base.Begin();
        Level.LoadLevel(Player.IntroTypes.Respawn, true);
        Engine.Scene = Level;
    }
}
