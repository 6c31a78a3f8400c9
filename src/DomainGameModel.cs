/*
 * Holds a domain's sectors, enemy types, final templates, knowledge manager and current campaign.
 * FromTemplate copies id, name and description from a DomainTemplate and creates a new
 * KnowledgeManager. RegisterGeneratedTemplate records each generated agent template once and files
 * it under its parent in a lineage map.
 */
using System.Collections.Generic;

public class DomainGameModel : GameModel
{
	public long dbRef = -1L;

	public KnowledgeManager KnowledgeManager;

	private Campaign _currentCampaign;

	public HashSet<SectorGameModel> sectors = new HashSet<SectorGameModel>();

	private HashSet<AgentTemplate> generatedTemplates = new HashSet<AgentTemplate>();

	/// <summary>
	/// A parent appears as a key only after its first child is registered.
	/// </summary>
	private Dictionary<AgentTemplate, HashSet<AgentTemplate>> lineage = new Dictionary<AgentTemplate, HashSet<AgentTemplate>>();

	public Dictionary<AgentTemplate.Morphologies, AgentTemplate> EnemyTypes = new Dictionary<AgentTemplate.Morphologies, AgentTemplate>();

	public int templateID { get; set; }

	public string templateName { get; set; }

	public string templateDesc { get; set; }

	public string name { get; set; }

	public string desc { get; set; }

	public Campaign CurrentCampaign
	{
		get
		{
			return _currentCampaign;
		}
		set
		{
			_currentCampaign = value;
		}
	}

	public AgentTemplate FinalDeadnautTemplate { get; set; }

	public AgentTemplate FinalHostTemplate { get; set; }

	public AgentTemplate FinalEnemyTemplate { get; set; }

	public void RegisterGeneratedTemplate(AgentTemplate template)
	{
		// Both checks throw before any state changes, so a rejected template leaves both
		// collections untouched.
		if (generatedTemplates.Contains(template))
		{
			throw new System.Exception("Generated template already registered: " + template.name);
		}
		if (template.ParentTemplate == null)
		{
			throw new System.Exception("Generated template needs parent template: " + template.name);
		}
		generatedTemplates.Add(template);
		if (!lineage.ContainsKey(template.ParentTemplate))
		{
			lineage.Add(template.ParentTemplate, new HashSet<AgentTemplate>());
		}
		lineage[template.ParentTemplate].Add(template);
	}

	public override void FromTemplate(ModelTemplate template)
	{
		// The cast throws for any other ModelTemplate subtype, and name is always "Domain"
		// whatever the template holds.
		DomainTemplate domainTemplate = (DomainTemplate)template;
		name = "Domain";
		templateID = domainTemplate.id;
		templateName = domainTemplate.name;
		templateDesc = domainTemplate.desc;
		KnowledgeManager = new KnowledgeManager(true);
	}
}
