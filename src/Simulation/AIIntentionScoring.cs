/*
 * Scores AI intentions by mutating each intention in place; nothing is returned. For a skill
 * intention, CalculateSkillPotentialEffects walks every effect, hit, target and component, adding
 * up expected damage, healing, kills, emergency saves and buff, debuff, strip and cleanse turns.
 * CalculateSkillScore then turns those tallies into one weighted score using the multipliers in
 * state.Ai. It rescales damage and healing in place, so effects must be gathered first. For a move
 * intention, CalculateMoveScore profiles each zone, picks the best zone, chooses the free tile in
 * that zone's area that fewest enemies have an offensive advantage over, and scores the gain
 * against the current zone.
 */
using System;
using System.Collections.Generic;

namespace Simulation
{
    public class AIIntentionScoring
    {
        /// <summary>
        /// Serves two roles: the attack value that skill output is normalised to, and the divisor
        /// that turns NearDeathHealthPercentage into a fraction of max health.
        /// </summary>
        private const int BaselineStatValue = 100;
        /// <summary>
        /// Sizes the per-zone advantage arrays; both zone loops run while the zone's numeric value
        /// is below it.
        /// </summary>
        private const int ZoneCount = 6;

        public AIIntentionScoring()
        {

        }

        #region SKILL INTENTION SCORING

        public static void CalculateSkillScore(AIHelpers.Intention intention, GameState state, EntityState entityState)
        {
            // Damage and healing are rescaled to what they would be at the baseline attack. For
            // example, with a scaled ATK of 200, a potential damage of 500 becomes 500 * 100 / 200
            // = 250. This is done in place, so a second call on the same intention would scale the
            // values again.
            int currentAttackStat = ScalingHelpers.GetScaledStat(Stat.ATK, BaselineStatValue, entityState.Level, entityState.StarLevel);
            intention.potentialDamage = (intention.potentialDamage * BaselineStatValue) / currentAttackStat;
            intention.potentialHealing = (intention.potentialHealing * BaselineStatValue) / currentAttackStat;

            // The score is rebuilt from zero as a weighted sum of the tallies gathered by
            // CalculateSkillPotentialEffects.
            intention.score = 0;
            intention.score += intention.potentialDamage * state.Ai.SkillDamageMulitplier;
            intention.score += intention.potentialHealing * state.Ai.SkillHealingMultiplier;
            intention.score += intention.nbrPotentialKills * state.Ai.SkillKillPotentialMultiplier;
            intention.score += intention.nbrEmergencySaves * state.Ai.SkillEmergencyHealMultiplier;
            intention.score += intention.beneficialEffectTurns * state.Ai.SkillBuffTurnsMultiplier;
            intention.score += intention.beneficialEffectApplications * state.Ai.SkillBuffApplicationMultiplier;
            intention.score += intention.detrementalEffectTurns * state.Ai.SkillDebuffTurnsMultiplier;
            intention.score += intention.detrementalEffectApplications * state.Ai.SkillDebuffApplicationMultiplier;
            intention.score += intention.stripTurns * state.Ai.SkillStripTurnsMultiplier;
            intention.score += intention.cleanseTurns * state.Ai.SkillCleanseTurnsMultiplier;
        }

        public static void CalculateSkillPotentialEffects(AIHelpers.Intention intention, GameState state, EntityState entityState)
        {
            // Setup Fields
            SkillState skill = intention.skill;
            // Only adds to the intention's tallies and never resets them, so they must start
            // cleared. A skill with null or empty Effects contributes nothing.
            if (skill.Effects != null && skill.Effects.Length > 0)
            {
                for (int effectIdx = 0; effectIdx < skill.Effects.Length; effectIdx++)
                {
                    EvaluateSkillEffect(intention, state, skill, skill.Effects[effectIdx], entityState, effectIdx);
                }
            }
        }

