using System;
using System.Collections.Generic;

namespace Simulation
{
	/// <summary>
	/// Static helpers for hit quality, damage, healing, stat buffs, death rewards and action bar
	/// timing. All percentages are whole numbers and use integer division, so fractions are dropped
	/// at each step.
	/// </summary>
	public class CombatHelpers
	{
		/// <summary>
		/// Returns a percentage multiplier around 100. Element gives +15 or -15, never both, and a
		/// positional edge adds another 15, so the range is 85 to 130.
		/// </summary>
		public static int GetCalculatedAdvantage(EntityState sourceEntity, EntityState targetEntity)
		{
			int advantage = 100;
			
			if (HasElementalAdvantage(sourceEntity.Element, targetEntity.Element))
			{
				advantage += Constants.ElementalAdvantageDamageIncrease;
			}
			else if (HasElementalDisadvantage(sourceEntity.Element, targetEntity.Element))
			{
				advantage -= Constants.ElementalDisadvantageDamageDecrease;
			}

			// The attacker's own zone is tested against the target's flags. A support-zone
			// attacker never gets this bonus.
			if (HasOffensivePositionalAdvantage(sourceEntity._zone, targetEntity._targetZoneFlags))
			{
				advantage += Constants.PositionalAdvantageDamageIncrease;
			}

			return advantage;
		}

		public static bool HasElementalAdvantage(Element attackingElement, Element targetElement)
		{
			// Column 1 holds the element beaten by the attacker. Row lookup uses the enum value,
			// so the table rows must stay in Element enum order, and an element outside the table
			// throws IndexOutOfRangeException.
			return ElementalAdvantageTable[(int)attackingElement, 1] == targetElement;
		}
		
		public static bool HasElementalDisadvantage(Element attackingElement, Element targetElement)
		{
			// Column 1 holds the element that beats the attacker. The same enum-order rule applies
			// as for the advantage table.
			return ElementalDisadvantageTable[(int)attackingElement, 1] == targetElement;
		}

		/// <summary>
		/// Only non-support zones can earn the offensive bonus. It is true when the attacker's zone
		/// bit is set in the target's flags.
		/// </summary>
		public static bool HasOffensivePositionalAdvantage(Zone sourceZone, TargetZoneFlag targetZoneFlags)
		{
			if (sourceZone == Zone.SupportLeft || sourceZone == Zone.SupportRight)
			{
				return false;
			}
			
			// TargetZoneFlag is a set of Zone enums mapped into bit for opinimization reason.
			// With this in mind, we can do some clever bit testing to check the hit
			int sourceZoneBit = 1 << (int)sourceZone;

			// Bit i of the flags stands for Zone i, matching how GridHelpers builds them with 1 <<
			// i. For example, zone 2 tests the mask 0b100.
			return ((sourceZoneBit & (int)targetZoneFlags) != 0);
		}
		
		/// <summary>
		/// This is the mirror of the offensive check: only support zones qualify. Healing uses it
		/// to give its backline bonus.
		/// </summary>
		public static bool HasDefensivePositionalAdvantage(Zone sourceZone, TargetZoneFlag targetZoneFlags)
		{
			if (sourceZone != Zone.SupportLeft && sourceZone != Zone.SupportRight)
			{
				return false;
			}

			// TargetZoneFlag is a set of Zone enums mapped into bit for opinimization reason.
			// With this in mind, we can do some clever bit testing to check the hit
			int sourceZoneBit = 1 << (int)sourceZone;

			return ((sourceZoneBit & (int)targetZoneFlags) != 0);
		}

		/// <summary>
		/// Glancing is rolled first. A glancing hit therefore never rolls for a crit, so a higher
		/// glance chance also lowers the real crit rate.
		/// </summary>
		public static HitEfficiency CalculateHitEfficiency(GameState state, EntityState sourceEntity, EntityState destEntity)
		{
			// Check if the attack is glancing hit.
			// That happens when element is on a disadvantage, or by random chance if buff increases the chance.
			bool attackerHasElementDisadvantage = HasElementalDisadvantage(sourceEntity.Element, destEntity.Element);
			int glanceProbability = 0;
			// This can reach 100 with both the buff and an elemental disadvantage. Then every hit
			// glances.
			glanceProbability += EntityHelpers.GetGlancingChanceBonus(sourceEntity);

			if (attackerHasElementDisadvantage)
			{
				glanceProbability += Constants.ElementalDisadvantageGlancingBonus;
			}

			// Check against probability. If success, then it is a glancing hit.
			if (DoPercentCheck(state, glanceProbability))
			{
				return HitEfficiency.Glancing;
			}

			// If it is not an glancing hit, check if it is a critical attack.
			int criticalProbability = GetModifiedStat(sourceEntity, Stat.CRI);
			criticalProbability += EntityHelpers.GetCriticalChanceBonus(sourceEntity);
			// The crit chance can go to zero or below. A non-positive chance always fails the
			// roll.
			criticalProbability -= EntityHelpers.GetCriticalChanceResistance(destEntity);

			// Check against probability, if success, then it is a critical hit
			if (DoPercentCheck(state, criticalProbability))
			{
				return HitEfficiency.Critical;
			}

			// If it was neither glancing nor critical, then it is a normal hit.
			return HitEfficiency.Normal;
		}

