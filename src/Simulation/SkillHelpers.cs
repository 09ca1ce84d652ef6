using Simulation;
using System.Collections.Generic;
using UnityEngine;

namespace Simulation
{
	/// <summary>
	/// Resolves skill use for one entity: cooldown, team mana, target selection, and per-hit
	/// component effects, each of which appends consequences in order.
	/// </summary>
	public class SkillHelpers
	{
		//Public/Internal Methods
		public static void ReduceSkillCooldowns(EntityState entityState)
		{
			for (int i = 0; i < entityState.Skills.Length; i++)
			{
				if (entityState.Skills[i] != null)
				{
					// Clamped at 0, so repeated calls never push the cooldown negative.
					entityState.Skills[i].RemainingCooldown = System.Math.Max(entityState.Skills[i].RemainingCooldown - 1, 0);
				}
			}
		}

		public static bool ComponentUsesBuffType(SkillState.Component.Type type)
		{
			return type == SkillState.Component.Type.ApplyBuff;
		}

		public static bool ComponentUsesActivation(SkillState.Component.Type type)
		{
			return type == SkillState.Component.Type.ApplyBuff || 
				type == SkillState.Component.Type.Taunt || 
				type == SkillState.Component.Type.Cleanse ||
				type == SkillState.Component.Type.CleanseAll ||
                type == SkillState.Component.Type.Strip ||
                type == SkillState.Component.Type.StripAll;
		}

		public static bool ComponentUsesDuration(SkillState.Component.Type type)
		{
			return type == SkillState.Component.Type.ApplyBuff || type == SkillState.Component.Type.Taunt;
		}

		public static bool EffectTargetTypeUsesTargetTeam(SkillEffectTarget target)
		{
			return target == SkillEffectTarget.All || target == SkillEffectTarget.AllWithinArea || target == SkillEffectTarget.Random;
		}

		/// <summary>
		/// Order matters. The UseSkill consequence is emitted even if the skill then does nothing.
		/// The cooldown is set before mana is paid, so a failed payment still puts the skill on
		/// cooldown.
		/// </summary>
		public static void ExecuteSkill(GameState state, ActionSkill action, SkillState skillState, EntityState sourceEntity, List<Consequence> consequences)
		{
			//Add the command for the skill
			ConsequenceHelpers.CreateConsequence_UseSkill(consequences, sourceEntity.Id, Consequence.Context.Action, -1, -1, action.SkillId, ActionHelpers.GetActionCost(sourceEntity), action.TargetId, action.TargetX, action.TargetZ);

			//If on cooldown, return
			if(skillState.RemainingCooldown > 0)
			{
				//This should not occur based on the AI and player input code.
				return;
			}
			//Set cooldown
			skillState.RemainingCooldown = skillState.Cooldown;
            // Track last used skill ticktime
            skillState.LastTickActivated = state.TotalTickCount;

			//If less mana than needed, return
			//It IS possible for this to occur as there is the potential for delay in resolving actions (for animations and the like)
			if (skillState.ManaCost > 0 && !ConsumeCommandPoints(state, sourceEntity.Team, skillState.ManaCost, Consequence.Context.Action, -1, -1, consequences))
			{
				return;
			}

			//Walk through and execute each effect
			if (skillState.Effects != null && skillState.Effects.Length > 0)
			{
				for(int i = 0; i < skillState.Effects.Length; i++)
				{
					// Effects run in array order, so a later effect sees deaths and buffs caused
					// by earlier ones.
					ExecuteSkillEffect(state, action, skillState, skillState.Effects[i], sourceEntity, i, consequences);
				}
			}
		}

		/// <summary>
		/// Mana is held in millionths. For example, a cost of 3 needs 3,000,000 points. On failure
		/// the points are unchanged and no command bar consequence is emitted. A missing team state
		/// also counts as failure.
		/// </summary>
		private static bool ConsumeCommandPoints(GameState state, Team team, int amount, Consequence.Context context, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			bool retval = false;
			TeamState teamState = state.TeamState[(int)team];
			if (teamState != null)
			{
				//Amount used for skill cost is in actual mana
				//Not millions of points
				int pointsToConsume = amount * Constants.ManaPointPerManaSegment;
				
				if (pointsToConsume <= teamState._currentManaPoints)
				{
					teamState._currentManaPoints -= pointsToConsume;
					ConsequenceHelpers.CreateConsequence_UpdateCommandBar(consequences, context, effectIdx, hitIdx, team, teamState._currentManaPoints);
					retval = true;
				}
			}
			return retval;
		}

