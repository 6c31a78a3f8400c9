/*
 * Describes an artifact as a set of component templates, plus the body composition categories,
 * equip types, partition zones and label it belongs to. The derived values are recomputed from the
 * current components list on every call. AttachTypeRequirements merges every component's
 * attachment minimums into one total per attachment label. TotalOffensiveDamageRating adds up
 * every component's offensive damage minimums.
 */
using System.Collections.Generic;
using System.Linq;

public class ArtifactTemplate
{
	public List<ComponentTemplate> components = new List<ComponentTemplate>();

	public List<BodyComposition> bodyCompositionCategory = new List<BodyComposition>();

	public HashSet<ArtifactTemplateManager.EquipTypes> equipTypes = new HashSet<ArtifactTemplateManager.EquipTypes>();

	public HashSet<PartitionZone> zones = new HashSet<PartitionZone>();

	public EquipmentLabels equipmentLabel;

	public int id
	{
		get;
		set;
	}
	public string name
	{
		get;
		set;
	}

	public string pluralName
	{
		get;
		set;
	}

	public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> AttachTypeRequirements
	{
		get
		{
			// Flattens each component's attachmentPointsRequiredMinMax pairs, groups them by
			// AttachmentType and sums element 0 of each array, the minimum, keyed by the type's
			// label. Example: components requiring {1,3} and {2,2} of one type give 3. Two
			// distinct AttachmentType keys sharing a label make ToDictionary throw
			// ArgumentException.
			return this.components
				.SelectMany<ComponentTemplate, KeyValuePair<AttachmentType, int[]>>((ComponentTemplate c) => c.attachmentPointsRequiredMinMax)
				.GroupBy<KeyValuePair<AttachmentType, int[]>, AttachmentType, KeyValuePair<AttachmentType, int[]>>((KeyValuePair<AttachmentType, int[]> attachReqs) => attachReqs.Key, (KeyValuePair<AttachmentType, int[]> attachReqs) => attachReqs)
				.Select<IGrouping<AttachmentType, KeyValuePair<AttachmentType, int[]>>, (ArtifactTemplateManager.AttachmentTypes slot, int number)>((IGrouping<AttachmentType, KeyValuePair<AttachmentType, int[]>> g) => (g.Key.label, g.Sum<KeyValuePair<AttachmentType, int[]>>((KeyValuePair<AttachmentType, int[]> v) => v.Value[0])))
				.ToDictionary<(ArtifactTemplateManager.AttachmentTypes slot, int number), ArtifactTemplateManager.AttachmentTypes, int>(((ArtifactTemplateManager.AttachmentTypes slot, int number) kvp) => kvp.slot, ((ArtifactTemplateManager.AttachmentTypes slot, int number) kvp) => kvp.number);
		}
	}

	public string desc
	{
		get;
		set;
	}

	public BodyPart bodyPartCategory
	{
		get;
		set;
	}

	public ArtifactTemplate()
	{
	}

	/// <summary>
	/// Adds element 0, the minimum, of every array in each component's method and effect
	/// dictionaries. Example: method {3,5} plus effect {2,4} gives 5; no components gives 0.
	/// </summary>
	public int TotalOffensiveDamageRating()
	{
		return this.components.SelectMany<ComponentTemplate, int[]>((ComponentTemplate c) => c.offensiveDamageMethodMinMax.Values).Sum<int[]>((int[] x) => x[0]) + this.components.SelectMany<ComponentTemplate, int[]>((ComponentTemplate c) => c.offensiveDamageEffectMinMax.Values).Sum<int[]>((int[] x) => x[0]);
	}
}
