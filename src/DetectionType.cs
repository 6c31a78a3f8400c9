/// <summary>
/// A sense that detection and stealth bonuses apply to; read from vwTemplateDetectionTypes.
/// </summary>
public class DetectionType
{
	public int id;
	public string name;
	public string desc;
	public ArtifactTemplateManager.DetectionTypes label;
}
