/*
 * Holds the set of culture dimensions and an id-keyed registry of aspects, and writes a text
 * summary of the dimensions to the Unity log.
 */
using System.Text;
using System.Collections.Generic;

public class CultureManager {
    public enum AgentCultureAspects
    {
        TRUST,
        DECEIT,
        PEACEFUL,
        INDUSTRIAL,
        ENVIRONMENTAL,
        EXPANSIONIST,
        INDIVIDUALIST,
        SOCIALIST,
        ISOLATIONIST,
        AGGRESSION
    }

    public enum AgentCultureDimensions
    {
        TRUSTWORTHINESS,
        PEACEFULNESS,
        ENVIRONMENTALIST,
        EXPANSIONIST,
        SOCIALIST
    }

    /// <summary>
    /// No method here adds to this set; OutputStatus only reads it.
    /// </summary>
    public HashSet<CultureDimension> dimensions = new HashSet<CultureDimension>();

    public Dictionary<int, CultureAspect> aspectIDLookup = new Dictionary<int, CultureAspect>();

    //===== METHODS =====

    public void RegisterAspect(CultureAspect aspect) {
        // Throws ArgumentException if an aspect with the same id is already registered, so ids
        // must be unique.
        aspectIDLookup.Add( aspect.id, aspect );
    }

    public void OutputStatus() {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine( "== Cultural dimensions ==" );

        // HashSet iteration order is unspecified, so the summary lines may come out in any order.
        foreach(CultureDimension dim in dimensions) {
            // Each dimension needs both aspects set, or this line throws a NullReferenceException.
            sb.AppendLine( dim.name + ": " + dim.lowAspect.name + " vs " + dim.highAspect.name );
        }

        UnityEngine.Debug.Log( sb.ToString() );
    }
}
