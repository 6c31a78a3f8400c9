/*
 * Investigating a corpse artifact reveals the dead alien's knowledge by passing "CrewLog" to
 * SetKnownAll. It then removes the clue and credits the investigator.
 */
using System.Reflection;

public class CrewClue : IClue {
    public CrewClue(KnowledgeManager km) {
        KM = km;
    }

    public KnowledgeManager KM { get; set; }

    public ArtifactGameModel AttachedTo { get; set; }
    public int Difficulty { get; set; }

    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        return Discover(discoveredBy, null);
    }

    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
        AlienAgentMirror model = ((AlienAgentGameModel)AttachedTo.GetCorpseReference()).Knowledge;
        // ret is never changed, so the clue is always removed and Discover always returns true.
        bool ret = true;
        model.SetKnownAll(discoveredBy, "CrewLog");
        if (ret) {
            AttachedTo.RemoveClue(this);
            if (discoveredBy != null) {
                discoveredBy.Say(ChatType.CORPSE_INVESTIGATED, (AlienAgentGameModel)AttachedTo.GetCorpseReference()); 
                // The stat is counted through the current domain's KnowledgeManager, not KM, and
                // adds 1 to the discovering agent's count of corpses investigated.
                DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(discoveredBy.GetGameModel<AgentGameModel>(), StatTracker.Stats.CORPSES_INVESTIGATED, 1f);
            }
        }
        return ret;
    }
}
