/*
 * Lets an agent download a ship's log from an artifact in the current location, which reveals the
 * captain's full record and the mission's ShipLog.
 */
using System.Linq;
using System.Reflection;

public class BridgeClue : IClue {
    public BridgeClue(KnowledgeManager km) {
        KM = km;
    }

    public KnowledgeManager KM { get; set; }

    public ArtifactGameModel AttachedTo { get; set; }
    public int Difficulty { get; set; }

    /// <summary>
    /// The bonus is ignored, and the call is passed on with no property.
    /// </summary>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        return Discover(discoveredBy, null);
    }

    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
        LocationGameModel loc = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        MissionMirror missionKnowledge = loc.CampaignMission.Knowledge;
        // The captain is the crew member whose rank reports to itself, and First throws if there
        // is none. This runs before the ShipLog step, whatever that step returns.
        loc.Crew.First(m => m.Rank.reportsTo == m.Rank).Knowledge.SetKnownAll(null);
        bool ret = false;
        ret = missionKnowledge.SetKnown(discoveredBy, "ShipLog");
        // The clue is removed and announced only when SetKnown reports success.
        if (ret) {
            AttachedTo.RemoveClue(this);
            if (discoveredBy != null) discoveredBy.Say("Downloading Ship's log");
        }
        return ret;
    }
}