        private static void EvaluateSkillEffect(AIHelpers.Intention intention, GameState state, SkillState skillState, SkillState.Effect skillEffect, EntityState sourceEntity, int effectIdx)
        {
            SkillEffectTeam targetTeam = skillEffect.TargetTeam;
            // Resolves which concrete team the effect aims at, relative to the caster's own team.
            Team team = TeamHelpers.GetTeamFromSkillTargetTeam(sourceEntity.Team, targetTeam);

            // Targets are fetched again on every hit and each one is evaluated per hit. For
            // example, a 3-hit effect that reaches 2 targets runs 6 hit evaluations and adds 6
            // separate damage amounts.
            for (int hitIdx = 0; hitIdx < skillEffect.Hits; hitIdx++)
            {
                List<EntityState> targets = SkillHelpers.GetTargets(state, sourceEntity.Id, intention.targetId, intention.x, intention.z, skillState, skillEffect, team);

                foreach (EntityState target in targets)
                {
                    EvaluateSkillEffectHit(intention, state, skillEffect, sourceEntity, target);
                }
            }
        }

        public static void EvaluateSkillEffectHit(AIHelpers.Intention intention, GameState state, SkillState.Effect skillEffect, EntityState sourceEntity, EntityState destEntity)
        {
            // Each component is evaluated against this one target. A null component list adds
            // nothing, and component types not listed below are ignored.
            if (skillEffect.Components != null)
            {
                for (int componentIdx = 0; componentIdx < skillEffect.Components.Length; componentIdx++)
                {
                    switch (skillEffect.Components[componentIdx]._type)
                    {
                        case SkillState.Component.Type.Damage:
                            EvaluateDamageComponent(intention, skillEffect.Components[componentIdx], sourceEntity, destEntity);
                            break;
                        case SkillState.Component.Type.ApplyBuff:
                            EvaluateApplyBuffComponent(intention, state, skillEffect.Components[componentIdx], sourceEntity, destEntity);
                            break;
                        case SkillState.Component.Type.Heal:
                            EvaluateHealComponent(state, intention, skillEffect.Components[componentIdx], sourceEntity, destEntity);
                            break;
                        case SkillState.Component.Type.Taunt:
                            EvaluateTauntComponent(intention, state, skillEffect.Components[componentIdx], sourceEntity, destEntity);
                            break;
                        case SkillState.Component.Type.Strip:
                        case SkillState.Component.Type.StripAll:
                        case SkillState.Component.Type.Cleanse:
                        case SkillState.Component.Type.CleanseAll:
                            // All four removal variants share one evaluator, which tells them
                            // apart by the component's _type.
                            EvaluateCleanseOrStripComponent(intention, state, skillEffect.Components[componentIdx], sourceEntity, destEntity);
                            break;
                    }
                }
            }
        }

        public static void EvaluateDamageComponent(AIHelpers.Intention intention, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            int dmg = CombatHelpers.CalculateDamage(component, sourceEntity, destEntity, HitEfficiency.Normal);
            intention.potentialDamage += dmg;
            // A potential kill is counted when this single component's damage alone reaches the
            // target's current health.
            if (dmg >= destEntity.CurrentHealth)
            {
                intention.nbrPotentialKills++;
            }
        }

        public static void EvaluateApplyBuffComponent(AIHelpers.Intention intention, GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            Buff buffType = component._buff;
            BuffType impactType = BuffHelpers.GetBuffType(buffType);
            // Buffs in the Offensive category go to the detrimental tallies and all others go to
            // the beneficial ones. Stacking buffs count their full duration, because each
            // application adds a new instance.
            if (BuffHelpers.IsStacking(buffType))
            {
                // For example, a 3-turn stacking buff with _activationRate 2 adds 6 turns and 2
                // applications.
                int duration = (component._buffDuration * component._activationRate);

                if(impactType == BuffType.Offensive)
                {
                    intention.detrementalEffectTurns += duration;
                    intention.detrementalEffectApplications += component._activationRate;
                }
                else
                {
                    intention.beneficialEffectTurns += duration;
                    intention.beneficialEffectApplications += component._activationRate;
                }
            }   
            else
            {
                // A non-stacking buff only counts the turns it would extend beyond what the target
                // already has. For example, with _buffDuration 3, 1 turn remaining and rate 2, the
                // extension is 2 and the duration counted is 4. An application is only counted
                // when the target has no remaining turns of that buff.
                int remainingDuration = BuffHelpers.GetRemainingDuration(destEntity, buffType);
                int durationIncrease = Math.Max(0, component._buffDuration - remainingDuration);
                int duration = durationIncrease * component._activationRate;

                if (impactType == BuffType.Offensive)
                {
                    intention.detrementalEffectTurns += duration;
                    if(remainingDuration == 0)
                    {
                        intention.detrementalEffectApplications += component._activationRate;
                    }
                }
                else
                {
                    intention.beneficialEffectTurns += duration;
                    if (remainingDuration == 0)
                    {
                        intention.beneficialEffectApplications += component._activationRate;
                    }
                }
            }
        }

