/*
 * Turns rows from SQLite partition views into PartitionTemplate objects for one location, limited
 * to the given package ids. GeneratePartitions first creates each row's min_partitions copies,
 * marked important. It then draws further rows at random until the requested count is reached,
 * dropping any row that hits max_partitions. GetConnectionTemplates makes one template per
 * connection row. Both methods share AddPackageIdParameters for the IN list and
 * GenerateNewPartition for mapping a row to a template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using UnityEngine;

/// <summary>
/// A builder object for partitions.
/// </summary>
public class PartitionTemplateBuilder : MonoBehaviour
{
    /// <summary>
    /// The min_partitions pass ignores numPartitions, so the result can hold more templates than
    /// requested. For example, numPartitions 5 with rows A (min 2) and B (min 1) yields 3 important
    /// templates, then up to 2 drawn at random.
    /// </summary>
    public HashSet<PartitionTemplate> GeneratePartitions(SQLiteConnection con, HashSet<int> packageIds, int location_id, int numPartitions )
    {
        var partitions = new HashSet<PartitionTemplate>();

        using (var cmd = con.CreateCommand())
        {
            cmd.CommandText = "select * from vwTemplateLocationPartitions WHERE location_id = @location_id AND (partition_package_id IN (" + AddPackageIdParameters(cmd, packageIds) + "))";
            cmd.Parameters.AddWithValue("location_id", location_id);

            using (var dataTable = new DataTable())
            {
                using (var da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dataTable);

                    // any partitions that have min defined
                    const string weightField = "weight";
                    var numGenerated = 0;

                    // start with a table of all partitions
                    var generateLookup = new Dictionary<DataRow, int>();
                    var removeRows = new List<DataRow>();

                    foreach (DataRow row in dataTable.Rows)
                    {
                        generateLookup.Add(row, 0);
                        var minPartitions = Convert.ToInt32(row["min_partitions"]);
                        if (minPartitions > 0)
                        {
                            for (var i = 0; i < minPartitions; i++)
                            {
                                partitions.Add(GenerateNewPartition(row, true));
                                generateLookup[row]++;
                                numGenerated++;

                                var maxPartitions = Convert.ToInt32(row["max_partitions"]);
                                // A max_partitions of 0 or less means no cap. Removal is deferred
                                // to removeRows because deleting from dataTable.Rows while
                                // enumerating it throws.
                                if (maxPartitions > 0 && generateLookup[row] >= maxPartitions)
                                {
                                    removeRows.Add(row);
                                }
                            }
                        }
                    }

                    // Remove any rows that have already reached their maximum.
                    foreach (var rr in removeRows)
                    {
                        dataTable.Rows.Remove(rr);
                    }

                    // Caps the random loop at 100 draws.
                    var protector = 100;
                    // Stops at the requested count, after 100 draws, or once every row has hit its
                    // cap and been removed.
                    while (numGenerated < numPartitions && protector > 0 && dataTable.Rows.Count > 0)
                    {
                        protector--;
                        var row = dataTable.GetRandomWeightedRow(weightField);

                        // Create partition and add to list
                        partitions.Add(GenerateNewPartition(row));
                        generateLookup[row]++;
                        numGenerated++;

                        // Where relevant, we clear out any rows that have maxed out.
                        var maxPartitions = Convert.ToInt32(row["max_partitions"]);
                        if (maxPartitions > 0 && generateLookup[row] >= maxPartitions)
                        {
                            // Removing the row takes it out of future draws; its count stays in
                            // generateLookup.
                            dataTable.Rows.Remove(row);
                        }
                    }
                }
            }
        }

        return partitions;
    }

    /// <summary>
    /// Maps a view row onto a new template. The string casts throw if those columns hold DBNull,
    /// and important marks the copies made to satisfy min_partitions.
    /// </summary>
    private PartitionTemplate GenerateNewPartition( DataRow partitionData, bool important = false )
    {
        return new PartitionTemplate
               {
                   id = Convert.ToInt32(partitionData["partition_id"]),
                   name = (string)partitionData["partition_name"],
                   desc = (string)partitionData["partition_desc"],
                   important = important,
                   layoutId = Convert.ToInt32(partitionData["layout_id"]),
                   layoutName = (string)partitionData["layout_name"],
                   width = Convert.ToInt32(partitionData["partition_width"]),
                   height = Convert.ToInt32(partitionData["partition_height"])
               };
    }

    private static string AddPackageIdParameters(SQLiteCommand cmd, HashSet<int> packageIds)
    {
        var names = new List<string>();
        foreach (var packageId in packageIds)
        {
            var name = "@package_id" + names.Count;
            cmd.Parameters.AddWithValue(name, packageId);
            names.Add(name);
        }
        return string.Join(", ", names.ToArray());
    }

    /// <summary>
    /// Retrieves a list of PartitionTemplates that are loosely connence objects.
    /// A corridor, or escape pod for example.
    /// </summary>
    public HashSet<PartitionTemplate> GetConnectionTemplates(SQLiteConnection con, HashSet<int> packageIds, int location_id)
    {
        var partitions = new HashSet<PartitionTemplate>();
        using (var cmd = con.CreateCommand())
        {
            cmd.CommandText = "select * from vwTemplateLocationPartitionsConnections WHERE location_id = @location_id AND (partition_package_id IN (" + AddPackageIdParameters(cmd, packageIds) + "))";
            cmd.Parameters.AddWithValue("location_id", location_id);

            using (var dataTable = new DataTable())
            {
                using (var da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dataTable);

                    // Create a partition for each connection row
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // Every connection row becomes a template with important left false, with
                        // no weighting or count limit.
                        partitions.Add(GenerateNewPartition(row));
                    }
                }
            }

        }
        return partitions;
    }
}
