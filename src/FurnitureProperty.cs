/// <summary>
/// Accepts a template only when its furniture height is positive, then copies height, width, length
/// and profile. Width and length are not checked, so they may be zero.
/// </summary>
public class FurnitureProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public int height { get; set; }

	public int width { get; set; }

	public int length { get; set; }

	public ArtifactTemplateManager.FurnitureProfiles profile { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.furnitureHeight <= 0)
		{
			return false;
		}
		height = template.furnitureHeight;
		width = template.furnitureWidth;
		length = template.furnitureLength;
		profile = template.furnitureProfile;
		return true;
	}
}