		/// <summary>
		/// Draws one value from the state's generator for each call, so the order of calls decides
		/// the outcome. The roll is between 0 and 99, so 0 never passes and 100 or more always
		/// passes.
		/// </summary>
		public static bool DoPercentCheck(GameState state, int percentProbability)
		{
			// The unsigned modulo keeps the roll non-negative whatever bit pattern NextInt
			// returns.
			int rand = (int)(state.Random.NextInt() % 100u);
			return rand < percentProbability;
		}

		/// <summary>
		/// Sums stat*multiplier/100 for each multiplier entry. For example, ATK 200 at 150 gives
		/// 300. A null array gives 0.
		/// </summary>
		private static int CalculateMultiplierValue(EntityState entityState, SkillState.Component skillComponent)
		{
			int value = 0;

			// Go through each skill modifier added to skill, and calculate what would be total damage.
			// By default it only uses one modifier, but we can create complicated multiple skill modifier skills.
			if (skillComponent._damageMultipliers != null)
			{
				for(int i = 0; i < skillComponent._damageMultipliers.Length; i++)
				{
					int statValue = GetModifiedStat(entityState, skillComponent._damageMultipliers[i]._stat);
					int multiplier = skillComponent._damageMultipliers[i]._multiplier;

					// Each term is divided separately, so rounding loss adds up across several
					// multipliers.
					int multipliedValue = (statValue * multiplier) / 100;
					value += multipliedValue;
				}
			}
			return value;
		}

		public static int CalculateHealing(SkillState.Component skillComponent, EntityState sourceEntity, EntityState destEntity)
		{
			// Healing skips the hit efficiency and the advantage step. It uses only the
			// multipliers, the backline bonus, the buffs and the cap.
			int healing = CalculateMultiplierValue(sourceEntity, skillComponent);

			// Determine if target entity is taking healing in the backline, if so, extra 15% healing is done
			bool isTargetInBackline = HasDefensivePositionalAdvantage(sourceEntity._zone, destEntity._targetZoneFlags);
			if (isTargetInBackline)
			{
				int bonusPercent = 115;
				healing = (healing * bonusPercent) / 100;
			}
			
			healing = ModifyHealingBasedOnBuffs(destEntity, healing);
			// Capped to the missing health, so a target at full health receives 0.
			healing = Math.Min(healing, destEntity.MaxHealth - destEntity.CurrentHealth);

			return healing;
		}

		/// <summary>
		/// The order is base, then hit efficiency, then advantage, then armour, then buffs. Each
		/// step divides, so changing the order changes the rounding.
		/// </summary>
		public static int CalculateDamage(SkillState.Component skillComponent, EntityState sourceEntity, EntityState destEntity, HitEfficiency hitEfficiency)
		{
			// Go through each skill modifier added to skill, and calculate what would be total damage.
			// By default it only uses one modifier, but we can create complicated multiple skill modifier skills.
			int damage = CalculateMultiplierValue(sourceEntity, skillComponent);

			// If it is an glancing attack, we just negated 30% of damage.
			if (hitEfficiency == HitEfficiency.Glancing)
			{
				int lowerRollPercent = 70;
				damage = (damage * lowerRollPercent) / 100;
			}
			// If it is an critical attack, we add atacker's CRD (which is base 100%) to it
			else if (hitEfficiency == HitEfficiency.Critical)
			{
				// CRD is the bonus on top of 100. For example, CRD 50 gives 150 percent.
				int modifierCritDamage = 100 + GetModifiedStat(sourceEntity, Stat.CRD);
				damage = (damage * modifierCritDamage) / 100;
			}

			// Calculate advantage.
			int advantage = GetCalculatedAdvantage(sourceEntity, destEntity);
			damage = (damage * advantage) / 100;

			int tempDmg = damage;

			int targetArmor = GetModifiedStat(destEntity, Stat.ARM);
			int sourcePenetration = GetModifiedStat(sourceEntity, Stat.PEN);
			// Armour counts double against penetration, and the extra is floored at 0 so
			// penetration never boosts damage. For example, ARM 100 and PEN 50 give 1000+450=1450,
			// so 145 damage becomes 100.
			int totalRateDmgPercent = 1000 + Math.Max(0, (targetArmor * Constants.ArmorMitigationMultiplier) - (sourcePenetration * Constants.PenetrationMitigationMultiplier));

			// Convert the calulated damage into a 0-1000 range
			// We will then scale the dmg to its final result and round to whole integer
			tempDmg = (tempDmg * 1000) / totalRateDmgPercent;

			// Add additional damage modifiers based on buffs.
			tempDmg = ModifyDamageBasedOnBuffs(destEntity, tempDmg);
			
			// Invincibility sets damage to 0 before Endure is applied, so Endure only caps the
			// damage that remains.
			return tempDmg;
		}
		
