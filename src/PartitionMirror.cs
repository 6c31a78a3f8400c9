using System.Linq;

/// <summary>   Partition mirror. </summary>
public class PartitionMirror : Mirror, IKnowledgeMirror
{
    /// <summary>   The reference location. </summary>
    private PartitionGameModel referenceModel;

    /// <summary>   Initializes a new instance of the PartitionMirror class. </summary>
    /// <param name="pModel">   Partition model. </param>
    public PartitionMirror(PartitionGameModel pModel, KnowledgeManager km)
    {
        // Area is worth its width times height in points, e.g. a 4 by 3 partition is worth 12;
        // everything else is worth zero.
        foreach (var prop in typeof(PartitionMirror).GetProperties().Where(p => p.CanRead).Shuffle())
        {
            if (prop.Name == "Area")
                knowables.Add(prop, (int)(pModel.w * pModel.h));
            else
                knowables.Add(prop, 0);
        }

        // The model is stored after the loop; the loop reads size from the parameter directly.
        this.referenceModel = pModel;
        this.KnowledgeManager = km;
    }

    /// <summary>   Gets the area. </summary>
    public string Area { get { return (knownProps.Contains(typeof(PartitionMirror).GetProperty("Area"))) ? (this.referenceModel.w * this.referenceModel.h) + " units" : null; } }

    /// <summary>   Gets the full name (Room Type + Location Name). </summary>
    public string FullName { get { return (knownProps.Contains(typeof(PartitionMirror).GetProperty("FullName"))) ? this.referenceModel.FullName : null; } }
}
