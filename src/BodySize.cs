/*
 * A body size record holding an id, AgentSizes type, display text and integer rank.
 */
using UnityEngine;

public class BodySize {
	public int id;
    public CharacteristicsManager.AgentSizes type { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int rank { get; set; }
}
