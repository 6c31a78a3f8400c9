using System.Collections.Generic;

public class SlotProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public Dictionary<AttachmentType, int> slotsProvided = new Dictionary<AttachmentType, int>();

	public Dictionary<AttachmentType, int> slotsRequired = new Dictionary<AttachmentType, int>();

	public override bool FromTemplate(ComponentTemplate template)
	{
		// True only if some provided or required slot count is above zero.
		bool result = false;
		foreach (KeyValuePair<AttachmentType, int[]> item in template.attachmentPointsProvidedMinMax)
		{
			// Counts of zero or less are left out of the dictionary.
			if (item.Value[0] > 0)
			{
				result = true;
				slotsProvided[item.Key] = item.Value[0];
			}
		}
		foreach (KeyValuePair<AttachmentType, int[]> item2 in template.attachmentPointsRequiredMinMax)
		{
			if (item2.Value[0] > 0)
			{
				result = true;
				slotsRequired[item2.Key] = item2.Value[0];
			}
		}
		return result;
	}
}
