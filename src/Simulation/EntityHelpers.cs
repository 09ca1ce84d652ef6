/*
 * Reads and updates per-entity combat state and gathers entities from the game state. An entity
 * counts as alive while CurrentHealth is above zero, and the damage and healing setters keep
 * health within 0..MaxHealth. The team collection helpers start from state.ActiveEntityState, an
 * array of per-team arrays indexed by Team, while the level helpers read state.EnemyRooms instead.
 * The alive and dead variants filter their list in place from the end. GetStat feeds
 * CombatHelpers.GetModifiedStat, and the glance and crit helpers feed
 * CombatHelpers.CalculateHitEfficiency as flat percentage points.
 */
using System.Collections.Generic;
using System.Linq;

namespace Simulation
{
	public class EntityHelpers
	{
		public static bool IsAlive(EntityState entityState)
		{
			return entityState.CurrentHealth > 0;
		}
		
		public static bool CanEntityPerformAction(EntityState entityState)
		{
			// Default no skill usage if entity is unavailable
			if (!IsAlive(entityState))
			{
				return false;
			}

			// The only  negative buff that will cancel an action is Stun
			if (BuffHelpers.HasBuff(entityState, Buff.Stun))
			{
				return false;
			}

			return true;
		}

		public static int GetStat(EntityState entityState, Stat stat)
		{
			// Treat stats from Stat.Count upward as missing:
			// they return 0
			if (stat >= Stat.Count)
			{
				return 0;
			}

			// Stats is indexed by the Stat enum value, so its entries must follow the enum order
			// below Count.
			return entityState.Stats[(int)stat];
		}

		public static int GetGlancingChanceBonus(EntityState entityState)
		{
			int bonus = 0;

			bool hasGlanceIncrease = BuffHelpers.HasBuff(entityState, Buff.GlancingIncrease);
			if (hasGlanceIncrease)
			{
				bonus += Constants.GlancingDebuffGlancingBonus;
			}

			return bonus;
		}

		public static int GetCriticalChanceBonus(EntityState entityState)
		{
			int bonus = 0;

			// If the attacker has critical chance buff, give it additional 50% crit chance
			bool attackerHasCriticalIncrease = BuffHelpers.HasBuff(entityState, Buff.CritRateIncrease);
			if (attackerHasCriticalIncrease)
			{
				bonus += Constants.CriticalIncreaseCriticalChanceBonus;
			}

			return bonus;
		}

		/// <summary>
		/// The result is subtracted from the attacker's crit chance in CalculateHitEfficiency, so
		/// it lowers that chance point for point.
		/// </summary>
		public static int GetCriticalChanceResistance(EntityState entityState)
		{
			int resistance = 0;

			// If a target is in defensive skills, give 50% chance resistance to avoid criticals
			bool targetHasCriticalBlock = BuffHelpers.HasBuff(entityState, Buff.CritRateProtection);
			if (targetHasCriticalBlock)
			{
				resistance += Constants.CriticalProtectionCriticalChanceDecrease;
			}

			return resistance;
		}

		public static void TakeDamage(EntityState entityState, int amount)
		{
			// Health is floored at 0, so overkill is discarded and IsAlive turns false at exactly
			// 0.
			entityState.CurrentHealth = System.Math.Max(entityState.CurrentHealth - amount, 0);
		}

		public static void TakeHealing(EntityState entityState, int amount)
		{
			// Healing beyond MaxHealth is discarded.
			entityState.CurrentHealth = System.Math.Min(entityState.CurrentHealth + amount, entityState.MaxHealth);
		}

		public static void HealProcentOfMaxHP(EntityState entityState, int procent)
		{
			// Integer division truncates: MaxHealth 250 at 15 percent gives 3750 / 100 = 37, which
			// TakeHealing then caps at MaxHealth.
			int health = entityState.MaxHealth * procent / 100;
			TakeHealing(entityState, health);
		}
		
		public static EntityState GetEntityState(GameState state, string id)
		{
			EntityState result = null;

			// Null entries are skipped, and null is returned when no id matches. The break leaves
			// only the inner loop, so later teams are still scanned, and a match there replaces an
			// earlier one.
			for (int team = 0; team < state.ActiveEntityState.Length; team++)
			{
				for (int y = 0; y < state.ActiveEntityState[team].Length; y++)
				{
					EntityState entityState = state.ActiveEntityState[team][y];
					if (entityState != null && entityState.Id.Equals(id))
					{
						result = entityState;
						break;
					}
				}
			}

			return result;
		}

		public static List<EntityState> GetAllEntities(GameState state)
		{
			List<EntityState> entities = new List<EntityState>();

			// Every slot of every team array is added, null entries included, and the team arrays
			// themselves are not null-checked.
			foreach (var team in state.ActiveEntityState)
			{
				foreach (var entityState in team)
				{
					entities.Add(entityState);
				}
			}

			return entities;
		}