		// Will incrase or decrease damage based on currently active buffs
		public static int ModifyDamageBasedOnBuffs(EntityState entityState, int originalDamage)
		{
			int finalDamage = originalDamage;
			
			// If entity has invincibility buff, no damage can be taken
			bool isInvincible = BuffHelpers.HasBuff(entityState, Buff.Invincibility);
			if (isInvincible)
			{
				finalDamage = 0;
			}
			
			// If entity has endure buff, damage can't be high enough to kill it. 
			bool hasEndureBuff = BuffHelpers.HasBuff(entityState, Buff.Endure);
			if (hasEndureBuff)
			{
				// At 1 health this caps damage at 0. At 0 health it would go negative.
				finalDamage = Math.Min(finalDamage, entityState.CurrentHealth - 1); // Health of 0 is never allowed. -1 is the max damage
			}
			return finalDamage;
		}

		public static int ModifyHealingBasedOnBuffs(EntityState entityState, int originalHealing)
		{
			int finalHealing = originalHealing;

			return finalHealing;
		}
		
		/// <summary>
		/// Buff coefficients add together. For example, the increase and decrease to ARM together
		/// give 100+50-70=80 percent. Stats without a case are returned unchanged.
		/// </summary>
		public static int GetModifiedStat(EntityState entityState, Stat stat)
		{
			int statValue = EntityHelpers.GetStat(entityState, stat);
			switch (stat)
			{
				case Stat.ATK:
					int improvedPowerCoeff = 100;
					if (BuffHelpers.HasBuff(entityState, Buff.PowerIncrease))
					{
						improvedPowerCoeff += Constants.AttackIncreaseBonus;
					}
					if (BuffHelpers.HasBuff(entityState, Buff.PowerDecrease))
					{
						improvedPowerCoeff -= Constants.AttackDecreaseReduction;
					}
					statValue = (statValue * improvedPowerCoeff) / 100;
					break;

				case Stat.ARM:
					int improvedDefenceCoeff = 100;
					if (BuffHelpers.HasBuff(entityState, Buff.DefenseIncrease))
					{
						improvedDefenceCoeff += Constants.DefenseIncreaseBonus;
					}
					if (BuffHelpers.HasBuff(entityState, Buff.DefenseDecrease))
					{
						improvedDefenceCoeff -= Constants.DefenseDecreaseReduction;
					}
					statValue = (statValue * improvedDefenceCoeff) / 100;
					break;

				case Stat.PEN:
					int improvedPenCoeff = 100;
					if (BuffHelpers.HasBuff(entityState, Buff.PenetrationIncrease))
					{
						improvedPenCoeff += Constants.PenetrationIncreaseBonus;
					}
					if (BuffHelpers.HasBuff(entityState, Buff.PenetrationDecrease))
					{
						improvedPenCoeff -= Constants.PenetrationDecreaseReduction;
					}
					statValue = (statValue * improvedPenCoeff) / 100;
					break;

				case Stat.SPD:
					int improvedSpeedCoeff = 100;
					if (BuffHelpers.HasBuff(entityState, Buff.InitiativeIncrease))
					{
						improvedSpeedCoeff += Constants.SpeedIncreaseBonus;
					}
					if (BuffHelpers.HasBuff(entityState, Buff.InitiativeDecrease))
					{
						improvedSpeedCoeff -= Constants.SpeedDecreaseReduction;
					}
					statValue = (statValue * improvedSpeedCoeff) / 100;
					break;
			}

			return statValue;
		}