		/// <summary>
		/// The area is a rectangle offset from skillPosition, with inclusive edges. For example,
		/// TargetMinX -1 and TargetMaxX 1 at X 5 cover X 4 to 6.
		/// </summary>
		public static bool IsEntityWithinSkillArea(EntityState entity, SkillState skillState, Pos2d skillPosition)
		{
			if (entity == null)
			{
				return false;
			}
			if (skillState == null)
			{
				return false;
			}
			if (entity.Position.X < skillPosition.X + skillState.TargetMinX)
			{
				return false;
			}
			if (entity.Position.X > skillPosition.X + skillState.TargetMaxX)
			{
				return false;
			}
			if (entity.Position.Z < skillPosition.Z + skillState.TargetMinZ)
			{
				return false;
			}
			if (entity.Position.Z > skillPosition.Z + skillState.TargetMaxZ)
			{
				return false;
			}
			return true;
		}


		//Unit Skill Implementation -------------------------------------

		private static void ExecuteSkillEffect(GameState state, ActionSkill action, SkillState skillState, SkillState.Effect skillEffect, EntityState sourceEntity, int effectIdx, List<Consequence> consequences)
		{
			SkillEffectTeam sourceTeam = skillEffect.TargetTeam;
			Team targetTeam = TeamHelpers.GetTeamFromSkillTargetTeam(sourceEntity.Team, sourceTeam);
			
			//Walk through skill hits
			for (int j = 0; j < skillEffect.Hits; j++)
			{
				//For each hit, walk through targets and execute them against the target
				List<EntityState> targets = GetTargets(state, action.entityId, action.TargetId, action.TargetX, action.TargetZ, skillState, skillEffect, targetTeam);
				foreach(EntityState destEntity in targets)
				{
					// Target and Self lookups are not filtered by health, so a dead entity is
					// skipped here.
					if (EntityHelpers.IsAlive(destEntity))
					{
						// The hit number is passed both as hitNbr and as hitIdx.
						ExecuteSkillEffectHit(j, state, skillEffect, sourceEntity, destEntity, effectIdx, j, consequences);
						if (!EntityHelpers.IsAlive(destEntity))
						{
							// Death is resolved only after all components of the hit have run.
							CombatHelpers.ExecuteDeath(state, destEntity, Consequence.Context.Action, effectIdx, j, consequences);
						}
					}
				}
			}
		}

		//Execute all the components of a skill hit for a particular target entity
		public static void ExecuteSkillEffectHit(int hitNbr, GameState state, SkillState.Effect skillEffect, EntityState sourceEntity, EntityState destEntity, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			//Determine if hit lands, glances or crits

			HitEfficiency hitEfficiency = CombatHelpers.CalculateHitEfficiency(state, sourceEntity, destEntity);
			//Walk through components
			if (skillEffect.Components != null)
			{
				for (int i = 0; i < skillEffect.Components.Length; i++)
				{
					//Hits with buff/debuffs may not happen on a glance
					switch(skillEffect.Components[i]._type)
					{
						case SkillState.Component.Type.Damage:
							{
								ExecuteDamageComponent(skillEffect.Components[i], sourceEntity, destEntity, hitEfficiency, effectIdx, hitIdx, consequences);
							}
							break;
						case SkillState.Component.Type.ApplyBuff:
							{
								ExecuteApplyBuffComponent(state, skillEffect.Components[i], sourceEntity, destEntity, hitEfficiency, effectIdx, hitIdx, consequences);
							}
							break;
						case SkillState.Component.Type.Heal:
							{
								ExecuteHealComponent(skillEffect.Components[i], sourceEntity, destEntity, effectIdx, hitIdx, consequences);
							}
							break;
						case SkillState.Component.Type.Taunt:
							{
								ExecuteTauntComponent(state, skillEffect.Components[i], sourceEntity, destEntity, hitEfficiency, effectIdx, hitIdx, consequences);
							}
							break;
						case SkillState.Component.Type.Strip:
						case SkillState.Component.Type.StripAll:
						case SkillState.Component.Type.Cleanse:
						case SkillState.Component.Type.CleanseAll:
							{
								ExecuteCleanseOrStripComponent(state, skillEffect.Components[i], sourceEntity, destEntity, hitEfficiency, effectIdx, hitIdx, consequences);
							}
							break;
					}
					//Validate destEntity is still alive
					if (!EntityHelpers.IsAlive(destEntity))
					{
						//Stop further execution
						break;
					}
				}
			}
		}