		public static List<EntityState> GetAllEntitiesOfTeam(GameState state, Team team)
		{
			List<EntityState> entities = new List<EntityState>();

			// Team.Both takes every team below Count. Null team arrays are skipped, but null
			// entries inside them are kept.
			for (int i = 0; i < (int)Team.Count; i++)
			{
				if (team == Team.Both || i == (int)team)
				{
					if (state.ActiveEntityState[i] != null)
					{
						entities.AddRange(state.ActiveEntityState[i]);
					}
				}
			}

			return entities;
		}

		public static TeamState GetTeamState(GameState state, EntityState entityState)
		{
			Team entityTeam = entityState.Team;
			// Values at or above None give null. Lower values index state.TeamState directly.
			if (entityTeam >= Team.None)
			{
				return null;
			}

			return state.TeamState[(int)entityTeam];
		}

		public static List<EntityState> GetAllOpposingEntities(GameState state, EntityState entityState)
		{
			// The list can hold null entries, because GetAllEntitiesOfTeam keeps them. The alive
			// variant below removes them.
			Team opposingTeam = TeamHelpers.GetOpposingTeam(entityState.Team);
			return GetAllEntitiesOfTeam(state, opposingTeam);
		}

		public static List<EntityState> GetAllAliveOpposingEntities(GameState state, EntityState entityState)
		{
			return GetAllAliveEntitiesOfTeam(state, TeamHelpers.GetOpposingTeam(entityState.Team));
		}
		
		public static List<EntityState> GetAllFriendlyEntities(GameState state, EntityState entityState)
		{
			return GetAllEntitiesOfTeam(state, entityState.Team);
		}

		public static List<EntityState> GetAllAliveFriendlyEntities(GameState state, EntityState entityState)
		{
			return GetAllAliveEntitiesOfTeam(state, entityState.Team);
		}

		public static List<EntityState> GetAllDeadEntitiesOfTeam(GameState state, Team team)
		{
			List<EntityState> allEntitiesOfTeam = GetAllEntitiesOfTeam(state, team);
			// Walking backwards keeps RemoveAt from shifting items not yet visited. Null entries
			// are dropped together with living ones.
			for (int i = allEntitiesOfTeam.Count - 1; i >= 0; i--)
			{
				if (allEntitiesOfTeam[i] == null || IsAlive(allEntitiesOfTeam[i]))
				{
					allEntitiesOfTeam.RemoveAt(i);
				}
			}

			return allEntitiesOfTeam;
		}

		public static List<EntityState> GetAllDeadEnemyEntitiesInLevel(GameState state)
		{
			List<EntityState> allEnemiesInLevel = GetAllEnemiesInLevel(state);

			// Entries go to IsAlive without a null check, so every room entry must be non-null.
			for (int i = allEnemiesInLevel.Count - 1; i >= 0; i--)
			{
				if (IsAlive(allEnemiesInLevel[i]))
				{
					allEnemiesInLevel.RemoveAt(i);
				}
			}

			return allEnemiesInLevel;
		}

		public static List<EntityState> GetAllEnemiesInLevel(GameState state)
		{
			List<EntityState> entities = new List<EntityState>();

			// Collects enemies from every room in the level, not only the current one.
			foreach (var room in state.EnemyRooms)
			{
				foreach (var entityState in room)
				{
					entities.Add(entityState);
				}
			}

			return entities;
		}

		public static List<EntityState> GetAllAliveEntitiesOfTeam(GameState state, Team team)
		{
			List<EntityState> allEntitiesOfTeam = GetAllEntitiesOfTeam(state, team);
			for (int i = allEntitiesOfTeam.Count - 1; i >= 0; i--)
			{
				if (allEntitiesOfTeam[i] == null || !IsAlive(allEntitiesOfTeam[i]))
				{
					allEntitiesOfTeam.RemoveAt(i);
				}
			}

			return allEntitiesOfTeam;
		}

		public static Element GetEntityStateElement(GameState state, string entityId)
		{
			// Element.None is also the result when no entity has the id.
			Element elementType = Element.None;

			EntityState entityState = EntityHelpers.GetEntityState(state, entityId);
			if (entityState != null)
			{
				elementType = entityState.Element;
			}

			return elementType;
		}

		public static int GetStatBaseValue(Stat stat, EntityData entityData)
		{
			// Lookup order is the entity's own base stats, then the shared constant stats record,
			// then 0 if neither defines the stat.
			if (entityData.BaseStats.ContainsKey(stat))
			{
				return entityData.BaseStats[stat];
			}

			ConstantBaseStatsData statsSheet = GameData.Content.GetOneRecord<ConstantBaseStatsData>();
			if (statsSheet.Stats.ContainsKey(stat))
			{
				return statsSheet.Stats[stat];
			}

			return 0;
		}
	}
}
