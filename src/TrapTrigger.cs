/*
 * Holds the data for a trap trigger: a minute offset from the start, the partitions affected and
 * the trap type. The partition-only constructor sets the minute offset to -1, and the minutes-only
 * constructor leaves the list empty.
 */
using System.Collections.Generic;

public class TrapTrigger 
{
    public TrapTrigger(int mins, List<PartitionGameModel> parts, TRAPS trapType)
    {
        MinutesFromStart = mins;
        if (parts != null)
        {
            // A null list is skipped here. The partitions-only constructor passes its list
            // straight to AddRange, which throws on null.
            Partitions.AddRange(parts);
        }
        this.TrapType = trapType;
    }

    public TrapTrigger(List<PartitionGameModel> parts, TRAPS trapType)
    {
        MinutesFromStart = -1;
        Partitions.AddRange(parts);
        this.TrapType = trapType;
    }

    public TrapTrigger(int mins, TRAPS trapType)
    {
        MinutesFromStart = mins;
        this.TrapType = trapType;
    }

    /// <summary>
    /// The field is initialised before any constructor body runs, so AddRange always has a list to
    /// add to.
    /// </summary>
    public List<PartitionGameModel> Partitions = new List<PartitionGameModel>();
    public int MinutesFromStart { get; set; }
    public TRAPS TrapType { get; set; }
}
