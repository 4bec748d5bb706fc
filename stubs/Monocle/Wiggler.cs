// Stand-in for Monocle's Wiggler (Celeste's engine): a component calling back each frame with a decaying sine.
using System;

namespace Monocle;

public partial class Wiggler : Component
{
    public float Value { get; private set; }
    private readonly float sineAdd;
    private readonly float increment;
    private readonly Action<float> onChange;
    private float counter;
    private float sineCounter;
    private bool removeSelfOnFinish;
    private bool visibleOnly;

    private Wiggler() : base(false, false) { }

    private Wiggler(float duration, float frequency, Action<float> onChange) : this()
    {
        sineAdd = MathF.PI * 2f * frequency;
        increment = 1f / duration;
        this.onChange = onChange;
    }

    public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false, bool visibleOnly = false)
    {
        Wiggler wiggler = new Wiggler(duration, frequency, onChange) { removeSelfOnFinish = removeSelfOnFinish, visibleOnly = visibleOnly };
        if (start) wiggler.Start();
        return wiggler;
    }

    public void Start()
    {
        counter = 1f;
        sineCounter = 0f;
        Value = 1f;
        onChange?.Invoke(Value);
        Active = true;
    }

    public void Stop() => Active = false;

    public override void Update()
    {
        if (visibleOnly && Entity != null && !Entity.Visible) return;
        float dt = Engine.DeltaTime;
        sineCounter += sineAdd * dt;
        counter -= increment * dt;
        if (counter <= 0f)
        {
            counter = 0f;
            Active = false;
            if (removeSelfOnFinish) RemoveSelf();
        }
        Value = MathF.Cos(sineCounter) * counter;
        onChange?.Invoke(Value);
    }
}
