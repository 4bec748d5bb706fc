// Stand-in for Monocle's StateMachine (Celeste's engine): numbered states, each with update/coroutine/begin/end
// callbacks; the update callback returns the next state.
using System;
using System.Collections;

namespace Monocle;

public partial class StateMachine : Component
{
    public int state = -1; // public: the mod sets it in an object initializer to force the first State change
    public bool Locked;
    public int PreviousState { get; private set; } = -1;
    private readonly Action[] begins;
    private readonly Func<int>[] updates;
    private readonly Action[] ends;
    private readonly Func<IEnumerator>[] coroutines;
    private readonly Coroutine currentCoroutine = new Coroutine(false);

    public StateMachine(int maxStates = 10) : base(true, false)
    {
        begins = new Action[maxStates];
        updates = new Func<int>[maxStates];
        ends = new Action[maxStates];
        coroutines = new Func<IEnumerator>[maxStates];
    }

    private bool Valid(int index) => index >= 0 && index < updates.Length;

    public int State
    {
        get => state;
        set
        {
            if (Locked || state == value) return;
            ForceState(value);
        }
    }

    private void ForceState(int value)
    {
        PreviousState = state;
        state = value;
        if (Valid(PreviousState)) ends[PreviousState]?.Invoke();
        if (Valid(state)) begins[state]?.Invoke();
        if (Valid(state) && coroutines[state] != null) currentCoroutine.Replace(coroutines[state]());
        else currentCoroutine.Cancel();
    }

    public void SetCallbacks(int state, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null)
    {
        updates[state] = onUpdate;
        coroutines[state] = coroutine;
        begins[state] = begin;
        ends[state] = end;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        if (entity.Scene != null && state == -1) State = 0;
    }

    public override void EntityAdded(Scene scene)
    {
        base.EntityAdded(scene);
        if (state == -1) State = 0;
    }

    public override void Update()
    {
        if (Valid(state) && updates[state] != null) State = updates[state]();
        if (currentCoroutine.Active) currentCoroutine.Update();
    }
}
