using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Combat;

using UnityEngine;

/// <summary>
/// Agent Game Entity
/// 
/// Represents an agent in the overworld (can the player component or be a controller for an enemy entity).
/// </summary>
public class AgentGameEntity : GameEntity
{
	#region Game Model Linking

	public float CurrentReserve { get; set; }
	public float TotalReserve { get { return 100f - CurrentReserve - PassivePower; } }
	public float PassivePower { get; set; }
	public float RechargeRate { get; set; }
	public float ActivePower { get; set; }

	public void UpdateModelPosition(Point point, LocationGameEntity locGameEntity = null)
	{
		AgentGameModel model = GetGameModel<AgentGameModel>();
		if (model == null) return;

		if (locGameEntity == null) locGameEntity = LocationGameEntity.CurrentLocation;
		LocationGameModel locGameModel = locGameEntity.GetGameModel<LocationGameModel>();
		locGameModel.UpdateAgentPosition(model, point);
	}

	/// <summary>
	/// Performs death-related actions on the agent model, but also removes from model, etc.
	/// </summary>
	/// <param name="killIfAlive">If true and this agent is not dead already, kill it here.</param>
	public void RemoveFromModel(LocationGameEntity locGameEntity = null, bool killIfAlive = false)
	{
		if (locGameEntity == null) locGameEntity = LocationGameEntity.CurrentLocation;
		LocationGameModel locGameModel = locGameEntity.GetGameModel<LocationGameModel>();
		locGameModel.RemoveAgentFromLocation(GetGameModel<AgentGameModel>());

		if (killIfAlive)
			GetGameModel<AgentGameModel>().IsDead = true;
	}
	#endregion

	#region Combat AI Bias
	protected Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases> combatAIDimensions = new Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases>();
	public Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases> GetCombatAIProfile()
	{
		if (combatAIDimensions.Any()) return combatAIDimensions;

		AgentGameModel gameModel = GetGameModel<AgentGameModel>();
		foreach (CharacteristicDimension dim in RootTemplateManager.Instance.characteristics.dimensions)
		{
			if (!combatAIDimensions.ContainsKey(dim.dimensionType)) combatAIDimensions.Add(dim.dimensionType, AgentTemplate.Biases.NONE);
			CharacteristicAspect aspect = gameModel.GetCharacteristicAspect(dim);
			if (dim.highAspect == aspect) combatAIDimensions[dim.dimensionType] = AgentTemplate.Biases.HIGH;
			else if (dim.lowAspect == aspect) combatAIDimensions[dim.dimensionType] = AgentTemplate.Biases.LOW;
		}

		return combatAIDimensions;
	}

	#endregion

	#region Stability and Preferences
	float cachedStability = 1f;
	bool isStabilityCacheStale = true;
	public float GetStability()
	{
		// Deadnauts only for now:
		if (!(this is DeadnautAgentGameEntity)) return 1f;

		if (MonoBehaviourBase.IsNullOrDestroyed(this)) return 1f;
		if (IsDead) return 1f;

		if (isStabilityCacheStale)
		{
			if (!LocationGameEntity.IsLocationLoaded) return 1f;
			if (OccupiedPartitionIdentifier == -1) return 1f;

			AgentGameModel model = GetGameModel<AgentGameModel>();
			Dictionary<AgentManager.SituationFactors, int> situationPreference = model.SituationPreference;
			Dictionary<AgentManager.SituationFactors, int> situationEnvironment = GetEnvironmentStabilityForDeadnaut();
			float diffScore = 5 - GetStabilityEffects(true).Values.Sum();
			float currentStability = 0f; // where 0 is most stable

			if (diffScore > 0) currentStability = diffScore / 5; // will be 0-1

			LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);
			float eh = 1 + sharedVisDict[this as DeadnautAgentGameEntity].Sum(dn => dn.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.COHESION).Value) / 100f;

