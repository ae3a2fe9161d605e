// Stands in for Unity: UnityEngine.Events (UnityEvent and UnityAction), runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

// Instantiate gives every field of this type a fresh, empty event: listeners added by code are not copied.
public abstract class UnityEventBase
{
    readonly List<Delegate> calls = new List<Delegate>();

    protected void Add(Delegate call) => calls.Add(call);

    // Listeners run in the order added, over a snapshot: adding during Invoke affects the next one.
    protected Delegate[] Calls() => calls.ToArray();
}

public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => Add(call);

    public void Invoke()
    {
        foreach (Delegate call in Calls())
        {
            ((UnityAction)call)();
        }
    }
}

public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => Add(call);

    public void Invoke(T0 arg0)
    {
        foreach (Delegate call in Calls())
        {
            ((UnityAction<T0>)call)(arg0);
        }
    }
}
