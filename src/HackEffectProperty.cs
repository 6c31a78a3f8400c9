/// <summary>
/// Copies travel, firewall and scramble bonuses from a template and returns false when their sum is
/// zero. Values that cancel, such as +2 and -2 with 0, also sum to zero and are rejected.
/// </summary>
public class HackEffectProperty : ComponentProperty
{
	public int TravelBonus { get; set; }

	public int FirewallBonus { get; set; }

	public int ScrambleBonus { get; set; }

	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		if (template.travelBonus + template.scrambleBonus + template.firewallBonus == 0)
		{
			return false;
		}
		this.template = template;
		TravelBonus = template.travelBonus;
		FirewallBonus = template.firewallBonus;
		ScrambleBonus = template.scrambleBonus;
		return true;
	}
}
