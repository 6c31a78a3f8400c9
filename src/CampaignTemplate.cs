using System.Collections.Generic;

/// <summary>
/// Holds the weighted pools a campaign draws from; weights are relative, so an entry of 10 among
/// weights summing to 100 is picked about 10% of the time.
/// </summary>
public class CampaignTemplate : ModelTemplate
{
    public int CampaignTemplateId { get; set; }
    public string CampaignTemplateName { get; set; }
    public string CampaignTemplateDesc { get; set; }
    public CampaignTemplateManager.CampaignCategories category { get; set; }    
    //A dictionary of templates for all enemies who might appear in the missions related to this level. Missions
    //will then randomly draw from these.
    public Dictionary<AgentTemplate, int> enemyTypesByWeight =
        new Dictionary<AgentTemplate, int>();

    //A dictionary of templates for all locations. Say this is 10/100 - then when randomly selecting missions, they will have a 10% chance to be
    //this one... = types of locations. Say the mission needs a location of type airport and we choose this one to be airport - with probability 10/100.
    public Dictionary<LocationTemplate, int> locationTypesByWeight = 
        new Dictionary<LocationTemplate, int>();

    //These are event cards for logs and newspaper articles that don't have an effect on mission difficulty.
    public HashSet<EventCardTemplate> eventCardTemplateDeck =
                new HashSet<EventCardTemplate>();

    /// <summary>
    /// Relative weight per threat vector, read the same way as the enemy and location weights
    /// above.
    /// </summary>
    public Dictionary<ThreatVectors, int> threatVectorWeights =
       new Dictionary<ThreatVectors, int>();

    

}
