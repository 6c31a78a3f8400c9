/*
 * Sorts and selects artifact models and templates for equipment, attach point and market use,
 * building new lists, sets and dictionaries rather than changing the inputs. Artifacts are grouped
 * under each equip type they support, and slot groups are folded into market categories through a
 * fixed slot table. The attach filters compare an artifact's required attach point counts against
 * the counts on offer and put first the artifacts that use the most plentiful point. Artifacts can
 * also be ranked by how many of one slot they provide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

namespace System.Collections.Generic
{
    public static class ArtifactGameModelExtensions
    {
        /// <summary>
        /// An artifact is kept only if it has components for every listed type. With no types
        /// given, every artifact is kept, and the output keeps the input order.
        /// </summary>
        public static IEnumerable<ArtifactGameModel> GetArtifactsWithProperty(this IEnumerable<ArtifactGameModel> artifacts, params Type[] properties)
        {
            List<ArtifactGameModel> output = new List<ArtifactGameModel>();
            foreach (ArtifactGameModel artifact in artifacts)
            {
                bool hasAllProperties = true;
                foreach (Type t in properties)
                {
                    // A missing key and an empty component collection both count as lacking the
                    // property; the loop keeps running after a miss but the result stays false.
                    if (!artifact.ComponentsWithProperty.ContainsKey(t) || artifact.ComponentsWithProperty[t].Count() == 0)
                    {
                        hasAllProperties = false;
                    }
                }
                if (hasAllProperties)
                {
                    output.Add(artifact);
                }
            }
            return output;
        }

        public static Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactTemplate>> SplitIntoEquipTypes(this IEnumerable<ArtifactTemplate> artifacts)
        {
            // Artifacts with no equip types drop out. An artifact with several types is placed in
            // the set of each one, and equip types that no artifact has get no key.
            var artifactsByEquipType = from artifact in artifacts
                                       where artifact.equipTypes.Count > 0
                                       from equipType in artifact.equipTypes
                                       select new { t = artifact, equipType = equipType } into a
                                       group a.t by a.equipType into g
                                       select g;
            return artifactsByEquipType.ToDictionary(g => g.Key, g => g.ToHashSet());
        }

        public static Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> SplitIntoEquipTypes(this IEnumerable<ArtifactGameModel> artifacts)
        {
            // The model version works the same way but reads EquippableTypes.
            var artifactsByEquipType = from artifact in artifacts
                                       where artifact.EquippableTypes.Count > 0
                                       from equipType in artifact.EquippableTypes
                                       select new { t = artifact, equipType = equipType } into a
                                       group a.t by a.equipType into g
                                       select g;
            return artifactsByEquipType.ToDictionary(g => g.Key, g => g.ToHashSet());
        }

        /// <summary>
        /// Sensors, tech and defense all map to SPECIAL, and no slot here maps to SUIT. A slot
        /// missing from this table makes the lookup in ConvertToMarketCategories throw
        /// KeyNotFoundException.
        /// </summary>
        static Dictionary<ArtifactTemplateManager.AttachmentTypes, MarketManager.MarketCategories> SlotToMarket = new Dictionary<ArtifactTemplateManager.AttachmentTypes, MarketManager.MarketCategories>()
        { 
            {ArtifactTemplateManager.AttachmentTypes.WEAPONS, MarketManager.MarketCategories.WEAPONS},
            {ArtifactTemplateManager.AttachmentTypes.SENSORS, MarketManager.MarketCategories.SPECIAL},
            {ArtifactTemplateManager.AttachmentTypes.TECH, MarketManager.MarketCategories.SPECIAL},
            {ArtifactTemplateManager.AttachmentTypes.DEFENSE, MarketManager.MarketCategories.SPECIAL}
        };
        public static Dictionary<MarketManager.MarketCategories, HashSet<ArtifactGameModel>> ConvertToMarketCategories(this Dictionary<ArtifactTemplateManager.AttachmentTypes, HashSet<ArtifactGameModel>> itemsBySlotDominance)
        {
            // All three categories are created up front, so callers always find a set for WEAPONS,
            // SUIT and SPECIAL even when it is empty. SUIT stays empty from this mapping.
            Dictionary<MarketManager.MarketCategories, HashSet<ArtifactGameModel>> returnData = new Dictionary<MarketManager.MarketCategories, HashSet<ArtifactGameModel>>() { { MarketManager.MarketCategories.WEAPONS, new HashSet<ArtifactGameModel>() }, { MarketManager.MarketCategories.SUIT, new HashSet<ArtifactGameModel>() }, { MarketManager.MarketCategories.SPECIAL, new HashSet<ArtifactGameModel>() } };
            foreach (var kvp in itemsBySlotDominance)
            {
                var marketCategory = SlotToMarket[kvp.Key];
                foreach (var item in kvp.Value)
                {
                    // Because several slots share SPECIAL, an item listed under two of them is
                    // kept only once by the set.
                    returnData[marketCategory].Add(item);
                }
            }
            return returnData;
        }

        public static List<ArtifactGameModel> FilterToSatisfyAttachRequirements(this IEnumerable<ArtifactGameModel> artifacts, Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachRequirements)
        {
            List<ArtifactGameModel> returnData = new List<ArtifactGameModel>();
            // For models, empty requirements or requirements that are all below 1 return every
            // artifact unchanged, while the template version returns an empty list in the same
            // cases.
            if (!attachRequirements.Any())
            {
                return artifacts.ToList();
            }
            if (attachRequirements.Values.Max() < 1)
            {
                return artifacts.ToList();
            }
            // The primary attach point is the one with the largest available count; among equal
            // counts the one met first in the dictionary wins, since the sort is stable.
            var primaryAttachPoint = attachRequirements.OrderByDescending(kvp => kvp.Value).First().Key;
            foreach (var artifact in artifacts)
            {
                var attachRequirementsUnitHas = artifact.GetAttachPointsRequired();
                // Artifacts that need no attach points are skipped, not accepted.
                if (!attachRequirementsUnitHas.Any())
                {
                    continue;
                }
                bool fitsRequire = true;
                // Every point the artifact needs must be on offer in at least that number. With
                // {WEAPONS: 2, TECH: 1} on offer, an artifact needing {WEAPONS: 1, TECH: 2} is
                // rejected because TECH has 1 and 2 are needed.
                foreach (var kvp in attachRequirementsUnitHas)
                {
                    if (!attachRequirements.ContainsKey(kvp.Key))
                        fitsRequire = false;
                    else if (attachRequirements[kvp.Key] < kvp.Value)
                        fitsRequire = false;
                }
                if (fitsRequire)
                {
                    returnData.Add(artifact);
                }
            }
            // Artifacts that need the primary point come first; the sort is stable, so the rest
            // keep their input order. GetAttachPointsRequired is called again for each kept
            // artifact here.
            return returnData.OrderByDescending(t => t.GetAttachPointsRequired().ContainsKey(primaryAttachPoint)).ToList();
        }
        
        public static List<ArtifactTemplate> FilterToSatisfyAttachRequirements(this IEnumerable<ArtifactTemplate> artifacts, Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachRequirements)
        {
            List<ArtifactTemplate> returnData = new List<ArtifactTemplate>();
            if (!attachRequirements.Any())
            {
                return returnData;
            }
            if (attachRequirements.Values.Max() < 1)
            {
                return returnData;
            }
            var primaryAttachPoint = attachRequirements.OrderByDescending(kvp => kvp.Value).First().Key;
            foreach (var artifact in artifacts)
            {
                // Templates read their needs from AttachTypeRequirements instead of asking the
                // artifact, and are otherwise checked the same way as models.
                var attachRequirementsUnitHas = artifact.AttachTypeRequirements;
                if (!attachRequirementsUnitHas.Any())
                {
                    continue;
                }
                bool fitsRequire = true;
                foreach (var kvp in artifact.AttachTypeRequirements)
                {
                    if (!attachRequirements.ContainsKey(kvp.Key))
                        fitsRequire = false;
                    else if (attachRequirements[kvp.Key] < kvp.Value)
                        fitsRequire = false;
                }
                if (fitsRequire)
                {
                    returnData.Add(artifact);
                }
            }
            // Templates that need the primary point are moved to the front, keeping input order
            // within each group.
            return returnData.OrderByDescending(t => t.AttachTypeRequirements.ContainsKey(primaryAttachPoint)).ToList();
        }
        
        public static List<ArtifactGameModel> ArtifactsOrderedBySlotProvision(this List<ArtifactGameModel> artifacts, ArtifactTemplateManager.AttachmentTypes slot)
        {
            // Each artifact becomes a dictionary key, so the same artifact appearing twice in the
            // list makes Add throw ArgumentException.
            Dictionary<ArtifactGameModel, int> returnData = new Dictionary<ArtifactGameModel, int>();
            foreach (var artifact in artifacts)
            {
                int count = 0;
                // Only provided counts for the requested slot are added up. If A provides 2
                // WEAPONS and B provides 1, then A is listed before B.
                foreach (var attachPointProvided in artifact.GetAttachPointsProvided())
                {
                    if (attachPointProvided.Key == slot)
                    {
                        count += attachPointProvided.Value;
                    }
                }
                // Artifacts that provide none of the slot are left out of the result.
                if (count > 0)
                {
                    returnData.Add(artifact, count);
                }
            }
            return returnData.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).ToList();
        }
    }
}
