/*
 * Rebuilds a saved session from database views into the game models: the artifact market, the
 * campaign and its missions, the knowledge mirrors, the dead crew and their logs and corpses, the
 * enemy agents on artifacts, and the deadnauts with their equipment. Every step reads one or more
 * views through PullDataFromView and resolves row ids through dictionaries keyed by dbRef, so an
 * unknown id raises KeyNotFoundException. The steps depend on each other's output. The crew
 * lookups read Location.Crew, which LoadDeadCrew fills. LoadThreatKnowledge expects enemies
 * already attached to start markers by AssociateThreatsToArtifacts. Any inconsistent row aborts
 * the load with an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;

public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
	private void LoadMarket(Dictionary<int, ArtifactGameModel> allArtifactLookup, KnowledgeManager km)
	{
		// Every market row must belong to the knowledge manager passed in; a row for any other
		// dbRef stops the load instead of being skipped.
		DataTable marketArtifactsTable = PullDataFromView("session_artifacts_market");
		foreach (DataRow r in marketArtifactsTable.Rows)
		{
			ArtifactGameModel ent = allArtifactLookup[Convert.ToInt32(r["artifact"])];
			int knowledgeRef = Convert.ToInt32(r["knowledge"]);
			if (km.dbRef != knowledgeRef)
			{
				throw new Exception("Market artifact not associated with this knowledge manager");
			}
			km.AddItemToMarket(ent);
		}

		// Each purchased artifact goes through AddItemToMarket and then PurchaseItem, in that
		// order, so it passes through the market before it is marked as bought.
		DataTable purchasedArtifactsTable = PullDataFromView("session_artifacts_purchased");
		foreach (DataRow r in purchasedArtifactsTable.Rows)
		{
			ArtifactGameModel ent = allArtifactLookup[Convert.ToInt32(r["artifact"])];
			int knowledgeRef = Convert.ToInt32(r["knowledge"]);
			if (km.dbRef != knowledgeRef)
			{
				throw new Exception("Purchased artifact not associated with this knowledge manager");
			}

			km.AddItemToMarket(ent);
			km.PurchaseItem(ent);
		}

		// After both passes, an empty known-item set is treated as a broken session and throws.
		if (!km.GetKnownItems().Any())
		{
			throw new Exception("Could not load any purchased items");
		}
	}

	private Campaign LoadCampaign(DomainGameModel domain, KnowledgeManager km)
	{
		// c stays null until a campaign row is read; the mission rows below read c.dbRef, so
		// exactly one campaign row is expected.
		Campaign c = null;
		DataTable campaignTable = PullDataFromView("session_campaigns");
		foreach (DataRow r in campaignTable.Rows)
		{
			long domainRef = Convert.ToInt32(r["domain"]);
			if (domain.dbRef != domainRef)
			{
				throw new Exception("Campaign domain reference doesn't match domain");
			}
			else if (c != null)
			{
				throw new Exception("Can't assign campaign, already assigned");
			}
			else
			{
				c = new Campaign();
				c.dbRef = Convert.ToInt32(r["id"]);
				c.template = RootTemplateManager.instance.campaigns.CampaignTemplateLookup[Convert.ToInt32(r["template_id"])];
				c.Name = ((string)r["name"]);
			}
		}

		var allLocations = domain.sectors.SelectMany((s) => s.locations).ToList();
		DataTable missionTable = PullDataFromView("session_missions");
		foreach (DataRow r in missionTable.Rows)
		{
			Mission m = new Mission();
			m.dbRef = Convert.ToInt32(r["id"]);
			// The date must match "yyyy.MM.dd HH:mm" exactly, or ParseExact throws
			// FormatException.
			m.DeadnautDiscoveryDate = DateTime.ParseExact((string)r["date"], "yyyy.MM.dd HH:mm", null);
			if (Convert.ToBoolean(r["is_complete"]))
			{
				m.CompleteMission();
			}
			m.Level = Convert.ToInt32(r["level"]);
			m.KillAllPortals = Convert.ToBoolean(r["goal_portals"]);
			m.KillAllArtifacts = Convert.ToBoolean(r["goal_artifacts"]);
			m.KillAllThreats = Convert.ToBoolean(r["goal_all_threats"]);
			m.RecoverShipLog = Convert.ToBoolean(r["goal_shiplog"]);
			m.InvestigateAllClues = Convert.ToBoolean(r["goal_investigate_all"]);
			m.Purify = Convert.ToBoolean(r["goal_power_control_repair"]);

			// First throws InvalidOperationException when no location in the domain's sectors has
			// this id; the mission also becomes the location's CampaignMission.
			m.Location = allLocations.ToList().First((l) => l.dbRef == Convert.ToInt32(r["location"]));
			m.Location.CampaignMission = m;

			// Checked per mission row, so a mission belonging to another campaign aborts the whole
			// load.
			if (c.dbRef != Convert.ToInt32(r["campaign"]))
			{
				throw new Exception("Can't associate mission with campaign: mission referencing some other campaign");
			}
			c.Missions.Add(m);
		}

		// A campaign with no missions is rejected.
		if (c.Missions.Count == 0)
		{
			throw new Exception("Loaded a campaign, but no missions found");
		}

		// sort missions by level, ascending
		c.Missions = c.Missions.OrderBy((m) => m.Level).ToList();
		// The lookup is built after sorting and throws if two missions share a dbRef.
		Dictionary<long, Mission> missionLookup = c.Missions.ToDictionary((m) => m.dbRef, (m) => m);

		// the first mission is also the start date of the game
		Campaign.GameStartDate = c.Missions[0].DeadnautDiscoveryDate;

		DataTable shiplogTable = PullDataFromView("session_missions_shiplogs");
		foreach (DataRow r in shiplogTable.Rows)
		{
			Mission m = missionLookup[Convert.ToInt32(r["mission"])];
			m.ShipLog.Add((string)r["entry"]);
		}

		DataTable transcriptTable = PullDataFromView("session_missions_transcripts");
		foreach (DataRow r in transcriptTable.Rows)
		{
			Mission m = missionLookup[Convert.ToInt32(r["mission"])];
			m.Transcript.Add((string)r["entry"]);
		}

		// Mirrors are created lazily: the first knowledge row of a mission creates and registers
		// its MissionMirror, and later rows reuse it. Missions with no rows keep a null Knowledge.
		DataTable knowledgMissionTable = PullDataFromView("session_missions_knowledge");
		foreach (DataRow r in knowledgMissionTable.Rows)
		{
			Mission m = missionLookup[Convert.ToInt32(r["mission"])];
			string prop = (string)r["prop"];
			if (m.Knowledge == null)	// create mirror if it doesn't exist
			{
				m.Knowledge = new MissionMirror(m, km);
				km.Missions.Add(m, m.Knowledge);
			}
			m.Knowledge.SetKnown(null, prop);
		}

		return c;
	}

	private void LoadThreatKnowledge(IEnumerable<LocationGameModel> locs, List<AgentTemplate> enemyTypes, AgentTemplate hostTemplate, KnowledgeManager km)
	{
		// locations
		Dictionary<long, LocationGameModel> locationLookup = locs.ToDictionary((l) => l.dbRef, (l) => l);

		// crew
		Dictionary<long, AlienAgentGameModel> crewLookup = locs.SelectMany((l) => l.Crew).ToDictionary((c) => c.dbRef, (c) => c);

		// The host template is added beside the enemy templates so one lookup serves every species
		// row; Add throws if its dbRef equals an enemy template's.
		Dictionary<long, AgentTemplate> enemyTemplateLookup = enemyTypes.ToDictionary((e) => e.dbRef, (e) => e);
		enemyTemplateLookup.Add(hostTemplate.dbRef, hostTemplate);

		// load known stuff for host & enemy species
		DataTable speciesKnowledgeTable = PullDataFromView("session_agent_templates_knowledge");
		foreach (DataRow r in speciesKnowledgeTable.Rows)
		{
			AgentTemplate template = enemyTemplateLookup[Convert.ToInt32(r["agent"])];
			string prop = (string)r["prop"];

			// Host species get an AlienSpeciesMirror built and registered here. Other species are
			// registered through km.Register, which must leave an EnemySpeciesMirror in
			// template.Knowledge for the cast below.
			if (template.baseAgentType == AgentTemplate.AgentClasses.HOST)
			{
				if (template.Knowledge == null)	// create mirror if it doesn't exist
				{
					template.Knowledge = new AlienSpeciesMirror(template, km);
					km.AlienSpeciesKnowledge.Add(template, template.Knowledge as AlienSpeciesMirror);
				}
				(template.Knowledge as AlienSpeciesMirror).SetKnown(null, prop);
			}
			else
			{
				if (template.Knowledge == null)	// register template and create mirror if it doesn't exist
				{
					km.Register(template);
				}
				(template.Knowledge as EnemySpeciesMirror).SetKnown(null, prop);
			}
		}

		// associate knowledge to host agent individuals
		var currentHost = crewLookup.First().Value;

		// currentHost caches the last crew member and is re-looked-up only when the agent id
		// changes. crewLookup.First() throws if no location has crew.
		DataTable agentKnowledgeTable = PullDataFromView("vw_session_agents_knowledge");
		foreach (DataRow r in agentKnowledgeTable.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent"]);
			if (agentRef != currentHost.dbRef)
			{
				currentHost = crewLookup[agentRef];
			}

			string prop = (string)r["prop"];

			// Each host individual's mirror is created on its first knowledge row and registered
			// once in HostAgentIndividuals.
			if (currentHost.Knowledge == null)	// create mirror if it doesn't exist
			{
				currentHost.Knowledge = new AlienAgentMirror(currentHost, km);
				km.HostAgentIndividuals.Add(currentHost, currentHost.Knowledge);
			}

			currentHost.Knowledge.SetKnown(null, prop);
		}

		// create knowledge mirrors for enemy agents placed on start markers
		foreach (var loc in locationLookup.Values)
		{
			foreach (var ap in loc.ArtifactPositions)
			{
				// Only start-marker artifacts carry a loaded enemy; each one gets a fresh
				// EnemyAgentMirror.
				if (ap.Value.HasComponentProperty(typeof(StartMarkerProperty)))
				{
					EnemyAgentGameModel loadedEnemy = ap.Value.GetAgentOnStartMarker() as EnemyAgentGameModel;
					// A mirror already present means this pass ran twice for the same agents, and
					// that throws.
					if (loadedEnemy.Knowledge != null)
					{
						throw new Exception("Loaded enemy already has knowledge mirror");
					}
					loadedEnemy.Knowledge = new EnemyAgentMirror(loadedEnemy, km);
					km.EnemyAgentIndividuals.Add(loadedEnemy, loadedEnemy.Knowledge);
				}
			}
		}
	}

	private void LoadLocationKnowledge(IEnumerable<LocationGameModel> locs, KnowledgeManager km)
	{
		// locations
		Dictionary<long, LocationGameModel> locationLookup = locs.ToDictionary((l) => l.dbRef, (l) => l);

		// associated known stuff from locations
		DataTable locationKnowledgeTable = PullDataFromView("session_locations_knowledge");
		foreach (DataRow r in locationKnowledgeTable.Rows)
		{
			LocationGameModel loc = locationLookup[Convert.ToInt32(r["location"])];
			string prop = (string)r["prop"];
			if (loc.Knowledge == null)	// create mirror if it doesn't exist
			{
				loc.Knowledge = new LocationMirror(loc, km);
				km.Locations.Add(loc, loc.Knowledge);
			}

			loc.Knowledge.SetKnown(null, prop);
		}

		// partitions
		Dictionary<long, PartitionGameModel> partitionLookup = locs.SelectMany((l) => l.Partitions).ToDictionary((p) => p.dbRef, (p) => p);

		// associated known stuff from partitions
		DataTable partitionKnowledgeTable = PullDataFromView("session_partitions_knowledge");
		foreach (DataRow r in partitionKnowledgeTable.Rows)
		{
			PartitionGameModel part = partitionLookup[Convert.ToInt32(r["partition"])];
			// The partition view names its property column "known_property", unlike the "prop"
			// column of the other knowledge views.
			string prop = (string)r["known_property"];
			if (part.Knowledge == null)	// create mirror if it doesn't exist
			{
				part.Knowledge = new PartitionMirror(part, km);
				km.Partitions.Add(part, part.Knowledge);
			}

			part.Knowledge.SetKnown(null, prop);
		}
	}

	private void AssociateThreatsToArtifacts(Dictionary<AgentTemplate.Morphologies, AgentTemplate> enemyTypes, Dictionary<int, ArtifactGameModel> allArtifactLookup, IEnumerable<LocationGameModel> locs)
	{
		// Materialised because every start-marker and totem row below searches the locations
		// again.
		locs = locs.ToList();
		Dictionary<long, AgentTemplate> enemyTemplateLookup = enemyTypes.Values.ToDictionary((e) => e.dbRef, (e) => e);

		// check that we have a template per type
		if (enemyTypes.Count != 4)
		{
			// Any count other than four throws, with the message listing the morphologies that
			// were supplied. The lookup above is built first and throws on duplicate dbRefs.
			throw new Exception("Not enough enemy morph templates: " + StringUtilities.JoinAsString(enemyTypes.Values.Select((t) => t.Morphology), ",", true));
		}

		// for tracking generated agents we associate to artifacts...
		AgentTemplate currentEnemy = enemyTemplateLookup.First().Value;

		// Rows for templates outside the enemy lookup, such as the host, are skipped. currentEnemy
		// is only a cache of the last matched template and does not need sorted rows.
		DataTable table = PullDataFromView("vw_session_agent_templates_accessible_artifacts");
		foreach (DataRow r in table.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent"]);

			// if lookup doesn't contain key (ref agent) continue
			if (!enemyTemplateLookup.ContainsKey(agentRef)) { continue; }

			// cache the current template to avoid repeated lookups
			if (agentRef != currentEnemy.dbRef && enemyTemplateLookup.ContainsKey(agentRef))
			{
				currentEnemy = enemyTemplateLookup[agentRef];
			}

			ArtifactGameModel startMarkerAssociated = allArtifactLookup[Convert.ToInt32(r["artifact"])];

			// add artifact to accessible artifacts with default weight
			currentEnemy.accessibleArtifacts.Add(startMarkerAssociated, 100);
		}

		// this lookup is specifically for adding agents onto totems
		Dictionary<LocationGameModel, HashSet<EnemyAgentGameModel>> totemsToAddAgents = new Dictionary<LocationGameModel, HashSet<EnemyAgentGameModel>>();

		// attach enemies to start markers
		DataTable enemyStartTable = PullDataFromView("vw_session_artifacts_starting_agents");
		// Every start-marker row creates a new enemy instance, so one template can place several
		// agents. Each agent is also recorded under its location for the totem pass.
		foreach (DataRow r in enemyStartTable.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent_template_dbref"]);

			// if lookup doesn't contain key (ref agent) continue
			if (!enemyTemplateLookup.ContainsKey(agentRef)) { continue; }

			// cache the current template to avoid repeated lookups
			if (agentRef != currentEnemy.dbRef)
			{
				currentEnemy = enemyTemplateLookup[agentRef];
			}

			ArtifactGameModel startMarker = allArtifactLookup[Convert.ToInt32(r["start_marker_dbref"])];

			var newEnemy = new EnemyAgentGameModel(currentEnemy);
			startMarker.AttachAgentToStartMarker(newEnemy);

			// find the location in which the start marker occurs to see if we need to add to a totem result later...

			LocationGameModel startMarkerLocation = locs.FirstOrDefault((l) => l.ArtifactPositions.Values.Contains(startMarker));

			if (startMarkerLocation != null)
			{
				if (!totemsToAddAgents.ContainsKey(startMarkerLocation))
				{
					totemsToAddAgents.Add(startMarkerLocation, new HashSet<EnemyAgentGameModel>());
				}

				totemsToAddAgents[startMarkerLocation].Add(newEnemy);
			}
			else
			{
				throw new Exception("Could not find location reference for start marker: " + startMarker.dbRef + " | template " + currentEnemy.Morphology);
			}
		}

		// attach totem agents to totems
		DataTable totemTable = PullDataFromView("vw_session_artifacts_totem_agents");
		// Totems are filled from agents placed in the same location with the same template. A
		// matched agent is removed from the set, so no agent controls two totems. For example, two
		// template-7 agents in a location and one template-7 totem row leave one agent unclaimed.
		foreach (DataRow r in totemTable.Rows)
		{
			int templateId = Convert.ToInt32(r["agent_template_dbref"]);

			// if lookup doesn't contain key (ref agent) continue
			if (!enemyTemplateLookup.ContainsKey(templateId)) { continue; }

			// cache the current template to avoid repeated lookups
			if (templateId != currentEnemy.dbRef)
			{
				currentEnemy = enemyTemplateLookup[templateId];
			}

			ArtifactGameModel totem = allArtifactLookup[Convert.ToInt32(r["totem_marker_dbref"])];

			var foundLoc = locs.FirstOrDefault((l) => l.ArtifactPositions.Values.Contains(totem));

			// Throws if the totem is in no location, or if its location got no start-marker
			// agents.
			if (foundLoc != null && totemsToAddAgents.ContainsKey(foundLoc))
			{
				var matchingAgent = totemsToAddAgents[foundLoc].FirstOrDefault((e) => e.template.dbRef == templateId);
				if (matchingAgent != null)
				{
					totem.AttachEnemyForControl(matchingAgent);
					totemsToAddAgents[foundLoc].Remove(matchingAgent);
				}
				else
				{
					throw new Exception("Tried to add enemy to totem, couldn't find one");
				}
			}
			else
			{
				throw new Exception("Could not find location for totem or added enemies not found");
			}
		}

		// add spawned agents to portals
		DataTable portalTable = PullDataFromView("vw_session_artifacts_portal_agents");
		foreach (DataRow r in portalTable.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent_template_dbref"]);

			// if lookup doesn't contain key (ref agent) continue
			if (!enemyTemplateLookup.ContainsKey(agentRef)) { continue; }

			// cache the current template to avoid repeated lookups
			if (agentRef != currentEnemy.dbRef)
			{
				currentEnemy = enemyTemplateLookup[agentRef];
			}

			ArtifactGameModel portal = allArtifactLookup[Convert.ToInt32(r["portal_marker_dbref"])];
			// Portals record the template with the row's weight rather than a concrete agent.
			portal.AddSpawnedAgentTemplate(currentEnemy, Convert.ToInt32(r["weight"]));
		}
	}

	private void LoadCrewLogsAndCorpses(IEnumerable<LocationGameModel> locs, Dictionary<int, ArtifactGameModel> allArtifactLookup, KnowledgeManager km)
	{
		// crew
		Dictionary<long, AlienAgentGameModel> crewLookup = locs.SelectMany((l) => l.Crew).ToDictionary((c) => c.dbRef, (c) => c);

		// Like the host cache in LoadThreatKnowledge, currentCrew is re-looked-up only when the
		// agent id changes; First() throws if there is no crew.
		AlienAgentGameModel currentCrew = crewLookup.First().Value;

		DataTable crewLogsTable = PullDataFromView("vw_session_agents_crewlogs");
		foreach (DataRow r in crewLogsTable.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent"]);
			if (agentRef != currentCrew.dbRef)
			{
				currentCrew = crewLookup[agentRef];
			}

			// The crew log is created on the first row for an agent. Each further row for that
			// agent is passed to ImportCrewLogData on the same log.
			if (currentCrew.CrewLog == null)
			{
				currentCrew.CrewLog = new CrewLog(currentCrew);
			}

			currentCrew.CrewLog.ImportCrewLogData(r);
		}

		// Each corpse row gets its own CrewClue bound to the knowledge manager and is attached
		// together with the crew member it belongs to.
		DataTable corpsesTable = PullDataFromView("session_artifacts_corpses");
		foreach (DataRow r in corpsesTable.Rows)
		{
			currentCrew = crewLookup[Convert.ToInt32(r["agent"])];

			CrewClue clue = new CrewClue(km);

			ArtifactGameModel corpse = allArtifactLookup[Convert.ToInt32(r["artifact"])];
			corpse.AttachClue(clue, currentCrew);
		}

		// This pass depends on the crew-log pass above, since an artifact can only carry a log
		// that was already imported for that agent.
		DataTable crewLogsLocationTable = PullDataFromView("session_artifacts_crewlogs");
		foreach (DataRow r in crewLogsLocationTable.Rows)
		{
			currentCrew = crewLookup[Convert.ToInt32(r["agent_of_log"])];

			if (currentCrew.CrewLog == null)
			{
				throw new Exception("Could not attach crew log to corpse; no crew log reference");
			}

			currentCrew.CrewLog.AttachToArtifact(allArtifactLookup[Convert.ToInt32(r["artifact"])]);
		}
	}

	private void LoadDeadCrew(IEnumerable<LocationGameModel> locs, AgentTemplate hostTemplate, KnowledgeManager km)
	{
		// locations
		Dictionary<long, LocationGameModel> locationLookup = locs.ToDictionary((l) => l.dbRef, (l) => l);

		// loc starts at the first location and switches only when the row's location id changes;
		// an empty locs throws here.
		LocationGameModel loc = locs.First();

		Dictionary<int, AlienAgentGameModel> crewLookup = new Dictionary<int, AlienAgentGameModel>();

		DataTable crewTable = PullDataFromView("vw_session_agents_deadcrew");
		foreach (DataRow r in crewTable.Rows)
		{
			int locationRef = Convert.ToInt32(r["location_dbref"]);
			if (loc.dbRef != locationRef)
			{
				loc = locationLookup[locationRef];
			}

			// LoadAgent builds the agent from the row with the host template; the result is used
			// as an AlienAgentGameModel throughout.
			AgentGameModel agent = LoadAgent(r, hostTemplate);

			loc.Crew.Add(agent as AlienAgentGameModel);

			// create a "best effort" attempt at replicating the player's previous knowledge of theses agents
			// since they won't appear in regular knowledge import

			(agent as AlienAgentGameModel).Knowledge = new AlienAgentMirror((agent as AlienAgentGameModel), km);	// create mirror
			// The mirror is created for every dead crew member, so each knowledge row below finds
			// one without a null check.
			km.HostAgentIndividuals.Add((agent as AlienAgentGameModel), (agent as AlienAgentGameModel).Knowledge);

			// create lookups for knowledge import
			crewLookup.Add((int)(agent as AlienAgentGameModel).dbRef, agent as AlienAgentGameModel);

			// force agent to be assigned to this location
			(agent as AlienAgentGameModel).AssignedTo = loc;
		}

		// Each agent id here must be one of the dead crew loaded above, or the lookup throws.
		DataTable knowledgeTable = PullDataFromView("session_agents_knowledge");
		foreach (DataRow r in knowledgeTable.Rows)
		{
			int agentRef = Convert.ToInt32(r["agent"]);

			// any agent associated in agent knowledge should also exist as one of the deadcrew we loaded
			AlienAgentGameModel agent = crewLookup[agentRef];

			// add availability
			string prop = (string)r["prop"];

			// add known item
			agent.Knowledge.SetKnown(null, prop);
		}
	}

	private List<DeadnautAgentGameModel> LoadDeadnauts(AgentTemplate deadnautTemplate, KnowledgeManager km, Dictionary<int, ArtifactGameModel> artifactLookup)
	{
		List<DeadnautAgentGameModel> deadnauts = new List<DeadnautAgentGameModel>();
		DataTable deadnautTable = PullDataFromView("vw_session_agents_deadnauts");

		// Each row becomes an agent built from the deadnaut template, and a session with none
		// throws.
		foreach (DataRow r in deadnautTable.Rows)
		{
			AgentGameModel agent = LoadAgent(r, deadnautTemplate);
			deadnauts.Add(agent as DeadnautAgentGameModel);
		}

		if (!deadnauts.Any())
		{
			throw new Exception("Could not load any deadnauts");
		}

		// import backstories, death strings, mutation results and relationships
		LoadBackstories(deadnauts);
		// Backstories, deaths, mutations and relationships all resolve agent ids against this
		// list, so the agents must be loaded first.
		LoadDeathsAndMutations(deadnauts);
		LoadRelationships(deadnauts);

		DataTable equippedTable = PullDataFromView("session_agents_equipped");
		foreach (DataRow r in equippedTable.Rows)
		{
			// First throws if the equipped row names an agent that is not among the loaded
			// deadnauts.
			DeadnautAgentGameModel dn = deadnauts.First((d) => d.dbRef == Convert.ToInt32(r["agent"]));

			// The slot name is parsed ignoring case, and an unknown name throws ArgumentException.
			ArtifactTemplateManager.EquipTypes slot = (ArtifactTemplateManager.EquipTypes)Enum.Parse(typeof(ArtifactTemplateManager.EquipTypes), (string)r["slot"], true);
			ArtifactGameModel item = artifactLookup[Convert.ToInt32(r["artifact"])];

			if (slot != ArtifactTemplateManager.EquipTypes.STIM)
			{
				// Non-stim slots hold one item, so a later row for the same slot replaces the
				// earlier one.
				dn.EquippedItems[slot] = item;
			}
			else
			{
				// Stim items fill slot 0 and then slot 1; a third stim row overwrites slot 1.
				if (dn.EquippedStimItems[0] == null)
				{
					dn.EquippedStimItems[0] = item;
				}
				else
				{
					dn.EquippedStimItems[1] = item;
				}
			}
		}
		
		return deadnauts;
	}

	private void LoadRelationships(IEnumerable<DeadnautAgentGameModel> deadnauts)
	{
		Dictionary<long, DeadnautAgentGameModel> deadnautLookup = deadnauts.ToDictionary((d) => d.dbRef, (d) => d);

		DataTable table = PullDataFromView("session_agents_relationships");
		foreach (DataRow r in table.Rows)
		{
			// Both ends of a relationship must be loaded deadnauts, and each row sets the score
			// from the first agent toward the other.
			DeadnautAgentGameModel dn = deadnautLookup[Convert.ToInt32(r["agent"])];
			DeadnautAgentGameModel target = deadnautLookup[Convert.ToInt32(r["other_agent"])];
			int score = Convert.ToInt32(r["score"]);
			dn.SetRelationship(target, score, false);
		}
	}

	private void LoadDeathsAndMutations(IEnumerable<DeadnautAgentGameModel> deadnauts)
	{
		Dictionary<long, DeadnautAgentGameModel> deadnautLookup = deadnauts.ToDictionary((d) => d.dbRef, (d) => d);

		// Mutation results and death strings both read the "result" column and are appended in row
		// order.
		DataTable table = PullDataFromView("session_agents_mutation_results");
		foreach (DataRow r in table.Rows)
		{
			DeadnautAgentGameModel dn = deadnautLookup[Convert.ToInt32(r["agent"])];
			dn.MutationResults.Add((string)r["result"]);
		}

		table = PullDataFromView("session_agents_death_strings");
		foreach (DataRow r in table.Rows)
		{
			DeadnautAgentGameModel dn = deadnautLookup[Convert.ToInt32(r["agent"])];
			dn.DeathStrings.Add((string)r["result"]);
		}
	}
}
