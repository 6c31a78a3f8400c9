/*
 * Holds an alien crew member's state on top of AgentGameModel: rank, branch, reporting line,
 * assigned location, knowledge, death details and a crew log that is created when first opened.
 */
using UnityEngine;
using System;

public class AlienAgentGameModel : AgentGameModel
{
    public string HowDied = "Undetermined";

    public AlienAgentGameModel() : base()
    {

    }
    public CrewRank Rank { get; set; }
    public CrewBranch Branch { get; set; }
    public AlienAgentGameModel ReportingTo { get; set; }
    public LocationGameModel AssignedTo { get; set; }
    public AlienAgentMirror Knowledge { get; set; }
    private CrewLog _crewLog { get; set; }
    public CrewLog CrewLog
    {
        get
        {
            return _crewLog;
        }
        set
        {
            _crewLog = value;
        }
    }
    public bool IsDead { get; set; }
    public string FullNameAndRank
    {
        get
        {
            // Rank must be set before this is read. The result is the rank name, a space, then the
            // full name.
            return Rank.name + " " + FullName;
        }
    }
    public string SecondNameAndRank
    {
        get
        {
            return Rank.name + " " + SecondName;
        }
    }
    public PartitionGameModel DiedInPartition { get; set; }
    /// <summary>
    /// Creates the log only when none exists, using this call's time. Later calls return that same
    /// log and ignore their time argument.
    /// </summary>
    public CrewLog OpenCrewLog(DateTime time)
    {
        if (_crewLog == null)
        {
            _crewLog = new CrewLog(time, this);
        }
        return _crewLog;
    }
}