        public static void EvaluateTauntComponent(AIHelpers.Intention intention, GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            // Taunt follows the same extension rule as non-stacking buffs, and it is always
            // counted as detrimental.
            int remainingDuration = BuffHelpers.GetRemainingDuration(destEntity, Buff.Taunt);
            int durationIncrease = Math.Max(0, component._buffDuration - remainingDuration);
            int duration = durationIncrease * component._activationRate;
            intention.detrementalEffectTurns += duration;
            if (remainingDuration == 0)
            {
                intention.detrementalEffectApplications += component._activationRate;
            }
        }

        public static void EvaluateCleanseOrStripComponent(AIHelpers.Intention intention, GameState state, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            // Strip and StripAll remove Defensive buffs and feed stripTurns; Cleanse and
            // CleanseAll remove Offensive buffs and feed cleanseTurns.
            bool cleanseOrStrip = component._type == SkillState.Component.Type.Strip || component._type == SkillState.Component.Type.StripAll;
            BuffType affectedBuffType = cleanseOrStrip ? BuffType.Defensive : BuffType.Offensive;
            bool removeAllDurationBuffType = component._type == SkillState.Component.Type.CleanseAll || component._type == SkillState.Component.Type.StripAll;
            int duration = 0;
            // The "All" variants take the sum of the remaining durations and the others take the
            // single longest. For example, with matching buffs at 2 and 3 turns, StripAll counts 5
            // and Strip counts 3.
            if (removeAllDurationBuffType)
            {
                duration = BuffHelpers.GetTotalRemainingDuration(destEntity, affectedBuffType);
            }
            else
            {
                duration = BuffHelpers.GetHighestRemainingDuration(destEntity, affectedBuffType);
            }

            int modifiedDuration = duration * component._activationRate;

            if (cleanseOrStrip)
            {
                intention.stripTurns += modifiedDuration;
            }
            else
            {
                intention.cleanseTurns += modifiedDuration;
            }
        }