			cachedStability = currentStability * model.SituationModifier * eh;
			isStabilityCacheStale = false;
		}

		return cachedStability;
	}

	static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

	public float GetAverageRelationshipsInRange()
	{
		if (GameStateManager.IsGameStateActive<MidMissionGameState>()) return 1f;
		if (OccupiedPartitionIdentifier == -1) return 1f;

		DeadnautAgentGameEntity mydn = this as DeadnautAgentGameEntity;

		LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict);
		var collection = new PooledList<HashSet<DeadnautAgentGameEntity>>(sharedVisDict.Values);
		HashSet<DeadnautAgentGameEntity> mygroup = collection
			.MergeSetsAndUnion()
			.FirstOrDefault(g => g.Count > 1 && g.Contains(mydn));
		collection.Dispose();
		if (mygroup == null) return 0.5f;
		float avrel = mygroup.Where(dn => dn != mydn).Average(otherDn => (float)otherDn.GetGameModel<AgentGameModel>().Relationships[mydn.GetGameModel<AgentGameModel>()]);

		return avrel / 5f;
	}

	private Dictionary<AgentManager.SituationFactors, int> GetEnvironmentStabilityForDeadnaut()
	{
		AgentGameModel model = GetGameModel<AgentGameModel>();
		model.UpdateSituationalFactors();
		return model.SituationEnvironment;
	}

	private Dictionary<AgentManager.SituationFactors, int> GetStabilityEffects(bool abs)
	{
		AgentGameModel model = GetGameModel<AgentGameModel>();
		return DictionaryExtensions.MergeAndDiff(model.SituationPreference, model.SituationEnvironment, abs);
	}
	#endregion

	#region Active Items and Skills

	// Stims
	public bool ActivateStim(int stimSlot, DateTime currentTime)
	{
		bool status = GetGameModel<AgentGameModel>().ActivateStim(stimSlot);
		if (status) FlushBonusCache();
		return status;
	}

	// Action Bonuses
	Dictionary<ActionManager.ACTIONS, int> actionBonuses = new Dictionary<ActionManager.ACTIONS, int>(EnumComparer<ActionManager.ACTIONS>.Comparer);
	Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>> activeItemsForAction = new Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>>(EnumComparer<ActionManager.ACTIONS>.Comparer);
	Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>> passiveItemsForAction = new Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>>(EnumComparer<ActionManager.ACTIONS>.Comparer);
	public int GetActionBonus(ActionManager.ACTIONS action)
	{
		if (GetGameModel<AgentGameModel>() == null) return 2;

		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		if (!actionBonuses.ContainsKey(action))
		{
			// VAWG bonus
			int vawgBonus = deadnautModel.VAWGBase.Keys.Select(attribute => deadnautModel.GetVAWG(attribute) * RootTemplateManager.Instance.actions.GetAction(action).VAWGbonus[attribute]).Sum();
			
			// artifact bonuses
			int itemBonus = 0;
			itemBonus += ActiveItemAndBonusForAction(action).Second;
			itemBonus += PassiveItemAndBonusUsedForAction(action).Second;

			// add the bonus to the GenBoosts of the equipped artifacts - currently calamity-based
			int genericBodyPartBonus = deadnautModel.bodyParts.Select(artifact => artifact.GetActionBonus(action)).Sum();

			// skill bonus
			int skillBonus = deadnautModel.SkillBonuses.Where(skill => skill.Key.ActionBoosts.Contains(action)).Select(skill => skill.Value).Sum();

			// ellision value mod
			int totalBonus = vawgBonus + 10 * itemBonus + genericBodyPartBonus + skillBonus;

			// Move boosts:
			if (action == ActionManager.ACTIONS.MOVE)
			{
				if (fieldThrownBy != null) totalBonus = Mathf.CeilToInt(totalBonus * 0.75f);
				totalBonus = Mathf.CeilToInt(totalBonus * deadnautModel.SpeedModifier);
			}

			actionBonuses.Add(action, totalBonus);
		}


		return Mathf.CeilToInt(actionBonuses[action] * (1f + GetStability()));
	}

	/// <summary>
	/// Gets the item (if any) that was used to give the bonus for this action.
	/// </summary>
	/// <returns>The ArtifactGameModel corresponding to the item, or null if the bonus is innate.</returns>
	public ArtifactGameModel GetActiveItemUsedForAction(ActionManager.ACTIONS action)
	{
		return ActiveItemAndBonusForAction(action).First;
	}

	/// <summary>
	/// Gets the item (if any) that was used to give the bonus for this action.
	/// </summary>
	/// <returns>The ArtifactGameModel corresponding to the item, or null if the bonus is innate.</returns>
	public ArtifactGameModel GetPassiveItemUsedForAction(ActionManager.ACTIONS action)
	{
		return PassiveItemAndBonusUsedForAction(action).First;
	}

	// Attack:
	public int GetAccuracyForAttack()
	{
		return GetActionBonus(ActionManager.ACTIONS.ATTACK);
	}

	Dictionary<ArtifactTemplateManager.DamageMethods, int> ratesOfFireForAttackingWeapon = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
	public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetRatesOfFireForAttackingWeapon(bool sideArm = false, bool meleeOnly = false)
	{
		if (ratesOfFireForAttackingWeapon.Any() && !sideArm && !meleeOnly) return ratesOfFireForAttackingWeapon;

		Dictionary<ArtifactTemplateManager.DamageMethods, int> rof = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		ArtifactGameModel weapon;
		if (meleeOnly) weapon = GetBestMeleeWeapon();
		else if (sideArm) weapon = GetEquippedSidearm();
		else weapon = GetEquippedWeapon();

		if (weapon != null) rof = weapon.GetRatesOfFire();

		if (sideArm || meleeOnly) return rof;
		else
		{
			ratesOfFireForAttackingWeapon = rof;
			return ratesOfFireForAttackingWeapon;
		}
	}

	Dictionary<ArtifactTemplateManager.DamageMethods, int> damagePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
	public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDamagePenetrationsForAttack(bool forceSideArm = false)
	{
		if (damagePenetrations.Any() && !forceSideArm) return damagePenetrations;

		Dictionary<ArtifactTemplateManager.DamageMethods, int> passivePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		Dictionary<ArtifactTemplateManager.DamageMethods, int> weaponPenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		ArtifactGameModel weapon;
		if (forceSideArm) weapon = GetEquippedSidearm();
		else weapon = GetEquippedWeapon();
		
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		if (weapon != null) weaponPenetrations = weapon.GetOffensiveDamageMethodBonuses();

		ArtifactGameModel passiveItem = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		if (passiveItem != null) passivePenetrations = passiveItem.GetOffensiveDamageMethodBonuses();

		if (forceSideArm) return weaponPenetrations.MergeAndSum(passivePenetrations);
		else
		{
			damagePenetrations = weaponPenetrations.MergeAndSum(passivePenetrations);
			return damagePenetrations;
		}
	}

	Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
	public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageEffectsForAttack(bool forceSideArm = false)
	{
		if (damageEffects.Any() && !forceSideArm) return damageEffects;

		ArtifactGameModel weapon;
		if (forceSideArm) weapon = GetEquippedSidearm();
		else weapon = GetEquippedWeapon();

		Dictionary<ArtifactTemplateManager.DamageEffects, int> weaponEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
		if (weapon != null) weaponEffects = weapon.GetOffensiveDamageEffectBonuses();

		ArtifactGameModel passiveItem = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		Dictionary<ArtifactTemplateManager.DamageEffects, int> passiveEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
		if (passiveItem != null) passiveEffects = passiveItem.GetOffensiveDamageEffectBonuses();

		if (forceSideArm) return weaponEffects.MergeAndSum(passiveEffects);
		else
		{
			damageEffects = weaponEffects.MergeAndSum(passiveEffects);
			return damageEffects;
		}
	}

	Dictionary<ArtifactTemplateManager.DamageEffects, int> meleeDamageEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
	public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageEffectsForMeleeAttack()
	{
		if (meleeDamageEffects.Any()) return meleeDamageEffects;

		ArtifactGameModel weapon = GetBestMeleeWeapon();

		Dictionary<ArtifactTemplateManager.DamageEffects, int> weaponEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
		if (weapon != null) weaponEffects = weapon.GetOffensiveDamageEffectBonuses();
		else weaponEffects.Add(ArtifactTemplateManager.DamageEffects.BASE, 1);
	
		ArtifactGameModel passiveItem = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		Dictionary<ArtifactTemplateManager.DamageEffects, int> passiveEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
		if (passiveItem != null) passiveEffects = passiveItem.GetOffensiveDamageEffectBonuses();

		meleeDamageEffects = weaponEffects.MergeAndSum(passiveEffects);
		return meleeDamageEffects;
	}

	Dictionary<ArtifactTemplateManager.DamageMethods, int> meleeDamagePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
	public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDamagePenetrationsForMeleeAttack()
	{
		if (meleeDamagePenetrations.Any()) return meleeDamagePenetrations;

		Dictionary<ArtifactTemplateManager.DamageMethods, int> passivePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		Dictionary<ArtifactTemplateManager.DamageMethods, int> weaponPenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		ArtifactGameModel weapon = GetBestMeleeWeapon();
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		if (weapon != null) weaponPenetrations = weapon.GetOffensiveDamageMethodBonuses();
		else weaponPenetrations.Add(ArtifactTemplateManager.DamageMethods.MELEE, 1);
		
		ArtifactGameModel passiveItem = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		if (passiveItem != null) passivePenetrations = passiveItem.GetOffensiveDamageMethodBonuses();
		
		meleeDamagePenetrations = weaponPenetrations.MergeAndSum(passivePenetrations);
		return meleeDamagePenetrations;
	}

	// Defence:
	public int GetDodgeForDefense()
	{
		return GetActionBonus(ActionManager.ACTIONS.DODGE);
	}

	public HashSet<ArtifactGameModel> GetArtifactsWithPenetrationResistancesForDefense()
	{
		HashSet<ArtifactGameModel> artifacts = new HashSet<ArtifactGameModel>();
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		// Weapon: 
		ArtifactGameModel weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
		if (weapon == null) weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
		if (weapon != null && weapon.GetDefensiveDamageMethodBonuses().Count > 0) artifacts.Add(weapon);
		
		// Passive:
		ArtifactGameModel shield = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
		if (shield != null && shield.GetDefensiveDamageMethodBonuses().Count > 0) artifacts.Add(shield);
		
		// Suit:
		ArtifactGameModel suit = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
		if (suit == null)
		{
			IEnumerable<ArtifactGameModel> damageResistingBodyParts = deadnautModel.bodyParts.Where(bp => bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN);
			if (!damageResistingBodyParts.Any()) throw new Exception("Cannot find skin part on " + GetGameModel<AgentGameModel>().template.Morphology + " : " + deadnautModel.bodyParts.Select(bp => bp.name).JoinAsString(","));
			
			artifacts = artifacts.Concat(damageResistingBodyParts).ToHashSet();
		}
		else artifacts.Add(suit);

		return artifacts;
	}


	public HashSet<ArtifactGameModel> GetArtifactsWithDamageResistancesForDefense()
	{
		HashSet<ArtifactGameModel> artifacts = new HashSet<ArtifactGameModel>();
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		// Weapon: 
		ArtifactGameModel weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
		if (weapon == null) weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
		if (weapon != null && weapon.GetDefensiveDamageEffectBonuses().Count > 0) artifacts.Add(weapon);
		
		// Passive:
		ArtifactGameModel shield = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
		if (shield != null && shield.GetDefensiveDamageEffectBonuses().Count > 0) artifacts.Add(shield);
		
		// Suit:
		ArtifactGameModel suit = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
		if (suit == null)
		{
			IEnumerable<ArtifactGameModel> damageResistingBodyParts = deadnautModel.bodyParts.Where(bp => bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN);
			if (!damageResistingBodyParts.Any()) throw new Exception("Cannot find skin part on " + GetGameModel<AgentGameModel>().template.name + " " + GetGameModel<AgentGameModel>().template.Morphology + " : " + deadnautModel.bodyParts.Select(bp => bp.name).JoinAsString(","));

			artifacts = artifacts.Concat(damageResistingBodyParts).ToHashSet();
		}
		else artifacts.Add(suit);
		
		return artifacts;
	}

	AgentGameEntity fieldThrownBy;

	Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrationDefense = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
	public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetPenetrationResistances()
	{
		if (penetrationDefense.Any()) return penetrationDefense;

		HashSet<ArtifactGameModel> artifacts = GetArtifactsWithPenetrationResistancesForDefense().ToHashSet();

		// handle shield effects:
		Dictionary<ArtifactTemplateManager.DamageMethods, int> generatorBonus = null;
		if (fieldThrownBy != null)
		{
			if (fieldThrownBy.IsDead) fieldThrownBy = null;
			else
			{
				int fieldThrowerBonus = fieldThrownBy.GetActionBonus(ActionManager.ACTIONS.PROTECT);
				ArtifactGameModel thrownField = fieldThrownBy.GetActiveItemUsedForAction(ActionManager.ACTIONS.PROTECT);
				// if the actor doesn't have a field item, then the deadnaut uses the one on their person.
				if (thrownField == null)
				{
					thrownField = fieldThrownBy.GetEquippedField();
					if (thrownField == null) throw new Exception("Field being thrown on " + FullName + " but field thrower - " + fieldThrownBy.fullName + " doesn't have a field. ");
				}
				if (this is DeadnautAgentGameEntity)
				{
					// use equipped field pentration numbers
					generatorBonus = thrownField.GetDefensiveDamageMethodBonuses().ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * (1f + fieldThrowerBonus / 100f)));
				}
				else if (this is EnemyAgentGameEntity)
				{
					generatorBonus = thrownField.GetDefensiveDamageMethodBonuses().ToDictionary(kvp => kvp.Key, kvp => (-1) * Mathf.CeilToInt(kvp.Value / 3f * (1f + fieldThrowerBonus / 100f)));
				}
			}
		}

		Dictionary<ArtifactTemplateManager.DamageMethods, int> bonus = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
		if (generatorBonus != null) bonus = generatorBonus;
		foreach (ArtifactGameModel artifact in artifacts)
		{
			bonus = bonus.MergeAndSum(artifact.GetDefensiveDamageMethodBonuses(), 0);
		}
		penetrationDefense = bonus;
		return penetrationDefense;
	}

	Dictionary<ArtifactTemplateManager.DamageEffects, int> resistances = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
	public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageResistances()
	{
		if (resistances.Any()) return resistances;

		HashSet<ArtifactGameModel> artifacts = GetArtifactsWithDamageResistancesForDefense();

		// handle shield effects:
		Dictionary<ArtifactTemplateManager.DamageEffects, int> generatorBonus = null;
		if (fieldThrownBy != null)
		{
			if (fieldThrownBy.IsDead) fieldThrownBy = null;
			else
			{
				int fieldThrowerBonus = fieldThrownBy.GetActionBonus(ActionManager.ACTIONS.PROTECT);
				ArtifactGameModel thrownField = fieldThrownBy.GetActiveItemUsedForAction(ActionManager.ACTIONS.PROTECT);
				// if the actor doesn't have a field item, then the deadnaut uses the one on their person.
				if (thrownField == null)
				{
					thrownField = fieldThrownBy.GetEquippedField();
					if (thrownField == null) throw new Exception("Field being thrown on " + FullName + " but field thrower - " + fieldThrownBy.fullName + " doesn't have a field. ");
				}
				if (this is DeadnautAgentGameEntity)
				{
					// use equipped field pentration numbers
					generatorBonus = thrownField.GetDefensiveDamageEffectBonuses().ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * (1f + fieldThrowerBonus / 100f)));
				}
				else if (this is EnemyAgentGameEntity)
				{
					generatorBonus = thrownField.GetDefensiveDamageEffectBonuses().ToDictionary(kvp => kvp.Key, kvp => (-1) * Mathf.CeilToInt(kvp.Value / 3f * (1f + fieldThrowerBonus / 100f)));
				}
			}
		}

		Dictionary<ArtifactTemplateManager.DamageEffects, int> bonus = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
		if (generatorBonus != null) bonus = generatorBonus;
		foreach (ArtifactGameModel artifact in artifacts)
		{
			bonus = bonus.MergeAndSum(artifact.GetDefensiveDamageEffectBonuses(), 0);
		}
		resistances = bonus;

		return resistances;
	}

	// Generic artifacts:
	public ArtifactGameModel GetEquippedWeapon()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		ArtifactGameModel weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
		if (weapon == null || weapon.GetActionBonus(ActionManager.ACTIONS.ATTACK) == 0) weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
		return weapon;
	}

	public ArtifactGameModel GetEquippedSidearm()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		ArtifactGameModel weapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
		return weapon;
	}

	bool refreshMelee = true;
	ArtifactGameModel bestMeleeWeapon;
	public ArtifactGameModel GetBestMeleeWeapon()
	{
		if (refreshMelee)
		{
			AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
			ArtifactGameModel primaryWeapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
			int primaryWeaponDamage = 0;
			if (primaryWeapon != null)
			{
				Dictionary<ArtifactTemplateManager.DamageMethods, int> primaryweaponMethods = primaryWeapon.GetOffensiveDamageMethodBonuses();
				if (primaryweaponMethods.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) primaryWeaponDamage = primaryWeapon.GetOffensiveDamageMethodBonuses()[ArtifactTemplateManager.DamageMethods.MELEE];
			}

			ArtifactGameModel secondaryWeapon = deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
			int secondaryWeaponDamage = 0;
			if (secondaryWeapon != null)
			{
				Dictionary<ArtifactTemplateManager.DamageMethods, int> secondaryWeaponMethods = secondaryWeapon.GetOffensiveDamageMethodBonuses();
				if (secondaryWeaponMethods.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE)) secondaryWeaponDamage = secondaryWeaponMethods[ArtifactTemplateManager.DamageMethods.MELEE];
			}

			if (primaryWeaponDamage + secondaryWeaponDamage == 0) bestMeleeWeapon = null;
			else if (primaryWeaponDamage >= secondaryWeaponDamage) bestMeleeWeapon = primaryWeapon;
			else bestMeleeWeapon = secondaryWeapon;
		}
		return bestMeleeWeapon;
	}

	public ArtifactGameModel GetEquippedShield()
	{
		ArtifactGameModel shield = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
		if (shield != null && shield.GetDefensiveDamageEffectBonuses().Count + shield.GetDefensiveDamageMethodBonuses().Count > 0) return shield;
		else return GetEquippedField();
	}

	public ArtifactGameModel GetEquippedField()
	{
		ArtifactGameModel field = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
		if (field != null && field.GetDefensiveDamageEffectBonuses().Count + field.GetDefensiveDamageMethodBonuses().Count > 0 && field.GetRange(true) > 1) return field;
		return null;
	}

	// Detection and stealth:
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThreshold = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThresholdLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThresholdNonLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
	int detectionRangeLOS = -1;
	int detectionRangeNonLOS = -1;
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfile = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfileLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
	Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfileNonLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfileLOS()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		if (stealthProfileLOS.Any()) return stealthProfileLOS;

		stealthProfileLOS = GetStealthProfile(true).Where(kvp => kvp.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL)
															.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		return stealthProfileLOS;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThresholdLOS()
	{
		if (detectionThresholdLOS.Any()) return detectionThresholdLOS;

		detectionThresholdLOS = GetDetectionThreshold().Where(kvp => kvp.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL)
														.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		return detectionThresholdLOS;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfileNonLOS()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		if (stealthProfileNonLOS.Any()) return stealthProfileNonLOS;

		stealthProfileNonLOS = GetStealthProfile(true).Where(kvp => kvp.Key != ArtifactTemplateManager.DetectionTypes.OPTICAL)
														.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		return stealthProfileNonLOS;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThresholdNonLOS()
	{
		if (detectionThresholdNonLOS.Any()) return detectionThresholdNonLOS;

		detectionThresholdNonLOS = GetDetectionThreshold().Where(kvp => kvp.Key != ArtifactTemplateManager.DetectionTypes.OPTICAL)
														.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		return detectionThresholdNonLOS;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfile(bool scale = true)
	{
		if (stealthProfile.Any()) return stealthProfile;

		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		List<ArtifactGameModel> items = deadnautModel.EquippedItems.Values.Where(e => e != null && e.bodyPartCategory == null).ToList();
		if (!deadnautModel.EquippedItems.ContainsKey(ArtifactTemplateManager.EquipTypes.SUIT) || deadnautModel.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
			items = items.Concat(deadnautModel.bodyParts).ToList();

		Dictionary<ArtifactTemplateManager.DetectionTypes, int> profile = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
		Dictionary<string, int> itemCounts = items.Where(a => a != null)
												  .GroupBy(a => a.name, a => a)
												  .Select(g => new { name = g.Key, count = g.Count() })
												  .ToDictionary(kvp => kvp.name, kvp => kvp.count);

		foreach (ArtifactGameModel item in items)
		{
			if (item == null) continue;

			Dictionary<ArtifactTemplateManager.DetectionTypes, int> itemProfile = item.GetStealthProfile();
			if (itemProfile == null) continue;
			if (!itemCounts.ContainsKey(item.name)) continue;

			int count = itemCounts[item.name];
			foreach (ArtifactTemplateManager.DetectionTypes type in itemProfile.Keys.ToList())
			{
				bool negative = itemProfile[type] < 0;
				if (scale && count > 1)
				{
					// identical items stack with diminishing returns:
					if (negative) itemProfile[type] *= -1;
					float total = (float)itemProfile[type] * (float)count / 4f;
					float stacked = (Mathf.Sqrt(8f * total + 1f) - 1f) / 2f;
					int scaled = Mathf.CeilToInt(stacked * 2f);
					if (negative) scaled *= -1;
					itemProfile[type] = scaled;
				}
				else itemProfile[type] = itemProfile[type] * count;
			}

			itemCounts.Remove(item.name);
			profile = profile.MergeAndSum(itemProfile);
		}

		float skillModifier = 0.5f;
		if (this is DeadnautAgentGameEntity)
		{
			float stealthSkill = deadnautModel.SkillBonuses.First(b => b.Key.label == Skills.STEALTH).Value;
			skillModifier = stealthSkill / 30f;
			if (skillModifier > 1f) skillModifier = 1f / skillModifier;
			else skillModifier = 1f + (1f - skillModifier);
		}

		foreach (ArtifactTemplateManager.DetectionTypes type in profile.Keys.ToList())
		{
			profile[type] = Mathf.Max(1, Mathf.CeilToInt(profile[type] * skillModifier * 2f));
		}

		stealthProfile = profile;
		return stealthProfile;
	}

	public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThreshold()
	{
		if (detectionThreshold.Any()) return detectionThreshold;

		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		List<ArtifactGameModel> items = deadnautModel.EquippedItems.Values.ToList();
		items = items.Concat(deadnautModel.bodyParts).ToList();

		Dictionary<ArtifactTemplateManager.DetectionTypes, int> thresholds = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
		foreach (ArtifactGameModel item in items)
		{
			if (item == null) continue;

			Dictionary<ArtifactTemplateManager.DetectionTypes, int> itemThresholds = item.GetDetectionThresholds();
			if (itemThresholds.Any()) thresholds = thresholds.MergeAndSum(itemThresholds);
		}

		float skillModifier = 1f;
		if (this is DeadnautAgentGameEntity)
			skillModifier = 1f + deadnautModel.SkillBonuses.First(b => b.Key.label == Skills.DETECTION).Value / 100f;

		foreach (ArtifactTemplateManager.DetectionTypes type in Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
		{
			if (!thresholds.ContainsKey(type)) thresholds.Add(type, 0);
			else thresholds[type] = Mathf.Max(1, Mathf.CeilToInt(thresholds[type] * skillModifier));
		}

		detectionThreshold = thresholds;
		return detectionThreshold;
	}

	public int GetDetectionRangeNonLOS()
	{
		if (detectionRangeNonLOS < 0) SetDetectionRanges();
		return detectionRangeNonLOS;
	}

	public int GetDetectionRangeLOS()
	{
		if (detectionRangeLOS < 0) SetDetectionRanges();
		return detectionRangeLOS;
	}

	private void SetDetectionRanges()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		List<ArtifactGameModel> items = deadnautModel.EquippedItems.Values.ToList();
		items = items.Concat(deadnautModel.bodyParts).ToList();

		detectionRangeLOS = 0;
		detectionRangeNonLOS = 0;
		foreach (ArtifactGameModel item in items)
		{
			if (item == null) continue;

			foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> kvp in item.GetDetectionThresholds())
			{
				if (kvp.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL) detectionRangeLOS = Math.Max(detectionRangeLOS, item.GetRange(false));
				else detectionRangeNonLOS = Math.Max(detectionRangeNonLOS, item.GetRange(false));
			}
		}
	}

	public static float GetDetectionRate(Dictionary<ArtifactTemplateManager.DetectionTypes, int> observerThresholds, AgentGameEntity target)
	{
		float rate = 0f;
		Dictionary<ArtifactTemplateManager.DetectionTypes, int> targetProfile = target.GetStealthProfile(true);
		if (observerThresholds == null || targetProfile == null) return rate;

		float stealthModifier = 1f;
		if (target is DeadnautAgentGameEntity)
		{
			float stealthSkill = target.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.STEALTH).Value;
			stealthModifier = Mathf.Clamp((100f - stealthSkill) / 100f, 0.1f, 0.9f);
		}

		foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> kvp in targetProfile)
		{
			if (kvp.Value < 1) continue;

			float visibility = Mathf.Clamp(kvp.Value / 100f, 0f, 1f);
			int threshold;
			if (!observerThresholds.TryGetValue(kvp.Key, out threshold)) continue;
			if (threshold < 1) continue;

			float sensitivity = Mathf.Clamp(threshold / 100f, 0f, 1f);
			rate += Mathf.Max(0f, sensitivity * visibility * stealthModifier);
		}

		return rate;
	}

	public void ResetAgent()
	{
		GetGameModel<AgentGameModel>().ResetAgent();
	}

	/// <summary>
	/// Clears all cached bonuses, so they are recomputed on the next request.
	/// </summary>
	public void FlushBonusCache()
	{
		actionBonuses.Clear();
		activeItemsForAction.Clear();
		passiveItemsForAction.Clear();
		ratesOfFireForAttackingWeapon.Clear();
		damagePenetrations.Clear();
		damageEffects.Clear();
		penetrationDefense.Clear();
		resistances.Clear();
		refreshMelee = true;
		meleeDamagePenetrations.Clear();
		meleeDamageEffects.Clear();
		critChance = null;
		meleeCritChance = null;
		critResists = null;
		detectionThreshold.Clear();
		detectionThresholdLOS.Clear();
		detectionThresholdNonLOS.Clear();
		stealthProfile.Clear();
		stealthProfileLOS.Clear();
		stealthProfileNonLOS.Clear();
		detectionRangeLOS = -1;
		detectionRangeNonLOS = -1;
		combatAIDimensions.Clear();
		weapons.Clear();
	}

	public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item)
	{
		bool result = GetGameModel<AgentGameModel>().EquipItem(equipType, item, true);
		FlushBonusCache();
		RefreshPowerState(false);
		return result;
	}

	public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, int position)
	{
		bool result = GetGameModel<AgentGameModel>().EquipItem(equipType, item, position, true);
		FlushBonusCache();
		RefreshPowerState(false);
		return result;
	}

	public bool UnEquipItem(ArtifactGameModel item)
	{
		bool result = GetGameModel<AgentGameModel>().UnEquipItem(item);
		FlushBonusCache();
		RefreshPowerState(false);
		return result;
	}

	public void SetRelationship(AgentGameEntity otherAgent, int score)
	{
		GetGameModel<AgentGameModel>().SetRelationship(otherAgent.GetGameModel<AgentGameModel>(), score, true);
	}

	public void AdjustRelationship(AgentGameEntity otherAgent, int adjustment)
	{
		GetGameModel<AgentGameModel>().AdjustRelationship(otherAgent.GetGameModel<AgentGameModel>(), adjustment, true);
	}

	private Tuple<ArtifactGameModel, int> ActiveItemAndBonusForAction(ActionManager.ACTIONS action)
	{
		Tuple<ArtifactGameModel, int> itemAndBonus;
		if (!activeItemsForAction.TryGetValue(action, out itemAndBonus))
		{
			ArtifactGameModel item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
			if (item == null) item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];

			if (item != null)
			{
				int bonus = item.GetActionBonus(action);
				if (bonus > 0) itemAndBonus = Tuple.New<ArtifactGameModel, int>(item, bonus);
			}
			else itemAndBonus = Tuple.New<ArtifactGameModel, int>(null, 0);

			activeItemsForAction[action] = itemAndBonus;
		}

		if (itemAndBonus == null) itemAndBonus = new Tuple<ArtifactGameModel, int>(null, 0);
		return itemAndBonus;
	}

	private Tuple<ArtifactGameModel, int> PassiveItemAndBonusUsedForAction(ActionManager.ACTIONS action)
	{
		Tuple<ArtifactGameModel, int> itemAndBonus;
		if (!passiveItemsForAction.TryGetValue(action, out itemAndBonus))
		{
			ArtifactGameModel item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];

			if (item != null)
			{
				int bonus = item.GetActionBonus(action);
				if (bonus > 0) itemAndBonus = Tuple.New<ArtifactGameModel, int>(item, bonus);
			}
			else itemAndBonus = Tuple.New<ArtifactGameModel, int>(null, 0);

			passiveItemsForAction[action] = itemAndBonus;
		}

		if (itemAndBonus == null) itemAndBonus = new Tuple<ArtifactGameModel, int>(null, 0);
		return itemAndBonus;
	}

	// Power:
	public void RefreshPowerState(bool withMaxPower = false)
	{
		int passiveUse = 0;
		int activeUse = 0;
		int generation = 0;
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();

		ArtifactGameModel primary;
		if (deadnautModel.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out primary) && primary != null)
		{
			passiveUse += primary.GetPowerUsePassive();
			activeUse += primary.GetPowerUseActive();
		}

		ArtifactGameModel passive;
		if (deadnautModel.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PASSIVE, out passive) && passive != null)
		{
			passiveUse += passive.GetPowerUsePassive();
			generation += passive.GetPowerGeneration();
		}

		ArtifactGameModel suit;
		if (deadnautModel.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.SUIT, out suit) && suit != null)
		{
			generation += suit.GetPowerGeneration();
		}

		PassivePower = Mathf.Clamp(passiveUse, 0, 45);
		RechargeRate = generation;
		ActivePower = Mathf.Clamp(activeUse, 0, 50);

		if (withMaxPower) RechargePowerIncrement(0f, 1f, true);
	}

	public void RechargePowerIncrement(float boost, float delta, bool toMax = false)
	{
		if (toMax)
		{
			CurrentReserve = 100f - PassivePower;
			return;
		}

		CurrentReserve += (RechargeRate + boost) * delta;
		if (CurrentReserve + PassivePower > 100f) CurrentReserve = 100f - PassivePower;
	}

	public bool TryAndUseActivePower()
	{
		if (CurrentReserve >= ActivePower)
		{
			CurrentReserve -= ActivePower;
			return true;
		}
		return false;
	}

	public bool UsePower(float power, bool checkOnly)
	{
		if (CurrentReserve >= power)
		{
			if (!checkOnly) CurrentReserve -= power;
			return true;
		}
		return false;
	}

	public bool UsePowerForItem(ArtifactGameModel item, bool checkOnly)
	{
		int power = item.GetPowerUseActive();
		if (CurrentReserve >= power)
		{
			if (!checkOnly) CurrentReserve -= power;
			return true;
		}
		return false;
	}

	public Dictionary<AgentGameEntity, int> GetRelationships()
	{
		AgentGameModel deadnautModel = GetGameModel<AgentGameModel>();
		return deadnautModel.Relationships
			.Where(relScore => !relScore.Key.IsDead && EntityManager.ModelToEntity<AgentGameEntity>(relScore.Key) != null)
			.ToDictionary(kvp => EntityManager.ModelToEntity<AgentGameEntity>(kvp.Key), kvp => kvp.Value);
	}

	// Damage ratios:
	bool forceMelee;

	public float GetPenetrationVersusArmourRatio(AgentGameEntity defender)
	{
		if (forceMelee) return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForMeleeAttack(), defender);

		bool blast = HasBlastWeapon();
		return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForAttack(blast), defender);
	}

	public float GetPenetrationVersusArmourRatio(GameEntity artifact)
	{
		if (forceMelee) return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForMeleeAttack(), artifact);

		bool blast = HasBlastWeapon();
		return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForAttack(blast), artifact);
	}

	public static float GetPenetrationVersusArmourRatio(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, AgentGameEntity defender)
	{
		if (penetrations == null) throw new Exception("Penetrations null");
		if (defender == null) throw new Exception("Defender is null");

		return penetrations.MergeAndRatio(defender.GetPenetrationResistances()).Values.Aggregate(1f, (x, y) => x * y);
	}

	public static float GetPenetrationVersusArmourRatio(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, GameEntity artifact)
	{
		return penetrations.MergeAndRatio(artifact.GetGameModel<ArtifactGameModel>().GetDefensiveDamageMethodBonuses()).Values.Aggregate(1f, (x, y) => x * y);
	}

	public float GetEffectVersusResistance(AgentGameEntity defender)
	{
		if (forceMelee) return GetEffectVersusResistance(GetDamageEffectsForMeleeAttack(), defender);

		bool blast = HasBlastWeapon();
		return GetEffectVersusResistance(GetDamageEffectsForAttack(blast), defender);
	}

	public float GetEffectVersusResistance(GameEntity artifact)
	{
		if (forceMelee) return GetEffectVersusResistance(GetDamageEffectsForMeleeAttack(), artifact);

		bool blast = HasBlastWeapon();
		return GetEffectVersusResistance(GetDamageEffectsForAttack(blast), artifact);
	}

	public static float GetEffectVersusResistance(Dictionary<ArtifactTemplateManager.DamageEffects, int> effects, AgentGameEntity defender)
	{
		return effects.MergeAndDiff(defender.GetDamageResistances(), false).Values.Where(score => score > 0).Sum();
	}

	public static float GetEffectVersusResistance(Dictionary<ArtifactTemplateManager.DamageEffects, int> effects, GameEntity artifact)
	{
		return effects.MergeAndDiff(artifact.GetGameModel<ArtifactGameModel>().GetDefensiveDamageEffectBonuses(), false).Values.Where(score => score > 0).Sum();
	}

	public float GetDamageDealtModifiedByPenetration(AgentGameEntity defender, float min = 1f)
	{
		float lifeSupportModifier = 1f;
		if (defender is EnemyAgentGameEntity) lifeSupportModifier = (defender as EnemyAgentGameEntity).GetDamageModifierFromLifeSupport();

		return Mathf.Max(min, GetPenetrationVersusArmourRatio(defender) * GetEffectVersusResistance(defender) * lifeSupportModifier);
	}

	public float GetDamageDealtModifiedByPenetrationOnArtifact(GameEntity sentinel, float min = 1f)
	{
		return Mathf.Max(min, GetPenetrationVersusArmourRatio(sentinel) * GetEffectVersusResistance(sentinel));
	}

	public static float GetDamageDealtModifiedByPenetrationForAgentOnAgent(AgentGameEntity attacker, AgentGameEntity target)
	{
		return attacker.GetDamageDealtModifiedByPenetration(target, 1f);
	}

	public static float GetDamageDealtModifiedByPenetrationForAgentOnArtifact(AgentGameEntity attacker, GameEntity target)
	{
		return attacker.GetDamageDealtModifiedByPenetrationOnArtifact(target, 1f);
	}

	public static float GetDamageDealtModifiedByPenetration(Dictionary<ArtifactTemplateManager.DamageMethods, int> attackerPenetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> attackerEffects, AgentGameEntity defender, float min = 1f)
	{
		return Mathf.Max(min, GetPenetrationVersusArmourRatio(attackerPenetrations, defender) * GetEffectVersusResistance(attackerEffects, defender));
	}

	public static float GetDamageDealtModifiedByPenetrationOnArtifact(Dictionary<ArtifactTemplateManager.DamageMethods, int> attackerPenetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> attackerEffects, GameEntity sentinel, float min = 1f)
	{
		return Mathf.Max(min, GetPenetrationVersusArmourRatio(attackerPenetrations, sentinel) * GetEffectVersusResistance(attackerEffects, sentinel));
	}

	public void ForceMelee(bool on)
	{
		forceMelee = on;
	}

	// Criticals:
	Dictionary<ArtifactTemplateManager.DamageCriticals, float> critChance;
	Dictionary<ArtifactTemplateManager.DamageCriticals, float> meleeCritChance;
	Dictionary<ArtifactTemplateManager.DamageCriticals, float> critResists;

	public static Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritChance(AgentGameEntity attacker, Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods, Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects)
	{
		Dictionary<ArtifactTemplateManager.DamageCriticals, float> chances = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();
		AgentGameModel attackerModel = attacker.GetGameModel<AgentGameModel>();
		float baseChance = 0.1f * attackerModel.CritModifier;
		KeyValuePair<BackstorySkill, int> combatSkill = attackerModel.SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT);
		float skillBonus = combatSkill.Key == null ? 0f : Mathf.Clamp(combatSkill.Value / 100f, 0.01f, 0.99f);

		Dictionary<ArtifactTemplateManager.DamageMethods, DamageMethod> methodTemplates = RootTemplateManager.Instance.artifacts.damageMethods;
		Dictionary<ArtifactTemplateManager.DamageEffects, DamageEffect> effectTemplates = RootTemplateManager.Instance.artifacts.damageEffects;

		foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> method in damageMethods)
		{
			foreach (KeyValuePair<DamageCritical, int> crit in methodTemplates[method.Key].criticalChance)
			{
				if (!chances.ContainsKey(crit.Key.label)) chances.Add(crit.Key.label, 0f);
				chances[crit.Key.label] += method.Value * 0.05f;
			}
		}

		foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> effect in damageEffects)
		{
			foreach (KeyValuePair<DamageCritical, int> crit in effectTemplates[effect.Key].criticalChance)
			{
				if (!chances.ContainsKey(crit.Key.label)) chances.Add(crit.Key.label, 0f);
				chances[crit.Key.label] += effect.Value * 0.05f;
			}
		}

		foreach (ArtifactTemplateManager.DamageCriticals crit in chances.Keys.ToList())
		{
			chances[crit] *= baseChance * (1f + attacker.GetStability()) * (1f + skillBonus);
		}

		return chances;
	}

	public Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritChance(bool sidearm = false)
	{
		Dictionary<ArtifactTemplateManager.DamageCriticals, float> chances = forceMelee ? meleeCritChance : critChance;
		if (chances != null) return chances;

		Dictionary<ArtifactTemplateManager.DamageMethods, int> methods = GetDamagePenetrationsForAttack(sidearm);
		if (forceMelee) methods = GetDamagePenetrationsForMeleeAttack();

		Dictionary<ArtifactTemplateManager.DamageEffects, int> effects = GetDamageEffectsForAttack(sidearm);
		if (forceMelee) effects = GetDamageEffectsForMeleeAttack();

		chances = GetCritChance(this, methods, effects);

		if (forceMelee) meleeCritChance = chances;
		else critChance = chances;
		return chances;
	}

	public Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritResist()
	{
		if (critResists != null) return critResists;

		critResists = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();
		float resistScale = 0.25f;

		Dictionary<ArtifactTemplateManager.DamageMethods, DamageMethod> methodTemplates = RootTemplateManager.Instance.artifacts.damageMethods;
		Dictionary<ArtifactTemplateManager.DamageEffects, DamageEffect> effectTemplates = RootTemplateManager.Instance.artifacts.damageEffects;

		foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> method in GetPenetrationResistances())
		{
			foreach (KeyValuePair<DamageCritical, int> crit in methodTemplates[method.Key].criticalChance)
			{
				if (!critResists.ContainsKey(crit.Key.label)) critResists.Add(crit.Key.label, 0f);
				critResists[crit.Key.label] += method.Value * 0.05f;
			}
		}

		foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> effect in GetDamageResistances())
		{
			foreach (KeyValuePair<DamageCritical, int> crit in effectTemplates[effect.Key].criticalChance)
			{
				if (!critResists.ContainsKey(crit.Key.label)) critResists.Add(crit.Key.label, 0f);
				critResists[crit.Key.label] += effect.Value * 0.05f;
			}
		}

		foreach (ArtifactTemplateManager.DamageCriticals crit in critResists.Keys.ToList())
		{
			critResists[crit] = Mathf.Clamp(critResists[crit], 0f, 1f) * resistScale;
		}

		return critResists;
	}

	public static float GetCritChanceVersusResist(float chance, float resist, float min = 0.01f, float max = 0.25f)
	{
		return Mathf.Clamp(chance * (1f - resist), min, max);
	}

	// Fields:
	public void ReceiveField(AgentGameEntity thrower)
	{
		if (thrower != null && fieldThrownBy != thrower)
		{
			fieldThrownBy = thrower;
			FlushBonusCache();
		}
	}

	public void RemoveField()
	{
		if (fieldThrownBy != null)
		{
			fieldThrownBy = null;
			FlushBonusCache();
		}
	}

	public bool IsFieldedOrShielded()
	{
		return fieldThrownBy != null || GetEquippedShield() != null || GetEquippedField() != null;
	}

	#region Healing

	protected const float startingHealth = 50f;

	protected float currentHealth = startingHealth;
	protected float maximumHealth = startingHealth;

	/// <summary>
	/// Gets the current health of the agent as a normalised value 0 - 1.
	/// </summary>
	public float HealthAsPercentage => currentHealth / maximumHealth;

	public float Health => currentHealth;
	public float MaximumHealth => maximumHealth;

	/// <summary>
	/// Gets a value indicating whether this <see cref="AgentGameEntity"/> is dead.
	/// </summary>
	public bool IsDead => currentHealth <= 0;

	public void SetHealth(float health)
	{
		currentHealth = Mathf.Max(0, health);
		if (currentHealth == 0) OnAgentDeath();
	}

	protected void DoAgentTakeDamage(float damage)
	{
		currentHealth = Mathf.Max(0,currentHealth - damage);
		if (currentHealth == 0) OnAgentDeath();
		else
		{
			DragTargetActivity currDragActivity = Activities.GetPerformingActivity<DragTargetActivity>();
			if (currDragActivity != null)
			{
				float breakOffChance = Mathf.Clamp01(damage / maximumHealth);
				if (UnityEngine.Random.Range(0, 1f) <= breakOffChance) Activities.RemoveAllActivitiesOfType<DragTargetActivity>();
			}

			MoveSpeedDebuffActivity speedDebuff = new MoveSpeedDebuffActivity(0.35f, 0.55f);
			Activities.Add(speedDebuff, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}
	}

	protected virtual void OnAgentDeath()
	{
	}

	#endregion

	#region Activity
	// Other:
	int previousPartitionID = -1;
	public Point ModelPosition
	{
		get
		{
			if (LocationGameEntity.CurrentLocation != null && this)
			{
				bool inCell;
				return LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position, out inCell);
			}
			return Point.Empty;
		}
	}

	public PartitionGameEntity OccupiedPartition
	{
		get
		{
			if (LocationGameEntity.CurrentLocation != null && this) return LocationGameEntity.CurrentLocation.Partitions[OccupiedPartitionIdentifier];
			return null;
		}
	}

	public int OccupiedPartitionIdentifier
	{
		get
		{
			if (LocationGameEntity.CurrentLocation != null && this)
			{
				var model = LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(ModelPosition);
				if (model == null) return previousPartitionID;
				previousPartitionID = model.PartitionIdentifier;
				return previousPartitionID;
			}
			return -1;
		}
	}

	private Vector3 previousPosition;
	public Vector3 PreviousPosition => previousPosition;

	private ActivityList<AgentGameEntity> activities;
	/// <summary>
	/// Gets the activities container associated with this agent.
	/// </summary>
	public ActivityList<AgentGameEntity> Activities => activities;

	private AI.ActivityStances activityStance;
	/// <summary>
	/// Gets the activity stance of the agent.
	/// </summary>
	public AI.ActivityStances ActivityStance => activityStance;

	bool lastKnownPositionSet;
	Vector3 lastKnownPosition;

	public bool GetLastKnownPosition(out Vector3 position)
	{
		if (lastKnownPositionSet)
		{
			position = lastKnownPosition;
			return true;
		}
		position = Vector3.zero;
		return false;
	}

	public void SetLastKnownPosition(Vector3 position)
	{
		lastKnownPositionSet = true;
		lastKnownPosition = position;
	}

	protected override void OnGameLogicTick()
	{
	}

	protected sealed override void OnStart()
	{
		lastKnownPositionSet = false;
		// A pooled agent takes a new model: its name is read from that model.
		fullName = null;

		if (activities == null)
		{
			activities = new ActivityList<AgentGameEntity>(this, TimeManager.Instance, 3);
			activities.OnActivityEnd += Activities_OnActivityEnd;
		}
		else Activities.Clear();

		currentHealth = 75f;
		maximumHealth = currentHealth;

		StartEntityLifetimeCoroutine(UpdateAgentGameModel());
		OnAgentStart();
	}

	Dictionary<Func<Activity<AgentGameEntity>,bool>,System.Action> onActivityEndActions = new Dictionary<Func<Activity<AgentGameEntity>, bool>, System.Action>(16);
	/// <summary>
	/// Sets an action that occurs when the given activity condition arises.
	/// </summary>
	/// <param name="condition"></param>
	public void SetOnActivityEndAction(Func<Activity<AgentGameEntity>, bool> condition, System.Action action)
	{
		onActivityEndActions.Add(condition, action);
	}

	private void Activities_OnActivityEnd(Activity<AgentGameEntity> activity)
	{
		if (onActivityEndActions.Count > 0)
		{
			foreach (var kvp in onActivityEndActions.ToArray())
			{
				if (kvp.Key(activity))
				{
					kvp.Value();
					onActivityEndActions.Remove(kvp.Key);
				}
			}
		}
	}

	private IEnumerator UpdateAgentGameModel()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.25f);
		while (true)
		{
			UpdateModelPosition(ModelPosition);
			
			isStabilityCacheStale = true;

			AgentGameModel agentModel = GetGameModel<AgentGameModel>();
			if(agentModel != null) agentModel.InvalidateSkillBonusCache();
            yield return wfs;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this instance is moving.
	/// </summary>
	public bool IsMoving
	{
		get
		{
			if (Activities == null) return false;
			return Activities.IsPerformingActivity<MoveActivity>();
		}
	}

	protected sealed override void OnGameTick()
	{
		if (activities != null) activities.UpdateActivities();

		for (int i = 0; i < weaponDelays.Length; i++)
		{
			weaponDelays[i] = Mathf.Max(0, weaponDelays[i] - TimeManager.DeltaTime);
		}

		OnAgentGameTick();

		previousPosition = transform.position;
	}

	protected virtual void OnAgentStart()
	{
	}

	protected virtual void OnAgentGameTick()
	{
	}

	Func<float> dynamicSpeedModifier;
	public void SetDynamicSpeedModifier(Func<float> modifier)
	{
		dynamicSpeedModifier = modifier;
	}

	const float movementSpeedModifier = 0.03f;
	public float MovementSpeed
	{
		get
		{
			float speed = GetActionBonus(ActionManager.ACTIONS.MOVE) * movementSpeedModifier;
			if (activityStance == AI.ActivityStances.Cautious) speed *= 0.5f;
			else if (activityStance == AI.ActivityStances.Fast) speed *= 1.5f;

			CriticalEffectSlowActivity currCriticalSlowActivity = Activities.GetPerformingActivity<CriticalEffectSlowActivity>();
			if (currCriticalSlowActivity != null) speed *= currCriticalSlowActivity.Magnitude;

			if (dynamicSpeedModifier != null)
				speed *= dynamicSpeedModifier();

			return speed;
		}
	}

	public string FirstName
	{
		get
		{
			if (GameModel != null) return GetGameModel<AgentGameModel>().FirstName;
			return "<null>";
		}
	}

	public string Surname
	{
		get
		{
			if (GameModel != null) return GetGameModel<AgentGameModel>().SecondName;
			return "<null>";
		}
	}

	public string SuitType
	{
		get
		{
			if (GameModel != null)
			{
				ArtifactGameModel suit = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
				if (suit == null) return "Empty";
				else return suit.name;
			}
			return "<null>";
		}
	}

	public string Age
	{
		get
		{
			if (GameModel != null) return GetGameModel<AgentGameModel>().age.ToString();
			return "<null>";
		}
	}

	public string Gender
	{
		get
		{
			if (GameModel != null) return GetGameModel<AgentGameModel>().gender.ToString();
			return "<null>";
		}
	}

	public string VAWG
	{
		get
		{
			if (GameModel != null) return GetGameModel<AgentGameModel>().GetVAWGAll().Values.JoinAsString(" /");
			return "<null>";
		}
	}

	public string PrimaryItemName
	{
		get
		{
			if (GameModel != null)
			{
				ArtifactGameModel item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
				if (item == null) return "Empty";
				else return item.name;
			}
			return "<null>";
		}
	}

	public string PassiveItemName
	{
		get
		{
			if (GameModel != null)
			{
				ArtifactGameModel item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
				if (item == null) return "Empty";
				else return item.name;
			}
			return "<null>";
		}
	}

	public string SideArmItemName
	{
		get
		{
			if (GameModel != null)
			{
				ArtifactGameModel item = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
				if (item == null) return "Empty";
				else return item.name;
			}
			return "<null>";
		}
	}

	string fullName;
	public string FullName
	{
		get
		{
			if (GameModel != null)
			{
				if (fullName == null) fullName = GetGameModel<AgentGameModel>().FullName;
				return fullName;
			}
			return "<null>";
		}
	}
	#endregion

	#endregion

	#region Combat and Attacking

	Dictionary<ArtifactGameModel, Attack> weapons = new Dictionary<ArtifactGameModel, Attack>();
	ArtifactGameModel lastWeaponModel;
	/// <summary>
	/// Gets a value indicating whether the attack instance being used by the agent has changed since the last
	/// request for it.
	/// </summary>
	protected bool AttackHasChanged
	{
		get;
		set;
	}

	float[] weaponDelays = new float[8];

	public ArtifactGameModel GetWeaponForAttack(Attack attack)
	{
		return weapons.Where(x => x.Value == attack).FirstOrDefault().Key;
	}

	public static Attack CreateAttackFromArtifact(ArtifactGameModel model)
	{
		ArtifactGameModel currentWeaponModel = model;
		if (currentWeaponModel == null) return null;

		Attack attack;
		Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods = currentWeaponModel.GetOffensiveDamageMethodBonuses();
		ArtifactTemplateManager.DamageMethods primaryMethod = damageMethods.First().Key;
		Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects = currentWeaponModel.GetOffensiveDamageEffectBonuses();

		float projectileSpeed = 1f;
		float penetration = damageMethods.Sum(x => x.Value);
		bool melee = false;

		int projectiles = 1;

		Dictionary<ArtifactTemplateManager.DamageMethods, int> scatter = currentWeaponModel.GetScatter();
		if (scatter.Count > 0) projectiles = scatter.First().Value;

		Func<float> accuracyProvider = () => 1.0f;
		Func<float> maximumRangeProvider = () => 1.5f + currentWeaponModel.GetRange(true) * 0.1f;
		Func<float> windupProvider = () => 0.0f;

		// all weapon types should delay by 2 seconds or more, so base delay on half second:
		float delayModifier = 1;
		if (primaryMethod == ArtifactTemplateManager.DamageMethods.BEAM)
		{
			BeamAttack beamAttack = new BeamAttack();
			beamAttack.BeamLifetime = 0.075f;
			projectileSpeed = 2048f; 
			attack = beamAttack;
		}
		else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
		{
			attack = new BallisticAttack();
			projectileSpeed = 4.25f;
		}
		else if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
		{
			attack = new MeleeAttack();
			projectileSpeed = 2048f;
			melee = true;
		}
		else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
		{
			attack = new BlastAttack();
			projectileSpeed = 0.5f;
			delayModifier = 10;
		}
		else throw new Exception("Attack method not supported:" + primaryMethod.ToString());

		Func<float> delayProvider = () => 1.0f * projectiles * delayModifier;
		attack.SetAttackName(currentWeaponModel.name);
		attack.SetAttackParameters(accuracyProvider, maximumRangeProvider, projectileSpeed, delayProvider, windupProvider, 
								   penetration, melee, projectiles);
		foreach (var kvp in damageEffects)
		{
			attack.AddDamageProfile(kvp.Key, kvp.Value); ;
		}

		return attack;
	}

	public bool HasBlastWeapon()
	{
		ArtifactGameModel currentWeaponModel = GetEquippedWeapon();
		if(currentWeaponModel != null)
		{
			Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods = currentWeaponModel.GetOffensiveDamageMethodBonuses();
			if(damageMethods != null && damageMethods.Count > 0)
            {
				return damageMethods.First().Key == ArtifactTemplateManager.DamageMethods.BLAST;
            }
        }
		return false;
	}
	/// <summary>
	/// Creates the attack for agent, which is composited from all the models present in the game state.
	/// </summary>
	/// <returns>An Attack instance that represents the agent's attack.</returns>
	public Attack CreateAttackForAgent(bool sidearm = false, bool meleeOnly = false)
	{
		ArtifactGameModel currentWeaponModel;
		if (meleeOnly) currentWeaponModel = GetBestMeleeWeapon();
		else if (sidearm) currentWeaponModel = GetEquippedSidearm();
		else currentWeaponModel = GetEquippedWeapon();

		if (currentWeaponModel == null) return null;
		Attack attack;

		if (!weapons.TryGetValue(currentWeaponModel, out attack))
		{
			Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods = meleeOnly ? GetDamagePenetrationsForMeleeAttack() : GetDamagePenetrationsForAttack(sidearm);
			ArtifactTemplateManager.DamageMethods primaryMethod = damageMethods.First().Key;
			Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects = meleeOnly ? GetDamageEffectsForMeleeAttack(): GetDamageEffectsForAttack(sidearm);
			

			float projectileSpeed = 1f;
			float penetration = damageMethods.Sum(x => x.Value);
			bool melee = false;

			int projectiles = 1;

			Dictionary<ArtifactTemplateManager.DamageMethods, int> scatter = currentWeaponModel.GetScatter();
			if (scatter.Count > 0) projectiles = scatter.First().Value;

			int baseDelay = 0;
			Dictionary<ArtifactTemplateManager.DamageMethods, int> ratesOfFire = GetRatesOfFireForAttackingWeapon(sidearm, meleeOnly);
			if (!ratesOfFire.TryGetValue(primaryMethod, out baseDelay))
			{
				baseDelay = 1; // Melee only?
				if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST) baseDelay = 50;
			}

			Func<float> accuracyProvider = () => GetAccuracyForAttack() / 100f;
			Func<float> delayProvider = () =>
			{
				// all weapon types should delay by 2 seconds or more, so base delay on half second:
				float delay = baseDelay * 0.25f * projectiles;

				// deadnauts only - stability adjusts base magazine delay for deadnauts:
				if (this is DeadnautAgentGameEntity)
				{
					delay *= Mathf.Lerp(1.25f, 0.75f, GetStability());
				}

				if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
					delay = Mathf.Max(6.5f, delay); // avoid super spam

				if (!MonoBehaviourBase.IsNullOrDestroyed(this) && Activities != null)
				{
					CriticalEffectSlowActivity currCriticalSlowActivity = Activities.GetPerformingActivity<CriticalEffectSlowActivity>();
					if (currCriticalSlowActivity != null) delay *= Mathf.Lerp(1.0f, 2.0f, currCriticalSlowActivity.Magnitude);
				}

				return delay;
			};

			Func<float> maximumRangeProvider = () => GetVisualRange() + 0.25f;
			Func<float> windupProvider = () =>
			{
				ArtifactTemplateManager.EquipTypes weaponEquipSlot = currentWeaponModel.EquippableTypes.First();
				float tmp = weaponDelays[(int)weaponEquipSlot];
				if (tmp == 0) weaponDelays[(int)weaponEquipSlot] = delayProvider();
				return tmp;
			};

			if (primaryMethod == ArtifactTemplateManager.DamageMethods.BEAM)
			{
				BeamAttack beamAttack = new BeamAttack();
				beamAttack.BeamLifetime = 0.075f;
				projectileSpeed = 2048f;
				attack = beamAttack;
			}
			else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
			{
				attack = new BallisticAttack();
				projectileSpeed = 4.25f;
			}
			else if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
			{
				attack = new MeleeAttack();
				projectileSpeed = 2048f;
				melee = true;
			}
			else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
			{
				attack = new BlastAttack();
				if (this is EnemyAgentGameEntity && this.GetGameModel<AgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.HORROR)
				{
					(attack as BlastAttack).IsHorrorBlastAttack = true;
					attack.SetAttackPenetrationAndDamage(damagePenetrations, this.damageEffects);
					baseDelay = 40;
				}
				projectileSpeed = 0.5f;
			}
			else throw new Exception("Attack method not supported:" + primaryMethod.ToString());

			attack.SetAttackName(currentWeaponModel.name);
			attack.SetAttackParameters(accuracyProvider, maximumRangeProvider, projectileSpeed, delayProvider, windupProvider, 
									   penetration, melee, projectiles);

			if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
				attack.SetAttackPenetrationAndDamage(damageMethods, damageEffects);

			foreach (var kvp in damageEffects)
			{
				attack.AddDamageProfile(kvp.Key, kvp.Value);
			}

			weapons.Add(currentWeaponModel, attack);
		}
		
		// So Agents can recompute their attack range if the attack model changes:
		if (lastWeaponModel != null && lastWeaponModel != currentWeaponModel)
			AttackHasChanged = true;

		lastWeaponModel = currentWeaponModel;
		return attack;
	}

	/// <summary>
	/// Kills the agent immediately.
	/// </summary>
	public void Kill()
	{
		currentHealth = 0;
		OnAgentDeath();
	}

	/// <summary>
	/// Gets an agent's visual range. manipulated by situational modifiers.
	/// </summary>
	/// <returns>A value that represents the agent's ability to see.</returns>
	public float GetVisualRange()
	{
		float orientation = Mathf.Min(1.0f, GetActionBonus(ActionManager.ACTIONS.DETECT) / 100f);
		float lightEffect = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(OccupiedPartition)[PlacesTemplateManager.PowerFactors.LIGHTS];
		float visualRange = Mathf.Lerp(1.25f, 3f, orientation * (lightEffect / 100f));
		return visualRange;
	}

	/// <summary>
	/// Creates the defence for agent.
	/// </summary>
	/// <returns>A Defence instance that represents the agent's defence.</returns>
	protected Defence CreateDefenceForAgent()
	{
		DefaultDefence defence = new DefaultDefence();
		float break_strain = GetPenetrationResistances().Sum(x => x.Value);
		defence.SetDefenceParameters(break_strain, GetDodgeForDefense());

		Dictionary<ArtifactTemplateManager.DamageEffects, int> resistances = GetDamageResistances();
		foreach (var kvp in resistances)
			defence.AddResistanceProfile(kvp.Key, kvp.Value);

		return defence;
	}

	/// <summary>
	/// Performs a hit test on this agent which accounts for artifacts with areas of effect.
	/// </summary>
	/// <param name="projectile">The projectile causing the intersection.</param>
	/// <returns>True if the agent is intersected by the projectile, otherwise false.</returns>
	protected bool DoHitCheckOnAgent(Projectile projectile)
	{
		SphereCollider collider = GetComponent<SphereCollider>();
		if (collider == null) return false;
		if (projectile.SourceAttack.IsMelee && projectile.IntendedTarget != this) return false;
		if (this is DeadnautAgentGameEntity && projectile.Attacker is DeadnautAgentGameEntity && projectile.Attacker.IsValidAttacker)
		{
			DeadnautAgentGameEntity dnAttacker = projectile.Attacker as DeadnautAgentGameEntity;
			if (!dnAttacker.Activities.IsPerformingActivity<CriticalEffectConfusionActivity>()) return false;
		}

		if (agentHitBounds < 0)
		{
			agentHitBounds = collider.radius;
		}

		Defence defence = (this as ICombatTarget).GetDefence();
		float radius = agentHitBounds * 0.5f;
		float effectiveRadius = Mathf.Max(radius, agentHitBounds - (defence.Dodge * 0.05f));
		Vector3 projectilePosition = projectile.Position + projectile.Direction * projectile.CollisionPositionOffset;
		if (Vector3.Distance(transform.position, projectilePosition) <= effectiveRadius) return true;

		float dodgeDist = Vector3.Distance(projectile.PreviousPosition, projectilePosition);
		if (dodgeDist > 0 && projectile.ReverseDirection != Vector3.zero)
		{
			collider.radius = effectiveRadius;
			Ray r = new Ray(projectilePosition, projectile.ReverseDirection);
			bool result = collider.Raycast(r, out RaycastHit hit, dodgeDist);
			return result;
		}

		return false;
	}

	/// <summary>
	/// Applies a set of critical effects to the agent without an attack or projectile, for debugging.
	/// </summary>
	/// <param name="effects">Effects.</param>
	public void ApplyDebugCrit(params ArtifactTemplateManager.DamageCriticals[] effects)
	{
		DoAgentApplyAttackEffects(null, effects, null);
	}

	/// <summary>
	/// Applies a set of critical effects to the agent.
	/// Note this method is logically weird because the actual triggering of the critical effect predicates the actual attack,
	/// however it's usually easier to think about doing it this way round.
	/// </summary>
	/// <param name="attack">Attack.</param>
	/// <param name="effects">Effects.</param>
	/// <param name="projectile">Projectile.</param>
	protected void DoAgentApplyAttackEffects(Attack attack, IList<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
	{
		if (projectile != null && Activities != null)
		{
			ScanForGameEntitiesActivity seeActivity = Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
			AgentGameEntity attacker = projectile.Attacker as AgentGameEntity;
			if (seeActivity != null && attacker != null)
				seeActivity.MakeAwareOfEntityImmediately(attacker);
		}

		if (projectile != null && projectile.Attacker is SentinelGameEntity) effects.Remove(ArtifactTemplateManager.DamageCriticals.PENETRATION);

		if (effects.Count > 0)
		{
			for (int i = 0; i < effects.Count; i++)
			{
				ArtifactTemplateManager.DamageCriticals effect = effects[i];
				float duration = -1f;
				switch (effect)
				{
					case ArtifactTemplateManager.DamageCriticals.CHAIN:
						{
							IEnumerable<AgentGameEntity> otherAgents = EntityManager.GetEntitiesOfType<AgentGameEntity>();
							List<ArtifactTemplateManager.DamageCriticals> otherEffects = effects.Where(x => x != ArtifactTemplateManager.DamageCriticals.CHAIN).ToList();
							float chainDistance = LocationGameEntity.GetWorldGridIncrement() * 2;
							foreach (AgentGameEntity otherAgent in otherAgents)
							{
								if (Vector3.Distance(transform.position, otherAgent.transform.position) > chainDistance) continue;
								if (otherAgent is EnemyAgentGameEntity && projectile != null && !MonoBehaviourBase.IsNullOrDestroyed(projectile.Attacker)
								&& projectile.Attacker is EnemyAgentGameEntity) continue;

								if (otherAgent is DeadnautAgentGameEntity ||
									otherAgent is EnemyAgentGameEntity)
								{
									otherAgent.DoAgentApplyAttackEffects(attack, otherEffects, projectile);
								}
							}
						}
						break;
					case ArtifactTemplateManager.DamageCriticals.CONFUSION:
						if (Activities.IsPerformingActivity<DragTargetActivity>()) break; // can't kill a body you're moving
						CriticalEffectConfusionActivity confusionActivity = Activities.GetPerformingActivity<CriticalEffectConfusionActivity>();
						if (confusionActivity == null) Activities.RemoveAllActivitiesOfType<AttackActivity>();
						Func<ICombatTarget, bool> targetCondition = (x => true);
						if (this is DeadnautAgentGameEntity) targetCondition = (x => x is DeadnautAgentGameEntity);
						else if (this is EnemyAgentGameEntity) targetCondition = (x => x is EnemyAgentGameEntity);
						confusionActivity = new CriticalEffectConfusionActivity(5, targetCondition);
						duration = confusionActivity.Duration;
						Activities.Add(confusionActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
					break;

					case ArtifactTemplateManager.DamageCriticals.DISSOLVE:
						CriticalEffectDissolveActivity dissolveActivity = new CriticalEffectDissolveActivity(4, 2.5f);
						duration = dissolveActivity.Duration;
						Activities.Add(dissolveActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						break;

					case ArtifactTemplateManager.DamageCriticals.FLAMING:
						if (attack == null || projectile == null)
						{
							Debug.LogWarning("FLAMING requires attack and projectile, simulating effect instead!");
							CriticalEffectFlamingActivity flamingActivity = new CriticalEffectFlamingActivity(5f, 10f, 0.5f);
							duration = flamingActivity.Duration;
							Activities.Add(flamingActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						} 
						else
						{
							Attack.DamageProfile profile;
							int resultData;
							if(attack.GetDamageProfiles().TryGetValue(typeof(HeatDamageType), out profile) && GetDamageResistances().TryGetValue(ArtifactTemplateManager.DamageEffects.HEAT,out resultData))
                            {
								float magnitude = Mathf.Max(1, (profile.BaseDamage - resultData)*0.25f);
								CriticalEffectFlamingActivity flamingActivity = new CriticalEffectFlamingActivity(5f, magnitude, 0.5f);
								duration = flamingActivity.Duration;
								Activities.Add(flamingActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
							}
							
						}
						break;

					case ArtifactTemplateManager.DamageCriticals.KNOCKBACK:
						if (Activities.IsPerformingActivity<DragTargetActivity>()) break; // can't kill a body you're moving
						Vector3 direction = Vector3.zero;
						if(projectile == null)
                        {
#if UNITY_EDITOR
							Debug.LogWarning(gameObject.name + " attempt to knockback with no projectile source position, on effect " + effect.ToString());
#endif
						}
                        else
                        {
							direction = projectile.Direction;
						}
						KnockbackEffectActivity knockbackActivity = new KnockbackEffectActivity(direction);
						Activities.Add(knockbackActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
						PreventMovementActivity preventAgentMovement = new PreventMovementActivity(0.25f);
						duration = 0.25f;
						Activities.Add(preventAgentMovement, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						break;

					case ArtifactTemplateManager.DamageCriticals.PANIC:
						if (Activities.IsPerformingActivity<DragTargetActivity>()) break; // can't kill a body you're moving
						Vector3 origin = Vector3.zero;
						if(projectile == null)
						{
#if UNITY_EDITOR
							Debug.LogWarning(gameObject.name + " attempt to panic with no projectile source position, on effect " + effect.ToString());
#endif
                        }
                        else
						{
							origin = projectile.Origin;
						}
						IOrderedEnumerable<Vector3> currentCellsOrdered = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(OccupiedPartition)
										.Select(x => LocationGameEntity.CurrentLocation.ModelToWorldPosition(x))
										.OrderByDescending(x => Vector3.Distance(origin, x));
						if (currentCellsOrdered.Count() > 0)
						{
							CriticalEffectFleeActivity fleeActivity = new CriticalEffectFleeActivity(currentCellsOrdered.First(), 5);
							duration = fleeActivity.Duration;
							Activities.Add(fleeActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						}
						break;
						
					case ArtifactTemplateManager.DamageCriticals.PENETRATION:
						if (attack == null || projectile == null)
						{
							Debug.LogWarning("Penetration effect requires attack and projectile arguments. Effect not applied.");
						}
						else
						{
							Vector3 penetrationTargetPosition = transform.position + projectile.Direction * 1f;
							PooledList<Point> penetrationTraversedCells = new PooledList<Point>();
							LocationGameEntity.CurrentLocation.Raycast(penetrationTraversedCells, LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position), LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position + projectile.Direction * 1024), false);
							if (penetrationTraversedCells.Count > 0)
							{
								penetrationTargetPosition = LocationGameEntity.CurrentLocation.ModelToWorldPosition(penetrationTraversedCells.Last());
								float distanceToModelPositionLine = Vector3.Distance(transform.position, penetrationTargetPosition);
								penetrationTargetPosition = transform.position + projectile.Direction * (distanceToModelPositionLine + LocationGameEntity.GetWorldGridIncrement() * 0.5f);
							}
							penetrationTraversedCells.Dispose();

							ICombatTarget penetrationTarget = this as ICombatTarget;
							if (attack is BeamAttack)
							{
								// For beam attacks, find a target using a raycast.
								int mask = 1 << LayerMask.NameToLayer("Agents");
								Ray ray = new Ray(transform.position, projectile.Direction);
								RaycastHit[] hits = Physics.RaycastAll(ray, 32f, mask).OrderByDescending(x => x.distance).ToArray();
								for (int j = hits.Length - 1; j >= 0; j--)
								{
									RaycastHit hit = hits[j];
									GameObject go = hit.collider.gameObject;
									ICombatTarget combatTarget = go.GetComponent<GameEntity>() as ICombatTarget;
									if(combatTarget == null)
                                    {
										// If we hit something non-combatty on an agent layer, eg the floor above,
										// stop and use our reset target/target position
										break;
                                    }
									else if (combatTarget != this && combatTarget != projectile.Attacker)
									{
										penetrationTarget = combatTarget;
										penetrationTargetPosition = hit.point;
										break;
									}

								}
							}

							Projectile penetratedShot = new Projectile(attack, projectile.Attacker, penetrationTarget,
																transform.position, penetrationTargetPosition);
							if (penetrationTarget == this) penetratedShot.UseFixedTarget = true;

							Projectile.RegisterProjectile(penetratedShot);
						}
						break;

					case ArtifactTemplateManager.DamageCriticals.SLOW:
						CriticalEffectSlowActivity slowActivity = new CriticalEffectSlowActivity(2f, 0.5f);
						duration = slowActivity.Duration;
						Activities.Add(slowActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						break;

					case ArtifactTemplateManager.DamageCriticals.STUN:
						if (Activities.IsPerformingActivity<DragTargetActivity>()) break; // can't kill a body you're moving

						CriticalEffectStunActivity stunActivity = new CriticalEffectStunActivity(4f);
						duration = stunActivity.Duration;
						Activities.Add(stunActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
						break;
				}

				if (duration > 0)
				{
					if (this is DeadnautAgentGameEntity)
					{
						GameEntity sourceEntity = projectile == null ? null : projectile.Attacker as GameEntity;
						DeadnautAgentGameEntity thisDeadnaut = this as DeadnautAgentGameEntity;
						thisDeadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.CRIT_ON_DN, effect, sourceEntity, duration);
					}
					else if(this is EnemyAgentGameEntity)
					{
						DeadnautAgentGameEntity otherDeadnaut = projectile == null ? null : projectile.Attacker as DeadnautAgentGameEntity;
						if(otherDeadnaut != null)
							otherDeadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.CRIT_FROM_DN_ON_THREAT, effect, this, duration);
					}
				}
			}
		}
	}

	/// <summary>
	/// Plays a sound effect on the given game entity (should be of base type agent, but we leave it generic).
	/// </summary>
	/// <param name="source">Entity.</param>
	public static void PlaySoundEffectForAttack(GameEntity source, Attack attack)
	{
		SoundEmitter emitter = source.GetComponent<SoundEmitter>();
		if (emitter == null) return;

		SoundEmitter.LowPassSoundEffectModifier lowPassModifier = emitter.GetSoundEffectModifier<SoundEmitter.LowPassSoundEffectModifier>();
		lowPassModifier.CutOff = 400;
		lowPassModifier.Resonance = 1f;
		
		SoundEmitter.PitchSoundEffectModifier pitchModifier = emitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
		pitchModifier.Pitch = 1;

		if (attack is BallisticAttack)
		{
			if (attack.ProjectileCount > 1 && emitter.CanPlaySound("FireBallisticsScatterGun"))
			{ 
				pitchModifier.Pitch = UnityEngine.Random.Range(0.8f, 1.2f);
				emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireBallisticsScatterGun", 0, 1);
			}
			else if (emitter.CanPlaySound("FireBallisticsGun"))
			{
				emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("FireBallisticsGun", 0, 1, false);
			}
		}
		else if (attack is BeamAttack)
		{
			if (emitter.CanPlaySound("FireBeamGun"))
			{
				emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("FireBeamGun", 0, 1, false);
			}
		}
		else if (attack is MeleeAttack)
		{
			if (emitter.CanPlaySound("FireMelee"))
			{
				lowPassModifier.CutOff = 700;
				lowPassModifier.Resonance = 1f;

				pitchModifier.Pitch = UnityEngine.Random.Range(0.8f, 1.2f);
				emitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireMelee", 0, 0.7f);
			}
		}
	}

	/// <summary>
	/// Returns a value indicating whether the agent can see an entity.
	/// </summary>
	/// <param name="entity">Entity.</param>
	protected bool CanAgentSeeEntity(GameEntity entity)
	{
		if (entity == null) return false;
		return CanSeeGameEntity(entity);
	}

	/// <summary>
	/// Performs a full range check.
	/// 
	/// Returns true if the distance between the agent and target is nan (because there is no attack) 
	/// or the distance is less than the attacker's maximum range.
	/// 
	/// Returns false if the agent can't find a target.
	/// </summary>
	/// <param name="target">Target.</param>
	protected bool DoAgentAttackRangeCheck(ICombatTarget target, out float distance)
	{
		ICombatAttacker agentAttacker = this as ICombatAttacker;
		Vector3 attackerPos = agentAttacker.Position;
		Vector3 targetPos = target.Position;
		distance = Vector3.Distance(attackerPos, targetPos);

		Attack attack;
		// Treat distances under 1.5 grids apart as melee for AI purposes:
		if(distance <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
        {
			attack = agentAttacker.GetCloseCombatAttack();
        } else
		{
			attack = agentAttacker.GetAttack();
		}
		if (attack == null)
		{
			distance = float.NaN;
			return true;
		}

		if (attack.IsMelee)
		{
			return distance <= (LocationGameEntity.GetWorldGridIncrement() + 0.01f);
		}
		else
		{
			return distance <= attack.BaseRange;
		}
	}

	float agentHitBounds = -1;

	/// <summary>
	/// Performs a full line of sight check.
	/// 
	/// Returns false if the agent can't see its target, or still uses a sight-bound weapon (and doesn't have ballistic immunity).
	/// Returns false if the agent would hit an ally with a ballistic shot.
	/// Returns true otherwise.
	/// </summary>
	/// <param name="target">Target.</param>
	CloseOnEnemyActivity cachedCloseActivity;
	AttackActivity cachedAttackActivity;
	protected bool AreFriendliesInWayOfTarget<T>(ICombatTarget target) where T : GameEntity
	{
		// agents can't hit allies in the way under confusion:
		CriticalEffectConfusionActivity confusionActivity = Activities.GetPerformingActivity<CriticalEffectConfusionActivity>();
		if (confusionActivity != null) return true;

		ICombatAttacker agentAttacker = this as ICombatAttacker;
		Attack attack = agentAttacker.GetAttack();
		if (attack.IsMelee) return true; // can melee targets in audience

		int mask = 1 << LayerMask.NameToLayer("Agents");
		Vector3 attackerPos = agentAttacker.Position;
		Vector3 targetPos = target.Position;
		Vector3 pointToTarget = (targetPos - attackerPos).normalized;
		float range = attack.BaseRange;

		Ray ray = new Ray(attackerPos, pointToTarget);
		RaycastHit[] hits = Physics.RaycastAll(ray, range, mask).OrderByDescending(x => x.distance).ToArray();
		for (int i = hits.Length - 1; i >= 0; i--)
		{
			RaycastHit hit = hits[i];
			GameObject go = hit.collider.gameObject;
			T component = go.GetComponent<T>();
			if (component == null) break; // so we fail if the weapon can't darn well see the target.
			if (component != null && component != this) return false;
		}

		return true;
	}

	/// <summary>
	/// Gives the attack reaction index for this agent, useful for debugging.
	/// </summary>
	public int GetAttackReactionAsInteger()
	{
		ICombatAttacker agentAttacker = this as ICombatAttacker;
		int value = -1;
		switch (agentAttacker.CurrentAttackReactionRule)
		{
			case Combat.AttackerReactionRules.Ignore:
				value = 0;
				break;
			case Combat.AttackerReactionRules.ReturnFire:
				value = 1;
				break;
			case Combat.AttackerReactionRules.ShootFirst:
				value = 2;
				break;
		}

		return value;
	}


	public int GetActivityStanceAsInteger()
	{
		int value = -1;
		switch (activityStance)
		{
			case AI.ActivityStances.Cautious:
				value = 0;
				break;
			case AI.ActivityStances.Normal:
				value = 1;
				break;
			case AI.ActivityStances.Fast:
				value = 2;
				break;
		}

		return value;

	}

	public void SetActivityStance(int stance)
	{
		switch(stance)
		{
			case 0:
				activityStance = AI.ActivityStances.Cautious;
				break;
			case 1:
				activityStance = AI.ActivityStances.Normal;
				break;
			case 2:
				activityStance = AI.ActivityStances.Fast;
				break;
		}
	}

	/// <summary>
	/// Gets the combat target from an close on enemy and attack activity.
	/// </summary>
	protected bool GetCurrentCombatTarget(out ICombatTarget target)
	{
		target = null;
		if (Activities == null) return false;

		if (cachedCloseActivity == null || cachedCloseActivity.HasFinished)
			cachedCloseActivity = Activities.GetPerformingActivity<CloseOnEnemyActivity>();

		if (cachedCloseActivity != null && cachedCloseActivity.Target != null)
		{
			target = cachedCloseActivity.Target;
			return true;
		}

		if (cachedAttackActivity == null || cachedAttackActivity.HasFinished)
			cachedAttackActivity = Activities.GetPerformingActivity<AttackActivity>();

		if (cachedAttackActivity != null && cachedAttackActivity.Target != null)
		{
			target = cachedAttackActivity.Target;
			return true;
		}

		return false;
	}
	#endregion
}
