/*
 * Records the attachment slots a template provides and requires, keeping only entries whose
 * index-0 value is positive. Returns true when at least one such entry exists in either table. A
 * template whose counts are all zero or negative yields false with both maps empty.
 */
using System.Collections.Generic;

public class SlotProperty : ComponentProperty
{
	public ComponentTemplate template { get; set; }

	public Dictionary<AttachmentType, int> slotsProvided = new Dictionary<AttachmentType, int>();

	public Dictionary<AttachmentType, int> slotsRequired = new Dictionary<AttachmentType, int>();

	public override bool FromTemplate(ComponentTemplate template)
	{
		bool result = false;
		foreach (KeyValuePair<AttachmentType, int[]> provided in template.attachmentPointsProvidedMinMax)
		{
			if (provided.Value[0] > 0)
			{
				result = true;
				slotsProvided[provided.Key] = provided.Value[0];
			}
		}
		foreach (KeyValuePair<AttachmentType, int[]> required in template.attachmentPointsRequiredMinMax)
		{
			if (required.Value[0] > 0)
			{
				result = true;
				slotsRequired[required.Key] = required.Value[0];
			}
		}
		return result;
	}
}
