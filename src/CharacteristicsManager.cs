/*
 * Holds the game's characteristic definitions: enums naming the dimension, aspect, motility and
 * size kinds, plus sets of dimensions, body sizes and motilities, and a lookup of aspects by id.
 * RegisterAspect fills the lookup, and OutputStatus writes the dimensions, sizes and motilities to
 * the Unity log as one text block.
 */
using System.Collections.Generic;
using System.Text;

public class CharacteristicsManager {
	public enum AgentCharacteristicDimensions {HOSTILITY, BRUTALITY, COORDINATION, CONTROL, VULNERABILITY, PATTERN, MYSTERY, HORROR, DRAGGING, REGENERATION, RESURRECTION}
	public enum AgentCharacteristics {SLOW, FAST, GENTLE, VICIOUS, LOOSE, TIGHT, INDEPENDENT, CONTROLLED, PHYSICAL, ARTIFACT, PREDICTABLE, UNPREDICTABLE, COMPREHENSIBLE, INCOMPREHENSIBLE, MESMERISING, TERRIFYING, DRAG_AWAY, NO_DRAG, REGENERATE, NO_REGENERATE, RESURRECT, NO_RESURRECT}
	public enum AgentMotilities {GROUND, AERIAL, JUMPING, INSTANT, AQUATIC};
	public enum AgentSizes {TINY, SMALL, MEDIUM, LARGE, HUGE};

	public HashSet<CharacteristicDimension> dimensions = new HashSet<CharacteristicDimension>();
	public Dictionary<int, CharacteristicAspect> aspectIDLookup = new Dictionary<int, CharacteristicAspect>();
	public HashSet<BodySize> bodySizes = new HashSet<BodySize>();
	public HashSet<Motility> motilities = new HashSet<Motility>();

	public CharacteristicsManager() {}

	public void RegisterAspect(CharacteristicAspect aspect) {
		// Dictionary.Add throws if an aspect with the same id is already registered.
		aspectIDLookup.Add(aspect.id, aspect);
	}

	public void OutputStatus() {
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("== Characteristic dimensions ==");

		foreach(CharacteristicDimension cd in dimensions) {
			// Each dimension is printed as its low aspect against its high aspect, so both must be
			// set before this runs.
			sb.AppendLine(cd.name + ": " + cd.lowAspect.name + " vs " + cd.highAspect.name);
		}

		sb.AppendLine("== Characteristic body sizes ==");
		foreach(BodySize bs in bodySizes) {
			sb.AppendLine(bs.name + ": " + bs.rank);
		}

		sb.AppendLine("== Characteristic motilities ==");
		foreach(Motility m in motilities) {
			sb.AppendLine(m.name);
		}

		UnityEngine.Debug.Log(sb.ToString());
	}

}

/// <summary>
/// A dimension that is a scale between two opposing aspects, set through lowAspect and highAspect.
/// </summary>
public class CharacteristicDimension {
	public int id;
	public CharacteristicsManager.AgentCharacteristicDimensions dimensionType;
	public string name;

	public CharacteristicDimension() { }
	public CharacteristicAspect lowAspect { get; set; }
	public CharacteristicAspect highAspect { get; set; }
}

public class CharacteristicAspect {
	public int id;
	public CharacteristicsManager.AgentCharacteristics aspectType;
	public string name;
	public string desc;

	public CharacteristicAspect() {}
}
