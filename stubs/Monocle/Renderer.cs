// Stand-in for Monocle's Renderer (Celeste's engine): something a scene updates and renders after its entities
// (Celeste's screen wipes are renderers).
namespace Monocle;

public abstract partial class Renderer
{
    public bool Visible = true;

    public virtual void Update(Scene scene) { }
    public virtual void BeforeRender(Scene scene) { }
    public virtual void Render(Scene scene) { }
    public virtual void AfterRender(Scene scene) { }
}
