/*
 * Base class for a unit of work that ActivityList<T> runs against a target of type T on one lane.
 * On the first visit the list calls Initialise and then OnStart. After that it checks
 * IsUpdateRequired on each pass and calls OnUpdate when the check returns true. When OnUpdate
 * returns true, the list calls OnEnd and removes the activity.
 */
using System.Collections.Generic;

public abstract class Activity<T>
{
    #region Fields


    private Dictionary<string, GenericValueWrapper> parameters = new Dictionary<string, GenericValueWrapper>();
    private bool isBlocking;
    private float interval;
    private float startDelay;
    private bool hasFinished;
    private bool enabled = true;
    private int lane;

    private float nextInterval;
    private bool started;


    #endregion


    /// <summary>
    /// Subclasses report whether the activity blocks its lane, the seconds between updates and the
    /// start delay; Initialise writes these outputs directly into the fields.
    /// </summary>
    public abstract void OnInitialisation(out bool blocking, out float delay, out float startDelay);

    private void SetInterval(float delay)
    {
        interval = delay;
    }

    private void SetBlocking(bool blocking)
    {
        isBlocking = blocking;
    }

    public void SetLane(int laneID)
    {
        lane = laneID;
    }


    #region Properties


    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    public bool HasFinished
    {
        get { return hasFinished; }
        set { hasFinished = value; }
    }

    public bool IsBlocking
    {
        get { return isBlocking; }
    }

    public int Lane
    {
        get { return lane; }
    }

    /// <summary>
    /// nextInterval starts at 0, so the first call at or after the start time returns true; with a
    /// start of 10.1 and an interval of 0.5, a call at 10.1 returns true and moves nextInterval to
    /// 10.6, and calls before 10.6 return false.
    /// </summary>
    public bool IsUpdateRequired(float time)
    {
        if (time < startDelay)
        {
            return false;
        }

        if (time >= nextInterval)
        {
            nextInterval = time + interval;
            return true;
        }
        else
        {
            return false;
        }
    }


    public bool HasStarted
    {
        get { return started; }
    }


    #endregion


    public void Initialise(float startTime)
    {
        // Runs once: a started or finished activity keeps its existing timing.
        if (started || hasFinished)
        {
            return;
        }

        OnInitialisation(out isBlocking, out interval, out startDelay);
        // Turns the relative delay into an absolute time, so a startTime of 10 plus a delay of 0.1
        // gives 10.1.
        startDelay = startTime + startDelay;

        started = true;
    }


    #region Parameters


    public void PassParameter<X>(string name, X param)
    {
        if (parameters.ContainsKey(name))
        {
            parameters[name] = new GenericValueWrapper<X>(param);
        }
        else
        {
            parameters.Add(name, new GenericValueWrapper<X>(param));
        }
    }

    public X GetParameter<X>(string name)
    {
        if (parameters.ContainsKey(name))
        {
            // The type argument must match the one used in PassParameter, or the cast throws; a
            // name that was never passed yields default(X).
            return ((GenericValueWrapper<X>)parameters[name]).Value;
        }
        else
        {
            return default(X);
        }
    }


    #endregion


    #region ActivityCallBacks


    public virtual void OnStart(ActivityList<T> list, T activityTarget, float time, float deltaTime)
    {
    }

    public virtual void OnEnd(ActivityList<T> list, T activityTarget, float time, float deltaTime)
    {
    }

    /// <summary>
    /// Occurs if this activity is destined to be removed (either by Remove or Clear).
    /// Use for any cleanup.
    /// </summary>
    public virtual void OnRemove(ActivityList<T> list, T activityTarget)
    {
    }


    #endregion


    #region Interface


    /// <summary>
    /// Return true when the activity is done; the list then calls OnEnd, marks it finished and
    /// removes it.
    /// </summary>
    public abstract bool OnUpdate(ActivityList<T> list, T activityTarget, float time, float deltaTime);


    #endregion
}
