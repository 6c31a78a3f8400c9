/*
 * Turns a component template's per-consumable min/max tables into one number per consumable, using
 * index 0 of each pair, so an entry of {2, 5} gives 2. Three maps are filled: active use, passive
 * use and magSize.
 */
using System.Collections.Generic;

public class ConsumableUseProperty : ComponentProperty
{
	public Dictionary<ConsumableTemplate, int> activeUse = new Dictionary<ConsumableTemplate, int>();

	public Dictionary<ConsumableTemplate, int> passiveUse = new Dictionary<ConsumableTemplate, int>();

	public Dictionary<ConsumableTemplate, int> magSize = new Dictionary<ConsumableTemplate, int>();

	public ComponentTemplate template { get; set; }

	public override bool FromTemplate(ComponentTemplate template)
	{
		// One non-empty table is enough to pass; an empty table just leaves its dictionary empty.
		// False is returned only when all three are empty.
		if (template.activeConsumableUseMinMax.Count + template.passiveConsumableUseMinMax.Count + template.consumableGroupSizeMinMax.Count == 0)
		{
			return false;
		}
		foreach (KeyValuePair<ConsumableTemplate, int[]> item in template.activeConsumableUseMinMax)
		{
			activeUse[item.Key] = item.Value[0];
		}
		foreach (KeyValuePair<ConsumableTemplate, int[]> item2 in template.passiveConsumableUseMinMax)
		{
			passiveUse[item2.Key] = item2.Value[0];
		}
		foreach (KeyValuePair<ConsumableTemplate, int[]> item3 in template.consumableGroupSizeMinMax)
		{
			magSize[item3.Key] = item3.Value[0];
		}
		return true;
	}
}
