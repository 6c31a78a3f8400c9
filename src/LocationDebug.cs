using UnityEngine;
using System.Collections.Generic;

// Used to visualise the position of partitions, for debugging.
public class LocationDebug : MonoBehaviour {
    
    /// <summary>
    /// Debug rectangles to be drawn; the set holds each instance once.
    /// </summary>
    public HashSet<PartitionDebug> partitions = new HashSet<PartitionDebug>();
    public LocationDebug() {
    }
}
