using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class PartitionLayout
{
    public PartitionLayout()
    {
    }

    public int id { get; set; }

    public string name { get; set; }

    public string desc { get; set; }

    public PlacesTemplateManager.PartitionLayouts layoutType { get; set; }

    private string rawPlan { get; set; }
    private PlacesTemplateManager.PartitionZones[,] plan { get; set; }

    /// <summary>
    /// Stores the raw string, such as retrieved from the database
    /// </summary>
    public void LoadRawPlan( string rawPlan )
    {
        this.rawPlan = rawPlan;
    }

    static readonly string[] crlf = new[] { "\r\n" }; // for splitting with newline chars.

    /// <summary>
    /// Convert the raw string into an array representing the plan, and return that.
    /// This should be stored for later, but done when required so not to bloat memories
    /// with templates that never get used.
    /// </summary>
    private PlacesTemplateManager.PartitionZones[,] ConvertRawPlan( string rawPlan )
    {
        // Only CRLF separates lines, and blank lines are dropped so trailing newlines add no empty
        // rows.
        string[] lines = rawPlan.Split( crlf, StringSplitOptions.RemoveEmptyEntries );

        // The column count comes from the first line alone, so every line is expected to be that
        // long.
        plan = new PlacesTemplateManager.PartitionZones[ lines.Length, lines[ 0 ].Length ]; // we know how the array will look, so preparing through initial iteration

        for( var i = 0; i < lines.Length; i++ )
        {
            for( var j = 0; j < lines[ i ].Length; j++ )
            {
                var currentChar = lines[ i ][ j ];
                // Each character must be a key in the symbol lookup, or the dictionary throws.
                plan[ i, j ] = Singleton<RootTemplateManager>.Instance.places.PartitionZoneSymbolLookup[ currentChar.ToString() ];
            }
        }
        return plan;
    }

    /// <summary>
    /// Callable from outside, returns the final array, scaled by scale.
    /// </summary>
    public PlacesTemplateManager.PartitionZones[,] GetPlan( int scale = 1 )
    {
        // The plan is parsed once on first request and cached for later calls.
        if( plan == null ) // if we haven't loaded the plan, convert it from loaded string.
        {
            plan = ConvertRawPlan( rawPlan );
        }

        // At scale 1, the cached array itself is returned, so a caller that edits it changes the
        // stored plan.
        return Scale( plan, scale );
    }

    /// <summary>
    /// Returns the given plan as a readable string of zone symbols.
    /// </summary>
    public static string GetPlanAsReadableString( PlacesTemplateManager.PartitionZones[,] plan )
    {
        // Each row ends with AppendLine, so the output has one text line per plan row.
        StringBuilder sb = new StringBuilder(); // for faster concatenation.

        for( int i = 0; i < plan.GetLength( 0 ); i++ ) // in the interest of performance
        {
            for( int j = 0; j < plan.GetLength( 1 ); j++ )
            {
                sb.Append( Singleton<RootTemplateManager>.Instance.places.PartitionZoneTypeLookup[ plan[ i, j ] ].symbol );
            }
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// A helper for Scaling, returns just the scaled array with or without walls.
    /// </summary>
    private PlacesTemplateManager.PartitionZones[,] Scale( PlacesTemplateManager.PartitionZones[,] matrix, int scale, bool restrictWalls = true )
    {
        // Scale 1 returns the same array instance without copying it.
        if( scale == 1 ) // noop if we don't need to scale.
        {
            return matrix;
        }

        var wall = PlacesTemplateManager.PartitionZones.WALL; // lets save on lookups, without locking generation to defs
        var vacant = PlacesTemplateManager.PartitionZones.VACANT;

        // Each cell becomes a scale by scale block; for example, a 3 by 4 plan at scale 2 becomes
        // 6 by 8.
        int newWidth = plan.GetLength( 0 ) * scale;
        int newLength = plan.GetLength( 1 ) * scale;

        var newPlan = new PlacesTemplateManager.PartitionZones[ newWidth, newLength ];
        for( int rowIndex = 0; rowIndex < plan.GetLength( 0 ); rowIndex++ )
        {
            for( int colIndex = 0; colIndex < plan.GetLength( 1 ); colIndex++ )
            {
                PlacesTemplateManager.PartitionZones thisZone = plan[ rowIndex, colIndex ];

                // for each tile
                var maxRowIndex = ( rowIndex * scale ) + scale;
                var maxColIndex = ( colIndex * scale ) + scale;

                for( int i = rowIndex * scale; i < maxRowIndex; i++ )
                {
                    for( int j = colIndex * scale; j < maxColIndex; j++ )
                    {
                        newPlan[ i, j ] = thisZone;
                        // With restrictWalls, wall cells stay walls only on the outer border of
                        // the scaled plan, and interior wall cells become vacant.
                        if( restrictWalls && thisZone == wall ) // if we want to restrict walls
                        {
                            if( i == 0 || i == newWidth - 1 || j == 0 || j == newLength - 1 ) // if this tile is on the edge of the new plan
                            {
                                newPlan[ i, j ] = thisZone; // only make a wall if at the beginning or end of the width and length.
                            }
                            else
                            {
                                newPlan[ i, j ] = vacant; // otherwise, use nothing, we will build these later.
                            }

                        }
                    }
                }
            }
        }
        return newPlan;

    }

}
