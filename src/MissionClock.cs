/*
 * Shows one digit of a shared mission timer on a TextMeshPro component. All instances share static
 * state. One owner clock runs UpdateTime, which adds the milliseconds elapsed on TimeManager to
 * timePassed while the timer is unpaused. Every instance runs ChangeTime, which formats its unit
 * (seconds, minutes, hours or days) as two digits and shows the digit at digitOrder. The static
 * methods start, pause, reset or set the timer, which begins paused. When the owner is destroyed,
 * ownership and the accumulator coroutine pass to another active clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// MissionClock.
/// </summary>
public class MissionClock : MonoBehaviourBase
{
    /// <summary>
    /// TimeTypes.
    /// </summary>
    public enum TimeTypes
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }

    /// <summary>
    /// Every started clock registers here, so OnDestroy can pick a successor to own the time
    /// accumulator.
    /// </summary>
    private static HashSet<MissionClock> missionClocks = new HashSet<MissionClock>();
    private static bool paused = true;
    private static float timePassed;
    /// <summary>
    /// One buffer serves every clock and is cleared before each use.
    /// </summary>
    private static StringBuilder timeStringBuilder = new StringBuilder(2);
    /// <summary>
    /// Checked in Start so that only the first clock launches UpdateTime.
    /// </summary>
    private static bool timeInitialised;
    private static MissionClock timeOwner;

    [SerializeField]
    public TimeTypes timeType;

    /// <summary>
    /// Index into the two-character string: 0 shows the tens digit and 1 the units digit. For
    /// example, 7 minutes formats as "07", so 0 shows "0" and 1 shows "7".
    /// </summary>
    [SerializeField]
    public int digitOrder;

    /// <summary>
    /// ResetMissionClock.
    /// </summary>
    public static void ResetMissionClock()
    {
        timePassed = 0;
    }

    /// <summary>
    /// PausesMissionClock.
    /// </summary>
    public static void PauseMissionClock()
    {
        paused = true;
    }

    /// <summary>
    /// StartMissionClock.
    /// </summary>
    public static void StartMissionClock()
    {
        paused = false;
    }

    /// <summary>
    /// SetMissionClock.
    /// </summary>
    /// <param name="time">time.</param>
    public static void SetMissionClock(float time)
    {
        // time is in milliseconds, the unit that timePassed accumulates.
        timePassed = time;
    }

    private void Start()
    {
        if (!timeInitialised)
        {
            timeOwner = this;
            StartCoroutine(UpdateTime());
        }

        missionClocks.Add(this);
        StartCoroutine(ChangeTime());
        timeInitialised = true;
    }

    private void OnDestroy()
    {
        missionClocks.Remove(this);
        if (timeOwner != this)
        {
            return;
        }

        // Hand the accumulator to another live clock, or let the next clock to start run it.
        timeOwner = null;
        timeInitialised = false;
        foreach (var clock in missionClocks)
        {
            if (clock != null && clock.isActiveAndEnabled)
            {
                timeOwner = clock;
                timeInitialised = true;
                clock.StartCoroutine(clock.UpdateTime());
                break;
            }
        }
    }

    private IEnumerator ChangeTime()
    {
        var wfs = new WaitForSeconds(0.05f);

        var textMesh = GetComponent<TextMeshPro>();

        while (true)
        {
            // While paused the text is not rewritten, so the last shown digit stays.
            if (paused)
            {
                yield return wfs;
                continue;
            }

            // timePassed counts milliseconds, and the cast drops any fraction. For example,
            // 3,725,000 gives 1 hour, 2 minutes and 5 seconds, so an Hours clock shows 01 and a
            // Minutes clock shows 02.
            var timeSpan = new TimeSpan(0, 0, 0, 0, (int)timePassed);
            var timeValue = 0;
            switch (timeType)
            {
                case TimeTypes.Seconds:
                    timeValue = timeSpan.Seconds;
                    break;
                case TimeTypes.Minutes:
                    timeValue = timeSpan.Minutes;
                    break;
                case TimeTypes.Hours:
                    timeValue = timeSpan.Hours;
                    break;
                case TimeTypes.Days:
                    timeValue = timeSpan.Days;
                    break;
            }
            // Only Days can go past two digits, so clamping to 99 keeps the string at two
            // characters and digitOrder in range.
            timeValue = Mathf.Min(99, timeValue);
            timeStringBuilder.Length = 0;
            timeStringBuilder.AppendFormat("{0:00}", timeValue);
            textMesh.text = timeStringBuilder.ToString(digitOrder, 1);

            yield return wfs;
        }
    }

    private IEnumerator UpdateTime()
    {
        var wfs = new WaitForSeconds(0.05f);
        var previousTime = -1f;

        while (true)
        {
            var currentTime = TimeManager.TimeInMilliseconds;

            // previousTime starts at -1, so the first tick only records a baseline. Time is added
            // only while unpaused, so paused stretches are skipped rather than caught up later.
            if (!paused && previousTime > 0)
            {
                timePassed += currentTime - previousTime;
            }

            previousTime = currentTime;
            yield return wfs;
        }
    }
}
