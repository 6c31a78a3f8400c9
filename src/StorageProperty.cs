/// <summary>
/// Copies storageNeeded, storageProvided and magStorageProvided from a template and always returns
/// true, whatever the values.
/// </summary>
public class StorageProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public int storageNeeded { get; set; }

	public int storageProvided { get; set; }

	public int magStorageProvided { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		this.template = template;
		storageNeeded = template.storageNeeded;
		storageProvided = template.storageProvided;
		magStorageProvided = template.magStorageProvided;
		return true;
	}
}
