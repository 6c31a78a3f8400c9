/*
 * Keeps one crew member's log as numbered entries, each with a text, a secret that decides what
 * happens when the log is found, and a time. Entries come in through the LoadLogEvent overloads or
 * ImportCrewLogData, and leave through CrewLogData, GetDiscoveredLog and GetTimestampsAndStrings.
 * Discover goes through every entry and runs each secret's effect through the helper methods. It
 * drops entries whose effect fails or is gated by Difficulty, then calls RemoveClue on AttachedTo,
 * so AttachedTo must be set before Discover runs. The constructors that take a start time write an
 * opening CREW_MEMBER_REVEAL entry.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;

public class CrewLog : IClue
{
	/// <summary>
	/// Decides which branch Discover takes for an entry: NONE does nothing, CREW_MEMBER_REVEAL runs
	/// whatever the bonus is, and every other value is checked against Difficulty and then needs
	/// its helper method to succeed.
	/// </summary>
	public enum SECRETS
	{
		NONE = 0,
		CREW_MEMBER_REVEAL = 1,
		DOOR_CODE = 2,
		WATCHER_FREEZE = 3,
		KNOWLEDGE_CACHE = 4,
		LAYOUT_REVEAL = 5,
		ENEMY_KNOWLEDGE = 6,
	}

	/// <summary>
	/// These three dictionaries share their keys, and every key must be in all three, because
	/// CrewLogData, Discover and GetDiscoveredLog look up the other two with each key of one.
	/// </summary>
	private Dictionary<int, string> Descriptions = new Dictionary<int, string>();
	private Dictionary<int, SECRETS> Functions = new Dictionary<int, SECRETS>();
	private Dictionary<int, System.DateTime> TimeStamps = new Dictionary<int, System.DateTime>();

	/// <summary>
	/// Built once, on the first read of GetDiscoveredLog, and never rebuilt, so entries added,
	/// removed or imported afterwards do not show up in it.
	/// </summary>
	private Dictionary<System.DateTime, string> _discoveredLog;


	/// <summary>
	/// Texts for entries that are given a secret but no description. NONE and CREW_MEMBER_REVEAL
	/// have no list, so an empty description with CREW_MEMBER_REVEAL makes the lookup in
	/// LoadLogEvent throw. DecreaseDoorChallenge fills in the %ROOM_NAME% placeholder.
	/// </summary>
	public static Dictionary<SECRETS, List<string>> SecretDescriptions = new Dictionary<SECRETS, List<string>>()
	{
		{ SECRETS.DOOR_CODE, new List<string>() {
			"Found some access codes for %ROOM_NAME%",
			"Here's a security override for %ROOM_NAME%",
			"These codes should reduce the security around %ROOM_NAME%"
		}},
		{ SECRETS.WATCHER_FREEZE, new List<string>() {
			"Found a bug with the Watcher code",
			"Here's how to freeze the Watchers",
			"I found a way to force the Watchers to freeze"
		}},
		{ SECRETS.KNOWLEDGE_CACHE, new List<string>() {
			"I think I've found some valuable research",
			"I discovered something interesting in the archives",
			"I wonder if my new dataset will be useful"
		}},
		{ SECRETS.LAYOUT_REVEAL, new List<string>() {
			"Here's a new blueprint of the ship's layout"
		}},
		{ SECRETS.ENEMY_KNOWLEDGE, new List<string>() {
			"I've uploaded some new information about those... things"
		}}
	};


	public DataTable CrewLogData
    {
        get
        {
			// The columns are untyped, so each value is stored as a string; for example entry key
			// 0 becomes "0". The date format is the same one that ImportCrewLogData parses.
			DataTable table = new DataTable();
			table.Columns.Add("entry");
			table.Columns.Add("desc");
			table.Columns.Add("function");
			table.Columns.Add("date");

			foreach (var kvp in Descriptions)
			{
				DataRow dr = table.NewRow();
				dr[0] = kvp.Key;
				dr[1] = kvp.Value;
				dr[2] = Functions[kvp.Key].ToString();
				dr[3] = TimeStamps[kvp.Key].ToString("yyyy.MM.dd HH:mm");
				table.Rows.Add(dr);
			}

			return table;
        }
    }

	public Dictionary<System.DateTime, string> GetDiscoveredLog
	{
        get
        {
            // If two entries have the same timestamp, this throws and the message shows both
            // texts. LoadLogEvent(0, ...) can cause this, because it reuses the latest timestamp.
            if (_discoveredLog == null)
			{
				_discoveredLog = new Dictionary<System.DateTime, string>();
				foreach (int i in Descriptions.Keys)
				{
					if (_discoveredLog.ContainsKey(TimeStamps[i])) throw new System.Exception($"Could not add timestamp, already exists: {Descriptions[i]}\n Old one: {_discoveredLog[TimeStamps[i]]}");
					_discoveredLog.Add(TimeStamps[i], Descriptions[i]);
				}
			}

            return _discoveredLog;
        }
	}

	public ArtifactGameModel AttachedTo { get; set; }
	public AlienAgentGameModel CrewMember { get; set; }
	public int Difficulty { get; set; }

	/// <summary>
	/// No entry is written here, so the minute-offset LoadLogEvent overloads throw on First() until
	/// some entry with a timestamp exists.
	/// </summary>
	public CrewLog(AlienAgentGameModel crewMember)
	{
		this.CrewMember = crewMember;
	}

	public CrewLog(System.DateTime startTime, AlienAgentGameModel crewMember)
	{
		AssociateWithAlienAgentGameModel(startTime, crewMember);
	}

	public CrewLog(System.DateTime startTime, ArtifactGameModel attachToArtifact, AlienAgentGameModel crewMember)
	{
		// The opening entry is written before the log is attached to the artifact.
		AssociateWithAlienAgentGameModel(startTime, crewMember);
		AttachToArtifact(attachToArtifact);
	}

	public void AttachToArtifact(ArtifactGameModel attachToArtifact)
	{
		// First() throws if no component template has isCrewLog set. The crew log component is
		// added to the artifact before the log registers itself as its clue.
		var template = Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates.Where(ct => ct.isCrewLog).First();
		ComponentGameModel cgm = new ComponentGameModel();
		cgm.FromTemplate(template);
		attachToArtifact.AddComponent(cgm, false);

		attachToArtifact.AttachClue(this);
	}

	private void AssociateWithAlienAgentGameModel(System.DateTime time, AlienAgentGameModel crewMember)
	{
		CrewMember = crewMember;
		// The description is not empty, so no template text is used, and CREW_MEMBER_REVEAL still
		// works without an entry in SecretDescriptions.
		LoadLogEvent(time, "Personal log of " + crewMember.FullNameAndRank, CrewLog.SECRETS.CREW_MEMBER_REVEAL);
	}

	public void LoadLogEvent(System.DateTime time, string description, SECRETS secret)
	{ 
		// A missing text is filled in only for entries that have a secret. A NONE entry keeps its
		// null or empty description.
		if (secret != SECRETS.NONE && string.IsNullOrEmpty(description))
		{
			description = SecretDescriptions[secret].Random() + ". " ;
		}

		// The new key is the current count, which assumes keys run from 0 without gaps. After
		// Discover removes key 1 from keys 0, 1 and 2, the count is 2, and Add throws because key
		// 2 already exists.
		int idx = Descriptions.Count;
		Descriptions.Add(idx, description);
		Functions.Add(idx, secret);
		TimeStamps.Add(idx, time);
	}

	public SituationLog LoadLogEvent(System.DateTime time, string description)
	{
		LoadLogEvent(time, description, SECRETS.NONE);
		// Count - 1 is the key of the entry just added only while the keys have no gaps.
		return new SituationLog(this, Descriptions.Count - 1);
	}

	public void LoadLogEvent(int minutes, string description)
	{
		// The offset is counted from the latest timestamp, not the first. For example, a latest
		// time of 10:00 with minutes = 30 gives 10:30; negative minutes go back in time.
		var day = TimeStamps.Values.OrderByDescending(ts => ts).First();
		day = day.AddMinutes(minutes);
		LoadLogEvent(day, description, SECRETS.NONE);
	}

	public void LoadLogEvent(int minutes, string description, SECRETS secret)
	{
		var day = TimeStamps.Values.OrderByDescending(ts => ts).First();
		day = day.AddMinutes(minutes);
		LoadLogEvent(day, description, secret);
	}

	/// <summary>
	/// Always returns true. With Difficulty 3 and bonus 2, a DOOR_CODE entry is removed without its
	/// effect running, while NONE and CREW_MEMBER_REVEAL entries are kept.
	/// </summary>
	public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus)
	{
		// Collects the entries that were skipped or failed. They are removed
		// after the loop so the dictionaries are not changed while indexed.
		List<int> indicesToRemove = new List<int>();
		// Iterates a snapshot of the existing keys, so gaps left by earlier removals are skipped.
		foreach (int i in Descriptions.Keys.ToList())
		{
			switch (Functions[i])
			{
				case SECRETS.NONE:
					// no-op
					break;
				case SECRETS.CREW_MEMBER_REVEAL:
					string desc = "Found a personal log. ";
					// The surname and rank are added to the spoken line only while the agent's
					// name is still unknown.
					if (CrewMember.Knowledge.AgentName == null)
					{
						desc = desc + CrewMember.SecondNameAndRank + ". ";
					}

					if (discoveredBy != null) discoveredBy.Say(desc);
					// This runs even when discoveredBy is null; only the speech is skipped.
					RevealCrewMemberNameAndRank(discoveredBy);
					break;
				default:

					if (bonus < Difficulty)
					{
						indicesToRemove.Add(i);
						continue;
					}

					bool success = false;

					switch (Functions[i])
					{
						case SECRETS.DOOR_CODE:
							success = DecreaseDoorChallenge(discoveredBy, i);
							break;
						case SECRETS.KNOWLEDGE_CACHE:
							success = AddKnowledgeCache(discoveredBy);
							break;
						case SECRETS.LAYOUT_REVEAL:
							success = RevealPartition(discoveredBy);
							break;
						case SECRETS.WATCHER_FREEZE:
							success = FreezeWatchersTemporarily(discoveredBy);
							break;
						case SECRETS.ENEMY_KNOWLEDGE:
							success = TryEnemyKnowledge(discoveredBy);
							break;
					}

					// An entry whose effect failed is removed, so it no longer appears in the
					// exported data.
					if (!success)
					{
						indicesToRemove.Add(i);
						continue;
					}

					break;

			}
		}

		// Removing entries leaves gaps in the keys, which later calls to LoadLogEvent depend on
		// not having.
		foreach (var idx in indicesToRemove)
		{
			Descriptions.Remove(idx);
			Functions.Remove(idx);
			TimeStamps.Remove(idx);
		}

		// The log is detached from its artifact whether or not any effect worked.
		AttachedTo.RemoveClue(this);

		return true;
	}

	/// <summary>
	/// This property-based overload does nothing and always reports false.
	/// </summary>
	public bool Discover(DeadnautAgentGameEntity discoveredBy, System.Reflection.PropertyInfo prop)
	{
		return false;
	}

	public Dictionary<System.DateTime, string> GetTimestampsAndStrings()
	{
		// Built fresh on each call. Entries with the same timestamp overwrite each other, and the
		// later key wins, where GetDiscoveredLog would throw instead.
		Dictionary<System.DateTime, string> result = new Dictionary<System.DateTime, string>();
		foreach (var key in TimeStamps)
		{
			var index = key.Key;
			result[key.Value] = Descriptions[index];
		}
		return result;
	}

	public bool DecreaseDoorChallenge(DeadnautAgentGameEntity discoveredBy, int descriptionIdx)
    {
        // Only unexplored partitions that have a knowledge mirror are picked. If none is picked,
        // this returns false and Discover drops the entry.
        var part = LocationGameEntity.CurrentLocation.GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates.Unexplored).Where(p => p.GetGameModel<PartitionGameModel>().Knowledge != null).Random();
        if (part == null) return false;

		// The stored text is changed in place, so the room name is kept in the entry.
		Descriptions[descriptionIdx] = Descriptions[descriptionIdx].Replace("%ROOM_NAME%", part.GetGameModel<PartitionGameModel>().FullName);

		var loca = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
						
		// Lowers the door challenge around the chosen partition by 20.
		MissionBuilder.AdjustDoorsAroundPartition(loca, part.GetGameModel<PartitionGameModel>(), -20);

		if (discoveredBy != null)
		{
			discoveredBy.Say("This log has some access codes for " + part.GetGameModel<PartitionGameModel>().FullName);
		}

		return true;
    }

	/// <summary>
	/// Has no effect other than the spoken line, and always succeeds.
	/// </summary>
	public bool FreezeWatchersTemporarily(DeadnautAgentGameEntity discoveredBy)
    {
		if (discoveredBy != null)
		{
			discoveredBy.Say("Some code in the log has managed to freeze the Watchers. Probably won't last long");
		}
		return true;
    }

	public bool AddKnowledgeCache(DeadnautAgentGameEntity discoveredBy)
    {
		if (discoveredBy != null)
		{
			discoveredBy.Say("Looks like this log is carrying some useful data: 1000 knowledge");
		}
		// Always adds 1000 knowledge, whether or not anyone is there to speak.
		DomainGameEntity.CurrentDomain.KnowledgeManager.ReceiveIncidentalKnowledge(1000);
		return true;
    }

	public bool RevealPartition(DeadnautAgentGameEntity discoveredBy)
    {
		var part = LocationGameEntity.CurrentLocation.GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates.Unexplored).Where(p => p.GetGameModel<PartitionGameModel>().Knowledge != null).Random();
		if (part == null) return false;

		// Marks the partition as explored and makes all of its knowledge known.
		part.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored, null, false, null);
		part.GetGameModel<PartitionGameModel>().Knowledge.SetKnownAll(discoveredBy, new string[0]);

		if (discoveredBy != null)
		{
			discoveredBy.Say("Found some information about the ship's layout. We've discovered " + part.GetGameModel<PartitionGameModel>().FullName);
		}
		return true;
    }

	public bool TryEnemyKnowledge(DeadnautAgentGameEntity discoveredBy)
	{
		// Tries threat entries in shuffled order and skips any without a species name. It stops at
		// the first one where SetKnownRandom reports success, and returns false if none does.
		foreach (var ene in DomainGameEntity.CurrentDomain.KnowledgeManager.GetThreatKnowledge().Shuffle())
		{
			if (ene.SpeciesName != null)
			{
				if (ene.SetKnownRandom(discoveredBy))
				{
					if (discoveredBy != null)
					{
						discoveredBy.Say("This log has some new data on the " + ChatterBox.MorphologyToName[ene.GetReferenceTemplate().Morphology] + "s");
					}
					return true;
				}
			}
		}

		return false;
	}

	public bool RevealCrewMemberNameAndRank(DeadnautAgentGameEntity discoveredBy)
	{
		// The template's Knowledge must be an AlienSpeciesMirror, or the as-cast gives null and
		// the SetKnown call throws.
		if (CrewMember.Knowledge == null) throw new System.Exception("Crew member on crew log does not have knowledge mirror. " );

		CrewMember.Knowledge.SetKnownAll(discoveredBy, new string[0]);
		var agent = (CrewMember.template.Knowledge as AlienSpeciesMirror);
		agent.SetKnown(discoveredBy, "SpeciesName");
		
		return true;
	}

	public void ImportCrewLogData(System.Data.DataRow r)
	{
		// Reads the key from "entry_number" and the date as "yyyy.MM.dd HH:mm". The enum name is
		// parsed without regard to case. Assigning through the indexer overwrites an entry with
		// the same key instead of throwing, and _discoveredLog is not reset.
		int desc_id = System.Convert.ToInt32(r["entry_number"]);
		string desc = (string)r["desc"];
		SECRETS func = (SECRETS)System.Enum.Parse(typeof(SECRETS), (string)r["function"], true);
		string date = (string)r["date"];
		System.DateTime time = System.DateTime.ParseExact(date, "yyyy.MM.dd HH:mm", null);

		Descriptions[desc_id] = desc;
		Functions[desc_id] = func;
		TimeStamps[desc_id] = time;
	}
}