		public static void ExecuteDamageComponent(SkillState.Component component, EntityState sourceEntity, EntityState destEntity, HitEfficiency hitEfficiency, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			int modifiedDamage = CombatHelpers.CalculateDamage(component, sourceEntity, destEntity, hitEfficiency);
			EntityHelpers.TakeDamage(destEntity, modifiedDamage);
			ConsequenceHelpers.CreateConsequence_TakeDamage(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx, modifiedDamage, sourceEntity.Id, hitEfficiency);
		}

		public static void ExecuteApplyBuffComponent(GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity, HitEfficiency hitEfficiency, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			BuffType buffType = BuffHelpers.GetBuffType(component._buff);
			// Only debuffs are stopped by a glance. Positive buffs apply whatever the hit quality.
			if (buffType == BuffType.Offensive && hitEfficiency == HitEfficiency.Glancing)
			{
				ConsequenceHelpers.CreateConsequence_GlanceBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
				return; //Glances cause no buffs or debuffs
			}

			//Roll 1-100 to see if action work based on skill.
			if (!CombatHelpers.DoPercentCheck(state, component._activationRate))
			{
				return; //Buffs failed to activate, just return
			}

			//Roll 1-100 to see if action work based on tactics vs grit (replacing x% chance to resist as defined in skill activation)
			bool resisted = false;
			if (buffType == BuffType.Offensive)
			{				
				resisted = DoResistanceCheck(state, sourceEntity, destEntity);
			}

			if (resisted)
			{ 				
				ConsequenceHelpers.CreateConsequence_ResistBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
			}
			else
			{
				//This handles interaction with speed buffs - basically a speed change modifies the current entry in the action queue to either be
				//sooner (for increase) or later (for decrease).
				int speedBefore = CombatHelpers.GetModifiedStat(destEntity, Stat.SPD);

				//Apply Buff (net buff add)
				BuffState buffState = BuffHelpers.ApplyBuff(state, component, sourceEntity, destEntity);

				//Create consequences
				if (buffState != null)
				{
					ConsequenceHelpers.CreateConsequence_ApplyBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx, buffState.LocalId, component._buff, buffState.Duration);
				}

				int speedAfter = CombatHelpers.GetModifiedStat(destEntity, Stat.SPD);
				CombatHelpers.ModifyRemainingActionBar(state, destEntity, speedBefore, speedAfter, Consequence.Context.Action, effectIdx, hitIdx, consequences);
			}
		}

