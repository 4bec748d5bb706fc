// Stand-in for Monocle's Coroutine (Celeste's engine): runs an IEnumerator a step per frame; a yielded float (or int)
// waits that many seconds, a yielded IEnumerator runs nested until it ends, null waits one frame.
using System.Collections;
using System.Collections.Generic;

namespace Monocle;

public partial class Coroutine : Component
{
    public bool RemoveOnComplete = true;
    private readonly Stack<IEnumerator> enumerators = new();
    private float waitTimer;
    private bool ended;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
    {
        enumerators.Push(functionCall);
        RemoveOnComplete = removeOnComplete;
    }

    public Coroutine(bool removeOnComplete = true) : base(false, false)
    {
        RemoveOnComplete = removeOnComplete;
    }

    public override void Update()
    {
        ended = false;
        if (waitTimer > 0f)
        {
            // This always counts down by Engine.DeltaTime; Monocle's Coroutine counts down by
            // Engine.RawDeltaTime when its UseRawDeltaTime is set, a field this stub lacks.
            waitTimer -= Engine.DeltaTime;
            return;
        }
        // On an empty stack this stub finishes the coroutine, while Monocle's Coroutine does
        // nothing.
        if (enumerators.Count == 0)
        {
            Finish();
            return;
        }
        IEnumerator now = enumerators.Peek();
        if (now.MoveNext() && !ended)
        {
            switch (now.Current)
            {
                case int seconds: waitTimer = seconds; break;
                case float seconds: waitTimer = seconds; break;
                case IEnumerator nested: enumerators.Push(nested); break;
            }
        }
        else if (!ended)
        {
            enumerators.Pop();
            if (enumerators.Count == 0) Finish();
        }
    }

    private void Finish()
    {
        Active = false;
        if (RemoveOnComplete) RemoveSelf();
    }

    public void Cancel()
    {
        Active = false;
        waitTimer = 0f;
        enumerators.Clear();
        ended = true;
    }

    public void Replace(IEnumerator functionCall)
    {
        Active = true;
        waitTimer = 0f;
        enumerators.Clear();
        enumerators.Push(functionCall);
        ended = true;
    }
}
