/*
 * Loads chat text tables, campaign and peripheral mission templates, themed word families and the
 * rostered crew from database views into collections held by other managers. It also writes
 * rostered crew and whole session domains back to SQLite. Each reading method runs its views in a
 * fixed order, and later passes index straight into lookups filled by earlier ones, so a missing
 * id throws instead of being skipped. For example, chat templates must exist before their
 * variables are attached, and crew must be registered with rosterManager before backstory rows are
 * attached. Each write opens a connection into the shared con field, inserts a parent row and
 * reads last_insert_rowid so that dependent rows can reference it. SaveDomain runs the domain, its
 * sectors, campaign, templates, agents and relationships inside one transaction on the Session
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using UnityEngine;

using Random = System.Random;
using PronounGroups = ChatterBox.PronounGroups;
using PronounPerspectives = ChatterBox.PronounPerspectives;
using PronounTypes = ChatterBox.PronounTypes;


public partial class RootTemplateManager : Singleton<RootTemplateManager> {
	/*
	 * Root Template Manager
	 * 
	 * This class has the purpose of reading asset templates and their properties from the database so that other Singletons can reference the
	 * canonical templates without having to access the database themselves.
	 * 
	 * Retains references to several Singletons for calling their methods of instantiating templates.
	 * 
	 * This is done to make it easier to store templates in the database, and make them more flexible in how we can present them in the program.
	 * 
	 */

    public void InitialiseChatter()
    {
        // chat variables
        foreach(DataRow row in PullDataFromView("vwChatVariables").Rows)
        {
            // Parsing ignores case, so any casing of a member name matches; an unknown symbol
            // throws ArgumentException and aborts the rest of the initialisation. The registered
            // token is built from the enum's own member name, not the row text, so a row symbol in
            // lower case still yields %NAME% in the enum's casing.
            ChatVariables variable = (ChatVariables)Enum.Parse(typeof(ChatVariables), (string)row["symbol"],
                true);
            agents.ChatterBox.RegisterChatVariable(variable,
                $"%{Enum.GetName(typeof(ChatVariables), variable)}%");
        }
        
        // chat type and tone in templates
        foreach(DataRow row in PullDataFromView("vwTemplateChatsTypesTones").Rows)
        {
            // The view returns one row per template, type and tone combination, so a template id
            // can repeat. The lookup keeps one ChatTemplate per id, and its text comes from the
            // first row seen for that id.
            int templateId = Convert.ToInt32(row["template_id"]);
            ChatTemplate template;
            if (!agents.ChatterBox.ChatTemplateIDLookup.TryGetValue(templateId, out template)) {
                template = new ChatTemplate();
                template.id = templateId;
                template.TemplateString = (string)row["template_text"];
                agents.ChatterBox.ChatTemplateIDLookup.Add(template.id, template);
            }
            
            ChatType chatType = (ChatType)Enum.Parse(typeof(ChatType), (string)row["chat_type_short_name"], true);
            ChatTones chatTone = (ChatTones)Enum.Parse(typeof(ChatTones), (string)row["chat_tone_short_name"], true);
            
            // Each repeated row adds its own type and tone to the same shared template object, so
            // the template ends up holding every type and tone listed for it.
            template.ChatTypes.Add(chatType);
            template.ChatTones.Add(chatTone);
			
            // This call happens once per row, not once per template, so a template that appears in
            // three rows is passed to LoadChatTemplate three times.
            agents.ChatterBox.LoadChatTemplate(template);
        }
        
        // variables in chat templates
        foreach(DataRow row in PullDataFromView("vwTemplateChatsWithVariables").Rows)
        {
            // The indexer throws KeyNotFoundException for a template id that the previous pass
            // never created, so this pass must run after the type and tone pass.
            ChatTemplate template = agents.ChatterBox.ChatTemplateIDLookup[Convert.ToInt32(row["template_id"])];
            ChatVariables variable = (ChatVariables)Enum.Parse(typeof(ChatVariables), (string)row["variable_symbol"],
                true);
			
            template.ChatVariables.Add(variable);
        }
        
        // pronouns
        foreach(DataRow row in  PullDataFromView("vwPronounTable").Rows)
        {
            AgentTemplate.Genders gender = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)row["gender"], true);
            PronounTypes type =
                (PronounTypes)Enum.Parse(typeof(PronounTypes), (string)row["pronoun_type"], true);
            PronounPerspectives perspective =
                (PronounPerspectives)Enum.Parse(typeof(PronounPerspectives), (string)row["perspective"], true);
            PronounGroups grouping =
                (PronounGroups)Enum.Parse(typeof(PronounGroups), (string)row["grouping"], true);
            string pronoun = (string)row["pronoun"];
			// Enum values are stored as ints in the order gender, type, perspective, grouping,
			// then the pronoun text, so the column order of PronounTable must match this order.
			agents.ChatterBox.PronounTable.Rows.Add(new object[]{(int)gender, (int)type, (int)perspective, (int)grouping, pronoun});
        }
        
        // attribute descriptions
        foreach(DataRow row in PullDataFromView("vwAttributeDescriptions").Rows)
        {
            AgentTemplate.Attributes attribute =
                (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)row["attribute"],
                    true);
            RelativeDescriptionQualifiers qualifier =
                (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers),
                    (string)row["level"], true);
            ChatFormat format =
                (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)row["format"], true);
            string text = (string)row["text"];
            
            // The column order here is format, qualifier, attribute, text. This differs from the
            // pronoun table, so each description table's layout must match its own insert.
            agents.ChatterBox.AttributeDescriptions.Rows.Add(new object[]{(int)format, (int)qualifier, (int)attribute, text});
        }
        
        // organism characteristics descriptions
        foreach(DataRow row in PullDataFromView("vwCharacteristicsDescriptions").Rows)
        {
	        // Same shape as the attribute pass, keyed by a characteristic dimension instead of an
	        // attribute.
	        CharacteristicsManager.AgentCharacteristicDimensions dimension =
		        (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(
			        typeof(CharacteristicsManager.AgentCharacteristicDimensions), (string)row["dimension"],
			        true);
            RelativeDescriptionQualifiers qualifier =
                (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers),
                    (string)row["level"], true);
            ChatFormat format =
                (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)row["format"], true);
            string text = (string)row["text"];
            
	        // Row layout: format, qualifier, dimension, text.
	        agents.ChatterBox.CharacteristicDescriptions.Rows.Add(new object[]{(int)format, (int)qualifier, (int)dimension, text});
        }
        
        // artifact characteristics descriptions
        foreach(DataRow row in PullDataFromView("vwCompositionDescriptions").Rows)
        {
	        // Composition descriptions have no level column, so no qualifier is parsed here.
	        ArtifactTemplateManager.CompositionTypes composition =
		        (ArtifactTemplateManager.CompositionTypes)Enum.Parse(
			        typeof(ArtifactTemplateManager.CompositionTypes), (string)row["composition"],
			        true);
            ChatFormat format =
                (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)row["format"], true);
            string text = (string)row["text"];
            
	        // Only three values are stored per row here (format, composition, text), one fewer
	        // than the other description tables.
	        agents.ChatterBox.CompositionDescriptions.Rows.Add(new object[]{(int)format, (int)composition, text});
        }
        
        // culture descriptions
        foreach(DataRow row in PullDataFromView("vwCultureDescriptions").Rows)
        {
	        // Same pattern again, keyed by culture dimension.
	        CultureManager.AgentCultureDimensions dimension =
		        (CultureManager.AgentCultureDimensions)Enum.Parse(
			        typeof(CultureManager.AgentCultureDimensions), (string)row["dimension"],
			        true);
            RelativeDescriptionQualifiers qualifier =
                (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers),
                    (string)row["level"], true);
            ChatFormat format =
                (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)row["format"], true);
            string text = (string)row["text"];
            
	        // Row layout: format, qualifier, dimension, text, matching the characteristic table.
	        agents.ChatterBox.CultureDescriptions.Rows.Add(new object[]{(int)format, (int)qualifier, (int)dimension, text});
        }
        
        // situation factor descriptions
        foreach(DataRow row in PullDataFromView("vwSituationFactorDescriptions").Rows)
        {
            // Situation factor text follows the same pattern, using the factor column as its key.
            AgentManager.SituationFactors factor =
                (AgentManager.SituationFactors)Enum.Parse(typeof(AgentManager.SituationFactors),
                    (string)row["factor"], true);
            RelativeDescriptionQualifiers qualifier =
                (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers),
                    (string)row["level"], true);
            ChatFormat format =
                (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)row["format"], true);
            string text = (string)row["text"];
            
            // Row layout: format, qualifier, factor, text.
            agents.ChatterBox.SituationFactorDescriptions.Rows.Add(new object[]{(int)format, (int)qualifier, (int)factor, text});
        }
    }

    /// <summary>
    /// Must run after agent templates and places are loaded, because the passes below index into
    /// their lookups.
    /// </summary>
    public void InitialiseCampaigns()
    {
        // campaigns with their story type
        foreach (DataRow row in PullDataFromView("vwTemplateCampaignStories").Rows)
        {
            // A story can appear in several rows. The template is created once, and its name and
            // description are taken from the first row for that story.
            int templateId = Convert.ToInt32(row["story_id"]);
            CampaignTemplate template;
            if (!campaigns.CampaignTemplateLookup.TryGetValue(templateId, out template))
            {
                template = new CampaignTemplate();
                template.CampaignTemplateId = templateId;
                template.CampaignTemplateName = (string)row["story_name"];
                template.CampaignTemplateDesc = (string)row["story_desc"];
                campaigns.CampaignTemplateLookup.Add(templateId, template);
            }

            CampaignTemplateManager.CampaignCategories category =
                (CampaignTemplateManager.CampaignCategories)Enum.Parse(
                    typeof(CampaignTemplateManager.CampaignCategories), (string)row["category_short_name"], true);

            int storyWeight = Convert.ToInt32(row["weight"]);

            // Category is overwritten by every row for the story, so when rows list different
            // categories the last row read decides it.
            template.category = category;
        }
        
        // enemy hosts in Campaign templates
        foreach(DataRow row in PullDataFromView("vwTemplateCampaignStoryForAgentsOfBaseVariants").Rows)
        {
            // An unknown story id throws. An agent id that yields no template returns null and is
            // skipped without error.
            CampaignTemplate template = campaigns.CampaignTemplateLookup[Convert.ToInt32(row["story_id"])];
            AgentTemplate agent = agents.GetAgentTemplate(Convert.ToInt32(row["agent_id"]));
            if (agent != null)
            {
                template.enemyTypesByWeight.Add(agent, Convert.ToInt32(row["weight"]));
			}
        }
        
        // locations in Campaign templates
        foreach(DataRow row in PullDataFromView("vwTemplateCampaignStoryLocation").Rows)
        {
            // Both indexers throw on an unknown id, so locations and campaign templates must
            // already be loaded.
            LocationTemplate location = places.LocationIDLookup[Convert.ToInt32(row["location_id"])];
            CampaignTemplate template = campaigns.CampaignTemplateLookup[Convert.ToInt32(row["story_id"])];
            
            template.locationTypesByWeight.Add(location, Convert.ToInt32(row["weight"]));
        }
        
        // vectors in Campaign templates
        foreach(DataRow row in PullDataFromView("vwTemplateCampaignStoriesVectors").Rows)
        {
            // This view names its story column "story" rather than "story_id".
            CampaignTemplate template = campaigns.CampaignTemplateLookup[Convert.ToInt32(row["story"])];
            ThreatVectors vector = (ThreatVectors)Enum.Parse(typeof(ThreatVectors), (string)row["short_name"], true);

            template.threatVectorWeights.Add(vector, Convert.ToInt32(row["weight"]));
        }
        
        // peripheral missions
        foreach(DataRow row in PullDataFromView("vwTemplateCampaignPeripheralMissionsAndLocations").Rows)
        {
            // Unlike the other parses, this call passes no ignoreCase flag, so the short name must
            // match the enum member's case exactly.
            PeripheralMissionTypes MissionType = (PeripheralMissionTypes)Enum.Parse(typeof(PeripheralMissionTypes), (string) row["mission_short_name"]);
            PeripheralMissionTemplate template;
            if (!campaigns.PeripheralMissionLookup.TryGetValue(MissionType, out template))
            {
                template = new PeripheralMissionTemplate();
                // Templates are keyed by mission type, not by id. When a type repeats across rows,
                // the id, name and description come from its first row and later rows only add
                // location weights.
                template.TemplateId = Convert.ToInt32(row["mission"]);
                template.Name = (string)row["mission_name"];
                template.Desc = (string)row["mission_desc"];
                template.MissionType = MissionType;
                campaigns.PeripheralMissionLookup.Add(template.MissionType, template);
            }
            
            LocationTemplate location = places.LocationIDLookup[Convert.ToInt32(row["location_id"])];

            template.LocationWeights.Add(location, Convert.ToInt32(row["weight"]));
        }
        
        // Runs last, once every campaign and peripheral mission template is in place.
        campaigns.LoadEventCardTemplateData();
    }

    public void InitialiseWords()
    {
	    // gather the word families
        foreach(DataRow row in PullDataFromView("vwWordThemes").Rows)
        {
	        // Groups words by family id. Because each family is a HashSet, a word repeated within
	        // one family is stored once.
	        int familyId = Convert.ToInt32(row["family"]);
	        string word = (string)row["word"];
	        
	        if (!wordFamilies.ContainsKey(familyId)) {
		        wordFamilies.Add(familyId, new HashSet<string>());
	        }
	        wordFamilies[familyId].Add(word);
        }
        
		// turn word families into threamed narrative word generators
        int bannedWordFamilyId = 3;
        // The indexer throws if vwWordThemes produced no words for family 3. That family is also
        // left in wordFamilies, so it still gets a generator in the loop below.
        TextGenerator.LoadBannedList(wordFamilies[bannedWordFamilyId]);

        foreach (var kvp in wordFamilies)
        {
	        // Each family's set is copied to a list, and the list seeds its ThemedWords generator.
	        themedWordGenerators.Add(kvp.Key, new TextGenerator.ThemedWords(kvp.Value.ToList()));
        }
        
        // finally, link word families to culture aspects
        foreach(DataRow row in PullDataFromView("vwCultureAspectThemedWords").Rows)
        {
	        int familyId = Convert.ToInt32(row["word_family"]);
	        int aspectId = Convert.ToInt32(row["culture_aspect"]);
	        CultureAspect aspect;
	        // Links are skipped for the banned family and for aspect ids that are not in the
	        // culture lookup.
	        if (familyId != bannedWordFamilyId && cultures.aspectIDLookup.TryGetValue(aspectId, out aspect))
	        {
		        // Only the first family linked to an aspect is kept. For example, if rows link
		        // aspect 7 to family 5 and then to family 9, aspect 7 keeps family 5's generator.
		        if (aspect.WordGenerator == null)
		        {
			        // Throws if the linked family had no words in vwWordThemes, since no generator
			        // was built for it.
			        aspect.WordGenerator = themedWordGenerators[familyId];
		        }
	        }
        }
    }

    public void LoadRoster()
    {
        // Each row rebuilds one crew member from its stored columns.
        foreach(DataRow row in PullDataFromView("vwRoster").Rows)
        {
	        DeadnautAgentGameModel rostered = new DeadnautAgentGameModel();
	        rostered.template = agents.GetAgentTemplate(Convert.ToInt32(row["template_id"]));
	        // A NULL first name, which SaveRosteredDN writes for mononymous crew, makes both
	        // checks false and leaves FirstName unset.
	        if ((row["first_name"] != DBNull.Value) || !string.IsNullOrEmpty(row["first_name"] as string))
	        {
		        rostered.FirstName = (string)row["first_name"];
	        }
			rostered.SecondName = (string)row["second_name"];
			rostered.age = Convert.ToInt32(row["age"]);
			// Gender is read back from the text that SaveRosteredDN stores with ToString, parsed
			// without regard to case.
			rostered.gender = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)row["gender"], true);
			
			// The four base attributes and the five situation preferences are read by column name,
			// so their order in the view does not matter.
			rostered.VAWGBase[AgentTemplate.Attributes.VIGOR] = Convert.ToInt32(row["vigor"]);
			rostered.VAWGBase[AgentTemplate.Attributes.ACUITY] = Convert.ToInt32(row["acuity"]);
			rostered.VAWGBase[AgentTemplate.Attributes.WITS] = Convert.ToInt32(row["wits"]);
			rostered.VAWGBase[AgentTemplate.Attributes.GRIT] = Convert.ToInt32(row["grit"]);

			rostered.SituationPreference[AgentManager.SituationFactors.ISOLATION] =
				Convert.ToInt32(row["situation_isolation"]);
			rostered.SituationPreference[AgentManager.SituationFactors.COMBAT] =
				Convert.ToInt32(row["situation_combat"]);
			rostered.SituationPreference[AgentManager.SituationFactors.CONFINEMENT] =
				Convert.ToInt32(row["situation_confinement"]);
			rostered.SituationPreference[AgentManager.SituationFactors.DEATH] =
				Convert.ToInt32(row["situation_death"]);
			rostered.SituationPreference[AgentManager.SituationFactors.COLLAPSE] =
				Convert.ToInt32(row["situation_collapse"]);
			
			rostered.PortraitFileName = (string)row["portrait_filename"];

			// The active flag is stored as 0 or 1 by the save methods and converted back to bool
			// here.
			bool isActive = Convert.ToBoolean(row["active"]);
			
			// Roster id goes directly into the DN because we currently store rostered DNs' submodels when
			// saving to DB. If this ever changes, we probably need to do this elsewhere.
			int rosterId = Convert.ToInt32(row["roster_id"]);

			// Hands the model, its database roster id and its active flag to rosterManager. The
			// lookup fetched below maps those roster ids back to the models.
			rosterManager.LoadFromDB(rostered, rosterId, isActive);
        }

        // Fetched once after every crew row is registered, so each backstory pass can resolve any
        // rostered_dn id.
        var RosterIDLookup = rosterManager.GetRosterIDLookup();

        
        // BACKSTORY
        foreach (DataRow row in PullDataFromView("vwRosterBackstoryAttrib").Rows)
        {
	        // an adjustment to which attribute?
            DeadnautAgentGameModel rosteredDeadnaut = RosterIDLookup[Convert.ToInt32(row["rostered_dn"])];
            // Phase and option ids must already be registered with the backstory manager; an
            // unknown id throws KeyNotFoundException.
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(row["phase_id"])];
            BackstoryAttribAdj attribAdj = backstory.RegisteredAttribAdjIDLookup[Convert.ToInt32(row["attrib_id"])];

            // The list for a phase is created on its first option. The five views then append to
            // it in this order: attribute adjustments, situation adjustments, flaws, relationship
            // modifiers and trainers.
            if (!rosteredDeadnaut.BackstoryOptions.ContainsKey(phase))
            {
	            rosteredDeadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rosteredDeadnaut.BackstoryOptions[phase].Add(attribAdj);
        }
        
        foreach (DataRow row in PullDataFromView("vwRosterBackstorySitAdj").Rows)
        {
	        // an adjustment to which situation preference?
            DeadnautAgentGameModel rosteredDeadnaut = RosterIDLookup[Convert.ToInt32(row["rostered_dn"])];
            // Same resolution as the attribute pass, using the situation preference adjustment
            // lookup.
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(row["phase_id"])];
            BackstorySituationAdjustment sitAdj =
	            backstory.RegisteredSitPrefAdjIDLookup[Convert.ToInt32(row["sit_adj_id"])];

            if (!rosteredDeadnaut.BackstoryOptions.ContainsKey(phase))
            {
	            rosteredDeadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rosteredDeadnaut.BackstoryOptions[phase].Add(sitAdj);
        }
        
        foreach (DataRow row in PullDataFromView("vwRosterBackstoryFlaws").Rows)
        {
	        // a new flaw?
            DeadnautAgentGameModel rosteredDeadnaut = RosterIDLookup[Convert.ToInt32(row["rostered_dn"])];
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(row["phase_id"])];
            // Flaws are resolved by flaw id through their own lookup.
            BackstoryFlaw flaw = backstory.RegisteredFlawsIDLookup[Convert.ToInt32(row["flaw_id"])];
            
            if (!rosteredDeadnaut.BackstoryOptions.ContainsKey(phase))
            {
	            rosteredDeadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rosteredDeadnaut.BackstoryOptions[phase].Add(flaw);
        }
        
        foreach (DataRow row in PullDataFromView("vwRosterBackstoryRelmods").Rows)
        {
	        // a modification to which relationship?
            DeadnautAgentGameModel rosteredDeadnaut = RosterIDLookup[Convert.ToInt32(row["rostered_dn"])];
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(row["phase_id"])];
            // Relationship modifiers are added to the same per-phase list as the other option
            // kinds.
            BackstoryRelMod option = backstory.RegisteredRelationshipModsIDLookup[Convert.ToInt32(row["relmod_id"])];
            
            if (!rosteredDeadnaut.BackstoryOptions.ContainsKey(phase))
            {
	            rosteredDeadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rosteredDeadnaut.BackstoryOptions[phase].Add(option);
        }
        
        foreach (DataRow row in PullDataFromView("vwRosterBackstoryTrainers").Rows)
        {
	        // a training/coaching...?
            DeadnautAgentGameModel rosteredDeadnaut = RosterIDLookup[Convert.ToInt32(row["rostered_dn"])];
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(row["phase_id"])];
            // Trainers complete the per-phase lists. The save method writes each of these five
            // kinds back to its own table.
            BackstoryTrainer trainer =
	            backstory.RegisteredTrainersIDLookup[Convert.ToInt32(row["trainer_id"])];
            
            if (!rosteredDeadnaut.BackstoryOptions.ContainsKey(phase))
            {
	            rosteredDeadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rosteredDeadnaut.BackstoryOptions[phase].Add(trainer);
        }
    }

    public void DeleteRosteredDN(int id)
    {
	    // Overwrites the shared con field with a User database connection, which is the same
	    // database that roster saves write to.
	    con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        con.Open();

        using (var cmd = con.CreateCommand())
        {
	        // SQLite leaves foreign key enforcement off by default. Turning it on for this
	        // connection makes any foreign key actions declared on tables that reference
	        // rostered_crew apply to this delete.
	        cmd.CommandText = "PRAGMA foreign_keys = true;";
	        cmd.ExecuteNonQuery();
	        
	        cmd.CommandText = "DELETE FROM rostered_crew WHERE roster_id = @roster_id";
	        
	        cmd.Parameters.AddWithValue("@roster_id", id);
	        
	        // An id with no matching row deletes nothing and raises no error.
	        cmd.ExecuteNonQuery();
        }
        
        con.Close();
    }
    
    public int SaveRosteredDN(DeadnautAgentGameModel newDN, bool active)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        con.Open();

        long rosterId = 0;
        
        using(SQLiteCommand cmd = con.CreateCommand())
        {
	        // This is a positional insert. The leading null lets SQLite assign the row key, so the
	        // parameter order must follow the table's column order. Reads in LoadRoster go by
	        // column name, so they are unaffected by this order.
	        cmd.CommandText = string.Format("INSERT INTO rostered_crew VALUES(null, " +
	                                        "@template_id, @first_name, @second_name, @age, @gender, " +
	                                        "@vigor, @acuity, @wits, @grit, @situation_isolation, @situation_collapse, @situation_combat, " +
	                                        "@situation_death, @situation_confinement, " +
	                                        "@active, @portrait_filename)");

	        cmd.Parameters.AddWithValue("@template_id", newDN.template.id);
	        // Mononymous crew are stored with a NULL first name, which LoadRoster recognises and
	        // skips.
	        if (newDN.IsMononymous)
	        {
		        cmd.Parameters.AddWithValue("@first_name", DBNull.Value);
	        }
	        else
	        {
		        cmd.Parameters.AddWithValue("@first_name", newDN.FirstName);
	        }
	        cmd.Parameters.AddWithValue("@second_name", newDN.SecondName);
	        cmd.Parameters.AddWithValue("@age", newDN.age);
	        // The enum is stored as its member name, not its number.
	        cmd.Parameters.AddWithValue("@gender", newDN.gender.ToString());
	        cmd.Parameters.AddWithValue("@vigor", newDN.VAWGBase[AgentTemplate.Attributes.VIGOR]);
	        cmd.Parameters.AddWithValue("@acuity", newDN.VAWGBase[AgentTemplate.Attributes.ACUITY]);
	        cmd.Parameters.AddWithValue("@wits", newDN.VAWGBase[AgentTemplate.Attributes.WITS]);
	        cmd.Parameters.AddWithValue("@grit", newDN.VAWGBase[AgentTemplate.Attributes.GRIT]);
	        cmd.Parameters.AddWithValue("@situation_isolation", newDN.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
	        cmd.Parameters.AddWithValue("@situation_collapse", newDN.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
	        cmd.Parameters.AddWithValue("@situation_combat", newDN.SituationPreference[AgentManager.SituationFactors.COMBAT]);
	        cmd.Parameters.AddWithValue("@situation_death", newDN.SituationPreference[AgentManager.SituationFactors.DEATH]);
	        cmd.Parameters.AddWithValue("@situation_confinement", newDN.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
	        // The bool is stored as the integer 1 or 0.
	        cmd.Parameters.AddWithValue("@active", Convert.ToInt32(active));
	        cmd.Parameters.AddWithValue("@portrait_filename", newDN.PortraitFileName);

	        cmd.ExecuteNonQuery();


	        // In order to store its dependents, we need this Roster ID to reference
	        cmd.CommandText = "select last_insert_rowid()";
	        // last_insert_rowid returns the key of the most recent insert on this connection,
	        // which is the crew row above. SQLite returns it as Int64, hence the cast to long.
	        rosterId = (long)cmd.ExecuteScalar();
        


	        // Deadnaut's current backstory options
	        using (SQLiteTransaction trans = con.BeginTransaction())
	        {
		        // Every option under every phase becomes one row. Each row links the option id,
		        // the phase id and the new roster id.
		        foreach(KeyValuePair<BackstoryPhase, List<BackstoryOption>> kvp in newDN.BackstoryOptions) {
			        int phaseId = kvp.Key.phaseId;
			        foreach(BackstoryOption option in kvp.Value) {
				        string targetTable = string.Empty;
				        Type optionType = option.GetType();
				        int optionId = 0;
				        // The match uses exact runtime type equality, so an option whose type is a
				        // subclass of one of these five types reaches the exception below.
				        if (optionType == typeof(BackstoryAttribAdj)) {
					        optionId = ((BackstoryAttribAdj)option).id;
					        targetTable = "rostered_crew_backstory_attrib_adj";

				        } else if (optionType == typeof(BackstorySituationAdjustment)) {
					        optionId = ((BackstorySituationAdjustment)option).id;
					        targetTable = "rostered_crew_backstory_situation_adj";

				        } else if (optionType == typeof(BackstoryFlaw)) {
					        optionId = ((BackstoryFlaw)option).flawId;
					        targetTable = "rostered_crew_backstory_flaws";

				        } else if (optionType == typeof(BackstoryRelMod)) {
					        optionId = ((BackstoryRelMod)option).id;
					        targetTable = "rostered_crew_backstory_relmods";
					        
				        } else if (optionType == typeof(BackstoryTrainer)) {
					        optionId = ((BackstoryTrainer)option).trainerId;
					        targetTable = "rostered_crew_backstory_trainers";
				        } else {
					        // Throwing here leaves the transaction uncommitted, so its disposal
					        // discards the option rows written in it. The crew row was inserted
					        // before the transaction began and is not part of it.
					        throw new Exception("Cannot store backstory option; unknown option type");
				        }

				        // The table name is interpolated only from the five literal names chosen
				        // above, while the ids themselves go in as parameters.
				        cmd.CommandText = $"INSERT INTO {targetTable} VALUES (@option, @phase_id, @roster_id)";
				        cmd.Parameters.AddWithValue("@option", optionId);
				        cmd.Parameters.AddWithValue("@phase_id", phaseId);
				        cmd.Parameters.AddWithValue("@roster_id", rosterId);
				        cmd.ExecuteNonQuery();
			        }
		        }
		        trans.Commit();
	        }
        }

        con.Close();

        // The returned id is the new crew row's key, which callers can pass to DeleteRosteredDN or
        // SetCrewToActive.
        return (int)rosterId;
    }

    public void SetCrewToActive(int id, bool active)
    {
	    con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        con.Open();

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Only the active flag changes; the crew row and its backstory rows stay as they are.
            cmd.CommandText = string.Format("UPDATE rostered_crew SET active=@is_active WHERE roster_id=@id");
            cmd.Parameters.AddWithValue("@is_active", Convert.ToInt32(active));
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
        }

        con.Close();
    }

    public void FullSave(DomainGameModel domain)
    {
    }

    private long SaveDomain(DomainGameModel domain)
    {
	    // Domains are written to the Session database, which is separate from the User database
	    // that holds the roster.
	    con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();



        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Everything saved below runs inside this transaction, so one exception anywhere
            // discards the whole domain save.
            SQLiteTransaction trans = con.BeginTransaction();
            try
            {
            
            // Save domain
            cmd.CommandText = string.Format("INSERT INTO session_domains VALUES(null, @template_id, @name, @desc)");
            cmd.Parameters.AddWithValue("@template_id", domain.templateID);
            cmd.Parameters.AddWithValue("@name", domain.name);
            cmd.Parameters.AddWithValue("@desc", domain.desc);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";
            // The new domain key is stored on the model so that each sector row can reference it.
            domain.dbRef = (long)cmd.ExecuteScalar();



            // Save sectors (and domain ID)
            foreach (SectorGameModel sector in domain.sectors)
            {
                // Each sector writes its own row and then its locations, using the domain key as
                // the parent.
                SaveSector(sector, domain.dbRef);
            }

            // Save relationship between mission (which saves automatically on creation) and domain
            SaveCampaign(domain.CurrentCampaign, domain.dbRef);



            // We must save enemy types for 4 morphologies. Let's make sure we found all.
            if (!domain.EnemyTypes.Any())
                throw new Exception("No enemy templates found, can't save them");
            // Zero enemy templates throws and rolls the save back. One to three templates only
            // logs an exception, and the save continues with whatever was found.
            if (domain.EnemyTypes.Count < 4) {
                Debug.LogException(new Exception("Could not save all enemy templates, only these found: " + domain.EnemyTypes.Select(kvp => kvp.Key).JoinAsString(",")));
            }
            foreach (var kvp in domain.EnemyTypes) {
                SaveAgentTemplate(kvp.Value);
            }
            // The final host and final Deadnaut templates are saved in addition to the
            // per-morphology enemy templates.
            SaveAgentTemplate(domain.FinalHostTemplate);
            SaveAgentTemplate(domain.FinalDeadnautTemplate);
            SaveAgentTemplatesToArtifacts(domain);

            SaveAgentsToLocations(domain, true);

            // Every agent is passed to SaveAgent first, because the relationship rows below
            // reference both agents' dbRef values.
            foreach (AgentGameModel dn in domain.sectors.SelectMany(s => s.AllDeadnauts).ToList())
            {
                SaveAgent(dn, null);
            }

            foreach (AgentGameModel dn in domain.sectors.SelectMany(s => s.AllDeadnauts).ToList())
            {
                // Relationships are saved in a second pass so that every agent has already been
                // saved before any relationship row is written.
                SaveRelationship(dn);
            }

            trans.Commit();
            }
            catch
            {
                // Rolls back, closes the connection and rethrows with the original stack, so the
                // caller still sees the failure.
                trans.Rollback();
                con.Close();
                throw;
            }
            finally
            {
                // Runs on both paths, after a commit or after a rollback.
                trans.Dispose();
            }
        }

        con.Close();

        // Returns the key assigned to the new domain row.
        return domain.dbRef;
    }


    private void SaveRelationship(AgentGameModel dn) {
	    con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        using (SQLiteCommand cmd = con.CreateCommand()) {
            foreach (var kvp in dn._relationships)
            {
                AgentGameModel relationshipTarget = kvp.Key;
                // Don't save relationship with self
                if (relationshipTarget == dn) {
                    continue;
                }
                int score = kvp.Value;

                // Rows are directed: A's score toward B and B's score toward A are written as
                // separate rows, one from each agent's loop.
                cmd.CommandText = "INSERT INTO session_agents_relationships VALUES(@agent1, @agent2, @score)";
                cmd.Parameters.AddWithValue("@agent1", dn.dbRef);
                cmd.Parameters.AddWithValue("@agent2", relationshipTarget.dbRef);
                cmd.Parameters.AddWithValue("@score", score);
                cmd.ExecuteNonQuery();
            }
        }
    }

    private long SaveSector(SectorGameModel sector, long parentDomain)
    {
	    con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Save sector
            cmd.CommandText = String.Format("INSERT INTO session_sectors VALUES(null, @template_id, @coord, @domain)");
            cmd.Parameters.AddWithValue("@template_id", sector.templateID);
            cmd.Parameters.AddWithValue("@coord", sector.Coord);
            cmd.Parameters.AddWithValue("@domain", parentDomain);
            cmd.ExecuteNonQuery();

            // Get back sector index for derivative saving
            cmd.CommandText = "select last_insert_rowid()";
            // Stored on the model so that each location row can reference its sector.
            sector.dbRef = (long) cmd.ExecuteScalar();

            // Insert locations (and sector ID)
            // Sector remembers rostering and engagements
            foreach (LocationGameModel location in sector.locations)
            {
                // Each location is saved with the sector's key as its parent.
                SaveLocation(location, sector.dbRef);
            }
        }

        return sector.dbRef;
    }
}
