using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A running part of the game. Unity's OnEnable and OnDisable run OnEnable2 and OnDisable2, and a
/// running State gets the notifications that ControlNode sends.
/// </summary>
public class State : MonoBehaviour
{
    internal static readonly List<State> Running = new List<State>();
    private static readonly List<ScriptWatch> watches = new List<ScriptWatch>();
    private bool initialized;
    private bool finished;

    public virtual void FrameUpdate()
    {
    }

    public virtual void OnEnable2()
    {
    }

    public virtual void OnDisable2()
    {
    }

    public virtual void OnEvent(object notification, ref bool handled)
    {
    }

    public virtual void HandleCommand(object command)
    {
    }

    /// <summary>
    /// Marks the State finished: it has produced its result.
    /// </summary>
    public virtual void OnResultReady()
    {
        finished = true;
    }

    public static T GetState<T>() where T : State
    {
        foreach (State state in Running)
        {
            T found = state as T;
            if (found != null)
                return found;
        }
        return null;
    }

    public bool IsActive()
    {
        return Running.Contains(this);
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    public bool IsFinished()
    {
        return finished;
    }

    public void Start()
    {
        initialized = true;
        finished = false;
    }

    /// <summary>
    /// Scripts of type T that are enabled now go into the list without add. Later, while this State
    /// runs, one that becomes enabled is added and handed to add, and one that becomes disabled is
    /// removed and handed to remove.
    /// </summary>
    public void RegisterEnabledScriptList<T>(List<T> list, Action<T> add, Action<T> remove) where T : MonoBehaviour
    {
        foreach (T script in FindObjectsOfType(typeof(T)))
        {
            if (script.enabled && !list.Contains(script))
                list.Add(script);
        }
        watches.Add(new ScriptWatch
        {
            Owner = this,
            Type = typeof(T),
            Enabled = delegate(MonoBehaviour script) { list.Add((T)script); add((T)script); },
            Disabled = delegate(MonoBehaviour script) { list.Remove((T)script); remove((T)script); }
        });
    }

    /// <summary>
    /// Called by a watched script when Unity enables or disables it.
    /// </summary>
    internal static void OnScriptEnabled(MonoBehaviour script, bool isEnabled)
    {
        foreach (ScriptWatch watch in watches.ToArray())
        {
            if (watch.Type.IsInstanceOfType(script))
                (isEnabled ? watch.Enabled : watch.Disabled)(script);
        }
    }

    private void OnEnable()
    {
        Running.Add(this);
        OnEnable2();
    }

    private void OnDisable()
    {
        Running.Remove(this);
        watches.RemoveAll(watch => watch.Owner == this);
        OnDisable2();
    }

    private class ScriptWatch
    {
        public State Owner;
        public Type Type;
        public Action<MonoBehaviour> Enabled;
        public Action<MonoBehaviour> Disabled;
    }
}

public static class ControlNode
{
    /// <summary>
    /// Hands the notification to the running States' OnEvent. Unless broadcast is set, the first
    /// State that marks it handled ends the round.
    /// </summary>
    public static void SendNotification(object notification, bool broadcast)
    {
        bool handled = false;
        foreach (State state in State.Running.ToArray())
        {
            state.OnEvent(notification, ref handled);
            if (handled && !broadcast)
                break;
        }
    }
}
