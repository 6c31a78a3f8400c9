using UnityEngine;
using System.Collections.Generic;

// used to create a structure for the visualiser on the map.
public class PartitionDebug
{
    public string name;

    public float x1 { get; set; }
    public float y1 {get; set;}
    /// <summary>
    /// The edge is inclusive: with x1 = 2 and w = 4, x2 is 5, covering cells 2, 3, 4 and 5.
    /// </summary>
    public float x2 {get {return x1 + w - 1;}}
    public float y2 {get {return y1 + h - 1; } }
    public float w {get; set;}
    public float h {get; set;}

    /// <summary>
    /// For odd sizes this is the middle cell; for even sizes it is the lower of the two middle
    /// cells. With w = 5, Ceil(2.5) - 1 = 2; with w = 4, the offset is 1.
    /// </summary>
    public Vector2 centrePoint { get { return new Vector2( x1 + Mathf.Ceil( w / 2 ) -1, y1 + Mathf.Ceil( h / 2 ) -1); } } // get geometric centre point

    public HashSet<PartitionDebug> connections = new HashSet<PartitionDebug>();

    public void Initialise( string name, float x1, float x2, float w, float h )
    {
        this.name = name;
        this.x1 = x1;
        this.w = w;
        this.y1 = x2;
        this.h = h;
    }
}
