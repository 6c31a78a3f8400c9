/// <summary>
/// Copies the minimum active and passive power use and the regeneration rate from a template. It
/// returns false when all three sum to zero, so opposite values that cancel are rejected too.
/// </summary>
public class PowerProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public int activePowerUse { get; set; }

	public int passivePowerUse { get; set; }

	public int powerRegenerationRate { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.activePowerUseMin + template.passivePowerUseMin + template.powerRegenerationRate == 0)
		{
			return false;
		}
		activePowerUse = template.activePowerUseMin;
		passivePowerUse = template.passivePowerUseMin;
		powerRegenerationRate = template.powerRegenerationRate;
		return true;
	}
}
