/*
 * Holds the activities acting on one target and runs them against time from an ITimeProvider,
 * grouped into numbered lanes that can be switched off. UpdateActivities is the per-frame driver:
 * it starts, updates and ends activities, and it raises OnActivityEnd for each one that finishes.
 * Add places activities, with optional rules that keep one activity of each runtime type per lane.
 * Every removal path calls OnRemove and leaves the activity disabled and finished. Positional
 * IList members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivityList<T> : IList<Activity<T>>, IEnumerable
{
    #region Fields


    public enum AddActivityRules
    {
        None,
        UniqueDontOverwrite,
        UniqueAndOverwrite,
    }

    /// <summary>
    /// Set in the constructor to at least one; lanes are numbered from 0 to maximumLanes - 1.
    /// </summary>
    private readonly int maximumLanes = 1;

    private List<Activity<T>> activities = new List<Activity<T>>();

    private T activityObject;
    /// <summary>
    /// Both scratch lists are static, so they are shared by every ActivityList with the same T.
    /// </summary>
    private static List<Activity<T>> activitiesToRemove = new List<Activity<T>>(32);
    private static List<Activity<T>> addList = new List<Activity<T>>(16);
    /// <summary>
    /// Indexed by lane and all false at construction, so every lane starts enabled.
    /// </summary>
    private bool[] disabledLanes;
    private ITimeProvider timeProvider;


    #endregion


    #region Constructors


    public ActivityList(T activityTarget, ITimeProvider time, int lanes)
    {
        activityObject = activityTarget;
        timeProvider = time;
        // A lanes value of zero or less still yields one lane.
        maximumLanes = Mathf.Max(1, lanes);
        disabledLanes = new bool[maximumLanes];
    }


    #endregion


    #region Delegates


    public delegate void OnActivityEndDelegate(Activity<T> activity);


    #endregion


    #region Events


    public event OnActivityEndDelegate OnActivityEnd;


    #endregion


    #region Interface methods


    IEnumerator<Activity<T>> IEnumerable<Activity<T>>.GetEnumerator()
    {
        return activities.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return activities.GetEnumerator();
    }


    #endregion


    #region Properties


    public int Lanes
    {
        get { return maximumLanes; }
    }


    #endregion


    #region Activities


    /// <summary>
    /// Lanes run in ascending order, and activities within a lane run in list order, so list
    /// position sets priority. Activities are read by index and Count is re-read on each step, so
    /// callbacks that add or remove activities don't raise the exception a foreach enumerator
    /// would.
    /// </summary>
    public void UpdateActivities()
    {
        // Main activity update method.
        if (activities.Count > 0)
        {
            float time = timeProvider.GetTime();
            float deltaTime = timeProvider.GetDeltaTime();

            activitiesToRemove.Clear();

            for (int i = 0; i < maximumLanes; i++)
            {
                if (disabledLanes[i])
                    continue;

                for (int j = 0; j < activities.Count; j++)
                {
                    Activity<T> item = activities[j];

                    if (item.Enabled && item.Lane == i)
                    {
                        // Initialise activity if required
                        if (!item.HasStarted)
                        {
                            // On the first visit, Initialise pins the start time to now, and
                            // OnStart runs before the first update check.
                            item.Initialise(time);
                            item.OnStart(this, activityObject, time, deltaTime);
                        }

                        if (item.IsUpdateRequired(time))
                        {
                            if (item.OnUpdate(this, activityObject, time, deltaTime))
                            {
                                // Activity has finished, perform ending and flag for removal from list
                                item.OnEnd(this, activityObject, time, deltaTime);
                                item.HasFinished = true;
                                // Removal is deferred so indices stay valid during the pass; the
                                // event fires after OnEnd runs and HasFinished is set.
                                activitiesToRemove.Add(item);

                                if (OnActivityEnd != null)
                                {
                                    OnActivityEnd(item);
                                }
                            }
                        }

                        // A blocking activity stops the scan of its lane whether or not it updated
                        // or finished this pass, so later activities in that lane wait until it is
                        // gone.
                        if (item.IsBlocking)
                        {
                            break;
                        }
                    }
                }

                // Remove all activities that are marked for removal.
                for (int j = 0; j < activitiesToRemove.Count; j++)
                {
                    // Runs after each lane; the removal list is not cleared between lanes, so
                    // items already removed are looked up again and Remove returns false for them.
                    activities.Remove(activitiesToRemove[j]);
                }
            }
        }
    }

    public void SetLaneState(int lane, bool enabled)
    {
        // Lanes outside the range are ignored.
        if (lane >= 0 && lane < maximumLanes)
        {
            disabledLanes[lane] = !enabled;
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt doesn't shift unvisited items, and "is X" also matches
    /// subclasses of X. Each removed activity gets OnRemove and is disabled, so the update loop
    /// would skip it if it were added again.
    /// </summary>
    public void RemoveAllActivitiesOfType<X>(int lane = -1) where X : Activity<T>
    {
        // Remove all activities that are of a certain type
        for (int i = activities.Count - 1; i >= 0; i--)
        {
            Activity<T> item = activities[i];

            if (item is X)
            {
                if (lane == -1 || item.Lane == lane)
                {
                    item.OnRemove(this, activityObject);
                    item.Enabled = false;
                    item.HasFinished = true;
                    activities.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Clears a number of activities from the list. -1 indicates all activities.
    /// </summary>
    public void ClearLane(int lane = -1)
    {
        // Walks backwards for the same reason as RemoveAllActivitiesOfType and applies the same
        // OnRemove and disable steps.
        for (int i = activities.Count - 1; i >= 0; i--)
        {
            Activity<T> item = activities[i];
            if (lane == -1 || item.Lane == lane)
            {
                item.OnRemove(this, activityObject);
                item.Enabled = false;
                item.HasFinished = true;
                activities.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Returns a new list on each call and includes disabled activities in the lane.
    /// </summary>
    public List<Activity<T>> GetActivitiesInLane(int lane)
    {
        List<Activity<T>> laneActivities = new List<Activity<T>>(8);
        for (int i = 0; i < activities.Count; i++)
        {
            Activity<T> item = activities[i];
            if (item.Lane == lane)
            {
                laneActivities.Add(item);
            }
        }
        return laneActivities;
    }


    #endregion


    #region IList methods


    /// <summary>
    /// Under a unique rule, only an activity in the same lane with the exact same runtime type
    /// counts as a match; subclasses don't.
    /// </summary>
    public void Add(Activity<T> item, int lane, AddActivityRules addRule, int index = -1)
    {
        item.SetLane(lane);
        if (addRule == AddActivityRules.UniqueAndOverwrite || addRule == AddActivityRules.UniqueDontOverwrite)
        {
            int cleanupIndex = 0;
            addList.Clear();
            // Loops over a copy because the overwrite path edits activities.
            addList.AddRange(activities);

            for (int i = 0; i < addList.Count; i++)
            {
                Activity<T> act = addList[i];
                if (act.Lane == lane && item.GetType() == act.GetType())
                {
                    if (addRule == AddActivityRules.UniqueDontOverwrite)
                    {
                        return;
                    }
                    else if (addRule == AddActivityRules.UniqueAndOverwrite)
                    {
                        act.OnRemove(this, activityObject);
                        act.Enabled = false;
                        act.HasFinished = true;
                        activities.Remove(act);

                        // The replacement takes the old activity's slot unless a valid index was
                        // given. For [Patrol, Move] in lane 0, adding a new Move with index -1
                        // counts cleanupIndex to 1, removes the old Move and inserts at 1, giving
                        // [Patrol, newMove].
                        if (index < 0 || index > activities.Count)
                        {
                            index = cleanupIndex;
                        }
                        activities.Insert(index, item);
                        return;
                    }
                }

                cleanupIndex++;
            }
        }

        // Without a match, a non-negative index goes to List.Insert, which throws if it exceeds
        // Count; a negative index appends the item.
        if (index >= 0)
        {
            activities.Insert(index, item);
        }
        else
        {
            activities.Add(item);
        }
    }

    /// <summary>
    /// Matches the first enabled activity that is X or a subclass of X, in the given lane, or in
    /// any lane when lane is -1.
    /// </summary>
    public bool IsPerformingActivity<X>(int lane = -1) where X : Activity<T>
    {
        for (int i = 0; i < activities.Count; i++)
        {
            Activity<T> item = activities[i];
            if (item.Enabled)
            {
                if (item.Lane == lane || lane == -1)
                {
                    if (item is X)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public X GetPerformingActivity<X>(int lane = -1) where X : Activity<T>
    {
        for (int i = 0; i < activities.Count; i++)
        {
            Activity<T> item = activities[i];
            if (item.Enabled)
            {
                if (item.Lane == lane || lane == -1)
                {
                    if (item is X)
                    {
                        return (X)item;
                    }
                }
            }
        }
        // Returns null when no activity matches.
        return null;
    }


    #endregion


    #region IList interface methods


    public int IndexOf(Activity<T> item)
    {
        return activities.IndexOf(item);
    }

    public void Insert(int index, Activity<T> item)
    {
        // Positional insert, removal and indexing are refused, so order can change only through
        // Add with a lane and the removal methods.
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public Activity<T> this[int index]
    {
        get { throw new NotSupportedException(); }
        set { throw new NotSupportedException(); }
    }

    public void Add(Activity<T> item)
    {
        // Places the item at index 0 with lane -1.
        Add(item, -1, AddActivityRules.None, 0);
    }

    public void Clear()
    {
        ClearLane(-1);
    }

    public bool Contains(Activity<T> item)
    {
        return activities.Contains(item);
    }

    public void CopyTo(Activity<T>[] array, int arrayIndex)
    {
        activities.CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return activities.Count; }
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    public bool Remove(Activity<T> item)
    {
        // OnRemove and the flag changes run even when the item is not in the list; the return
        // value only reports whether it was.
        item.OnRemove(this, activityObject);
        item.Enabled = false;
        item.HasFinished = true;
        return activities.Remove(item);
    }


    #endregion
}
