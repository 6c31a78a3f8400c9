/*
 * Turns a clue on a searched artifact into an item schematic. The room the artifact sits in
 * decides the item category, and the mission level decides its quality. For weapons, the
 * location's enemies steer the damage type. The item is made through KM.TryGetMarketItem, and when
 * an agent made the discovery it is added to the market at zero cost and purchased. The clue is
 * removed on every path that does not throw, and Discover always returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class LootClue : IClue {
    public LootClue(KnowledgeManager km) {
        KM = km;
    }

    public KnowledgeManager KM { get; set; }

    public ArtifactGameModel AttachedTo { get; set; }
    public int Difficulty { get; set; }

    /// <summary>
    /// The bonus is ignored.
    /// </summary>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        return Discover(discoveredBy, null);
    }

    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
        LocationGameModel loc = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        // First throws if the attached artifact has no recorded position in this location.
        Point p = loc.ArtifactPositions.First(kvp => kvp.Value == AttachedTo).Key;
        PlacesTemplateManager.PartitionTypes roomType = loc.PointsToPartitions[p].partitionTemplate.partitionType;
        List<ArtifactTemplateManager.AttachmentTypes> lootTypes;
        if (!LocationBuilder.FurnitureGenerator.LootRooms.TryGetValue(roomType, out lootTypes)) {
            // Only partition types listed in LootRooms may hold loot clues, and any other type is
            // treated as a setup error.
            throw new System.Exception("Found loot clue in partition type " + roomType + " but this isn't a valid loot room");
        }
        ArtifactTemplateManager.AttachmentTypes toBeAwesome = lootTypes.Random();
        // Level 1 gives LOW, level 2 an even chance of LOW or MED, and level 3 MED. Any other
        // level keeps the LOW default.
        MarketManager.Quality qual = MarketManager.Quality.LOW;
        if (loc.CampaignMission.Level == 1) {
            qual = MarketManager.Quality.LOW;
        } else if (loc.CampaignMission.Level == 2) {
            qual = Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;
        } else if (loc.CampaignMission.Level == 3) {
            qual = MarketManager.Quality.MED;
        }

        ArtifactGameModel schemaItem = null;
        if (toBeAwesome == ArtifactTemplateManager.AttachmentTypes.WEAPONS) {
            ArtifactTemplateManager.DamageMethods? penetration = null;
            ArtifactTemplateManager.DamageEffects? effect = null;
            if (loc.Enemies.Any()) {
                EnemyAgentGameModel bad = loc.Enemies.Random().Key;
                EnemyAgentGameEntity badEntity = EntityManager.ModelToEntity<EnemyAgentGameEntity>(bad);
                // If the chosen enemy has no entity, or reports no resistances, the random
                // fallbacks below are used instead.
                if (badEntity != null) {
                    Dictionary<ArtifactTemplateManager.DamageMethods, int> pens = badEntity.GetPenetrationResistances();
                    if (pens.Any()) {
                        // Picks the damage method the enemy resists least. Shuffling first lets
                        // OrderBy, which keeps input order for ties, break ties at random. For
                        // example, with resistance values 5, 2 and 2, each of the two entries at 2
                        // is chosen with equal odds.
                        penetration = pens.Shuffle().OrderBy(kvp => kvp.Value).First().Key;
                    }
                    Dictionary<ArtifactTemplateManager.DamageEffects, int> dams = badEntity.GetDamageResistances();
                    if (dams.Any()) {
                        effect = dams.Shuffle().OrderBy(kvp => kvp.Value).First().Key;
                    }
                }
            }
            if (!penetration.HasValue) {
                penetration = System.Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)).Cast<ArtifactTemplateManager.DamageMethods>().Random();
            }
            if (!effect.HasValue) {
                // The fallback effect is never BASE.
                effect = System.Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE).Random();
            }
            // Only a ballistic method randomizes the final argument, and every other method passes
            // true.
            if (penetration == ArtifactTemplateManager.DamageMethods.BALLISTIC && penetration.HasValue) {
                schemaItem = KM.TryGetMarketItem(() => MarketManager.GenerateNewWeapon(penetration.Value, effect.Value, qual, Coin.Toss()));
            } else {
                schemaItem = KM.TryGetMarketItem(() => MarketManager.GenerateNewWeapon(penetration.Value, effect.Value, qual, true));
            }
        } else if (toBeAwesome == ArtifactTemplateManager.AttachmentTypes.DEFENSE) {
            // Picks a shield or a field at even odds, and leaves each of method and effect null
            // half the time.
            if (Coin.Toss()) {
                schemaItem = KM.TryGetMarketItem(
                    () => MarketManager.GenerateNewShield(Coin.Toss() ? null : (ArtifactTemplateManager.DamageMethods?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(),
                    Coin.Toss() ? null : (ArtifactTemplateManager.DamageEffects?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(), qual));
            } else {
                schemaItem = KM.TryGetMarketItem(
                    () => MarketManager.GenerateNewField(Coin.Toss() ? null : (ArtifactTemplateManager.DamageMethods?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(),
                    Coin.Toss() ? null : (ArtifactTemplateManager.DamageEffects?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(), qual));
            }
        } else if (toBeAwesome == ArtifactTemplateManager.AttachmentTypes.SENSORS) {
            // Picks a sensor or a cloak at even odds, and leaves each detection type null half the
            // time.
            if (Coin.Toss()) {
                schemaItem = KM.TryGetMarketItem(
                    () => MarketManager.GenerateNewSensor(Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                    Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(), qual, Coin.Toss()));
            } else {
                schemaItem = KM.TryGetMarketItem(
                    () => MarketManager.GenerateNewCloak(Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                    Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?) EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(), qual));
            }
        } else if (toBeAwesome == ArtifactTemplateManager.AttachmentTypes.TECH) {
            schemaItem = KM.TryGetMarketItem(() => MarketManager.GenerateNewHackTool(null, qual));
        }
        // An attachment type with no branch above leaves schemaItem null, and that is reported as
        // a corrupted schematic.
        AttachedTo.RemoveClue(this);
        // With no discovering agent, the schematic is neither announced nor added to the market.
        if (discoveredBy != null) {
            if (schemaItem == null) {
                discoveredBy.Say("Found a schematic, but it's corrupted. ");
            } else {
                discoveredBy.Say("Found a schematic: " + schemaItem.name + ". Adding to the library");
                // The cost is zeroed before the item is added to the market and purchased.
                schemaItem.baseCost = 0;
                KM.AddItemToMarket(schemaItem);
                KM.PurchaseItem(schemaItem);
            }
        }
        return true;
    }

}
