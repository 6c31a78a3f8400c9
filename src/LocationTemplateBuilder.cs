/*
 * Builds a LocationTemplate from two SQLite queries, each limited to the given package ids. The
 * first query picks a weighted-random location row for the sector and sets the template's id,
 * name, description and a random partition count. The second query uses that location id to pick a
 * weighted-random layout row and takes its form_id as the layout id, so the location block must
 * run before the layout block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using UnityEngine;

/// <summary>
/// A builder object constructed from database to hold and return LocationTemplates.
/// </summary>
public class LocationTemplateBuilder : MonoBehaviour
{
    public LocationTemplate GenerateNewLocation(SQLiteConnection con, HashSet<int> packageIds, int sectorId )
    {
        var locationTemplate = new LocationTemplate(); // the final template

        // Get Location.
        using (var cmd = con.CreateCommand())
        {
            // Each package id gets its own numbered parameter, and the names are joined into the
            // IN list; with ids {3, 7} the clause reads IN (@package_id0, @package_id1).
            var packageParams = new List<string>();
            foreach (var packageId in packageIds)
            {
                var paramName = "@package_id" + packageParams.Count;
                packageParams.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, packageId);
            }
            cmd.CommandText = "select * from vwTemplateSectorLocations WHERE sector_id = @sector_id AND (location_package_id IN (" + string.Join(", ", packageParams.ToArray()) + "))";
            cmd.Parameters.AddWithValue("sector_id", sectorId);
            using (var dataTable = new DataTable())
            {
                using (var da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dataTable);
                    var locationRow = dataTable.GetRandomWeightedRow("weight");

                    // Assign core details
                    locationTemplate.name = (string)locationRow["location_name"];
                    locationTemplate.desc = (string)locationRow["location_desc"];
                    locationTemplate.id = Convert.ToInt32(locationRow["location_id"]);


                    // Assign partition details
                    var min = Convert.ToInt32(locationRow["partitions_min"]);
                    var max = Convert.ToInt32(locationRow["partitions_max"]);
                    // Unity's integer Random.Range excludes max, so min 2 and max 5 gives 2, 3 or
                    // 4, while equal min and max gives min.
                    locationTemplate.numPartitions = UnityEngine.Random.Range(min, max);
                }
            }
        }

        // Get Layout
        using (var cmd = con.CreateCommand())
        {
            // This is a new command with no parameters, so the package id parameters are added
            // again here.
            var packageParams = new List<string>();
            foreach (var packageId in packageIds)
            {
                var paramName = "@package_id" + packageParams.Count;
                packageParams.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, packageId);
            }
            cmd.CommandText = "select * from vwTemplateLocationLayouts WHERE location_id = @location_id AND (form_package_id IN (" + string.Join(", ", packageParams.ToArray()) + "))";
            cmd.Parameters.AddWithValue("location_id", locationTemplate.id);
            using (var dataTable = new DataTable())
            {
                using (var da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dataTable);
                    var locationRow = dataTable.GetRandomWeightedRow("weight");

                    locationTemplate.layoutId = Convert.ToInt32(locationRow["form_id"]);
                }
            }
        }
        
        return locationTemplate;
    }
}