		public static void ExecuteTauntComponent(GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity, HitEfficiency hitEfficiency, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			// A taunt is always handled like a debuff: it can glance and it always gets a
			// resistance roll.
			if (hitEfficiency == HitEfficiency.Glancing)
			{
				ConsequenceHelpers.CreateConsequence_GlanceBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
				return; //Glances cause no buffs or debuffs
			}

			//Roll 1-100 to see if action work based on skill.
			if (!CombatHelpers.DoPercentCheck(state, component._activationRate))
			{
				return; //Taunts failed to activate, just return
			}
			//Roll 1-100 to see if action work based on tactics vs grit (replacing x% chance to resist as defined in skill activation)
			bool resisted = DoResistanceCheck(state, sourceEntity, destEntity);

			if (resisted)
			{
				ConsequenceHelpers.CreateConsequence_ResistBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
			}
			else
			{
				//Apply Buff (net buff add)
				BuffState buffState = BuffHelpers.ApplyBuff(state, component, sourceEntity, destEntity);

				//Create consequences
				if (buffState != null)
				{
					ConsequenceHelpers.CreateConsequence_ApplyBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx, buffState.LocalId, component._buff, buffState.Duration);
				}
			}
		}

		public static void ExecuteCleanseOrStripComponent(GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity, HitEfficiency hitEfficiency, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			bool isStrip = component._type == SkillState.Component.Type.Strip || component._type == SkillState.Component.Type.StripAll;
			bool isAll = component._type == SkillState.Component.Type.CleanseAll || component._type == SkillState.Component.Type.StripAll;

			// A cleanse ignores glances and is never resisted. Only a strip is subject to both.
			if (isStrip && hitEfficiency == HitEfficiency.Glancing)
			{
				return; //Glances cause no buffs or debuffs 
			}

			//Roll 1-100 to see if action work based on skill.
			if (!CombatHelpers.DoPercentCheck(state, component._activationRate))
			{
				return; //Strip/Cleanse failed to activate, just return
			}

			//Roll 1-100 to see if action work based on tactics vs grit (replacing x% chance to resist as defined in skill activation)
			bool resisted = false;
			if (isStrip)
			{
				resisted = DoResistanceCheck(state, sourceEntity, destEntity);
			}

			if (resisted)
			{
				ConsequenceHelpers.CreateConsequence_ResistStrip(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
			}
			else
			{
				//Remove buffs on the entity
				List<BuffState> buffs = new List<BuffState>();
				foreach (BuffState buffState in destEntity.Buffs)
				{
					// Only entries with remaining duration are eligible for removal.
					if (buffState.Duration > 0)
					{
						BuffType buff = BuffHelpers.GetBuffType(buffState.Type);
						// Defensive types count as buffs to strip. Every other type counts as a
						// debuff for cleanse.
						if ((buff == BuffType.Defensive) == isStrip) //Strip takes buffs, cleanse takes debuffs
						{
							buffs.Add(buffState);
						}
					}
				}
				if (!isAll && buffs.Count > 0)
				{ //Randomly remove one
					// A single-target strip or cleanse removes one matching entry, picked at
					// random.
					BuffState toRemove = buffs[(int)(state.Random.NextInt() % buffs.Count)];
					buffs.Clear();
					buffs.Add(toRemove);
				}

				// The strip or cleanse consequence is emitted even when no entry matched.
				if (isStrip)
				{
					ConsequenceHelpers.CreateConsequence_Strip(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
				}
				else
                {
					ConsequenceHelpers.CreateConsequence_Cleanse(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx);
				} 

				//NOTE: In the remove buffs loop, when buffs are removed, speed changes and is (re)applied twice
				//To avoid that, just calculate the speed before, as execution is sequential anyway,
				//nothing should have altered the speed while this is being executed.
				int speedBefore = CombatHelpers.GetModifiedStat(destEntity, Stat.SPD);

				//Remove buffs
				foreach (BuffState buff in buffs)
				{
					destEntity.Buffs.Remove(buff);
					ConsequenceHelpers.CreateConsequence_RemoveBuff(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx, buff.LocalId);
				}

				//Calculate speed after the removal logic.
				int speedAfter = CombatHelpers.GetModifiedStat(destEntity, Stat.SPD);
				CombatHelpers.ModifyRemainingActionBar(state, destEntity, speedBefore, speedAfter, Consequence.Context.Action, effectIdx, hitIdx, consequences);
			}
		}

		/*******************************************************
		 * Does a resistance chance from source entity vs dest entity
		 * dest=blocker, source=incoming
		 * Returns whether resistence passed
		 *******************************************************/
		private static bool DoResistanceCheck(GameState state, EntityState sourceEntity, EntityState destEntity)
		{
			bool retval = false;
			int sourceTactics = CombatHelpers.GetModifiedStat(sourceEntity, Stat.TAC);
			int destGrit = CombatHelpers.GetModifiedStat(destEntity, Stat.GRI);
			// Resistance is grit minus tactics, with a floor of 15 percent. For example, grit 40
			// and tactics 10 give 30. When tactics is at or above grit, the chance is 15.
			int resistChance = System.Math.Max(Constants.MinimumResistanceChance, destGrit - sourceTactics);
			retval = CombatHelpers.DoPercentCheck(state, resistChance);
			return retval;
		}

		public static void ExecuteHealComponent(SkillState.Component component, EntityState sourceEntity, EntityState destEntity, int effectIdx, int hitIdx, List<Consequence> consequences)
		{

			int modifiedHealing = CombatHelpers.CalculateHealing(component, sourceEntity, destEntity);
			EntityHelpers.TakeHealing(destEntity, modifiedHealing);
			ConsequenceHelpers.CreateConsequence_TakeHealing(consequences, destEntity.Id, Consequence.Context.Action, effectIdx, hitIdx, modifiedHealing, sourceEntity.Id);
		}

		//Utility Methods -------------------------------------
		public static SkillState GetSkillState(EntityState entityState, string skillId)
		{
			SkillState skillState = null;
			for (int i = 0; i < entityState.Skills.Length; i++)
			{
				if (entityState.Skills[i] != null && entityState.Skills[i].Id.Equals(skillId))
				{
					skillState = entityState.Skills[i];
					break;
				}
			}
			return skillState;
		}

		public static SkillState GetSkillState(GameState state, string entityId, string skillId)
		{
			SkillState skillState = null;
			EntityState entityState = EntityHelpers.GetEntityState(state, entityId);
			if (entityState != null)
			{
				skillState = GetSkillState(entityState, skillId);
			}
			return skillState;
		}

		//This is a helper method for the ai and user input
		public static bool CanTriggerSkill(GameState state, string entityId, string skillId)
		{
			SkillState skillState = GetSkillState( state, entityId, skillId );
			if (skillState == null)
			{
				return false;
			}

			if (skillState.RemainingCooldown > 0)
			{
				return false;
			}

			if (skillState.ManaCost > 0)
			{
				EntityState source = EntityHelpers.GetEntityState(state, entityId);
				if(source == null)
				{
					return false;
				}
				TeamState team = EntityHelpers.GetTeamState(state, source);
				if(team == null)
				{
					return false;
				}
				if(skillState.ManaCost > UltimateHelpers.GetAvailableManaPoints(team) )
				{
					return false;
				}				
			}

			return true;
		}

		/// <summary>
		/// Builds a new list on each call. An unhandled target type yields an empty list.
		/// </summary>
		public static List<EntityState> GetTargets(GameState state, string sourceEntityId, string targetEntityId, int targetX, int targetZ, SkillState skillState, SkillState.Effect skillEffect, Team targetTeam)
		{
			List<EntityState> targetEntities = new List<EntityState>();

			SkillEffectTarget target = skillEffect.Target;
			switch(target)
			{
				case SkillEffectTarget.Target:
					{
						EntityState targetEntity = EntityHelpers.GetEntityState(state, targetEntityId);
						if (targetEntity != null)
						{
							targetEntities.Add(targetEntity);
						}
					}
					break;
				case SkillEffectTarget.Self:
					{
						EntityState sourceEntity = EntityHelpers.GetEntityState(state, sourceEntityId);
						if (sourceEntity != null)
						{
							targetEntities.Add(sourceEntity);
						}
					}
					break;
				case SkillEffectTarget.Random:
					{
						List<EntityState> allOfTeam = EntityHelpers.GetAllAliveEntitiesOfTeam(state, targetTeam);
						if(allOfTeam.Count > 0)
						{
							// NextInt is unsigned, so the remainder is non-negative and the index
							// stays inside the list.
							int index = (int)(state.Random.NextInt() % allOfTeam.Count);
							EntityState randomTarget = allOfTeam[index];
							if (randomTarget != null)
							{
								targetEntities.Add(randomTarget);
							}
						}
					}
					break;
				case SkillEffectTarget.AllWithinArea:
					{
						Pos2d skillPosition = new Pos2d(targetX, targetZ);

						List<EntityState> allOfTeam = EntityHelpers.GetAllAliveEntitiesOfTeam(state, targetTeam);
						foreach (EntityState entityState in allOfTeam)
						{
							if (IsEntityWithinSkillArea(entityState, skillState, skillPosition))
							{
								targetEntities.Add(entityState);
							}
						}
					}
					break;
				case SkillEffectTarget.All:
					{
						List<EntityState> allOfTeam = EntityHelpers.GetAllAliveEntitiesOfTeam(state, targetTeam);
						foreach(EntityState teamMember in allOfTeam)
						{
							targetEntities.Add(teamMember);
						}
					}
					break;
			}					

			return targetEntities;
		}

		//The difference between this method and the above method is this: This method is used to determine the set of possible targets the user may select
		//The code above this function is used to figure out which entities were actually affected, as a skill may have some 'splash damage'.
		public static List<EntityState> GetPossibleTargets(GameState state, string entityId, string skillId)
		{
			List<EntityState> targetEntities = new List<EntityState>();

			EntityState targetEntity = EntityHelpers.GetEntityState(state, entityId);
			if (targetEntity != null)
			{
				// Uses the skill's static TargetTeam from game data, not any per-effect target
				// team.
				SkillData skillData = GameData.Content.GetData<SkillData>(skillId);
				if (skillData != null)
				{
					targetEntities = EntityHelpers.GetAllAliveEntitiesOfTeam(state, TeamHelpers.GetTeamFromSkillTargetTeam(targetEntity.Team, skillData.TargetTeam));
				}
			}

			return targetEntities;
		}
	}
}
