using System;
using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
	/// <summary>
	/// One attacker's fight against one target, from Engage until the target can no longer be
	/// attacked. While it runs the target counts the attacker among its attackers.
	/// </summary>
	public abstract class Encounter
	{
		public enum EncounterActions
		{
			None,
			DidRangedAttack,
			DidMeleeAttack
		}

		/// <summary>
		/// Ongoing while the encounter runs; any other state ends it.
		/// </summary>
		public enum EncounterResolutionStates
		{
			Ongoing,
			OutOfAttackRange,
			LostLineOfSight,
			TargetInvalid,
			AttackerInvalid,
			NoAttackAvailable
		}

		protected ICombatAttacker attacker;
		protected ICombatTarget target;

		private bool isEncounterRunning;
		private EncounterResolutionStates resolutionState = EncounterResolutionStates.Ongoing;

		protected Encounter() { }

		public bool IsEncounterRunning
		{
			get { return isEncounterRunning; }
		}

		public void SetCombatants(ICombatAttacker attacker, ICombatTarget target)
		{
			this.attacker = attacker;
			this.target = target;
		}

		/// <summary>
		/// Starts the encounter; without both combatants it does not start.
		/// </summary>
		public void Engage()
		{
			if (attacker == null || target == null || isEncounterRunning)
			{
				return;
			}

			target.AddAttacker(attacker);
			isEncounterRunning = true;
			resolutionState = EncounterResolutionStates.Ongoing;
			OnEngage();
		}

		/// <summary>
		/// Plays the encounter on by deltaTime seconds. The state ends the encounter when it is not
		/// Ongoing; once ended, the final state is given again with no action.
		/// </summary>
		public void Update(float deltaTime, out EncounterResolutionStates state, out EncounterActions action)
		{
			action = EncounterActions.None;
			if (!isEncounterRunning)
			{
				state = resolutionState;
				return;
			}

			resolutionState = OnUpdate(deltaTime, out action);
			state = resolutionState;

			if (resolutionState != EncounterResolutionStates.Ongoing)
			{
				isEncounterRunning = false;
				target.RemoveAttacker(attacker);
			}
		}

		protected abstract void OnEngage();

		protected abstract EncounterResolutionStates OnUpdate(float deltaTime, out EncounterActions action);

		/// <summary>
		/// Every shot fired in the mission, hit or miss, oldest first.
		/// </summary>
		public static class Log
		{
			private static List<Record> records = new List<Record>(256);
			private static ITimeProvider timeProvider;

			public static IEnumerable<Record> Records
			{
				get { return records; }
			}

			/// <summary>
			/// Sets the clock the records are timed on.
			/// </summary>
			public static void SetTimeProvider(ITimeProvider provider)
			{
				timeProvider = provider;
			}

			public static void Clear()
			{
				records.Clear();
			}

			/// <summary>
			/// Records a shot. A crew member's hits and misses count towards their accuracy, and
			/// hits go to the mission's stats.
			/// </summary>
			internal static void AddRecord(ICombatAttacker attacker, ICombatTarget target, float damage, bool hit)
			{
				float time = timeProvider != null ? timeProvider.GetTime() : TimeManager.Time;
				Record record = new Record(attacker as AgentGameEntity, target as AgentGameEntity, damage, time);
				records.Add(record);

				// The stats are kept for the crew only.
				DeadnautAgentGameEntity deadnaut = attacker as DeadnautAgentGameEntity;
				if (deadnaut == null && !(target is DeadnautAgentGameEntity))
				{
					return;
				}
				StatTracker statTracker = DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker;

				if (deadnaut != null && deadnaut.GetGameModel<AgentGameModel>() != null)
				{
					statTracker.AddToStat(deadnaut.GetGameModel<AgentGameModel>(), hit ? StatTracker.Stats.PROJECTILES_HIT : StatTracker.Stats.PROJECTILES_MISSED, 1f);
				}

				// Only hits are parsed: a miss on a target already dead would count its kill again.
				if (hit)
				{
					statTracker.ParseCombatRecord(record);
				}
			}

			/// <summary>
			/// One shot: who fired it, at whom, the damage it did and when.
			/// </summary>
			public class Record
			{
				private readonly AgentGameEntity attackerAsAgent;
				private readonly AgentGameEntity targetAsAgent;
				private readonly float damage;
				private readonly float time;

				internal Record(AgentGameEntity attacker, AgentGameEntity target, float damage, float time)
				{
					this.attackerAsAgent = attacker;
					this.targetAsAgent = target;
					this.damage = damage;
					this.time = time;
				}

				/// <summary>
				/// The attacker when it is an agent, otherwise null.
				/// </summary>
				public AgentGameEntity AttackerAsAgent
				{
					get { return attackerAsAgent; }
				}

				/// <summary>
				/// The target when it is an agent, otherwise null.
				/// </summary>
				public AgentGameEntity TargetAsAgent
				{
					get { return targetAsAgent; }
				}

				/// <summary>
				/// Zero for a miss.
				/// </summary>
				public float Damage
				{
					get { return damage; }
				}

				/// <summary>
				/// The time of the shot, since the start of the log's clock.
				/// </summary>
				public TimeSpan GetTimeSpanSinceStart()
				{
					return TimeSpan.FromSeconds(time);
				}
			}
		}
	}
}
