/*
 * Record of a partition form: its size, whether it is a joining partition, its form type, and
 * layouts each mapped to an integer.
 */
using System.Collections.Generic;


public class PartitionForm
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }


    public int width { get; set; }
    public int height { get; set; }

    public bool IsJoiningPartition { get; set; }

    public PlacesTemplateManager.PartitionForms partitionFormType;

    public Dictionary<PartitionLayout, int> layouts = new Dictionary<PartitionLayout, int>();
}
