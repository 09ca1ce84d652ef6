/*
 * Keeps two lookup tables indexed by Buff value, one for whether a buff stacks and one for whether
 * it is Offensive or Defensive, and manages the buff list on each entity. ApplyBuff refreshes the
 * existing instance of a non-stacking buff or adds a new instance with a fresh local id. The
 * end-of-consequence helpers first decrement durations and then remove expired buffs, adjusting
 * the action bar if speed changed. TriggerPeriodicBuffs applies heal-over-time and incinerate
 * ticks. The duration queries feed AI scoring.
 */
using System.Collections.Generic;

namespace Simulation
{
    public class BuffHelpers
    {
        public BuffHelpers()
        {

        }

        /// <summary>
        /// Must list exactly Buff.Count entries in the Buff enum's order, because the explicit
        /// array size requires a matching initializer and lookups index by the enum's numeric
        /// value. Only Incinerate and HealingOverTime stack.
        /// </summary>
        public static bool[] _isStacking = new bool[(int)Buff.Count] {
            false,   //Buff.DamageReductionAura,
            false,   //Buff.ShieldGuard,
            false,   //Buff.Protected,
            false,   //Buff.Reflect,
            false,   //Buff.Stealthed,
            false,   //Buff.PreciseAim,
            false,   //Buff.Focused,
            false,   //Buff.FieryAttack,
            false,   //Buff.AssassinsMark,
            false,   //Buff.Taunt,
            false,   //Buff.Bane,
            false,   //Buff.Limbo,
            false,   //Buff.Frozen,
            false,   //Buff.Weakness,
            true,    //Buff.Incinerate,
            true,    //Buff.HealingOverTime,
            false,   //Buff.Stunned,
        };

        public static bool IsStacking(Buff buff)
        {
            return _isStacking[(int)buff];
        }

        public static BuffState ApplyBuff(GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            Buff buffType = component._buff;
            // Out-of-range buff values produce no buff state.
            if (buffType >= Buff.Count)
            {
                return null;
            }
            bool isBuffStacking = _isStacking[(int)buffType];
            BuffState buffState = null;
            // Stacking buffs always get a new instance, while a non-stacking buff reuses the
            // instance the target already has.
            if (!isBuffStacking)
            {
                buffState = GetBuffIfExists(destEntity, buffType);
            }

            if (buffState == null)
            {
                buffState = new BuffState();
                destEntity.Buffs.Add(buffState);
                buffState.LocalId = GetNextLocalId(state);
            }

            int duration = component._buffDuration;
            BuffType type = GetBuffType(buffType);
            // A Defensive buff lasts one extra turn when the caster's zone has a defensive
            // positional advantage over the target.
            if (type == BuffType.Defensive && CombatHelpers.HasDefensivePositionalAdvantage(sourceEntity._zone, destEntity._targetZoneFlags))
            {
                duration += Constants.PositionalAdvantageDefensiveBuffDurationIncrease;
            }

            //Apply the buff to the entity
            if (buffState != null)
            {
                buffState.Type = buffType;
                // Reapplying never shortens a buff. For example, an existing 4 turns with a new 3
                // stays at 4, and an existing 2 with a new 3 becomes 3.
                buffState.Duration = System.Math.Max(buffState.Duration, duration);
                buffState.SourceEntity = sourceEntity.Id;
            }

            return buffState;
        }

        public static BuffState GetBuffIfExists(EntityState entityState, Buff buff)
        {
            foreach (BuffState bs in entityState.Buffs)
            {
                if (bs.Type == buff)
                {
                    return bs;
                }
            }
            return null;
        }

        public static int GetNextLocalId(GameState state)
        {
            // Post-increment: the counter's current value is returned and the next call gets the
            // following number.
            return state.LocalBuffIdCounter++;
        }

        //End Of Consequence
        public static void ReduceBuffDuration(EntityState entityState, Consequence.Context context, int effectIdx, int hitIdx, List<Consequence> consequences)
        {
            // Every buff loses one turn. An update consequence is only emitted for buffs that
            // survive, and expired ones stay in the list until RemoveCompletedBuffs runs.
            foreach (BuffState bs in entityState.Buffs)
            {
                bs.Duration--;
                if (bs.Duration > 0)
                {
                    ConsequenceHelpers.CreateConsequence_UpdateBuff(consequences, entityState.Id, context, effectIdx, hitIdx, bs.LocalId, bs.Type, bs.Duration);
                }
            }
        }

        //End Of Consequence
        public static void RemoveCompletedBuffs(GameState state, EntityState entityState, Consequence.Context context, int effectIdx, int hitIdx, List<Consequence> consequences)
        {
            // Speed is sampled before and after removal so the remaining action bar can be
            // rescaled if a speed-affecting buff expired.
            int initialSpeed = CombatHelpers.GetModifiedStat(entityState, Stat.SPD);

            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = entityState.Buffs.Count - 1; i >= 0; i--)
            {
                BuffState buffInstance = entityState.Buffs[i];
                if (buffInstance.Duration <= 0)
                {
                    entityState.Buffs.RemoveAt(i);
                    ConsequenceHelpers.CreateConsequence_RemoveBuff(consequences, entityState.Id, context, effectIdx, hitIdx, buffInstance.LocalId);
                }
            }

            int modifiedSpeed = CombatHelpers.GetModifiedStat(entityState, Stat.SPD);

