/*
 * Writes a generated game session into the session SQLite database, one object graph at a time.
 * Each save method inserts a parent row, reads the new row id back into the model's dbRef, and
 * then writes child rows keyed by that id. Locations save their partitions and then link them,
 * campaigns save their missions, and agent templates fan out into many per-template lookup tables.
 * The order matters: a location must be saved before any mission that points at it and before
 * SaveAgentsToLocations runs, since both read the location's dbRef. Every method reassigns the
 * shared con field before it builds a command.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Random = System.Random;

#endregion

public partial class RootTemplateManager : Singleton<RootTemplateManager> {

    #region Saving to DB

    /// <summary>
    /// Saves one location under the given sector and returns its new row id. Steps run in a fixed
    /// order: the location row, its security and power factors, its partitions, the links between
    /// partitions, hatch flags, and last the artifacts placed on its grid. Later steps read dbRef
    /// values that earlier steps set, so reordering them would write stale or unset ids.
    /// </summary>
    private long SaveLocation( LocationGameModel loc, long parentSector ) {
        // Reassigned on every call, so this method and the save methods it calls (SavePartition,
        // SaveArtifact) all write through the session database connection.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            // The leading null lets the database assign the id, which is read back just below.
            // string.Format is given no arguments here, so the text passes through unchanged.
            command.CommandText =
                string.Format(
                    "INSERT INTO session_locations VALUES(null, @template_id, @name, @sector)" );
            command.Parameters.AddWithValue( "@template_id", loc.template.id );
            command.Parameters.AddWithValue( "@name", loc.Name );
            command.Parameters.AddWithValue( "@sector", parentSector );
            command.ExecuteNonQuery();

            // last_insert_rowid returns the rowid of the most recent successful INSERT on this
            // connection. It has to run straight after the location INSERT, before any child
            // insert replaces that value.
            command.CommandText = "select last_insert_rowid()";
            // Stored on the model so that the factor rows, partition rows and artifact links
            // below, and missions saved later, can refer to this location.
            loc.dbRef = (long)command.ExecuteScalar();

            // One row per security factor, with the enum name stored as text and its integer
            // value. For example, an entry whose enum name is A and whose value is 3 is stored as
            // (location id, "A", 3).
            foreach ( KeyValuePair<PlacesTemplateManager.SecurityFactors, int> kvp in loc.SecurityFactors ) {
                command.CommandText = string.Format(
                "INSERT INTO session_locations_security_factors VALUES(@location, @factor, @value)" );

                command.Parameters.AddWithValue( "@location", loc.dbRef );
                command.Parameters.AddWithValue( "@factor", kvp.Key.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );

                command.ExecuteNonQuery();
            }

            // Power factors are stored the same way as security factors, each as the enum name and
            // its value, but in their own table.
            foreach ( KeyValuePair<PlacesTemplateManager.PowerFactors, int> kvp in loc.PowerFactors ) {
                command.CommandText = string.Format(
                "INSERT INTO session_locations_power_factors VALUES(@location, @factor, @value)" );

                command.Parameters.AddWithValue( "@location", loc.dbRef );
                command.Parameters.AddWithValue( "@factor", kvp.Key.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );

                command.ExecuteNonQuery();
            }

            // All partitions are inserted first so that every partition has a dbRef before the
            // connection rows below pair them up.
            foreach ( PartitionGameModel p in loc.Partitions ) {
                SavePartition( p, loc.dbRef );
            }

            // Writes one row per directed edge in each partition's connections list. If A lists B
            // and B lists A, both (A,B) and (B,A) are written.
            foreach ( PartitionGameModel p in loc.Partitions ) {
                foreach ( PartitionGameModel conn in p.connections ) {
                    command.CommandText = string.Format( "INSERT INTO session_partitions_connections VALUES(@p1, @p2)" );
                    // Both ids come from the SavePartition pass above. A connected partition that
                    // is not in loc.Partitions would not have been saved by it.
                    command.Parameters.AddWithValue( "@p1", p.dbRef );
                    command.Parameters.AddWithValue( "@p2", conn.dbRef );
                    command.ExecuteNonQuery();
                }
            }

            // SavePartition always writes is_hatch as 0. Hatch rooms are marked afterwards by
            // updating their already-inserted rows by id.
            foreach ( PartitionGameModel hatch in loc.HatchRooms ) {
                command.CommandText = string.Format( "UPDATE session_partitions SET is_hatch=@is_hatch WHERE id=@id" );
                command.Parameters.AddWithValue( "@is_hatch", 1 );
                command.Parameters.AddWithValue( "@id", hatch.dbRef );
                command.ExecuteNonQuery();
            }

            // Tracks multi-cell artifacts that have already been inserted during this location's
            // save. It is compared by reference unless ArtifactGameModel overrides equality.
            HashSet<ArtifactGameModel> saved = new HashSet<ArtifactGameModel>();

            foreach ( KeyValuePair<Point, ArtifactGameModel> kvp in loc.ArtifactPositions ) {
                long artifactDbRef;

                // An artifact two or more cells wide appears under several grid points but is
                // inserted only once. For example, a 2-wide artifact at (3,4) and (4,4) is saved
                // at (3,4). At (4,4) the dbRef it got at (3,4) is reused, so both link rows name
                // the same artifact id. An artifact narrower than 2 is saved again for every point
                // it occupies.
                if ( kvp.Value.Width >= 2 ) {
                    //only save big ass artifacts once
                    if ( !saved.Contains( kvp.Value ) ) {
                        saved.Add( kvp.Value );
                        artifactDbRef = SaveArtifact( kvp.Value );
                    }
                    else
                        artifactDbRef = kvp.Value.dbRef;
                }
                else
                    artifactDbRef = SaveArtifact( kvp.Value );

                // One link row per occupied grid point ties the artifact id to the location and
                // cell. OR IGNORE skips a row that breaks a uniqueness constraint instead of
                // throwing.
                command.CommandText = string.Format(
                "INSERT OR IGNORE INTO session_locations_artifacts VALUES(@location, @artifact, @x, @y)" );
                command.Parameters.AddWithValue( "@location", loc.dbRef );
                command.Parameters.AddWithValue( "@artifact", artifactDbRef );
                command.Parameters.AddWithValue( "@x", kvp.Key.X );
                command.Parameters.AddWithValue( "@y", kvp.Key.Y );

                if ( kvp.Value.HasComponentProperty( typeof(StartMarkerProperty) ) ) //assumes not big ass artifact
                {
                    PartitionGameModel p =
                        loc.PointsToPartitions[new Point( kvp.Key.X, kvp.Key.Y )];
                    if ( !p.partitionForm.IsJoiningPartition ) {
                    }
                }

                // Runs after the start-marker check, so each grid entry yields exactly one link
                // insert whether or not it is a start marker.
                command.ExecuteNonQuery();
            }
        }

        // The same value was already written into loc.dbRef, so callers can use either the return
        // value or the model.
        return loc.dbRef;
    }

    /// <summary>
    /// Inserts one partition row under the given location id and returns the new id, which is also
    /// stored in p.dbRef. SaveLocation relies on that id to write partition connections and hatch
    /// flags.
    /// </summary>
    private long SavePartition( PartitionGameModel p, long parentLocation ) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            command.CommandText =
                string.Format( @"INSERT INTO session_partitions 
                                                VALUES(null, 
                                                @template_id, 
                                                @template_form_id,
                                                @template_layout_id,
                                                @inaccessible,
                                                @name,
                                                @short_name,
                                                @full_name,
                                                @structural_integrity,
                                                @x1,
                                                @y1,
                                                @w,
                                                @h,
                                                @is_hatch,
                                                @location,
                                                @layout_id)" );
            command.Parameters.AddWithValue( "@template_id", p.partitionTemplate.id );
            command.Parameters.AddWithValue( "@template_form_id", p.partitionForm.id );
            command.Parameters.AddWithValue( "@template_layout_id", p.templateLayoutId );
            // Convert.ToInt16 turns the bool into 1 or 0 for storage.
            command.Parameters.AddWithValue( "@inaccessible", Convert.ToInt16( p.InAccessible ) );
            command.Parameters.AddWithValue( "@name", p.name );
            command.Parameters.AddWithValue( "@short_name", p.shortName );
            command.Parameters.AddWithValue( "@full_name", p.FullName );
            command.Parameters.AddWithValue( "@structural_integrity", p.StructuralIntegrity );
            command.Parameters.AddWithValue( "@x1", p.x1 );
            command.Parameters.AddWithValue( "@y1", p.y1 );
            command.Parameters.AddWithValue( "@w", p.w );
            command.Parameters.AddWithValue( "@h", p.h );
            // Hatch status is not taken from the model here. It is always written as 0 and set to
            // 1 later by the UPDATE in SaveLocation.
            command.Parameters.AddWithValue( "@is_hatch", 0 );
            command.Parameters.AddWithValue( "@location", parentLocation );
            // When a partition has no layout, the stored value is -1 rather than NULL, so a reader
            // tests for -1.
            command.Parameters.AddWithValue( "@layout_id", p.partitionLayout != null ? p.partitionLayout.id : -1 );
            command.ExecuteNonQuery();
            command.CommandText = "select last_insert_rowid()";
            // Must follow the partition INSERT directly so the id read back belongs to this row.
            p.dbRef = (long)command.ExecuteScalar();
        }

        return p.dbRef;
    }

    /// <summary>
    /// Inserts a campaign under the given domain id, then saves each of its missions with the new
    /// campaign id. Returns the campaign's row id.
    /// </summary>
    private long SaveCampaign( Campaign campaign, long parentDomain ) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            command.CommandText =
                string.Format(
                    "INSERT INTO session_campaigns VALUES(null, @template_id, @name, @domain)" );
            // Stores the campaign template's CampaignTemplateId as the template reference.
            command.Parameters.AddWithValue( "@template_id", campaign.template.CampaignTemplateId );
            command.Parameters.AddWithValue( "@name", campaign.Name );
            command.Parameters.AddWithValue( "@domain", parentDomain );
            command.ExecuteNonQuery();

            command.CommandText = "select last_insert_rowid()";
            // Set before the mission loop because SaveMission receives this id as the parent
            // campaign.
            campaign.dbRef = (long)command.ExecuteScalar();

            // Missions are saved in list order, and each SaveMission call inserts its own row,
            // ship log entries and transcript entries.
            foreach ( Mission m in campaign.Missions ) {
                SaveMission( m, campaign.dbRef );
            }
        }

        return campaign.dbRef;
    }

    /// <summary>
    /// Inserts one mission under the given campaign, then its ship log and transcript lines, and
    /// returns the mission's row id. It reads mission.Location.dbRef, so the mission's location
    /// must already have been saved by SaveLocation.
    /// </summary>
    private long SaveMission( Mission mission, long parentCampaign ) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            command.CommandText =
                string.Format( @"INSERT INTO session_missions 
                                                VALUES(null, 
                                                @name,
                                                @desc,
                                                @date,
                                                @is_complete,
                                                @level,
                                                @goal_portals,
                                                @goal_artifacts,
                                                @goal_all_threats,
                                                @goal_shiplog,
                                                @goal_investigate_all,
                                                @goal_power_control_repair,
                                                @campaign,
                                                @location)" );
            command.Parameters.AddWithValue( "@name", mission.Title );
            command.Parameters.AddWithValue( "@desc", mission.Desc );
            // The discovery date is stored as text in year.month.day hour:minute form, 24-hour,
            // with no seconds, so any seconds are lost on save.
            command.Parameters.AddWithValue( "@date", mission.DeadnautDiscoveryDate.ToString( "yyyy.MM.dd HH:mm" ) );
            // Passed as the raw value, unlike the goal flags below, which go through
            // Convert.ToInt16 to become 1 or 0.
            command.Parameters.AddWithValue( "@is_complete", mission.IsComplete );
            command.Parameters.AddWithValue( "@level", mission.Level );
            // Each goal flag is stored as 1 if the mission has that goal and 0 if not. The
            // power_control_repair column takes its value from mission.Purify.
            command.Parameters.AddWithValue( "@goal_portals", Convert.ToInt16( mission.KillAllPortals ) );
            command.Parameters.AddWithValue( "@goal_artifacts", Convert.ToInt16( mission.KillAllArtifacts ) );
            command.Parameters.AddWithValue( "@goal_all_threats", Convert.ToInt16( mission.KillAllThreats ) );
            command.Parameters.AddWithValue( "@goal_shiplog", Convert.ToInt16( mission.RecoverShipLog ) );
            command.Parameters.AddWithValue( "@goal_investigate_all", Convert.ToInt16( mission.InvestigateAllClues ) );
            command.Parameters.AddWithValue( "@goal_power_control_repair", Convert.ToInt16( mission.Purify ) );
            command.Parameters.AddWithValue( "@campaign", parentCampaign );
            // If the location has not been saved yet, this writes whatever dbRef the location
            // model holds at that moment.
            command.Parameters.AddWithValue( "@location", mission.Location.dbRef );
            command.ExecuteNonQuery();

            command.CommandText = "select last_insert_rowid()";
            // Read before the loops below, which key every ship log and transcript row by this id.
            mission.dbRef = (long)command.ExecuteScalar();

            // One row per ship log string. Order is not stored as a column, so the read order
            // depends on the table.
            foreach ( string l in mission.ShipLog ) {
                command.CommandText = string.Format( "INSERT INTO session_missions_shiplogs VALUES(@mission, @log)" );
                command.Parameters.AddWithValue( "@mission", mission.dbRef );
                command.Parameters.AddWithValue( "@log", l );
                command.ExecuteNonQuery();
            }

            // Transcript entries are stored the same way as ship log lines, one row per string, in
            // their own table.
            foreach ( string entry in mission.Transcript ) {
                command.CommandText = string.Format( "INSERT INTO session_missions_transcripts VALUES(@mission, @entry)" );
                command.Parameters.AddWithValue( "@mission", mission.dbRef );
                command.Parameters.AddWithValue( "@entry", entry );
                command.ExecuteNonQuery();
            }
        }

        return mission.dbRef;
    }
    
    /// <summary>
    /// Saves a copy of an agent template into the session tables and returns its new id. The main
    /// row comes first, then one batch of rows per collection on the template, each keyed by
    /// t.dbRef. Last come its accessible artifacts, each saved through SaveArtifact before being
    /// linked.
    /// </summary>
    private long SaveAgentTemplate( AgentTemplate t ) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            // OR IGNORE means a row that breaks a uniqueness constraint on this table is skipped
            // instead of raising an error.
            command.CommandText =
                string.Format( @"INSERT OR IGNORE INTO session_agent_templates 
                                                VALUES(null, 
                                                @parent_template_id, 
                                                @base_agent_type, 
                                                @base_variant_type,
                                                @source_template_id,
                                                @max_vawg_allocation,
                                                @can_wield_artifacts,
                                                @can_wear_suit,
                                                @morphology,
                                                @display_name,
                                                @name,
                                                @desc,
                                                @defining_culture_primary,
                                                @defining_culture_secondary
                                                )" );
            // A template with no parent records its own id as its parent id, so this column is
            // never left empty by this code.
            command.Parameters.AddWithValue( "@parent_template_id", t.ParentTemplate == null ? t.id : t.ParentTemplate.id );
            command.Parameters.AddWithValue( "@base_agent_type", t.baseAgentType.ToString() );
            command.Parameters.AddWithValue( "@base_variant_type", t.baseVariantType.ToString() );
            command.Parameters.AddWithValue( "@source_template_id", t.id );
            command.Parameters.AddWithValue( "@max_vawg_allocation", t.maxVAWGAllocation );
            command.Parameters.AddWithValue( "@can_wield_artifacts", Convert.ToInt16( t.canWieldArtifacts ) );
            command.Parameters.AddWithValue( "@can_wear_suit", Convert.ToInt16( t.canWearSuit ) );
            command.Parameters.AddWithValue( "@morphology", t.Morphology.ToString() );
            command.Parameters.AddWithValue( "@display_name", t.DisplayName );
            command.Parameters.AddWithValue( "@name", t.name );
            command.Parameters.AddWithValue( "@desc", t.desc );
            // A missing primary or secondary culture aspect is stored as an empty string, and a
            // present one is stored as its aspect type name.
            command.Parameters.AddWithValue( "@defining_culture_primary",
                t.DefiningCultureAspectPrimary != null ? t.DefiningCultureAspectPrimary.aspectType.ToString() : string.Empty );
            command.Parameters.AddWithValue( "@defining_culture_secondary",
                t.DefiningCultureAspectSecondary != null ? t.DefiningCultureAspectSecondary.aspectType.ToString() : string.Empty );
            command.ExecuteNonQuery();

            command.CommandText = "select last_insert_rowid()";
            // Every child table below uses this id as its agent key, so it must be read before any
            // of those inserts.
            t.dbRef = (long)command.ExecuteScalar();

            // Attribute biases are stored as two enum names, the attribute and the bias, both as
            // text.
            foreach ( KeyValuePair<AgentTemplate.Attributes, AgentTemplate.Biases> kvp in t.AttributeBiases ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_att_biases VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value.ToString() );
                command.ExecuteNonQuery();
            }

            // Body augments are keyed by the artifact template's id together with the integer from
            // the dictionary.
            foreach ( KeyValuePair<ArtifactTemplate, int> kvp in t.bodyAugments ) {
                command.CommandText =
                    string.Format(
                        "INSERT INTO session_agent_templates_body_part_augments VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.id );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            // The skin and weapon component lists store only each component template's id, one row
            // per entry.
            foreach ( ComponentTemplate kvp in t.bodyPartSkinComponentMods ) {
                command.CommandText =
                    string.Format(
                        "INSERT INTO session_agent_templates_body_part_skin_components VALUES(@agent, @component_id)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@component_id", kvp.id );
                command.ExecuteNonQuery();
            }

            foreach ( ComponentTemplate bc in t.bodyPartWeaponComponentMods ) {
                command.CommandText =
                    string.Format(
                        "INSERT INTO session_agent_templates_body_part_wep_components VALUES(@agent, @component_id)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@component_id", bc.id );
                command.ExecuteNonQuery();
            }

            foreach ( ArtifactTemplateManager.DamageEffects de in t.bodyPartSkinEffectVulnerabilities ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_body_part_skin_effect_vulns VALUES(@agent, @vuln)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@vuln", de.ToString() );
                command.ExecuteNonQuery();
            }

            foreach ( ArtifactTemplateManager.DamageMethods dm in t.bodyPartSkinMethodVulnerabilities ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_body_part_skin_method_vulns VALUES(@agent, @vuln)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@vuln", dm.ToString() );
                command.ExecuteNonQuery();
            }

            // Symmetry is stored per body part label, with the bool as 1 or 0.
            foreach ( KeyValuePair<BodyPart, bool> kvp in t.bodyPartSymmetry ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_body_part_symmetries VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.label.ToString() );
                command.Parameters.AddWithValue( "@value", Convert.ToInt16( kvp.Value ) );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<ArtifactTemplate, int> kvp in t.bodyPartTemplatePreferences ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_body_part_templates VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                // Unlike the augment table above, the template id is converted to a string here
                // before being stored.
                command.Parameters.AddWithValue( "@data", kvp.Key.id.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<CharacteristicDimension, AgentTemplate.Biases> kvp in t.characteristicBiases ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_characteristic_biases VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.dimensionType.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value.ToString() );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<BodyComposition, int> kvp in t.bodyCompositionWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_compositions VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.type.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<CultureDimension, AgentTemplate.Biases> kvp in t.cultureBiases ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_culture_biases VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.dimensionType.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value.ToString() );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<DamageEffect, int> kvp in t.damageEffectDefenseWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_damage_effect_def VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.label.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<DamageEffect, int> kvp in t.damageEffectOffenseWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_damage_effect_off VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.label.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<DamageMethod, int> kvp in t.damageMethodDefenseWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_damage_method_def VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.label.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<DamageMethod, int> kvp in t.damageMethodOffenseWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_damage_method_off VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.label.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<AgentTemplate.Genders, float> kvp in t.genderWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_gender_weights VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            // Each int[] is read as a pair, with index 0 as the minimum and index 1 as the
            // maximum. For example, {2, 5} is stored as min 2, max 5. An array shorter than two
            // elements throws IndexOutOfRangeException.
            foreach ( KeyValuePair<AgentTemplate.Attributes, int[]> kvp in t.MinMaxAttributes ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_minmax_atts VALUES(@agent, @data, @min, @max)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.ToString() );
                command.Parameters.AddWithValue( "@min", kvp.Value[0] );
                command.Parameters.AddWithValue( "@max", kvp.Value[1] );
                command.ExecuteNonQuery();
            }

            // Body part ranges use the same two-element layout but are keyed by the body part id
            // rather than its label.
            foreach ( KeyValuePair<BodyPart, int[]> kvp in t.bodyPartsMinMax ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_minmax_body_parts VALUES(@agent, @data, @min, @max)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.id );
                command.Parameters.AddWithValue( "@min", kvp.Value[0] );
                command.Parameters.AddWithValue( "@max", kvp.Value[1] );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<Motility, int> kvp in t.motilityWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_motilities VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.type.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            foreach ( KeyValuePair<BodySize, int> kvp in t.bodySizeWeights ) {
                command.CommandText =
                    string.Format( "INSERT INTO session_agent_templates_sizes VALUES(@agent, @data, @value)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@data", kvp.Key.type.ToString() );
                command.Parameters.AddWithValue( "@value", kvp.Value );
                command.ExecuteNonQuery();
            }

            // Each accessible artifact is saved as a new artifact row first, and then its id is
            // linked to this template. The int value in the dictionary is not stored.
            foreach ( KeyValuePair<ArtifactGameModel, int> kvp in t.accessibleArtifacts ) {
                SaveArtifact( kvp.Key );

                // Treats a negative dbRef after SaveArtifact as a failed save and stops the
                // template save with an exception. Rows inserted before this point stay in the
                // database.
                if ( kvp.Key.dbRef < 0 )
                    throw new Exception( "Could not assign dbref to template acessible artifact" );

                command.CommandText = string.Format( "INSERT INTO session_agent_templates_accessible_artifacts VALUES(@agent, @artifact)" );
                command.Parameters.AddWithValue( "@agent", t.dbRef );
                command.Parameters.AddWithValue( "@artifact", kvp.Key.dbRef );
                command.ExecuteNonQuery();
            }
        }

        return t.dbRef;
    }

    /// <summary>
    /// Saves the crew of every location in every sector of the domain, pairing each agent with its
    /// corpse artifact when the location holds one. Every location must already have a dbRef from
    /// SaveLocation, otherwise this throws. With overwrite false, any crew member that already has
    /// a positive dbRef also causes a throw.
    /// </summary>
    private void SaveAgentsToLocations( DomainGameModel domain, bool overwrite = true ) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using ( SQLiteCommand command = con.CreateCommand() ) {
            foreach ( SectorGameModel s in domain.sectors ) {
                foreach ( LocationGameModel l in s.locations ) {
                    // A location with a negative dbRef has not been written by SaveLocation, so
                    // its agents would have nothing to attach to.
                    if ( l.dbRef < 0 )
                        throw new Exception( "Loc not in db" );

                    #region Agents

                    //connect agents to corpses if they exist
                    Dictionary<AgentGameModel, ArtifactGameModel> deadGuys = l.ArtifactPositions
                        .Where( a => a.Value.HasComponentProperty( typeof(CorpseProperty) ) )
                        .Select( a => new { kvp = a, corpseRef = a.Value.GetCorpseReference() } )
                        .Where( a => a.corpseRef != null ).Select( a => new { agent = a.corpseRef, a.kvp.Value } )
                        .ToDictionary( kvp => kvp.agent, kvp => kvp.Value );

                    // deadGuys maps each agent to the corpse artifact that references it, built
                    // from the artifacts in this location that have a CorpseProperty and a
                    // non-null corpse reference. ToDictionary throws if two grid entries yield the
                    // same agent, for example one corpse artifact listed under two grid points.
                    foreach ( AlienAgentGameModel a in l.Crew ) {
                        // Only a dbRef above 0 counts as already saved. With the default overwrite
                        // of true, saved agents are passed to SaveAgent again without a check.
                        if ( a.dbRef > 0 && !overwrite )
                            throw new Exception( "Crew already added to db" );

                        ArtifactGameModel corpse = null;
                        // TryGetValue leaves corpse as null for an agent with no matching corpse,
                        // so SaveAgent receives either a corpse artifact or null.
                        deadGuys.TryGetValue( a, out corpse );
                        SaveAgent( a, corpse );
                    }

                    #endregion
                }
            }
        }
    }

    #endregion
    
}
