/// <summary>
/// Describes one body part with its names, text, two integer thresholds and a label, linked to one
/// primary part and a set of secondary parts.
/// </summary>
public class BodyPart
{
	public int id { get; set; }
	public string name { get; set; }
	public string pluralName { get; set; }
	public string desc { get; set; }
    public int importantIfMoreThan { get; set; }
    public int importantIfLessThan { get; set; }
    public ArtifactTemplateManager.BodyParts label { get; set; }

    public BodyPart primaryAttachment;
    public System.Collections.Generic.HashSet<BodyPart> secondaryAttachments = new System.Collections.Generic.HashSet<BodyPart>();
}
