using System.Reflection;

/// <summary>
/// Something an artifact holds that a deadnaut finds by investigating it: a crew log, a crew
/// member's corpse, the bridge, loot.
/// </summary>
public interface IClue
{
	/// <summary>
	/// Set by ArtifactGameModel.AttachClue; the clue removes itself from it once discovered.
	/// </summary>
	ArtifactGameModel AttachedTo { get; set; }

	/// <summary>
	/// Returns true when the clue was found.
	/// </summary>
	bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus);

	bool Discover(DeadnautAgentGameEntity discoveredBy = null, PropertyInfo prop = null);
}