        public static void EvaluateHealComponent(GameState state, AIHelpers.Intention intention, SkillState.Component component, EntityState sourceEntity, EntityState destEntity)
        {
            int heal = CombatHelpers.CalculateHealing(component, sourceEntity, destEntity);
            intention.potentialHealing += heal;

            // The threshold is a percentage of max health. For example, MaxHealth 1000 with
            // NearDeathHealthPercentage 25 gives 250. The target's health is checked as it stands,
            // not after this heal.
            int nearDeathHealth = (destEntity.MaxHealth * state.Ai.NearDeathHealthPercentage) / BaselineStatValue;
            if (destEntity.CurrentHealth <= nearDeathHealth)
            {
                intention.nbrEmergencySaves++;
            }
        }
        #endregion
        #region MOVE INTENTION SCORING
        public static void CalculateMoveScore(AIHelpers.Intention intention, GameState state, EntityState entityState)
        {
            // Builds a move intention whose position and score depend on both the alive allies and
            // the alive opposing entities.
            Team stance = entityState.Team;
            Team opposingStance = TeamHelpers.GetOpposingTeam(stance);
            List<EntityState> allies = EntityHelpers.GetAllAliveEntitiesOfTeam(state, stance);
            List<EntityState> enemies = EntityHelpers.GetAllAliveEntitiesOfTeam(state, opposingStance);

            // Profile Zones:
            int[] offensivePositionalAdvantage = new int[ZoneCount];
            // Each slot counts how many entities give this zone an advantage. Only one of the two
            // arrays is filled for each zone.
            int[] defensivePositionalAdvantage = new int[ZoneCount];
            // Offensive and Defensive for each zone:
            for (Zone zone = Zone.Artillery; (int)zone < ZoneCount; zone++)
            {
                offensivePositionalAdvantage[(int)zone] = 0;
                // Support zones count allies, other than the mover, whose target zone flags get a
                // defensive advantage from that zone. Every other zone counts enemies whose flags
                // give the zone an offensive advantage.
                if(zone == Zone.SupportLeft || zone == Zone.SupportRight)
                {
                    for (int enemyIdx = 0; enemyIdx < allies.Count; enemyIdx++)
                    {
                        EntityState ally = allies[enemyIdx];

                        if (ally.Id.Equals(entityState.Id))
                        {
                            continue;
                        }

                        if (CombatHelpers.HasDefensivePositionalAdvantage(zone, ally._targetZoneFlags))
                        {
                            defensivePositionalAdvantage[(int)zone]++;
                        }
                    }
                }
                else
                {
                    for (int enemyIdx = 0; enemyIdx < enemies.Count; enemyIdx++)
                    {
                        EntityState enemy = enemies[enemyIdx];
                        if (CombatHelpers.HasOffensivePositionalAdvantage(zone, enemy._targetZoneFlags))
                        {
                            offensivePositionalAdvantage[(int)zone]++;
                        }
                    }
                }
            }

            // Determine Rank of Skill Effects
            int skillsWithHeals = 0;
            // Counts ApplyBuff and Heal components in friendly-targeted effects across all
            // non-null skills. These are counted per component, so a skill with two heal
            // components adds 2.
            int skillsWithBenificialEffects = 0;
            for (int skillIdx = 0; skillIdx < entityState.Skills.Length; skillIdx++)
            {
                if (entityState.Skills[skillIdx] != null)
                {
                    SkillState skillState = entityState.Skills[skillIdx];
                    for (int effectIdx = 0; effectIdx < skillState.Effects.Length; effectIdx++)
                    {
                        SkillState.Effect effect = skillState.Effects[effectIdx];
                        if (effect.TargetTeam == SkillEffectTeam.Friendly)
                        {
                            for (int componentIdx = 0; componentIdx < effect.Components.Length; componentIdx++)
                            {
                                var component = effect.Components[componentIdx];
                                if (component._type == SkillState.Component.Type.ApplyBuff)
                                {
                                    skillsWithBenificialEffects++;
                                }
                                else if (component._type==SkillState.Component.Type.Heal)
                                {
                                    skillsWithHeals++;
                                }
                            }
                        }
                    }
                }
            }

            Zone bestZone = entityState._zone;
            // Starting at Int32.MinValue means the first zone evaluated always becomes the best.
            // Because the later comparison is strict, a tie keeps the earlier zone.
            int bestZoneScore = Int32.MinValue;
            int currentZoneScore = 0;
            int bestDefHeal = 0;
            int bestDefBuff = 0;
            int bestOffDmg = 0;
            int currDefHeal = 0;
            int currDefBuff = 0;
            int currOffDmg = 0;
            for (Zone zone = Zone.Artillery; (int)zone < ZoneCount; zone++)
            {
                int defHeal = 0;
                int defBuff = 0;
                int offDmg = 0;
                int score = CalculateZoneScore(state, offensivePositionalAdvantage[(int)zone], defensivePositionalAdvantage[(int)zone], skillsWithHeals, skillsWithBenificialEffects, ref defHeal, ref defBuff, ref offDmg);
                if (score > bestZoneScore)
                {
                    bestZone = zone;
                    bestZoneScore = score;
                    bestDefHeal = defHeal;
                    bestDefBuff = defBuff;
                    bestOffDmg = offDmg;
                }

                // Captures the score and its parts for the zone the entity currently stands in, so
                // the improvement can be measured against it.
                if(zone == entityState._zone)
                {
                    currentZoneScore = score;
                    currDefHeal = defHeal;
                    currDefBuff = defBuff;
                    currOffDmg = offDmg;
                }
            }

            // Counts enemies whose zone has an offensive advantage against the entity's current
            // target zone flags, which is the baseline for the tile search.
            int offensiveAdvantageBeforeMove = 0;
            for (int enemyIdx = 0; enemyIdx < enemies.Count; enemyIdx++)
            {
                EntityState enemy = enemies[enemyIdx];
                if (CombatHelpers.HasOffensivePositionalAdvantage(enemy._zone, entityState._targetZoneFlags))
                {
                    offensiveAdvantageBeforeMove++;
                }
            }

            // The zone area is read as pairs of Pos2d entries, each pair giving the inclusive
            // minimum and maximum corners of a rectangle.
            Pos2d[] bestMoveArea = state.ZoneArea[(int)stance][(int)bestZone];
            bool foundMove = false;
            int tileBestX = entityState.Position.X;
            int tileBestZ = entityState.Position.Z;
            int tileBestEnemyOffAdvantages = int.MaxValue;
            for (int iRange = 0; iRange < bestMoveArea.Length; iRange += 2)
            {
                for (int x = bestMoveArea[iRange].X; x <= bestMoveArea[iRange + 1].X; x++)
                {
                    for (int z = bestMoveArea[iRange].Z; z <= bestMoveArea[iRange + 1].Z; z++)
                    {
                        
                        // Occupied tiles are skipped. If every tile is occupied or the area is
                        // empty, foundMove stays false.
                        if (PathfindingHelpers.IsTileOccupied(state, new Pos2d(x, z)))
                        {
                            continue;
                        }
                        TargetZoneFlag tileTargetZoneFlags = GridHelpers.GetTargetZoneFlagsFromPosition(state, stance, x, z);
                        int offensiveAdvantageAfterMove = 0;
                        for (int enemyIdx = 0; enemyIdx < enemies.Count; enemyIdx++)
                        {
                            EntityState enemy = enemies[enemyIdx];
                            if (CombatHelpers.HasOffensivePositionalAdvantage(enemy._zone, tileTargetZoneFlags))
                            {
                                offensiveAdvantageAfterMove++;
                            }
                        }

                        // Keeps the first free tile that is exposed to the fewest enemy
                        // advantages. Starting from int.MaxValue means any free tile beats the
                        // initial value.
                        if (offensiveAdvantageAfterMove < tileBestEnemyOffAdvantages)
                        {
                            foundMove = true;
                            tileBestEnemyOffAdvantages = offensiveAdvantageAfterMove;
                            tileBestX = x;
                            tileBestZ = z;
                        }
                    }
                }
            }
            intention.x = tileBestX;
            intention.z = tileBestZ;
            // When no free tile exists, the intention keeps the current position and gets a zero
            // score and zero improvement counts.
            if (!foundMove)
            {
                intention.score = 0;
                intention.zoneImprovementBuffCnt = 0;
                intention.zoneImprovementHealCnt = 0;
                intention.zoneImprovementDamageCnt = 0;
                intention.positionalAdvantageImprovementCnt = 0;
            }
            else
            {
                intention.zoneImprovementBuffCnt = bestDefBuff - currDefBuff;
                intention.zoneImprovementHealCnt = bestDefHeal - currDefHeal;
                intention.zoneImprovementDamageCnt = bestOffDmg - currOffDmg;
                // For example, going from 3 enemies with an advantage down to 1 gives an
                // improvement of 2, which is then weighted by the movement multiplier.
                intention.positionalAdvantageImprovementCnt = offensiveAdvantageBeforeMove - tileBestEnemyOffAdvantages;

                int positionalAdvantageImprovementScore = intention.positionalAdvantageImprovementCnt * state.Ai.MovementEnemyPositionalAdvantageImprovementMultiplier;

                intention.score = bestZoneScore - currentZoneScore + positionalAdvantageImprovementScore;
            }
        }

        private static int CalculateZoneScore(GameState state, int offensivePositionalAdvantage, int defensivePositionalAdvantage, int skillsWithHeals, int skillsWithBenificialEffects, ref int defHeal, ref int defBuff, ref int offDmg)
        {
            int score = 0;
            defHeal = 0;
            defBuff = 0;
            offDmg = 0;
            // The defensive terms only count when the unit has at least one heal or buff
            // component. For example, a defensive advantage of 2 with 1 heal and 3 buffs gives
            // defHeal 2 and defBuff 6. offDmg is always the raw offensive advantage count.
            if (skillsWithHeals > 0 || skillsWithBenificialEffects > 0)
            {
                defHeal = defensivePositionalAdvantage * skillsWithHeals;
                score += defHeal * state.Ai.MovementDefensivePositionalAdvantageHealingMultiplier;
                defBuff = defensivePositionalAdvantage * skillsWithBenificialEffects;
                score += defBuff * state.Ai.MovementDefensivePositionalAdvantageBuffMultiplier;
            }
            offDmg = offensivePositionalAdvantage;
            score += offDmg * state.Ai.MovementOffensivePositionalAdvantageMultiplier;
            return score;
        }
        #endregion
    }
}