            CombatHelpers.ModifyRemainingActionBar(state, entityState, initialSpeed, modifiedSpeed, context, effectIdx, hitIdx, consequences);
        }

        //Start Of Consequence
        public static void TriggerPeriodicBuffs(EntityState entityState, List<Consequence> consequences)
        {
            // All heal-over-time ticks resolve before any incinerate ticks. Each stacked instance
            // ticks separately, so two HealingOverTime instances heal twice.
            foreach (BuffState bs in entityState.Buffs)
            {
                switch (bs.Type)
                {
                    case Buff.HealingOverTime:
                        // Per GDD: 10% of Max health
                        int manualHealing = Constants.HealingOverTimeHealingPercent * entityState.MaxHealth / 100;
                        // The base amount is 10% of max health, truncated. For example, MaxHealth
                        // 1000 heals 100 before buff modifiers.
                        manualHealing = CombatHelpers.ModifyHealingBasedOnBuffs(entityState, manualHealing);
                        EntityHelpers.TakeHealing(entityState, manualHealing);
                        ConsequenceHelpers.CreateConsequence_TakeHealing(consequences, entityState.Id, Consequence.Context.PreAction, -1, -1, manualHealing, string.Empty);
                        break;
                    default:
                        break;
                }
            }

            foreach (BuffState bs in entityState.Buffs)
            {
                switch (bs.Type)
                {
                    case Buff.Incinerate:
                        // Per GDD: 5% of Max health
                        int manualDamage = Constants.IncinerateDamagePercent * entityState.MaxHealth / 100;
                        // The base amount is 5% of max health, truncated. For example, MaxHealth
                        // 1000 takes 50 before modifiers, and MaxHealth 15 takes 0.
                        manualDamage = CombatHelpers.ModifyDamageBasedOnBuffs(entityState, manualDamage);
                        EntityHelpers.TakeDamage(entityState, manualDamage);
                        ConsequenceHelpers.CreateConsequence_TakeDamage(consequences, entityState.Id, Consequence.Context.PreAction, -1, -1, manualDamage, string.Empty, HitEfficiency.Normal);
                        break;
                }
            }
        }

        public static bool HasBuff(EntityState entityState, Buff buffType)
        {
            bool hasBuff = false;
            foreach (BuffState buffState in entityState.Buffs)
            {
                if (buffState.Type == buffType)
                {
                    hasBuff = true;
                    break;
                }
            }

            return hasBuff;
        }

        public static int GetTotalRemainingDuration(EntityState entityState, BuffType affectedBuffType)
        {
            int totalDuration = 0;
            // Sums the durations of every buff in the given category. Stacked instances each add
            // their own turns.
            foreach(BuffState buffState in entityState.Buffs)
            {
                if(GetBuffType(buffState.Type) == affectedBuffType)
                {
                    totalDuration += buffState.Duration;
                }
            }

            return totalDuration;
        }

        public static int GetHighestRemainingDuration(EntityState entityState, BuffType affectedBuffType)
        {
            int highestDuration = 0;
            foreach (BuffState buffState in entityState.Buffs)
            {
                if (GetBuffType(buffState.Type) == affectedBuffType)
                {
                    if(buffState.Duration > highestDuration)
                    {
                        highestDuration = buffState.Duration;
                    }
                }
            }

            return highestDuration;
        }

        public static int GetRemainingDuration(EntityState entityState, Buff buffType)
        {
            // Returns the duration of the first matching instance, or 0 when the entity does not
            // have the buff.
            int remainingDuration = 0;
            foreach (BuffState buffState in entityState.Buffs)
            {
                if (buffState.Type == buffType)
                {
                    remainingDuration = buffState.Duration;
                    break;
                }
            }

            return remainingDuration;
        }

        // Buffs are categorized as either Offensive or Defensive            
        public static BuffType[] _type = new BuffType[(int)Buff.Count] {
            BuffType.Defensive,   //Buff.DamageReductionAura,
            BuffType.Defensive,   //Buff.ShieldGuard,
            BuffType.Defensive,   //Buff.Protected,
            BuffType.Defensive,   //Buff.Reflect,
            BuffType.Offensive,   //Buff.Stealthed,
            BuffType.Offensive,   //Buff.PreciseAim,
            BuffType.Offensive,   //Buff.Focused,
            BuffType.Offensive,   //Buff.FieryAttack,
            BuffType.Defensive,   //Buff.AssassinsMark,
            BuffType.Defensive,   //Buff.Taunt,
            BuffType.Offensive,   //Buff.Bane,
            BuffType.Offensive,   //Buff.Limbo,
            BuffType.Defensive,   //Buff.Frozen,
            BuffType.Defensive,   //Buff.Weakness,
            BuffType.Offensive,   //Buff.Incinerate,
            BuffType.Defensive,   //Buff.HealingOverTime,
            BuffType.Offensive,   //Buff.Stunned,
        };

        public static BuffType GetBuffType(Buff buff)
        {
            // Buff values at or beyond Count map to Unknown instead of indexing past the category
            // table, which has the same length and order rules as _isStacking.
            if (buff >= Buff.Count)
            {
                return BuffType.Unknown;
            }

            return _type[(int)buff];
        }

        public static void ClearAllBuffs(EntityState entityState)
        {
            // Empties the list directly, without emitting any removal consequences or rescaling
            // the action bar.
            entityState.Buffs.Clear();
        }
    }
}
