/*
 * Collects per-agent game statistics and turns them into end-of-campaign summary text. A
 * StatTracker keeps one AgentStatTracker per agent full name, filled either from a loaded
 * DataTable or from a list of agents, and updated during play through AddToStat, SetStat and
 * ParseCombatRecord. The query methods reduce one Stats value across all agents. EndGameData takes
 * a tracker and builds its text in its constructor: PopulateStatusText reads the current domain's
 * knowledge and campaign state, then PopulateStats ranks agents from the tracker. The two
 * Get...AsBlock methods join those results into cached strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using UnityEngine;

public class StatTracker
{
    /// <summary>
    /// Keyed by agent full name; every lookup below indexes it directly, so an agent that was never
    /// registered makes the lookup throw KeyNotFoundException.
    /// </summary>
    Dictionary<string, AgentStatTracker> agents = new Dictionary<string, AgentStatTracker>();

    /// <summary>
    /// Expects columns agent_full_name, stat_name and value, one row per agent and stat. A stat
    /// with no row stays at the zero that AgentStatTracker starts it with, and a repeated
    /// agent/stat row overwrites the earlier one.
    /// </summary>
    public StatTracker(DataTable loadedStats)
    {
        foreach (DataRow row in loadedStats.Rows)
        {
            String agent_full_name = (String)row["agent_full_name"];

            if (!agents.ContainsKey(agent_full_name))
            {
                agents.Add(agent_full_name, new AgentStatTracker(agent_full_name));
            }

            // stat_name is matched against the Stats member names ignoring case, so
            // "damage_on_enemy" resolves to DAMAGE_ON_ENEMY; a name matching no member throws. The
            // value goes through double before the float cast, so numeric column types other than
            // float are accepted.
            agents[agent_full_name].agentStats[(Stats)System.Enum.Parse(typeof(Stats), (String)row["stat_name"], true)] = (float)Convert.ToDouble(row["value"]);
        }
    }

    public StatTracker(IEnumerable<AgentGameModel> deadnauts)
    {
        // Dictionary.Add throws ArgumentException if two agents share a full name.
        foreach (AgentGameModel deadnaut in deadnauts) agents.Add(deadnaut.FullName, new AgentStatTracker(deadnaut.FullName));
    }

    public void AddToStat(AgentGameModel dn, Stats stat, float adjustment)
    {
        agents[dn.FullName].agentStats[stat] += adjustment;
    }

    public void SetStat(AgentGameModel dn, Stats stat, float value)
    {
        agents[dn.FullName].agentStats[stat] = value;
    }

    /// <summary>
    /// Credits one combat record to player agents. The attacker side and the target side are
    /// checked separately, so a record from one player agent to another updates both of them.
    /// </summary>
    public void ParseCombatRecord(Combat.Encounter.Log.Record record)
    {
        // Should be from a player agent
        if (record.AttackerAsAgent != null && record.AttackerAsAgent is DeadnautAgentGameEntity)
        {
            AgentStatTracker attacker = agents[(record.AttackerAsAgent as DeadnautAgentGameEntity).FullName];

            if (record.Damage > 0)
            {
                attacker.agentStats[Stats.DAMAGE_ON_ENEMY] += record.Damage;
            }

            // IsDead is read from the target as it is when the record is parsed, so a kill is
            // credited to whichever player agent's record is processed while the enemy is dead.
            if (record.TargetAsAgent != null && record.TargetAsAgent is EnemyAgentGameEntity && record.TargetAsAgent.IsDead)
            {
                attacker.agentStats[Stats.ENEMIES_KILLED] += 1;
            }
        }

        // Should be from an enemy, but keeping this here just in case
        if (record.TargetAsAgent != null && record.TargetAsAgent is DeadnautAgentGameEntity)
        {
            AgentStatTracker target = agents[(record.TargetAsAgent as DeadnautAgentGameEntity).FullName];

            if (record.Damage > 0)
            {
                target.agentStats[Stats.DAMAGE_RECEIVED] += record.Damage;
            }
        }
    }

    /// <summary>
    /// Returns the name of the first agent in dictionary order that holds the largest value, or
    /// null when that largest value is zero. Example: values 0, 12 and 12 give the first agent
    /// holding 12. With no agents, Max on an empty sequence throws InvalidOperationException.
    /// </summary>
    public string GetAgentWithMaxOfStat(Stats stat, bool nullIfZero)
    {
        var max = agents.Values.Max(agent => agent.agentStats[stat]);
        if (max == 0) return null;
        else
        {
            return agents.First(kvp => kvp.Value.agentStats[stat] == max).Key;
        }
    }

    /// <summary>
    /// Same approach as the maximum: the first agent holding the smallest value, and null when that
    /// smallest value is zero. So if any agent has 0 and none is negative, the result is null.
    /// </summary>
    public string GetAgentWithMinOfStat(Stats stat, bool nullIfZero)
    {
        var min = agents.Values.Min(agent => agent.agentStats[stat]);
        if (min == 0) return null;
        else
        {
            return agents.First(kvp => kvp.Value.agentStats[stat] == min).Key;
        }
    }

    /// <summary>
    /// Average throws InvalidOperationException when there are no agents.
    /// </summary>
    public float GetAverageOfStat(Stats stat)
    {
        return agents.Values.Average(agent => agent.agentStats[stat]);
    }

    /// <summary>
    /// Sum over no agents gives 0.
    /// </summary>
    public float GetTotalSumOfStat(Stats stat)
    {
        return agents.Values.Sum(agent => agent.agentStats[stat]);
    }

    /// <summary>
    /// Hands out the tracker's own dictionary rather than a copy, so changes made through it change
    /// this tracker.
    /// </summary>
    public Dictionary<string, AgentStatTracker> GetRawStats()
    {
        return agents;
    }

    /// <summary>
    /// Holds one float per Stats member, each added as 0 by the constructors, so indexing
    /// agentStats with any Stats value always finds an entry.
    /// </summary>
    public class AgentStatTracker
    {
        string fullName;
        public Dictionary<Stats, float> agentStats = new Dictionary<Stats, float>();

        public AgentStatTracker(AgentGameModel deadnaut)
        {
            fullName = deadnaut.FullName;

            foreach (Stats stat in (Stats[])Enum.GetValues(typeof(Stats)))
            {
                agentStats.Add(stat, 0);
            }
        }

        public AgentStatTracker(string deadnautName)
        {
            fullName = deadnautName;

            foreach (Stats stat in (Stats[])Enum.GetValues(typeof(Stats)))
            {
                agentStats.Add(stat, 0);
            }
        }
    }

    /// <summary>
    /// Builds the end-screen text from a tracker and the current domain. The constructor runs
    /// PopulateStatusText and then PopulateStats, so every property is already filled in before the
    /// caller can read it.
    /// </summary>
    public class EndGameData
    {
        /// <summary>
        /// Cache for GetStatListAsBlock; null means not built yet.
        /// </summary>
        public String _statListText = null;
        string _statusText = null;
        public StatTracker statTrackerObj;

        public EndGameData(StatTracker statTracker, bool gameWon)
        {
            if (statTracker == null)
            {
                throw new Exception("Stat tracker is null");
            }

            statTrackerObj = statTracker;
            PopulateStatusText(gameWon);
            PopulateStats();
        }

        public string CampaignStatus { get; set; }
        public string SuccessfulMissions { get; set; }
        public string LiveAssets { get; set; }
        public string DeadAssets { get; set; }
        public string ClonedAssets { get; set; }
        public string ShipLogsRecovered { get; set; }
        public string CorpsesFound { get; set; }
        public string ThreatKnowledge { get; set; }
        public string TotalKnowledge { get; set; }
        public string FocusPortraitName { get; set; }
        public List<string> StatList { get; set; }
       
        /// <summary>
        /// Builds the block once, one line per StatList entry, and then returns the cached string.
        /// Changes to StatList after the first call do not show up in it.
        /// </summary>
        public string GetStatListAsBlock()
        {
            if (_statListText == null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                
                foreach (string str in StatList) stringBuilder.AppendLine(str);
                
                _statListText = stringBuilder.ToString();
            }
            
            return _statListText;
        }

        /// <summary>
        /// Cached the same way as the stat list. It joins the non-empty status properties in a
        /// fixed order and leaves out SuccessfulMissions and FocusPortraitName.
        /// </summary>
        public string GetStatusTextAsBlock()
        {
            if (_statusText == null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                
                if (!String.IsNullOrEmpty(CampaignStatus))        stringBuilder.AppendLine(CampaignStatus);
                if (!String.IsNullOrEmpty(LiveAssets))            stringBuilder.AppendLine(LiveAssets);
                if (!String.IsNullOrEmpty(DeadAssets))            stringBuilder.AppendLine(DeadAssets);
                if (!String.IsNullOrEmpty(ClonedAssets))          stringBuilder.AppendLine(ClonedAssets);
                if (!String.IsNullOrEmpty(ShipLogsRecovered))     stringBuilder.AppendLine(ShipLogsRecovered);
                if (!String.IsNullOrEmpty(CorpsesFound))          stringBuilder.AppendLine(CorpsesFound);
                if (!String.IsNullOrEmpty(ThreatKnowledge))       stringBuilder.AppendLine(ThreatKnowledge);
                if (!String.IsNullOrEmpty(TotalKnowledge))        stringBuilder.AppendLine(TotalKnowledge);

                _statusText = stringBuilder.ToString();
            }
            
            return _statusText;
        }

        /// <summary>
        /// Creates a new StatList, so calling this again drops the earlier entries. Each damage
        /// line is added only when the matching query does not return null.
        /// </summary>
        public void PopulateStats()
        {
            StatList = new List<string>();

            string dealer = statTrackerObj.GetAgentWithMaxOfStat(Stats.DAMAGE_ON_ENEMY, true);
            if (dealer != null)
                StatList.Add("Most damage dealt: " + dealer);

            string lowdealer = statTrackerObj.GetAgentWithMinOfStat(Stats.DAMAGE_ON_ENEMY, true);
            if (lowdealer != null)
                StatList.Add("Least damage dealt: " + lowdealer);

            string reciever = statTrackerObj.GetAgentWithMaxOfStat(Stats.DAMAGE_RECEIVED, true);
            if (reciever != null)
                StatList.Add("Most damage received: " + reciever);

            string lowreciever = statTrackerObj.GetAgentWithMinOfStat(Stats.DAMAGE_RECEIVED, true);
            if (lowreciever != null)
                StatList.Add("Least damage received: " + lowreciever);

            // The starting values lie outside what the loop can produce, because accuracy is
            // between 0 and 1. Any real accuracy beats -1, and any accuracy below 1 beats the
            // starting lowest. An agent at exactly 1.0 never becomes the least accurate.
            float highestAccuracy = -1.0f;
            float lowestAccuracy = 1.0f;
            string highestAccurAgent = null;
            string lowestAccurAgent = null;

            foreach (KeyValuePair<string, AgentStatTracker> kvp in statTrackerObj.agents)
            {
                float agentProjectileHits = kvp.Value.agentStats[Stats.PROJECTILES_HIT];
                float agentProjectileMisses = kvp.Value.agentStats[Stats.PROJECTILES_MISSED];

                // Accuracy
                if (agentProjectileHits + agentProjectileMisses > 0)
                {
                    // Example: 3 hits and 1 miss give 3 / 4 = 0.75. Agents that fired nothing are
                    // skipped, which keeps the division away from zero.
                    float acc = agentProjectileHits / (agentProjectileHits + agentProjectileMisses);

                    if (acc > highestAccuracy)
                    {
                        highestAccuracy = acc;
                        highestAccurAgent = kvp.Key;
                    }

                    if (acc < lowestAccuracy)
                    {
                        lowestAccuracy = acc;
                        lowestAccurAgent = kvp.Key;
                    }
                }
            }

            // When only one agent has any shots, that agent is both most and least accurate, so
            // only the most-accurate line is kept.
            if (highestAccurAgent != null && lowestAccurAgent == highestAccurAgent) lowestAccurAgent = null;

            if (highestAccurAgent != null) StatList.Add("Most accurate: " + highestAccurAgent);
            if (lowestAccurAgent != null) StatList.Add("Least accurate: " + lowestAccurAgent);

            // These totals are added even when they are zero; the float sum is concatenated
            // straight into the text.
            StatList.Add("Threats killed: " + statTrackerObj.GetTotalSumOfStat(Stats.ENEMIES_KILLED));
            StatList.Add("Sentinels destroyed: " + statTrackerObj.GetTotalSumOfStat(Stats.SENTINELS_DESTROYED));
            StatList.Add("Sentinels hacked: " + statTrackerObj.GetTotalSumOfStat(Stats.SENTINELS_CONVERTED));
            StatList.Add("Firewalls placed: " + statTrackerObj.GetTotalSumOfStat(Stats.FIREWALLS_PLACED));
            StatList.Add("Corpses investigated: " + statTrackerObj.GetTotalSumOfStat(Stats.CORPSES_INVESTIGATED));
            StatList.Add("Stims used: " + statTrackerObj.GetTotalSumOfStat(Stats.STIMS_USED));
        }
        
        /// <summary>
        /// Reads everything from DomainGameEntity.CurrentDomain. The First calls below throw if
        /// there is no alien knowledge, no sector, no mission, no crew member whose rank reports to
        /// itself, or no threat knowledge.
        /// </summary>
        public void PopulateStatusText(bool gameWon)
        {
            KnowledgeManager kmanager = DomainGameEntity.CurrentDomain.KnowledgeManager;
            DomainGameModel dgm = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>();
            var sectors = dgm.sectors;

            // These are deferred LINQ queries, so each Any, Select or Count call walks the sectors
            // again.
            var allDeadnauts = sectors.SelectMany(s => s.AllDeadnauts);
            var livingDeadnauts = allDeadnauts.Where(d => !d.IsDead);
            var clonedDeadnauts = allDeadnauts.Where(d => !d.IsDead && (d as DeadnautAgentGameModel).Mutation > 0.0f);
            var deadDeadnauts = allDeadnauts.Where(d => d.IsDead);
        
            //CAMPAIGN STATUS
            StringBuilder builder = new StringBuilder();
            string firstAlienCampaignName = kmanager.GetAlienSpeciesKnowledge().First().SpeciesName;
            String sectorName = sectors.First().Name;
            // Takes the highest-level mission in the knowledge manager and, in its location's
            // crew, the member whose rank reportsTo is that same rank.
            AlienAgentGameModel alien = kmanager.Missions.Keys.OrderByDescending(m => m.Level).First().Location.Crew.First(c => c.Rank.reportsTo == c.Rank);
            String fullThreatName = kmanager.GetThreatKnowledge().First().GetReferenceTemplate().name;;

            List<string> titles = new List<string>
            {
                "The Mystery of " + firstAlienCampaignName,
                "Horror in " + sectorName,
                "Nightmare in " + sectorName,
                "Secrets of " + firstAlienCampaignName,
                "Tragedy of " + firstAlienCampaignName,
                alien.SecondName + "'s Gambit",
                "The Disappearance of " + alien.SecondNameAndRank,
                alien.SecondNameAndRank + "'s Terror"
            };

            if (gameWon)
            {
                // One of the eight titles is picked with the domain's numeric random source, so
                // the title changes from run to run.
                String endingTitle = titles.RandomUsing(DomainGameEntity.NumericsRandom);
                builder.AppendLine("Completed: " + endingTitle);
            }
            else
            {
                builder.AppendLine("Campaign incomplete");
                // Only reached when the game was lost; it reads the current mission of the current
                // campaign.
                builder.AppendLine("Squad lost on " + DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location.Name);
            }

            CampaignStatus = builder.ToString();

            //SUCCESSFUL MISSIONS
            var completedMissions = kmanager.Missions.Where(m => m.Key.IsComplete || m.Key.Level == 4).OrderBy(m => m.Key.Level).ToList();
            StringBuilder missionBuilder = new StringBuilder();
        
            foreach (KeyValuePair<Mission, MissionMirror> item in completedMissions)
            {
                if (item.Value.MissionName != null) missionBuilder.AppendLine("Successful mission: " + item.Value.MissionName);
            }

            SuccessfulMissions = missionBuilder.ToString();

            //LIVE ASSETS
            LiveAssets = string.Format("Live assets: {0}", livingDeadnauts.Any() ? livingDeadnauts.Select(d => d.FullName).JoinAsString(",", "and", true, true) : "none");

            //DEAD ASSETS
            if (deadDeadnauts.Any())
                DeadAssets = string.Format("Dead assets: {0}", deadDeadnauts.Select(d => d.FullName).JoinAsString(",", "and", true, true));

            //CLONED ASSETS
            if (clonedDeadnauts.Any())
                ClonedAssets = string.Format("Cloned assets to be destroyed: {0}", clonedDeadnauts.Select(d => d.FullName).JoinAsString(",", "and", true, true));

            // The lines for ship logs, corpses, threat knowledge and the final rating are built
            // only for a won game. For a lost game those properties stay null, and
            // GetStatusTextAsBlock leaves them out.
            if (gameWon)
            {
                //SHIP LOGS RECOVERED
                int logsRecovered = completedMissions.Count(kvp => kvp.Value.ShipLog != null);
                // Example: 2 completed missions with a ship log give 2 / 4.0 = 0.5, which matches
                // the "2 [average]" branch. The exact float comparisons work because dividing 1 to
                // 4 by 4 gives exact values.
                float shipLogRecoveredRatio = logsRecovered / 4.0f;
                string logRecovered = "0 [terrible]";
                if (shipLogRecoveredRatio == 0.25f) logRecovered = "1 [poor]";
                else if (shipLogRecoveredRatio == 0.5f) logRecovered = "2 [average]";
                else if (shipLogRecoveredRatio == 0.75f) logRecovered = "3 [excellent]";
                else if (shipLogRecoveredRatio == 1.0f) logRecovered = "4 [perfect]";
                ShipLogsRecovered = "Ship logs recovered: " + logRecovered;

                //CORPSES FOUND
                var corpseList = completedMissions
                     .SelectMany(kvp => kvp.Key.Location.ArtifactPositions, (kvp, a) => new { kvp, a })
                        .Where(a => a.a.Value.HasComponentProperty(new[] { typeof(CorpseProperty) }))
                        .Select(a => new { corpse = a.a.Value, clues = a.a.Value.GetClues().Count })
                        .ToDictionary(kvp => kvp.corpse, kvp => kvp.clues);

                // Corpses are the artifacts with a CorpseProperty in the locations of the counted
                // missions. ToDictionary throws ArgumentException if the same corpse artifact
                // turns up twice.
                float corpseCount = corpseList.Count;
                // The investigated count comes from the domain knowledge manager's tracker, not
                // from statTrackerObj.
                float corpsesInvestigated = DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.GetTotalSumOfStat(Stats.CORPSES_INVESTIGATED);
                // With no corpses in completed missions the ratio is taken as zero.
                float corpsesInvestigatedRatio = corpseCount > 0 ? corpsesInvestigated / corpseCount : 0.0f;
                String corpsesFoundRatioFormatted = String.Format("{0:P}", corpsesInvestigatedRatio);
                string corpseRating = "0% [terrible]";

                // Example: 3 of 4 corpses investigated gives 0.75, which fails each check below
                // 0.75 and lands on "[excellent]". A ratio of 0 takes the first branch and reads
                // "[poor]".
                if (corpsesInvestigatedRatio < 0.25f) corpseRating  = corpsesFoundRatioFormatted + " [poor]";
                else if (corpsesInvestigatedRatio < 0.5f) corpseRating = corpsesFoundRatioFormatted + " [average]";
                else if (corpsesInvestigatedRatio < 0.75f) corpseRating = corpsesFoundRatioFormatted + " [good]";
                else if (corpsesInvestigatedRatio < 1.0f) corpseRating = corpsesFoundRatioFormatted + " [excellent]";
                else corpseRating  = corpsesFoundRatioFormatted + " [perfect]";

                CorpsesFound = "Corpses investigated: " + corpseRating;

                //THREAT KNOWLEDGE
                foreach (EnemySpeciesMirror enemySpeciesMirror in kmanager.GetThreatKnowledge())
                    enemySpeciesMirror.SetKnown(null, "SpeciesName");

                // Deferred query. Any, the foreach loop and Average each run GetThreatKnowledge
                // again and redo the ordering by morphology. It is read only after the SetKnown
                // loop above has run.
                var knownThreats = kmanager.GetThreatKnowledge().OrderBy(m => m.GetReferenceTemplate().Morphology).Select(m => new {name = m.SpeciesName , known = m.GetKnowledgeRatio()});
                var threatKnowledgeRatio = 0.0f;

                if (knownThreats.Any())
                {
                    StringBuilder threatBuilder = new StringBuilder();
                    threatBuilder.AppendLine("Threat knowledge");
                    foreach (var kvp in knownThreats)
                    {
                        threatBuilder.AppendLine(kvp.name + ": " + String.Format("{0:P}", kvp.known));
                    }

                    threatKnowledgeRatio = knownThreats.Average(kvp => kvp.known);
                    String threatKnowledgeRatioFormatted = String.Format("{0:P}", threatKnowledgeRatio);
                    string threatKnowledgeRating = "0% [terrible]";

                    // A ratio of exactly 0 fails the first check, because it also requires a value
                    // above 0, and then matches the next one, so it reads "[average]". Example: a
                    // ratio of 0.3 also reads "[average]".
                    if (threatKnowledgeRatio > 0 && threatKnowledgeRatio < 0.25f) threatKnowledgeRating = threatKnowledgeRatioFormatted + " [poor]";
                    else if (threatKnowledgeRatio < 0.5f) threatKnowledgeRating = threatKnowledgeRatioFormatted + " [average]";
                    else if (threatKnowledgeRatio < 0.75f) threatKnowledgeRating = threatKnowledgeRatioFormatted + " [good]";
                    else if (threatKnowledgeRatio < 1.0f) threatKnowledgeRating = threatKnowledgeRatioFormatted + " [excellent]";
                    else threatKnowledgeRating = threatKnowledgeRatioFormatted + " [perfect]";

                    threatBuilder.Append("Threat score: " + threatKnowledgeRating);
                    ThreatKnowledge = threatBuilder.ToString();
                }

                //TOTAL KNOWLEDGE
                float totalKnowledgeRatio = (shipLogRecoveredRatio + corpsesInvestigatedRatio + threatKnowledgeRatio) / 3.0f;
                string totalKnowledgeRating = "[terrible]";
                String totalKnowledgeRatioFormatted = String.Format("{0:P}", totalKnowledgeRatio);

                if (totalKnowledgeRatio < 0.25f) totalKnowledgeRating = "[poor]";
                else if (totalKnowledgeRatio < 0.5f) totalKnowledgeRating = "[average]";
                else if (totalKnowledgeRatio < 0.75f) totalKnowledgeRating = "[good]";
                else if (totalKnowledgeRatio < 1.0f) totalKnowledgeRating = "[excellent]";
                else totalKnowledgeRating = "[perfect]";

                TotalKnowledge = "Final rating: " + totalKnowledgeRatioFormatted + " " + totalKnowledgeRating;
            }
        }
    }

    /// <summary>
    /// Members are matched by name, ignoring case, against the stat_name column when a tracker is
    /// loaded from a table. Renaming a member stops stored rows that use the old name from parsing.
    /// </summary>
    public enum Stats
    {
        DAMAGE_ON_ENEMY,
        DAMAGE_ON_HULL,
        PROJECTILES_HIT,
        PROJECTILES_MISSED,
        SENTINELS_DESTROYED,
        SENTINELS_CONVERTED,
        ENEMIES_KILLED,
        FIREWALLS_PLACED,
        CORPSES_INVESTIGATED,
        AREA_EXPLORED,
        DAMAGE_RECEIVED,
        DEATHS,
        CLONES,
        STIMS_USED,
        FIELDS_THROWN,
        SENSOR_PINGS,
        MAJOR_GLITCHES,
        DOORS_HACKED,
        TECH_DOWNLOADS,
        CLUES_FOUND
    }
}
