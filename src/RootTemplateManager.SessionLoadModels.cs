/*
 * Rebuilds a saved session's game models from rows that PullDataFromView returns for named session
 * views: the single domain, its sectors, each sector's locations with power and security factors,
 * partitions and their links, artifacts with components and their placement, agents, deadnaut
 * backstory options, the knowledge manager, evolved agent templates and loose key-value strings.
 * Each loader builds objects from rows, then turns stored ids into template objects through the
 * lookups held by the singleton's template managers (places, artifacts, agents, cultures,
 * characteristics, backstory). The loaders chain: LoadSectors takes LoadDomain's result, and
 * LoadLocations takes a sector. LoadPartitions and PlaceLoadedFurniture take the locations, and
 * PlaceLoadedFurniture also takes LoadAllArtifacts' dictionary. Missing or inconsistent rows
 * mostly end in an exception rather than a partly built model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;

public partial class RootTemplateManager : Singleton<RootTemplateManager> {

    /// <summary>
    /// Fills each deadnaut's BackstoryOptions, a list per phase, from five views in a fixed order:
    /// attribute adjustments, then situation adjustments, flaws, relationship mods and trainers.
    /// Within one phase list, options therefore appear grouped by kind in that order, and in view
    /// row order inside each kind. Every row carries the rostered deadnaut's dbRef, a phase id and
    /// the option's id, each resolved through a lookup that throws KeyNotFoundException on an
    /// unknown id.
    /// </summary>
    void LoadBackstories(IEnumerable<DeadnautAgentGameModel> deadnauts) {
        // ToDictionary throws ArgumentException if two deadnauts share a dbRef.
        var deadnautDict = deadnauts.ToDictionary(d => d.dbRef, d => d);

        var backstoryAttributeAdjustments = PullDataFromView("session_agents_backstory_attrib_adj");
        foreach (DataRow r in backstoryAttributeAdjustments.Rows) {
            // A row naming a deadnaut that was not passed in throws KeyNotFoundException, so the
            // caller must pass every deadnaut the view refers to.
            var rostereddn = deadnautDict[Convert.ToInt32(r["rostered_dn"])];
            var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
            var adj = backstory.RegisteredAttribAdjIDLookup[Convert.ToInt32(r["attrib_id"])];
            // The list for a phase is created on its first row; every loop below repeats this, so
            // any kind of option can be the first one for a phase.
            if (!rostereddn.BackstoryOptions.ContainsKey(phase)) {
                rostereddn.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            // List.Add keeps duplicates, so two identical rows put the same option in the list
            // twice.
            rostereddn.BackstoryOptions[phase].Add(adj);
        }

        // These land after the attribute adjustments already added to the same phase list.
        var backstorySituationAdjustments = PullDataFromView("session_agents_backstory_situation_adj");
        foreach (DataRow r in backstorySituationAdjustments.Rows) {
            var rostereddn = deadnautDict[Convert.ToInt32(r["rostered_dn"])];
            var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
            var sitAdj = backstory.RegisteredSitPrefAdjIDLookup[Convert.ToInt32(r["sit_adj_id"])];
            if (!rostereddn.BackstoryOptions.ContainsKey(phase)) {
                rostereddn.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rostereddn.BackstoryOptions[phase].Add(sitAdj);
        }

        var backstoryFlaws = PullDataFromView("session_agents_backstory_flaws");
        foreach (DataRow r in backstoryFlaws.Rows) {
            var rostereddn = deadnautDict[Convert.ToInt32(r["rostered_dn"])];
            var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
            var flaw = backstory.RegisteredFlawsIDLookup[Convert.ToInt32(r["flaw_id"])];
            if (!rostereddn.BackstoryOptions.ContainsKey(phase)) {
                rostereddn.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rostereddn.BackstoryOptions[phase].Add(flaw);
        }

        var backstoryRelMods = PullDataFromView("session_agents_backstory_relmods");
        foreach (DataRow r in backstoryRelMods.Rows) {
            var rostereddn = deadnautDict[Convert.ToInt32(r["rostered_dn"])];
            var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
            var relMod = backstory.RegisteredRelationshipModsIDLookup[Convert.ToInt32(r["relmod_id"])];
            if (!rostereddn.BackstoryOptions.ContainsKey(phase)) {
                rostereddn.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rostereddn.BackstoryOptions[phase].Add(relMod);
        }

        var backstoryTrainers = PullDataFromView("session_agents_backstory_trainers");
        foreach (DataRow r in backstoryTrainers.Rows) {
            var rostereddn = deadnautDict[Convert.ToInt32(r["rostered_dn"])];
            var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
            var trainer = backstory.RegisteredTrainersIDLookup[Convert.ToInt32(r["trainer_id"])];
            if (!rostereddn.BackstoryOptions.ContainsKey(phase)) {
                rostereddn.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }
            rostereddn.BackstoryOptions[phase].Add(trainer);
        }
    }



    /// <summary>
    /// Builds an AlienAgentGameModel for a HOST template or a DeadnautAgentGameModel for a DEADNAUT
    /// template, and throws for any other class before reading the row. Shared fields come first,
    /// then the fields of the chosen branch.
    /// </summary>
    AgentGameModel LoadAgent(DataRow r, AgentTemplate template) {
        AgentGameModel model;
        if (template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
            model = new AlienAgentGameModel();
        } else if (template.baseAgentType == AgentTemplate.AgentClasses.DEADNAUT) {
            model = new DeadnautAgentGameModel();
        } else {
            throw new Exception("Can't load agent, must be an alien or a deadnaut");
        }
        model.dbRef = Convert.ToInt32(r["id"]);
        // Only a HOST row whose template_dbref differs from template.dbRef throws. A deadnaut row
        // is kept with the supplied template either way.
        if (Convert.ToInt32(r["template_dbref"]) != template.dbRef) {
            if (template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
                throw new Exception("Cannot load agent to supplied template, wrong association: " + Convert.ToInt32(r["template_dbref"]) + " vs supplied template " + template.dbRef);
            }
        }

        model.template = template;
        // A DBNull column fails both tests and leaves FirstName untouched. Any other value,
        // including an empty string, is assigned.
        if ((r["first_name"] != DBNull.Value) || !String.IsNullOrEmpty(r["first_name"] as string)) {
            model.FirstName = r["first_name"] as string;
        }
        // as string turns a DBNull second_name into null instead of throwing.
        model.SecondName = r["second_name"] as string;
        // The parse ignores case. An unknown name throws ArgumentException, and a DBNull gender
        // throws InvalidCastException at the string cast.
        model.gender = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)r["gender"], true);
        model.age = Convert.ToInt32(r["age"]);
        model.IsDead = Convert.ToBoolean(r["is_dead"]);

        // Branch and rank come from the places CrewBranches and CrewRanks lookups by id. The
        // string cast of how_died throws on DBNull.
        if (template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
            (model as AlienAgentGameModel).Branch = Singleton<RootTemplateManager>.instance.places.CrewBranches[Convert.ToInt32(r["branch_id"])];
            (model as AlienAgentGameModel).Rank = Singleton<RootTemplateManager>.instance.places.CrewRanks[Convert.ToInt32(r["rank_id"])];
            (model as AlienAgentGameModel).HowDied = (string)r["how_died"];
        } else if (template.baseAgentType == AgentTemplate.AgentClasses.DEADNAUT) {
            // bodySize is not read from the row. NumericUtilities.RandomElementByWeight picks it
            // from template.bodySizeWeights, using each entry's Value as its weight.
            model.bodySize = NumericUtilities.RandomElementByWeight(template.bodySizeWeights, kvp => kvp.Value).Key;
            // The four VAWG base attributes map one to one onto the vigor, acuity, wits and grit
            // columns.
            model.VAWGBase[AgentTemplate.Attributes.VIGOR] = Convert.ToInt32(r["vigor"]);
            model.VAWGBase[AgentTemplate.Attributes.ACUITY] = Convert.ToInt32(r["acuity"]);
            model.VAWGBase[AgentTemplate.Attributes.WITS] = Convert.ToInt32(r["wits"]);
            model.VAWGBase[AgentTemplate.Attributes.GRIT] = Convert.ToInt32(r["grit"]);

            // Each of the five situation factors reads its own sit_ column.
            model.SituationPreference[AgentManager.SituationFactors.COLLAPSE] = Convert.ToInt32(r["sit_collapse"]);
            model.SituationPreference[AgentManager.SituationFactors.COMBAT] = Convert.ToInt32(r["sit_combat"]);
            model.SituationPreference[AgentManager.SituationFactors.CONFINEMENT] = Convert.ToInt32(r["sit_confinement"]);
            model.SituationPreference[AgentManager.SituationFactors.DEATH] = Convert.ToInt32(r["sit_death"]);
            model.SituationPreference[AgentManager.SituationFactors.ISOLATION] = Convert.ToInt32(r["sit_isolation"]);

            (model as DeadnautAgentGameModel).Mutation = (float)Convert.ToDouble(r["mutation_rate"]);
            (model as DeadnautAgentGameModel).PortraitFileName = (string)r["portrait_filename"];

            // Runs last in the deadnaut branch, after body size, attributes, situation
            // preferences, mutation and portrait are set on the model.
            model.GenerateBodyParts();
        } else {
            throw new Exception("Trying to load an agent from DB that isn't an alien or deadnaut");
        }
        return model;
    }
    /// <summary>
    /// Puts each saved artifact at its x, y position in its location, walking the view's rows in
    /// order. Unlike LoadPartitions, a row whose location is not in locs is not skipped: the lookup
    /// throws KeyNotFoundException. An artifact id missing from allArtifacts also throws.
    /// </summary>
    void PlaceLoadedFurniture(Dictionary<int, ArtifactGameModel> allArtifacts, IEnumerable<LocationGameModel> locs) {
        var locationLookup = locs.ToDictionary(l => l.dbRef, l => l);
        // First throws InvalidOperationException when locs is empty.
        LocationGameModel currLoc = locs.First();

        var dt = PullDataFromView("vw_session_locations_artifacts");
        foreach (DataRow r in dt.Rows) {
            int location = Convert.ToInt32(r["location"]);
            // The dictionary lookup runs only when the row's location differs from the previous
            // one. For rows with locations 5, 5, 7, starting from location 5, only the third row
            // does a lookup.
            if (currLoc.dbRef != location) {
                currLoc = locationLookup[location];
            }
            int artifactid = Convert.ToInt32(r["artifact"]);
            ArtifactGameModel artifact = allArtifacts[artifactid];
            int x = Convert.ToInt32(r["x"]);
            int y = Convert.ToInt32(r["y"]);
            // The artifact is placed with false as the third argument for every row.
            currLoc.PlaceArtifact(new Point(x, y), artifact, false);
        }
    }

    /// <summary>
    /// Works in two passes. The first builds each artifact through FromDB and keys it by dbRef; Add
    /// throws on a repeated dbRef. The second attaches component templates from the view. A last
    /// check rejects any artifact left with a negative dbRef.
    /// </summary>
    Dictionary<int, ArtifactGameModel> LoadAllArtifacts() {
        /// LOAD ARTIFACTS
        var artifacts = new Dictionary<int, ArtifactGameModel>();
        var da = PullDataFromView("session_artifacts");
        foreach (DataRow r in da.Rows) {
            var model = new ArtifactGameModel();
            model.FromDB(r, null);
            artifacts.Add((int)model.dbRef, model);
        }

        /// INITIALISE ARTIFACTS WITH COMPONENTS
        ComponentTemplate ctCached = null;
        var dta = PullDataFromView("vw_session_artifacts_component_templates");
        foreach (DataRow r in dta.Rows) {
            var artifact = Convert.ToInt32(r["artifact"]);
            var template = Convert.ToInt32(r["component_template_id"]);
            // An artifact id that the first pass did not load throws KeyNotFoundException.
            var concreteArtifact = artifacts[Convert.ToInt32(r["artifact"])];
            // The cached template is reused while consecutive rows share an id. For ids 3, 3, 4, 3
            // the lookup runs on rows one, three and four.
            if (ctCached == null || ctCached.id != template) {
                ctCached = Singleton<RootTemplateManager>.instance.artifacts.ComponentTemplateIDLookup[template];
            }
            concreteArtifact.AddComponent(ctCached, false);
        }
        // Runs after every component is attached. The exception names the first artifact found
        // with a negative dbRef.
        foreach (var a in artifacts) {
            if (a.Value.dbRef < 0) {
                throw new Exception("Artifact loaded without a db ref: " + a.Value.name);
            }
        }
        return artifacts;
    }

    /// <summary>
    /// Requires exactly one domain row. It copies the row's id and the template's id, name and
    /// description onto a new DomainGameModel.
    /// </summary>
    DomainGameModel LoadDomain() {
        var dt = PullDataFromView("session_domains");
        var rows = dt.Rows;
        // MoveNext on a fresh enumerator is false only when the view returned no rows.
        if (!rows.GetEnumerator().MoveNext()) {
            throw new Exception("Save file found, but no domains");
        }
        if (rows.Count > 1) {
            throw new Exception("More than one domain found in save");
        }
        var dr = dt.Rows[0];
        var domain = new DomainGameModel();
        domain.dbRef = Convert.ToInt32(dr["id"]); ;
        // An unknown template_id throws KeyNotFoundException from DomainIDLookup.
        var template = Singleton<RootTemplateManager>.instance.places.DomainIDLookup[Convert.ToInt32(dr["template_id"])];
        domain.templateID = template.id;
        domain.templateName = template.name;
        domain.templateDesc = template.desc;
        return domain;
    }
    /// <summary>
    /// Scans every sector row and keeps those whose domain column equals domain.dbRef. Unlike
    /// LoadLocations, it keeps the template id as a number and does not resolve a template. It
    /// throws if no sector matches.
    /// </summary>
    List<SectorGameModel> LoadSectors(DomainGameModel domain) {
        var sectors = new List<SectorGameModel>();
        var dt = PullDataFromView("session_sectors");
        foreach (DataRow r in dt.Rows) {
            var parent = Convert.ToInt32(r["domain"]);
            if (parent == domain.dbRef) {
                var sector = new SectorGameModel();
                sector.dbRef = Convert.ToInt32(r["id"]);
                sector.templateID = Convert.ToInt32(r["template_id"]);
                // The string cast throws InvalidCastException if coord is DBNull.
                sector.Coord = (string)r["coord"];

                sectors.Add(sector);
            }
        }
        if (!sectors.Any())
            throw new Exception("Could not find any sectors for this domain");
        return sectors;
    }
    /// <summary>
    /// Builds the locations of one sector keyed by dbRef, resolving each template through
    /// places.LocationIDLookup, then adds power and security factors to them. It throws if the
    /// sector has no locations, or if a location id repeats, because Add does not accept duplicate
    /// keys.
    /// </summary>
    List<LocationGameModel> LoadLocations(SectorGameModel sector) {
        var locs = new Dictionary<int, LocationGameModel>();
        var dt = PullDataFromView("session_locations");
        foreach (DataRow r in dt.Rows) {
            var parent = Convert.ToInt32(r["sector"]);
            if (parent == sector.dbRef) {
                var loc = new LocationGameModel();
                loc.dbRef = Convert.ToInt32(r["id"]);
                loc.sector = sector;
                var template = Singleton<RootTemplateManager>.instance.places.LocationIDLookup[Convert.ToInt32(r["template_id"])];
                loc.template = template;
                loc.Name = (string)r["name"];

                locs.Add((int)loc.dbRef, loc);
            }
        }
        if (!locs.Any())
            throw new Exception("Could not find any locations for sector");

        dt = PullDataFromView("session_locations_power_factors");
        foreach (DataRow r in dt.Rows) {
            // A power or security row for a location in another sector is not in locs and is
            // skipped here.
            LocationGameModel loc;
            if (!locs.TryGetValue(Convert.ToInt32(r["location"]), out loc)) continue;
            // Factor names are parsed ignoring case, and an unknown name throws ArgumentException.
            var factor = (PlacesTemplateManager.PowerFactors)Enum.Parse(typeof(PlacesTemplateManager.PowerFactors), (string)r["factor"], true);
            var value = Convert.ToInt32(r["value"]);

            // Add throws ArgumentException if one location has the same power factor on two rows.
            loc.PowerFactors.Add(factor, value);
        }

        dt = PullDataFromView("session_locations_security_factors");
        foreach (DataRow r in dt.Rows) {
            LocationGameModel loc;
            if (!locs.TryGetValue(Convert.ToInt32(r["location"]), out loc)) continue;
            var factor = (PlacesTemplateManager.SecurityFactors)Enum.Parse(typeof(PlacesTemplateManager.SecurityFactors), (string)r["factor"], true);
            var value = Convert.ToInt32(r["value"]);

            // The same rule holds here: a repeated security factor for one location throws.
            loc.SecurityFactors.Add(factor, value);
        }

        return locs.Values.ToList();
    }
    /// <summary>
    /// Loads partitions into their locations' Partitions lists, then links them from the
    /// connections view. Both passes look only at the locations passed in. currLoc starts at the
    /// first location and changes only when a row names another known location.
    /// </summary>
    void LoadPartitions(IEnumerable<LocationGameModel> locs) {
        if (!locs.Any())
            throw new Exception("No locations");
        // LOAD PARTITIONS
        var locationLookup = locs.ToDictionary(l => l.dbRef, l => l);
        LocationGameModel currLoc = locs.First();
        var dt = PullDataFromView("vw_session_partitions");
        foreach (DataRow r in dt.Rows) {
            var location = Convert.ToInt32(r["location"]);
            // A skipped row leaves currLoc unchanged, so the next row of that foreign location is
            // tested again.
            if (location != currLoc.dbRef) {
                // Rows for locations of another sector are skipped.
                if (!locationLookup.ContainsKey(location)) continue;
                currLoc = locationLookup[location];
            }
            var part = new PartitionGameModel();
            part.dbRef = Convert.ToInt32(r["id"]);
            part.partitionTemplate = Singleton<RootTemplateManager>.instance.places.PartitionIDLookup[Convert.ToInt32(r["template_id"])];
            part.partitionForm = Singleton<RootTemplateManager>.instance.places.PartitionFormIDLookup[Convert.ToInt32(r["template_form_id"])];
            part.InAccessible = Convert.ToBoolean(r["inaccessible"]);
            part.name = ((string)r["name"]);
            part.shortName = ((string)r["short_name"]);
            part.FullName = ((string)r["full_name"]);
            part.StructuralIntegrity = Convert.ToInt32(r["structural_integrity"]);
            part.x1 = Convert.ToInt32(r["x1"]);
            part.y1 = Convert.ToInt32(r["y1"]);
            part.w = Convert.ToInt32(r["w"]);
            part.h = Convert.ToInt32(r["h"]);
            var layout = Convert.ToInt32(r["layout_id"]);
            // A layout_id of -1 leaves partitionLayout unset. Any other id must exist in
            // PartitionLayoutIDLookup, or the lookup throws.
            if (layout != -1) {
                part.partitionLayout = Singleton<RootTemplateManager>.instance.places.PartitionLayoutIDLookup[Convert.ToInt32(r["layout_id"])];
            }
            currLoc.Partitions.Add(part);
            // FlagRoomForHatch is called only after the partition is in currLoc.Partitions.
            if (Convert.ToBoolean(r["is_hatch"])) {
                currLoc.FlagRoomForHatch(part);
            }
        }
        dt = PullDataFromView("session_partitions_connections");
        // Built after every partition row is read, from all partitions of the given locations.
        // ToDictionary throws ArgumentException if two of them share a dbRef.
        var conPartitions = locs.SelectMany(l => l.Partitions, (l, p) => p).ToDictionary(p => p.dbRef, p => p);
        foreach (DataRow r in dt.Rows) {
            // add parent-child relationships; links between partitions of another sector are
            // skipped.
            PartitionGameModel parent, child;
            if (!conPartitions.TryGetValue(Convert.ToInt32(r["p1"]), out parent)) continue;
            if (!conPartitions.TryGetValue(Convert.ToInt32(r["p2"]), out child)) continue;
            // Only parent gets the link, so a link that should work in both directions needs a row
            // each way.
            parent.connections.Add(child);
        }
    }
    /// <summary>
    /// Reads only the first knowledge row; any later rows are ignored. It throws if there is none
    /// or if that row's domain is not domain.dbRef. The saved amounts are restored on a new
    /// KnowledgeManager(false) through its own methods rather than set directly.
    /// </summary>
    KnowledgeManager LoadKnowledgeManager(DomainGameModel domain) {
        var dt = PullDataFromView("session_knowledge");
        var rows = dt.Rows;
        if (rows.Count == 0) {
            throw new Exception("No knowledge saved");
        }
        var r = dt.Rows[0];
        var manager = new KnowledgeManager(false);
        if (Convert.ToInt32(r["domain"]) != domain.dbRef) {
            throw new Exception("Could not load knowledge manager for domain");
        }
        manager.dbRef = Convert.ToInt32(r["id"]);
        manager.ReceiveIncidentalKnowledge(Convert.ToInt32(r["incidental_knowledge"]));
        manager.CreateCloningBillWithBalance(Convert.ToInt32(r["cloning_bill"]));
        manager.SetSiphoned(Convert.ToInt32(r["siphoned"]));
        return manager;
    }

    /// <summary>
    /// Reads back what SaveAgentTemplate wrote, keyed by session id, which is also each template's
    /// dbRef. id is the Core template the evolved one was made from; the actions, names and
    /// alternative display names are not saved, so they come from that Core template, as
    /// EvolveAgent shares them. Accessible artifacts and knowledge are attached later by
    /// AssociateThreatsToArtifacts and LoadThreatKnowledge.
    /// </summary>
    Dictionary<int, AgentTemplate> LoadAgentTemplates() {
        // Ignores case. The string cast throws InvalidCastException on a DBNull column, and an
        // unknown name throws ArgumentException.
        T ParseEnum<T>(object value) {
            return (T)Enum.Parse(typeof(T), (string)value, true);
        }
        // An empty string means the template had no defining aspect.
        CultureAspect ParseAspect(object value) {
            var aspectName = value as string;
            // A DBNull column also reaches this check as null and gives no aspect.
            if (String.IsNullOrEmpty(aspectName)) {
                return null;
            }
            var aspectType = ParseEnum<CultureManager.AgentCultureAspects>(aspectName);
            // First throws InvalidOperationException if no aspect in cultures.aspectIDLookup has
            // this type.
            return cultures.aspectIDLookup.Values.First(a => a.aspectType == aspectType);
        }

        var templates = new Dictionary<int, AgentTemplate>();
        foreach (DataRow r in PullDataFromView("session_agent_templates").Rows) {
            // A source id unknown to agents makes GetAgentTemplate return null here, which the
            // check below turns into an exception naming the saved row.
            var source = agents.GetAgentTemplate(Convert.ToInt32(r["source_template_id"]));
            if (source == null) {
                throw new Exception("Could not find the Core template of saved agent template " + r["id"]);
            }
            var t = new AgentTemplate();
            t.dbRef = Convert.ToInt32(r["id"]);
            t.id = source.id;
            t.ParentTemplate = agents.GetAgentTemplate(Convert.ToInt32(r["parent_template_id"]));
            t.baseAgentType = ParseEnum<AgentTemplate.AgentClasses>(r["base_agent_type"]);
            t.baseVariantType = ParseEnum<AgentTemplate.AgentVariants>(r["base_variant_type"]);
            t.maxVAWGAllocation = Convert.ToInt32(r["max_vawg_allocation"]);
            t.canWieldArtifacts = Convert.ToBoolean(r["can_wield_artifacts"]);
            t.canWearSuit = Convert.ToBoolean(r["can_wear_suit"]);
            t.Morphology = ParseEnum<AgentTemplate.Morphologies>(r["morphology"]);
            // Deadnaut templates are saved without a name or description, so these may be NULL.
            t.name = r["name"] as string;
            t.desc = r["desc"] as string;
            t.DefiningCultureAspectPrimary = ParseAspect(r["defining_culture_primary"]);
            t.DefiningCultureAspectSecondary = ParseAspect(r["defining_culture_secondary"]);
            t.activeActions = source.activeActions;
            t.passiveActions = source.passiveActions;
            t.firstNamesByGender = source.firstNamesByGender;
            t.secondNames = source.secondNames;
            // AltDisplayNames alone goes through ToList, so t holds its own List instance rather
            // than source's.
            t.AltDisplayNames = source.AltDisplayNames.ToList();
            var displayName = r["display_name"] as string;
            // A NULL display_name leaves t with whatever display name it starts with.
            if (displayName != null) {
                t.SetDisplayName(displayName);
            }
            // Add throws on a repeated session id.
            templates.Add((int)t.dbRef, t);
        }

        // Every child row must name a loaded template, or the lookup throws KeyNotFoundException.
        foreach (DataRow r in PullDataFromView("session_agent_templates_att_biases").Rows) {
            // The indexer replaces earlier values, so a repeated attribute for one template keeps
            // the last row's bias.
            templates[Convert.ToInt32(r["agent"])].AttributeBiases[ParseEnum<AgentTemplate.Attributes>(r["data"])] = ParseEnum<AgentTemplate.Biases>(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_augments").Rows) {
            // Keys are artifact templates resolved by id, and an unknown id throws
            // KeyNotFoundException.
            templates[Convert.ToInt32(r["agent"])].bodyAugments[artifacts.ArtifactTemplateIDLookup[Convert.ToInt32(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_skin_components").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyPartSkinComponentMods.Add(artifacts.ComponentTemplateIDLookup[Convert.ToInt32(r["component_id"])]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_wep_components").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyPartWeaponComponentMods.Add(artifacts.ComponentTemplateIDLookup[Convert.ToInt32(r["component_id"])]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_skin_effect_vulns").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyPartSkinEffectVulnerabilities.Add(ParseEnum<ArtifactTemplateManager.DamageEffects>(r["vuln"]));
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_skin_method_vulns").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyPartSkinMethodVulnerabilities.Add(ParseEnum<ArtifactTemplateManager.DamageMethods>(r["vuln"]));
        }
        // Symmetries are keyed by body part label, the min-max counts below by body part id.
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_symmetries").Rows) {
            // The parsed body part enum selects the entry in artifacts.bodyPartTypes that serves
            // as the key.
            templates[Convert.ToInt32(r["agent"])].bodyPartSymmetry[artifacts.bodyPartTypes[ParseEnum<ArtifactTemplateManager.BodyParts>(r["data"])]] = Convert.ToBoolean(r["value"]);
        }
        // The artifact template id is stored as text.
        foreach (DataRow r in PullDataFromView("session_agent_templates_body_part_templates").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyPartTemplatePreferences[artifacts.ArtifactTemplateIDLookup[Convert.ToInt32(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_characteristic_biases").Rows) {
            var dimensionType = ParseEnum<CharacteristicsManager.AgentCharacteristicDimensions>(r["data"]);
            // The dimension object is found by type with First, which throws
            // InvalidOperationException if characteristics.dimensions has none of that type.
            templates[Convert.ToInt32(r["agent"])].characteristicBiases[characteristics.dimensions.First(d => d.dimensionType == dimensionType)] = ParseEnum<AgentTemplate.Biases>(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_compositions").Rows) {
            templates[Convert.ToInt32(r["agent"])].bodyCompositionWeights[artifacts.bodyCompositionTypes[ParseEnum<ArtifactTemplateManager.CompositionTypes>(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_culture_biases").Rows) {
            var dimensionType = ParseEnum<CultureManager.AgentCultureDimensions>(r["data"]);
            // This follows the same pattern as the characteristic biases, searching
            // cultures.dimensions instead.
            templates[Convert.ToInt32(r["agent"])].cultureBiases[cultures.dimensions.First(d => d.dimensionType == dimensionType)] = ParseEnum<AgentTemplate.Biases>(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_damage_effect_def").Rows) {
            templates[Convert.ToInt32(r["agent"])].damageEffectDefenseWeights[artifacts.damageEffects[ParseEnum<ArtifactTemplateManager.DamageEffects>(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_damage_effect_off").Rows) {
            templates[Convert.ToInt32(r["agent"])].damageEffectOffenseWeights[artifacts.damageEffects[ParseEnum<ArtifactTemplateManager.DamageEffects>(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_damage_method_def").Rows) {
            templates[Convert.ToInt32(r["agent"])].damageMethodDefenseWeights[artifacts.damageMethods[ParseEnum<ArtifactTemplateManager.DamageMethods>(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_damage_method_off").Rows) {
            templates[Convert.ToInt32(r["agent"])].damageMethodOffenseWeights[artifacts.damageMethods[ParseEnum<ArtifactTemplateManager.DamageMethods>(r["data"])]] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_gender_weights").Rows) {
            // Gender weights are floats, read as double and narrowed.
            templates[Convert.ToInt32(r["agent"])].genderWeights[ParseEnum<AgentTemplate.Genders>(r["data"])] = (float)Convert.ToDouble(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_minmax_atts").Rows) {
            // Each pair is stored as { min, max }, so a row with min 2 and max 8 gives new int[] {
            // 2, 8 }.
            templates[Convert.ToInt32(r["agent"])].MinMaxAttributes[ParseEnum<AgentTemplate.Attributes>(r["data"])] = new int[2] { Convert.ToInt32(r["min"]), Convert.ToInt32(r["max"]) };
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_minmax_body_parts").Rows) {
            // This uses the same { min, max } layout, keyed by the body part that BodyPartIDLookup
            // finds for the id.
            templates[Convert.ToInt32(r["agent"])].bodyPartsMinMax[artifacts.BodyPartIDLookup[Convert.ToInt32(r["data"])]] = new int[2] { Convert.ToInt32(r["min"]), Convert.ToInt32(r["max"]) };
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_motilities").Rows) {
            var motilityType = ParseEnum<CharacteristicsManager.AgentMotilities>(r["data"]);
            // The motility object is found by type with First, which throws if
            // characteristics.motilities has none of that type.
            templates[Convert.ToInt32(r["agent"])].motilityWeights[characteristics.motilities.First(m => m.type == motilityType)] = Convert.ToInt32(r["value"]);
        }
        foreach (DataRow r in PullDataFromView("session_agent_templates_sizes").Rows) {
            var sizeType = ParseEnum<CharacteristicsManager.AgentSizes>(r["data"]);
            // The body size object is found by type with First; these weights are what LoadAgent
            // later draws a deadnaut's bodySize from.
            templates[Convert.ToInt32(r["agent"])].bodySizeWeights[characteristics.bodySizes.First(b => b.type == sizeType)] = Convert.ToInt32(r["value"]);
        }
        return templates;
    }

    /// <summary>
    /// The game-state strings kept with the session (star map, crew cards, location snapshots),
    /// by key, for DomainGameEntity.SetAllGameStateData. Opens and closes the session connection
    /// itself, as it is read after Load has closed it.
    /// </summary>
    public Dictionary<string, string> LoadMiscSessionData() {
        // Replaces whatever connection the shared con field held with a new session connection
        // before reading.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();
        var data = new Dictionary<string, string>();
        foreach (DataRow r in PullDataFromView("session_misc_data").Rows) {
            // A repeated key keeps the last row's value, and a DBNull value is stored as null.
            data[(string)r["key"]] = r["value"] as string;
        }
        con.Close();
        return data;
    }
}
