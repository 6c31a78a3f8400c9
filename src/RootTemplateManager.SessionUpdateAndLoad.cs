/*
 * Writes a running game's domain into the session SQLite database and rebuilds a domain from it.
 * UpdateDomain opens the session connection. Inside one transaction it deletes and rewrites each
 * session table it covers: mission completion, deadnaut mutations, death strings and equipment,
 * knowledge records, market and purchased items, and per-deadnaut stats. It calls UpdateDeadnaut
 * and SaveArtifact for rows that need a fresh artifact id. SaveAgent and
 * SaveAgentTemplatesToArtifacts write agents and artifact-to-agent links without opening or
 * closing the connection themselves. Load opens the connection, rebuilds sectors, locations,
 * artifacts, templates, knowledge, campaign, market, stats and deadnauts in a fixed order, then
 * closes it, while GetSaveGameState checks stored domains and missions to decide whether a game
 * can be resumed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Data;
using System;
using System.Reflection;
using System.Linq;
using System.Data.SQLite;

using static StatTracker;

/**
 * Generates templates for the game.  Gets information from the databases
 * and other managers and builds templates from that info.
 */
public partial class RootTemplateManager: Singleton<RootTemplateManager>
{
    /// <summary>
    /// Inserts one agent row into session_agents and returns the new rowid, which is also written
    /// back into agent.dbRef so the later child rows (backstory options, crew log entries, corpse
    /// link) can reference it. Every agent gets the core columns. Alien agents add rank, branch,
    /// assignment, cause of death, crew log and an optional corpse link, and deadnauts add portrait
    /// and mutation rate. The optional corpse artifact must already carry its own dbRef, because
    /// only that id is written.
    /// </summary>
    private long SaveAgent(AgentGameModel agent, ArtifactGameModel corpse = null)
    {
        // Reassigns the shared con field, but no Open call is made here, so whether the connection
        // is open is left to the caller.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        // Decided once so the alien-only columns and the crew log and corpse tables can be gated
        // on it; every other agent type gets fixed placeholder values in those columns below.
        bool isAlienAgent = agent is AlienAgentGameModel;

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // The leading null lets SQLite assign the row id. Because the insert names no columns,
            // the placeholders must stay in the table's exact column order, and adding a column
            // means adding a placeholder at the matching position.
            cmd.CommandText = string.Format(@"INSERT INTO session_agents VALUES(
                                                            null,
                                                            @template_dbref,
                                                            @first_name,
                                                            @second_name,
                                                            @gender,
                                                            @age,
                                                            @vigor,
                                                            @acuity,
                                                            @wits,
                                                            @grit,
                                                            @sit_collapse,
                                                            @sit_isolation,
                                                            @sit_death,
                                                            @sit_confinement,
                                                            @sit_combat,
                                                            @is_dead,
                                                            @rank_id,
                                                            @branch_id,
                                                            @location_dbref,
                                                            @how_died,
                                                            @is_deadnaut,
                                                            @portrait_filename,
                                                            @mutation_rate)");
            // The template's dbRef, not the agent's own id, is what ties this row back to its
            // stored template.
            cmd.Parameters.AddWithValue("@template_dbref", agent.template.dbRef);

            // Tell it to write sqlnull instead of an empty string
            if (agent.IsMononymous)
            {
                cmd.Parameters.AddWithValue("@first_name", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@first_name", agent.FirstName);
            }
            cmd.Parameters.AddWithValue("@second_name", agent.SecondName);
            cmd.Parameters.AddWithValue("@gender", agent.gender.ToString());
            cmd.Parameters.AddWithValue("@age", agent.age);
            // VAWG
            cmd.Parameters.AddWithValue("@vigor", agent.GetVAWG(AgentTemplate.Attributes.VIGOR));
            cmd.Parameters.AddWithValue("@acuity", agent.GetVAWG(AgentTemplate.Attributes.ACUITY));
            cmd.Parameters.AddWithValue("@wits", agent.GetVAWG(AgentTemplate.Attributes.WITS));
            cmd.Parameters.AddWithValue("@grit", agent.GetVAWG(AgentTemplate.Attributes.GRIT));
            // Situation Preference
            cmd.Parameters.AddWithValue("@sit_collapse", agent.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
            cmd.Parameters.AddWithValue("@sit_isolation", agent.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
            cmd.Parameters.AddWithValue("@sit_death", agent.SituationPreference[AgentManager.SituationFactors.DEATH]);
            cmd.Parameters.AddWithValue("@sit_confinement", agent.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
            cmd.Parameters.AddWithValue("@sit_combat", agent.SituationPreference[AgentManager.SituationFactors.COMBAT]);

            // values
            cmd.Parameters.AddWithValue("@is_dead", agent.IsDead);
            // For an alien agent, Rank, Branch and AssignedTo are dereferenced directly and so
            // must be non-null, and HowDied is stored as is. Any other agent type stores rank 0,
            // branch 0, location 1 and an empty cause of death instead.
            cmd.Parameters.AddWithValue("@rank_id", isAlienAgent ? (agent as AlienAgentGameModel).Rank.id : 0);  // fixed ids
            cmd.Parameters.AddWithValue("@branch_id", isAlienAgent ? (agent as AlienAgentGameModel).Branch.id : 0);  // fixed ids
            cmd.Parameters.AddWithValue("@location_dbref", isAlienAgent ? (agent as AlienAgentGameModel).AssignedTo.dbRef : 1L);  // fixed ids
            cmd.Parameters.AddWithValue("@how_died", isAlienAgent ? (agent as AlienAgentGameModel).HowDied : string.Empty);

            // deadnaut values
            cmd.Parameters.AddWithValue("@is_deadnaut", agent is DeadnautAgentGameModel ? 1 : 0);
            // Deadnauts store 1 in is_deadnaut plus their portrait file name and mutation rate.
            // Any other agent stores 0, an empty file name and 0.
            cmd.Parameters.AddWithValue("@portrait_filename", agent is DeadnautAgentGameModel ? (agent as DeadnautAgentGameModel).PortraitFileName : string.Empty);
            cmd.Parameters.AddWithValue("@mutation_rate", agent is DeadnautAgentGameModel ? (agent as DeadnautAgentGameModel).Mutation : 0f);

            // The agent row must be written before its id is read back, and the id must be read
            // before any child row is inserted, since every child row carries it as a foreign key.
            cmd.ExecuteNonQuery();

            // MAIN SAVE
            cmd.CommandText = @"select last_insert_rowid()";
            // last_insert_rowid returns the rowid of the most recent successful insert on this
            // connection, here the agent row just written. ExecuteScalar yields it as a 64-bit
            // integer, which the long cast relies on.
            agent.dbRef = (long)cmd.ExecuteScalar();

            // storing backstory
            foreach (KeyValuePair<BackstoryPhase, List<BackstoryOption>> backstoryPhase in agent.BackstoryOptions)
            {
                // Each stored option row carries the id of the phase it was chosen in, taken from
                // the dictionary key.
                int bsPhase = backstoryPhase.Key.phaseId;

                foreach (var bsOption in backstoryPhase.Value)
                {
                    string table = string.Empty;
                    int foreignKey = 0;
                    // Types are compared exactly with GetType, so a subclass of one of these
                    // option types does not match any branch and falls through to the exception.
                    // Each matched type supplies its own id field and target table. For example, a
                    // BackstoryFlaw with flawId 7 in phase 2 for agent 15 becomes the row (7, 2,
                    // 15) in session_agents_backstory_flaws.
                    Type bType = bsOption.GetType();

                    if (bType == typeof(BackstoryAttribAdj))
                    {
                        foreignKey = (bsOption as BackstoryAttribAdj).id;
                        table = "session_agents_backstory_attrib_adj";
                    }
                    else if (bType == typeof(BackstorySituationAdjustment))
                    {
                        foreignKey = (bsOption as BackstorySituationAdjustment).id;
                        table = "session_agents_backstory_situation_adj";
                    }
                    else if (bType == typeof(BackstoryFlaw))
                    {
                        foreignKey = (bsOption as BackstoryFlaw).flawId;
                        table = "session_agents_backstory_flaws";
                    }
                    else if (bType == typeof(BackstoryRelMod))
                    {
                        foreignKey = (bsOption as BackstoryRelMod).id;
                        table = "session_agents_backstory_relmods";
                    }
                    else if (bType == typeof(BackstoryTrainer))
                    {
                        foreignKey = (bsOption as BackstoryTrainer).trainerId;
                        table = "session_agents_backstory_trainers";
                    }
                    else
                    {
                        // Throwing here stops the save partway. The agent row and any earlier
                        // option rows have already been executed, and nothing in this method
                        // undoes them.
                        throw new Exception("Cannot store backstory option; unknown option type");
                    }

                    // The table name is formatted into the SQL text because parameters cannot
                    // stand for identifiers. It only ever comes from the five fixed names chosen
                    // above.
                    cmd.CommandText = string.Format(@"INSERT INTO {0} VALUES (@option, @phase_id, @roster_id)", table);
                    cmd.Parameters.AddWithValue("@option", foreignKey);
                    cmd.Parameters.AddWithValue("@phase_id", bsPhase);
                    cmd.Parameters.AddWithValue("@roster_id", agent.dbRef);
                    cmd.ExecuteNonQuery();
                }
            }

            // Crew logs and corpse links are written only for alien agents. A crew log is
            // optional, and when present its entries and its holding-artifact link are stored in
            // separate tables.
            if (isAlienAgent)
            {
                CrewLog cl = (agent as AlienAgentGameModel).CrewLog;
                if (cl != null)
                {
                    //save the crewlog
                    foreach (DataRow r in cl.CrewLogData.Rows)
                    {
                        // One row is written per crew log entry. The DataTable's columns are read
                        // by position as entry number, description, function and date, so the
                        // column order in CrewLogData must match.
                        cmd.CommandText = string.Format(@"INSERT INTO session_agents_crewlogs VALUES(@agent, @entry_num, @desc, @function, @date)");
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        // Convert.ToInt32 accepts the entry number whether the cell holds an int,
                        // a long or a numeric string. The other three cells are cast directly and
                        // must already be strings; a DBNull there fails the cast.
                        cmd.Parameters.AddWithValue("@entry_num", Convert.ToInt32(r[0]));
                        cmd.Parameters.AddWithValue("@desc", (string)r[1]);
                        cmd.Parameters.AddWithValue("@function", (string)r[2]);
                        cmd.Parameters.AddWithValue("@date", (string)r[3]);
                        cmd.ExecuteNonQuery();
                    }

                    //A dead agent might be associated with a crewlog not attached to any item, so:
                    if (cl.AttachedTo != null)
                    {
                        //Attach CrewLog to CrewLog-holding Artifact
                        cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_crewlogs VALUES(@artifact, @agent)");
                        // The crew log's holding artifact must already be saved, because only its
                        // dbRef is linked to the agent here.
                        cmd.Parameters.AddWithValue("@artifact", cl.AttachedTo.dbRef);
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        cmd.ExecuteNonQuery();
                    }
                }

                //Attach this agent as a corpse (if it has one) as a corpse to the Corpse artifact
                if (corpse != null)
                {                    
                    // The corpse artifact is linked to this agent's new rowid. This happens only
                    // inside the alien branch, so a corpse passed alongside any other agent type
                    // is not recorded.
                    cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_corpses VALUES(@artifact, @agent)");
                    cmd.Parameters.AddWithValue("@artifact", corpse.dbRef);
                    cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        return agent.dbRef;
    }

    /// <summary>
    /// Writes a deadnaut's mutation results, death strings and equipped items into their session
    /// tables; any other agent type writes nothing. It only appends, which is why UpdateDomain
    /// clears these three tables first. It never fetches the connection itself, so it relies on con
    /// already pointing at the open session database. The agent's dbRef must already be set,
    /// because every row uses it.
    /// </summary>
    private void UpdateDeadnaut(AgentGameModel agent)
    {
        using (SQLiteCommand cmd = con.CreateCommand())
        {
            if (agent is DeadnautAgentGameModel)
            {
                // One row is written per string, in list order; an empty list writes nothing.
                foreach (string line in (agent as DeadnautAgentGameModel).MutationResults)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agents_mutation_results VALUES(@agent, @result)");
                    cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                    cmd.Parameters.AddWithValue("@result", line);
                    cmd.ExecuteNonQuery();
                }

                foreach (string line in (agent as DeadnautAgentGameModel).DeathStrings)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agents_death_strings VALUES(@agent, @result)");
                    cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                    cmd.Parameters.AddWithValue("@result", line);
                    cmd.ExecuteNonQuery();
                }

                // Empty equipment slots hold null values and are skipped. Each equipped item is
                // saved as an artifact row first, so that its new rowid can be linked to the agent
                // along with the slot key's name.
                foreach (var a in (agent as DeadnautAgentGameModel).EquippedItems)
                {
                    if (a.Value != null)
                    {
                        long artifactRef = SaveArtifact(a.Value);

                        cmd.CommandText = string.Format(@"INSERT INTO session_agents_equipped VALUES(@agent, @artifact, @slot)");
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        cmd.Parameters.AddWithValue("@artifact", artifactRef);
                        cmd.Parameters.AddWithValue("@slot", a.Key.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }

                // Stim items are all stored under the STIM slot name rather than their array
                // index, so the table records which stims are equipped but not their positions.
                // Null entries in the array are skipped.
                for (int i = 0; i < (agent as DeadnautAgentGameModel).EquippedStimItems.Length; i++)
                {
                    var a = (agent as DeadnautAgentGameModel).EquippedStimItems[i];
                    if (a != null)
                    {
                        long artifactRef = SaveArtifact(a);

                        cmd.CommandText = string.Format(@"INSERT INTO session_agents_equipped VALUES(@agent, @artifact, @slot)");
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        cmd.Parameters.AddWithValue("@artifact", artifactRef);
                        cmd.Parameters.AddWithValue("@slot", ArtifactTemplateManager.EquipTypes.STIM.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inserts one artifact row plus one row per component and returns the new rowid, which is also
    /// written back into artifact.dbRef. The id column is always given as null, so SQLite chooses
    /// the id and any dbRef the object held before is overwritten. Like SaveAgent, it reassigns con
    /// but does not open it.
    /// </summary>
    private long SaveArtifact(ArtifactGameModel artifact)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // The null first value leaves the id to SQLite, and the values follow the table's
            // column order because no column list is given.
            cmd.CommandText = string.Format(@"INSERT OR IGNORE INTO session_artifacts 
                                                VALUES(null, 
                                                @template_id, 
                                                @name, 
                                                @plural_name,
                                                @base_cost,
                                                @cost_modifier,
                                                @equipment_label,
                                                @body_part_category_id,
                                                @body_composition_id)");
            cmd.Parameters.AddWithValue("@template_id", artifact.template.id);
            cmd.Parameters.AddWithValue("@name", artifact.name);
            cmd.Parameters.AddWithValue("@plural_name", artifact.pluralName);
            cmd.Parameters.AddWithValue("@base_cost", artifact.baseCost);
            cmd.Parameters.AddWithValue("@cost_modifier", artifact.costModifier);
            cmd.Parameters.AddWithValue("@equipment_label", artifact.EquipmentLabel.ToString());
            // A missing body part category or body composition is stored as -1, not as NULL.
            cmd.Parameters.AddWithValue("@body_part_category_id", artifact.bodyPartCategory == null ? -1 : artifact.bodyPartCategory.id);
            cmd.Parameters.AddWithValue("@body_composition_id", artifact.bodyComposition == null ? -1 : artifact.bodyComposition.id);
            cmd.ExecuteNonQuery();

            cmd.CommandText = @"select last_insert_rowid()";
            // The artifact's dbRef must be set before the component rows are written, since each
            // of them carries it.
            artifact.dbRef = (long)cmd.ExecuteScalar();

            // We want to retain the exact objects that were created when the shop was generated, so just use those
            foreach (var component in artifact.Components)
            {
                // Only each component's template id is stored, one row per component. Two
                // components built from the same template therefore write two identical rows.
                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_component_templates VALUES(@artifact_id, @component_template_id)");
                cmd.Parameters.AddWithValue("@artifact_id", artifact.dbRef);
                cmd.Parameters.AddWithValue("@component_template_id", component.template.id);
                cmd.ExecuteNonQuery();
            }
        }

        return artifact.dbRef;
    }

    /// <summary>
    /// Records, for every artifact placed in every location of the domain, which agent templates it
    /// is tied to. Start markers are linked to the template of the agent standing on them,
    /// controller artifacts to the template of each enemy they control, and spawn artifacts to each
    /// spawnable template with its weight. An artifact with several of these properties writes to
    /// each matching table. The artifacts and templates must already be saved, since their dbRef
    /// values are the stored keys.
    /// </summary>
    private void SaveAgentTemplatesToArtifacts(DomainGameModel domain)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            foreach (SectorGameModel sector in domain.sectors)
            {
                foreach (var loc in sector.locations)
                {
                    foreach (var artifactPoint in loc.ArtifactPositions)
                    {
                        if (artifactPoint.Value.HasComponentProperty(typeof(StartMarkerProperty)))
                        {
                            // A start marker must have an agent on it, and that agent's template
                            // must already be in the database (a dbRef of zero or more). Otherwise
                            // the whole save stops with an exception.
                            AgentGameModel agent = artifactPoint.Value.GetAgentOnStartMarker();
                            if (agent == null)
                            {
                                throw new Exception("Could not save agent on start marker; start marker found but no agent");
                            }

                            if (agent.template.dbRef < 0)
                            {
                                throw new Exception("Can't add agent for start marker, agent not in db");
                            }

                            // The agent column holds the template's dbRef, not the agent's own row
                            // id.
                            cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_starting_agents VALUES(@artifact_ref, @agent_ref)");
                            cmd.Parameters.AddWithValue("@artifact_ref", artifactPoint.Value.dbRef);
                            cmd.Parameters.AddWithValue("@agent_ref", agent.template.dbRef);
                            cmd.ExecuteNonQuery();
                        }

                        // Each controlled enemy contributes its own row, so a controller with
                        // three enemies of the same template writes three identical rows. A null
                        // or unsaved template stops the save.
                        if (artifactPoint.Value.HasComponentProperty(typeof(ControllerProperty)))
                        {
                            // A totem might produce more than one agent
                            foreach (EnemyAgentGameModel controlledAgent in artifactPoint.Value.GetControlledEnemies())
                            {
                                AgentTemplate agentTemplate = controlledAgent.template;

                                if (agentTemplate == null)
                                {
                                    throw new Exception("Agent found on totem, but no template");
                                }

                                if (agentTemplate.dbRef < 0)
                                {
                                    throw new Exception("Agent found on totem, but template not in db");
                                }

                                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_totem_agents VALUES(@artifact_ref, @agent_ref)");
                                cmd.Parameters.AddWithValue("@artifact_ref", artifactPoint.Value.dbRef);
                                cmd.Parameters.AddWithValue("@agent_ref", agentTemplate.dbRef);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // A spawn artifact must list at least one template, and each template is
                        // stored with its integer weight. For example, the map {A: 3, B: 1} writes
                        // two rows with weights 3 and 1.
                        if (artifactPoint.Value.HasComponentProperty(typeof(SpawnProperty)))
                        {
                            Dictionary<AgentTemplate, int> agentsWithDynamics = artifactPoint.Value.GetSpawnedAgentTemplates();

                            if (!agentsWithDynamics.Any())
                            {
                                throw new Exception("Can't save portal spawn template; no templates attached");
                            }

                            foreach (KeyValuePair<AgentTemplate, int> agentWithDynamic in agentsWithDynamics)
                            {
                                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_portal_agents VALUES(@artifact_ref, @agent_ref, @weight)");
                                cmd.Parameters.AddWithValue("@artifact_ref", artifactPoint.Value.dbRef);
                                cmd.Parameters.AddWithValue("@agent_ref", agentWithDynamic.Key.dbRef);
                                cmd.Parameters.AddWithValue("@weight", agentWithDynamic.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rewrites the session tables that change during play inside one transaction. If any statement
    /// throws, the transaction is rolled back, the connection is closed and the exception is
    /// rethrown. Most sections follow the same pattern: delete every row in a table, then reinsert
    /// the current in-memory state. As a result the tables mirror the domain as it stands at save
    /// time rather than accumulating rows from earlier saves.
    /// </summary>
    public void UpdateDomain(DomainGameModel domain)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        // The connection is opened here and closed either at the end or in the failure path. The
        // helpers called inside, UpdateDeadnaut and SaveArtifact, never open it themselves.
        con.Open();

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Transaction speeds this up 2x speed, suggested btw
            SQLiteTransaction transaction = con.BeginTransaction();
            try
            {

            // ===========================================
            // CAMPAIGN (completed missions)
            // ===========================================
            foreach (var mission in domain.CurrentCampaign.Missions)
            {
                // Only the completion flag is updated, matched by each mission's existing dbRef. A
                // mission with no stored row changes nothing, because the UPDATE then matches no
                // row.
                cmd.CommandText = string.Format(@"UPDATE session_missions SET is_complete=@is_complete WHERE id = @mission_id");
                cmd.Parameters.AddWithValue("@is_complete", mission.IsComplete);
                cmd.Parameters.AddWithValue("@mission_id", mission.dbRef);
                cmd.ExecuteNonQuery();
            }

            // ===========================================
            // DEADNAUTS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_agents_equipped");
            cmd.ExecuteNonQuery();
            cmd.CommandText = string.Format(@"DELETE FROM session_agents_death_strings");
            cmd.ExecuteNonQuery();
            cmd.CommandText = string.Format(@"DELETE FROM session_agents_mutation_results");
            cmd.ExecuteNonQuery();

            // The three tables were emptied just above because UpdateDeadnaut only appends rows.
            // Every deadnaut from every sector is then written again, and ToList fixes the
            // sequence before the loop starts writing.
            foreach (AgentGameModel deadnaut in domain.sectors.SelectMany(s => s.AllDeadnauts).ToList())
            {
                UpdateDeadnaut(deadnaut);
            }

            // ===========================================
            // KNOWLEDGE MANAGER
            // ===========================================

            KnowledgeManager km = domain.KnowledgeManager;

            // The knowledge row is deleted and reinserted rather than updated, so it receives a
            // new id on each save.
            cmd.CommandText = string.Format(@"DELETE FROM session_knowledge");
            cmd.ExecuteNonQuery();

            cmd.CommandText = string.Format(@"INSERT INTO session_knowledge VALUES(null, @domain, @incidental_knowledge, @cloning_bill, @siphoned)");
            cmd.Parameters.AddWithValue("@domain", domain.dbRef);
            cmd.Parameters.AddWithValue("@incidental_knowledge", km.IncidentalKnowledge);
            cmd.Parameters.AddWithValue("@cloning_bill", km.CloningBill);
            cmd.Parameters.AddWithValue("@siphoned", km.Siphoned);
            cmd.ExecuteNonQuery();

            cmd.CommandText = @"select last_insert_rowid()";
            // km.dbRef must be refreshed here because the market and purchased rows below use it
            // as their foreign key. If they were written before this line, they would point at the
            // row that was just deleted.
            km.dbRef = (long)cmd.ExecuteScalar();

            // ===========================================
            // KNOWLEDGE - PARTITIONS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_partitions_knowledge");
            cmd.ExecuteNonQuery();

            // Each known property is stored by its reflected name, one row per partition and
            // property. A partition with no known properties writes nothing.
            foreach (var partitionData in km.Partitions)
            {
                foreach (PropertyInfo prop in partitionData.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_partitions_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", partitionData.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            // KNOWLEDGE - LOCATIONS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_locations_knowledge");
            cmd.ExecuteNonQuery();

            // Locations use the same layout. The placeholder is named @partition but holds the
            // location's dbRef.
            foreach (var locationData in km.Locations)
            {
                foreach (PropertyInfo prop in locationData.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_locations_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", locationData.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            // KNOWLEDGE - MISSIONS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_missions_knowledge");
            cmd.ExecuteNonQuery();

            // Missions use the same layout, keyed by each mission's dbRef.
            foreach (var missionData in km.Missions)
            {
                foreach (PropertyInfo prop in missionData.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_missions_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", missionData.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            // KNOWLEDGE - HOST INDIVIDUALS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_agents_knowledge");
            cmd.ExecuteNonQuery();

            // Host individuals are keyed by the agent's own dbRef, one row per known property.
            foreach (var hostIndiv in km.HostAgentIndividuals)
            {
                foreach (PropertyInfo prop in hostIndiv.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agents_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", hostIndiv.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            // KNOWLEDGE - AGENT TEMPLATES
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_agent_templates_knowledge");
            cmd.ExecuteNonQuery();

            // Enemy and alien species knowledge share one table keyed by template dbRef. The table
            // is cleared once, and both loops then append to it.
            foreach (var enemyType in km.EnemySpeciesKnowledge)
            {
                foreach (PropertyInfo prop in enemyType.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agent_templates_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", enemyType.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            foreach (var alienType in km.AlienSpeciesKnowledge)
            {
                foreach (PropertyInfo prop in alienType.Value.knownProps)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agent_templates_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", alienType.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            // KNOWLEDGE - MARKET
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_artifacts_market");
            cmd.ExecuteNonQuery();

            // Each market item is saved through SaveArtifact and linked to the knowledge row
            // inserted above.
            var items = km.GetMarketItems();

            foreach (var item in items)
            {
                long itemRef = SaveArtifact(item);

                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_market VALUES(@artifact, @knowledgeManager)");
                cmd.Parameters.AddWithValue("@artifact", itemRef);
                cmd.Parameters.AddWithValue("@knowledgeManager", km.dbRef);
                cmd.ExecuteNonQuery();
            }

            cmd.CommandText = string.Format(@"DELETE FROM session_artifacts_purchased");
            cmd.ExecuteNonQuery();

            // Purchased items follow the same steps into their own link table, which is also
            // cleared first.
            var purchased = km.GetKnownItems();

            foreach (var item in purchased)
            {
                long itemRef = SaveArtifact(item);

                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_purchased VALUES(@artifact, @knowledgeManager)");
                cmd.Parameters.AddWithValue("@artifact", itemRef);
                cmd.Parameters.AddWithValue("@knowledgeManager", km.dbRef);
                cmd.ExecuteNonQuery();
            }

            // ===========================================
            // STATS
            // ===========================================

            cmd.CommandText = string.Format(@"DELETE FROM session_stats_deadnauts");
            cmd.ExecuteNonQuery();

            // save
            foreach (KeyValuePair<string, AgentStatTracker> trackedAgent in km.StatTracker.GetRawStats())
            {
                // The tracker's string key is written into the full_name column. Each stat is
                // stored as its enum name plus its float value, so two tracked keys with three
                // stats each write six rows.
                string id = trackedAgent.Key;

                foreach (KeyValuePair<Stats, float> stat in trackedAgent.Value.agentStats)
                {
                    cmd.CommandText = string.Format(@"INSERT INTO session_stats_deadnauts VALUES(@full_name, @stat_name, @value)");
                    cmd.Parameters.AddWithValue("@full_name", id);
                    cmd.Parameters.AddWithValue("@stat_name", stat.Key.ToString());
                    cmd.Parameters.AddWithValue("@value", stat.Value);
                    cmd.ExecuteNonQuery();
                }
            }

            // ===========================================
            
            transaction.Commit();
            }
            catch
            {
                // Rollback and close happen before rethrowing, so the caller receives the original
                // exception while the connection is left closed.
                transaction.Rollback();
                con.Close();
                throw;
            }
            finally
            {
                // Runs on both success and failure, after Commit or after Rollback.
                transaction.Dispose();
            }
        }

        // Reached only on success, because the failure path closes the connection itself before
        // rethrowing.
        con.Close();
    }

    /// <summary>
    /// Reports whether the session database holds a resumable game by counting domain rows and
    /// checking mission completion. Exactly one domain with at least one incomplete mission gives
    /// GAME_IN_PROGRESS. No domain, more than one domain, or every mission complete gives the
    /// matching error state.
    /// </summary>
    public SaveGameStates GetSaveGameState ()
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();

        SaveGameStates state = SaveGameStates.GAME_IN_PROGRESS;
        DataRowCollection domains = PullDataFromView(@"session_domains").Rows;
        if (domains.Count == 0)
        {
            state = SaveGameStates.ERROR_NO_GAME_IN_PROGRESS;
        }
        else if (domains.Count > 1)
        {
            state = SaveGameStates.ERROR_MULTIPLE_DOMAINS;
        }
        else
        {
            DataRowCollection missions = PullDataFromView(@"session_missions").Rows;
            // Starts as true so that any single incomplete mission turns it false; is_complete
            // values 1, 1, 0 leave the game in progress. With no mission rows at all it stays
            // true, and the state becomes ERROR_CAMPAIGN_COMPLETE.
            bool campaignComplete = true;
            foreach (DataRow r in missions)
            {
                if (!Convert.ToBoolean(r["is_complete"]))
                {
                    campaignComplete = false;
                }
            }
            if (campaignComplete)
            {
                state = SaveGameStates.ERROR_CAMPAIGN_COMPLETE;
            }
        }

        con.Close();

        return state;
    }

    // load domain
    public DomainGameModel Load()
    {
        //init database and transaction
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        // The order of steps below matters, because later loaders read what earlier ones attached.
        // Sectors need the domain, locations need their sector, and partition points need
        // partitions. Furniture placement needs both locations and loaded artifacts. The
        // knowledge, campaign, market, stats and deadnaut steps all use the KnowledgeManager
        // assigned first.
        con.Open();

        // Make domain
        DomainGameModel domain = LoadDomain();

        // KnowledgeManager is partially PCA (because Mirror needs Call Graph defined) and partially loaded from db
        KnowledgeManager km = LoadKnowledgeManager(domain);
        // Assigned before anything else, so every later step can reach it through
        // domain.KnowledgeManager.
        domain.KnowledgeManager = km;

        //build sectors
        List<SectorGameModel> sectors = LoadSectors(domain);
        domain.sectors = sectors.ToHashSet();

        // build locations for each sector and partitions for each location
        foreach (SectorGameModel sector in domain.sectors)
        {
            // Each sector's partitions are loaded straight after its locations, before any step
            // that works across all locations runs.
            sector.locations = LoadLocations(sector).ToHashSet();
            LoadPartitions(sector.locations);
        }

        // with all locations present, retrieve them
        List<LocationGameModel> locations = domain.sectors.SelectMany(s => s.locations).ToList();

        // Specific to loading: set up partition points
        foreach (LocationGameModel loc in locations)
        {
            // Partition points need the partitions already loaded, so this runs only once every
            // sector has finished.
            LocationBuilder.LayoutGenerator.ConfigurePartitionPoints(loc);
        }

        // make artifacts and place them, then pull them down
        Dictionary<int, ArtifactGameModel> artifacts = LoadAllArtifacts();

        // An empty artifact table stops loading here rather than producing a domain with nothing
        // placed.
        if (!artifacts.Any())
        {
            throw new Exception("No artifacts for some reason");
        }

        // This same id-keyed artifact dictionary is passed on to the crew log, threat, market and
        // deadnaut loaders, so they all work with the same artifact objects.
        PlaceLoadedFurniture(artifacts, locations);

        // open all doors
        foreach (LocationGameModel l in locations)
        {
            l.OpenDoors(0.1f);
        }

        // make templates for agents and factions
        Dictionary<int, AgentTemplate> allAgents = LoadAgentTemplates();

        // First throws if no template has the HOST class, and when several do, the first one in
        // enumeration order is taken. The enemy dictionary built below is keyed by Morphology, and
        // ToDictionary throws if two templates that are neither host nor deadnaut share a
        // morphology.
        domain.FinalHostTemplate = allAgents.Values.First(t => t.baseAgentType == AgentTemplate.AgentClasses.HOST);

        // Since morphology, there's a kind of secret class structure that we're hiding here.  THe distinction
        // between the hosts, deadnauts and other enemies is important and required in the setup of the agent tables, but in
        // the runtime representation we split host, enemies and deadnauts into reciprocal dictionaries
        domain.EnemyTypes = allAgents.Values.Where(t => t.baseAgentType != AgentTemplate.AgentClasses.HOST
                                                     && t.baseAgentType != AgentTemplate.AgentClasses.DEADNAUT)
                                             .ToDictionary(t => t.Morphology, t => t);

        // retrieve dead crew artifacts from artifacts and assign by template
        LoadDeadCrew(locations, domain.FinalHostTemplate, domain.KnowledgeManager);

        // MORE SPECIFIC
        LoadCrewLogsAndCorpses(locations, artifacts, domain.KnowledgeManager);

        // Needs the EnemyTypes dictionary built above to link threats to the loaded artifacts and
        // locations.
        AssociateThreatsToArtifacts(domain.EnemyTypes, artifacts, locations);

        foreach (LocationGameModel l in locations)
        {
            // Runs after dead crew, crew logs, corpses and threats are attached, so each location
            // regenerates with all of them present.
            l.RegenerateFromDB(domain);
        }

        // Knowledge about locations and threats is loaded only after the locations have
        // regenerated.
        LoadLocationKnowledge(locations, domain.KnowledgeManager);
        LoadThreatKnowledge(locations, domain.EnemyTypes.Values.ToList(), domain.FinalHostTemplate, domain.KnowledgeManager);

        domain.CurrentCampaign = LoadCampaign(domain, domain.KnowledgeManager);



        // The market is rebuilt from the shared artifact dictionary into the knowledge manager.
        LoadMarket(artifacts, domain.KnowledgeManager);

        // Stats
        LoadStats(domain.KnowledgeManager);

        // Runs after LoadStats has given the knowledge manager its stat tracker, and after the
        // market has been loaded.
        domain.KnowledgeManager.BuildScoreCache();

        // Populate furniture
        foreach (LocationGameModel l in domain.sectors.SelectMany(s => s.locations))
        {
            // Loot placement and ship logs each run over every location in turn, and the loot loop
            // finishes all locations before ship logs are added.
            LocationBuilder.FurnitureGenerator.PlaceLoot(l, domain.KnowledgeManager);
        }

        // Add ship logs (also a minor post process to furniture generation)
        foreach (LocationGameModel l in domain.sectors.SelectMany(s => s.locations))
        {
            MissionBuilder.AddShipLogToBridge(l, domain.KnowledgeManager);
        }

        // Deadnauts are loaded against the DeadnautTemplate held by this singleton's agents
        // member, together with the shared artifacts. First throws if none were stored, and the
        // first deadnaut's template becomes the domain's deadnaut template.
        List<DeadnautAgentGameModel> deadnauts = LoadDeadnauts(Singleton<RootTemplateManager>.instance.agents.DeadnautTemplate, domain.KnowledgeManager, artifacts);
        domain.FinalDeadnautTemplate = deadnauts.First().template;

        foreach (DeadnautAgentGameModel d in deadnauts)
        {
            foreach (SectorGameModel s in domain.sectors)
            {
                // Each deadnaut is added to every sector, not just one. A deadnaut stored as dead
                // is first added as living and is then killed in that same sector.
                s.AddLivingDeadnaut(d);

                if (d.IsDead)
                {
                    // Don't want to take away this agent's stats if we're regenerating it
                    s.KillDeadnaut(d, false);
                }
            }
        }

        // Closed only after every loader has run; nothing above closes it on the normal path.
        con.Close();

        //return
        return domain;
    }

    /// <summary>
    /// Builds a StatTracker from every row of the session_stats_deadnauts view and hands it to the
    /// knowledge manager, replacing whatever tracker it held.
    /// </summary>
    private void LoadStats(KnowledgeManager km)
    {
        StatTracker stats = new StatTracker(PullDataFromView(@"session_stats_deadnauts"));
        km.AssignStatTracker(stats);
    }

    private void ValidateLocation(LocationGameModel l)
    {
        foreach (PartitionGameModel p in l.Partitions)
        {
            foreach (var artifactPoint in l.ArtifactPositions)
            {
                if (artifactPoint.Value.HasComponentProperty(typeof(StartMarkerProperty)))
                {
                    PartitionGameModel parentPartition = l.PointsToPartitions[artifactPoint.Key];
                }
            }
        }
    }
}
