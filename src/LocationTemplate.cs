using System.Collections.Generic;


public class LocationTemplate : ModelTemplate
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }

    public PlacesTemplateManager.LocationTypes locationType { get; set; }
    public int layoutId { get; set; }

	public HashSet<LocationFamily> families = new HashSet<LocationFamily>(); // HashSets de-dupe automatically.

    /// <summary>
    /// How many partitions will this place generate? Randomized based on min/max.
    /// </summary>
    public int numPartitions { get; set; }
    public int minPartitions { get; set; }
    public int maxPartitions { get; set; }
    
    public HashSet<PartitionTemplate> partitions = new HashSet<PartitionTemplate>(); // These are the 'nodes'.
    public HashSet<PartitionTemplate> connections = new HashSet<PartitionTemplate>(); // These are the 'edges'.
    // A dictionary of forms for each partitions, containing weight and min/max = weight, min, max
    public Dictionary<PartitionTemplate, Dictionary<PartitionForm, int[]>> PartitionFormsWeightsMinMax = new Dictionary<PartitionTemplate, Dictionary<PartitionForm, int[]>>();
    public LocationTemplate() {
    }
    /// <summary>
    /// Register a rule for a specific type, weight and min/max will be used.
    /// </summary>
    public void RegisterPartitionRule( PartitionTemplate partition, PartitionForm form, int weight, int min, int max )
    {
        // The inner dictionary is created lazily, so a partition has an entry only once at least
        // one form rule is registered for it.
        if( !PartitionFormsWeightsMinMax.ContainsKey( partition ) ) // if we don't have an entry for any of these forms in this partition, create one
		{
            PartitionFormsWeightsMinMax.Add( partition, new Dictionary<PartitionForm, int[]>() );
		}

        var formDict = PartitionFormsWeightsMinMax[ partition ]; // get this part of the dictionary

        if( !formDict.ContainsKey( form ) ) // if this form doesn't already exist in this part of the dictionary, add it. 
        {
            formDict.Add( form, new int[] { weight, min, max } );
        }

        PartitionFormsWeightsMinMax[ partition ] = formDict; // re-apply to dictionary.
	}
}
