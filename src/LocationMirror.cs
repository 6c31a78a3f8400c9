using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>   A Ship location mirror. . </summary>
public class LocationMirror : Mirror, IKnowledgeMirror
{
    /// <summary>   The reference location. </summary>
    private LocationGameModel referenceModel;

    /// <summary>   Dirty properties, which are not knowable directly and need re-processing. </summary>
    private HashSet<string> derivedProperties = new HashSet<string>() { "DiscoveredPartitions", "AccessibleArea", "RoomCounts" };  // dirty flags

    /// <summary>   Initializes a new instance of the LocationMirror class. </summary>
    /// <param name="locModel"> ship location model. </param>
    public LocationMirror(LocationGameModel locModel, KnowledgeManager km)
    {
        // Every readable property, including the inherited Created, becomes a knowable worth zero
        // points; the shuffle only varies insertion order, so random reveals draw with no fixed
        // bias.
        foreach (var prop in typeof(LocationMirror).GetProperties().Where(p => p.CanRead).Shuffle())
        {
            // Properties computed from partition knowledge are left out, so they can never be
            // learned, forgotten or scored here and their getters never check knownProps.
            if (!derivedProperties.Contains(prop.Name))
                knowables.Add(prop, 0);
        }

        // The model and manager are assigned only after the loop, so nothing in the loop may read
        // referenceModel or KnowledgeManager.
        referenceModel = locModel;
        this.KnowledgeManager = km;
    }

    /// <summary>   Gets the area of the accessible portion of the ship. </summary>
    public string AccessibleArea { get { return referenceModel.PartitionsKnowableAccessibleRoomsOnly.Select(p => p.w * p.h).Sum().ToString(); } }

    /// <summary>   Gets the class name of the ship. </summary>
    public string ShipClassName
    {
        get
        {
            // Each gated getter returns null until the property is known; callers must treat null
            // as "not yet learned".
            if (knownProps.Contains(typeof(LocationMirror).GetProperty("ShipClassName")))
                return referenceModel.template.families.First().name;
            else
                return null;
        }
    }

    /// <summary>   Gets the type/template name of the ship. </summary>
    public string ShipTypeName
    {
        get
        {
            // The property is looked up by its literal name, so renaming it without this string
            // makes it permanently unknown.
            if (knownProps.Contains(typeof(LocationMirror).GetProperty("ShipTypeName")))
                return referenceModel.template.name;
            else
                return null;
        }
    }

    /// <summary>   Gets the name of the ship. </summary>
    public string ShipName
    {
        get
        {
            if (knownProps.Contains(typeof(LocationMirror).GetProperty("ShipName")))
                return referenceModel.Name;
            else
                return null;
        }
    }

    /// <summary>   Gets the "full" DiscoveredPartitions / TotalPartitions. </summary>
    public string DiscoveredPartitions
    {
        get
        {
            // Counts only partitions whose FullName has been revealed, e.g. 3 of 8 reachable rooms
            // named gives "3/8".
            var roomsOnly = referenceModel.PartitionsKnowableAccessibleRoomsOnly;

            return roomsOnly.Count(p => p.Knowledge.FullName != null) + "/" + roomsOnly.Count;
        }
    }

    /// <summary>   Gets a dictionary of counts of each partition type explored. </summary>

    public Dictionary<string, int> RoomCounts
    {
        get
        {
            // Groups revealed rooms by template name, e.g. two named corridors and one named
            // bridge give a count of 2 and 1.
            return referenceModel.PartitionsKnowableAccessibleRoomsOnly.Where(p => p.Knowledge.FullName != null).Select(p => p.partitionTemplate.name).CountByElement();
        }
    }

    /// <summary>   Gets the ship power distribution. </summary>
    public Dictionary<PlacesTemplateManager.PowerFactors, int> PowerDistribution { get { return (knownProps.Contains(typeof(LocationMirror).GetProperty("PowerDistribution"))) ? referenceModel.PowerFactors : null; } }

    /// <summary>   Gets the ship security distribution. </summary>
    public Dictionary<PlacesTemplateManager.SecurityFactors, int> SecurityDistribution { get { return (knownProps.Contains(typeof(LocationMirror).GetProperty("SecurityDistribution"))) ? referenceModel.SecurityFactors : null; } }

    /// <summary>   Gets the ship atmosphere distribution. </summary>
    public Dictionary<PlacesTemplateManager.AtmosphereFactors, int> AtmosDistribution { get { return (knownProps.Contains(typeof(LocationMirror).GetProperty("AtmosDistribution"))) ? referenceModel.AtmosphereFactors : null; } }
}
