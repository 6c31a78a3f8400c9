/// <summary>
/// A kind of attachment slot on an artifact; read from vwTemplateSlotTypes.
/// </summary>
public class AttachmentType
{
	public int id;
	public string name;
	public string desc;
	public ArtifactTemplateManager.AttachmentTypes label;
}
