/*
 * Keeps campaign templates keyed by id and picks one by category, either at random or by a
 * case-insensitive name fragment, then wraps a chosen template in a new Campaign tied to a domain
 * model. Selection searches only registered templates, so registration must come before any
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages the templates that generate 'campaigns.' Campaigns are live instances of CampaignTemplates. They are associated with a DomainGameModel.
/// </summary>
public class CampaignTemplateManager
{
    public Dictionary<int, CampaignTemplate> CampaignTemplateLookup = new Dictionary<int, CampaignTemplate>();
    public Dictionary<PeripheralMissionTypes, PeripheralMissionTemplate> PeripheralMissionLookup 
        = new Dictionary<PeripheralMissionTypes, PeripheralMissionTemplate>();
    public enum CampaignCategories { TRANSCENDENCE, MANHATTAN, KILLEDTHECAT, PORTAL };


    

    public CampaignTemplateManager()
    {
    }

      

    public void RegisterCampaignTemplate(CampaignTemplate template)
    {
        // Dictionary.Add throws if another template already uses this id, so ids must be unique.
        CampaignTemplateLookup.Add(template.CampaignTemplateId, template);
    }

      

    public void LoadEventCardTemplateData()
    {
        EventCardDataLoader eventLoader = new EventCardDataLoader(this);

        eventLoader.LoadTemplates();
    }

    
    public Campaign GenerateNewCampaign(DomainGameModel domain, CampaignTemplate cTemplate, int? singleLevelStart)
    {
        Campaign newCampaign = 
            new Campaign(domain, cTemplate, singleLevelStart);

        return newCampaign;
    }

    public CampaignTemplate GetCampaignTemplate()
    {
        CampaignCategories[] campaignCategories = (CampaignCategories[])Enum.GetValues(typeof(CampaignCategories));
        // Picks one of the four categories, then hands off to the category overload with no story
        // name.
        CampaignCategories cat = campaignCategories.Random();
        return GetCampaignTemplate(cat);
    }

    public CampaignTemplate GetCampaignTemplate(CampaignCategories category, string storyName = null)
    {
        CampaignTemplate template;
        // The filter is lazy, so each Count and First below runs it again over every registered
        // template.
        IEnumerable<CampaignTemplate> filteredCampaignTemplates = CampaignTemplateLookup.Values.Where(t=>t.category == category);
        if(storyName != null)
        {
            // Matching is a case-insensitive substring test: within one category, a storyName of
            // "port" would match both "Portal Run" and "Airport" and raise the multiple-match
            // exception.
            IEnumerable<CampaignTemplate> filteredStoryTemplates = filteredCampaignTemplates.Where(t => t.CampaignTemplateName.ToLower().Contains(storyName.ToLower()));
            if(filteredStoryTemplates.Count() == 0)
            {
                throw new Exception("Could not find story template: " + storyName);
            }
            if(filteredStoryTemplates.Count() > 1)
            {
                throw new Exception("Multiple story templates found with name: " + storyName);
            }
            template = filteredStoryTemplates.First();
        }
        else
        {
            template = filteredCampaignTemplates.Random();
        }
        // Only the random path can reach here without a template, because a name match that got
        // this far already holds exactly one.
        if(template == null)
        {
            throw new Exception("Could not campaign template: " + category.ToString() + " and specified story name: " + storyName);
        }
        return template;
    }

   

 
}