		/// <summary>
		/// Frees the grid tile when the position is inside the level. Only enemy deaths add their
		/// drops to the battle totals.
		/// </summary>
		public static void ExecuteDeath(GameState state, EntityState entityState, Consequence.Context context, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			if (MovementHelpers.IsInsideLevel(state, entityState.Position.X, entityState.Position.Z))
			{
				state.Occupied[entityState.Position.X, entityState.Position.Z] = false;
			}

			if (entityState.Team == Team.Enemy)
			{
				state._accumulatedSC += entityState.DropSC;
				state._accumulatedHC += entityState.DropHC;
				state._accumulatedEnergy += entityState.DropEnergy;
				state._accumulatedXP += entityState.DropXP;
			}

			ConsequenceHelpers.CreateConsequence_Death(consequences, entityState.Id, context, effectIdx, hitIdx);
		}

		public static int GetHealthFromConstitution(int constitution)
		{
			return constitution*15;
		}

		/// <summary>
		/// Rescales the remaining bar so the entity keeps the same fraction of progress at the new
		/// speed. For example, bar 30 of cost 60 with a new size at half gives cost 30 and bar 15.
		/// </summary>
		public static void ModifyRemainingActionBar(GameState state, EntityState entityState, int spdBefore, int spdAfter, Consequence.Context context, int effectIdx, int hitIdx, List<Consequence> consequences)
		{
			if (spdBefore == spdAfter)
			{
				return;
			}

			// SPD does not add additional skill bar size. Higher SPD will result in a smaller skill bar on next turn
			// Since higher SPD == faster, it means more actions inside same window, which is same as smaller skill bar size.
			int skillBarSizeBefore = ActionHelpers.GetActionCostFromSpeed(spdBefore, Constants.BaseLineActionCost);
			int skillBarSizeAfter = ActionHelpers.GetActionCostFromSpeed(spdAfter, Constants.BaseLineActionCost);

			// we get the window current entity is in, based on its current skill bar length
			int lastActionCost = entityState.LastActionCost;
			
			// then we need to know at what percent of window entity currently is compared to its skill bar size
			float progressStart = 0.0f;
			// A zero cost leaves progress at 0 and avoids dividing by zero.
			if (lastActionCost > 0)
			{
				progressStart = (float)entityState.SkillBar / (float)lastActionCost;
			}

			// using progress percentage, we apply it to the new length of skill bar
			int actionCostAfter = (lastActionCost*skillBarSizeAfter) / skillBarSizeBefore;

			// get new percent progress based on new length of action bar
			int currentSkillBarLength = (int)Math.Round((actionCostAfter * progressStart));

			// Update entity skillbar info and last action cost
			entityState.LastActionCost = actionCostAfter;
			entityState.SkillBar = currentSkillBarLength;

			// Create consquence for it, based on entitystate update
			int currentFrame = state.TotalTickCount;
			// This is the absolute tick at which the entity acts next, sent so the display can
			// redraw the bar.
			int nextActionFrame = currentFrame + entityState.SkillBar;
			int totalActionBarLength = entityState.LastActionCost;

			ConsequenceHelpers.CreateConsequence_ModifySkillBar(consequences, entityState.Id, context, effectIdx, hitIdx, currentFrame, nextActionFrame, totalActionBarLength);
		}
		
		// Some elements have an advantage in battle over other. The relation is a rock-paper-scissors kind.
		// Red is strong against Green, Blue is strong against red, and Green is strong against Blue etc.
		
		// This table represent which element is a 1st-degree advantage against another
		// Table[Red] = Green - Red is strong against Green
		// Table[Green] = Blue
		// Table[Blue] = Red
		public static Element[,] ElementalAdvantageTable = {
			{Element.Red, Element.Green},
			{Element.Green, Element.Blue},
			{Element.Blue, Element.Red}
		};
		
		// This table represent which element is a disadvantage against another.
		// Table[Red] = Blue - Blue is strong against Red
		// Table[Green] = Red
		// Table[Blue] = Green
		// You can find this information reverse in the Elemental Advantage table.
		// Remeber that these are NOT bidirectional, as each element aren't equal in strength and behave like a rock-paper-scissors game.
		public static Element[,] ElementalDisadvantageTable = {
			{Element.Red, Element.Blue},
			{Element.Green, Element.Red},
			{Element.Blue, Element.Green}
		};
	}
}
