/*
 * Data holder for a crew rank, the rank above it, and the branches it suits.
 */
using System.Collections.Generic;

public class CrewRank
{
    public int id { get; set; }

    public string name { get; set; }

    public string desc { get; set; }

    public CrewRank reportsTo { get; set; } // is subordinate to

    /// <summary>
    /// Branch membership compares by reference, since CrewBranch defines no equality of its own.
    /// </summary>
    public HashSet<CrewBranch> appropriateBranches = new HashSet<CrewBranch>();

    public int minCrewSizeRequired { get; set; }

    public int maxSubordinates { get; set; }
}
