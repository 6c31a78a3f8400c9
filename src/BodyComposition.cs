/// <summary>
/// A composition record pairing an id and CompositionTypes value with display text.
/// </summary>
public class BodyComposition {
	public int id;

	public ArtifactTemplateManager.CompositionTypes type { get; set; }

	public string name { get; set; }
	public string desc { get; set; }
}
