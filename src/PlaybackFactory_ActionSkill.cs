/*
 * Builds the playback tree for one skill use from the simulation's consequence list.
 * AddSkillConsequences takes the skill, user, target and target cell from the first UseSkill
 * consequence. It takes the scripted path when SkillScriptManager returns a script for that key
 * and the standard path otherwise. Both paths start with a skill-usage segment, then walk the
 * skill data's effects and each effect's hits. At each level a script entry, when present,
 * supplies its own segments, and a missing entry falls back to the standard builder for that
 * level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class PlaybackFactory_ActionSkill
{
    /// <summary>
    /// Spacing in seconds between successive hits on the standard path; hit n is delayed n times
    /// this value.
    /// </summary>
    private const float DefaultDelayBetweenHits = 0.2f;
    private const float DefaultDelayBetweenAttackAndHit = 0.5f;


    #region Skill Consequences

    /// <summary>
    /// Entry point for one skill's consequences; segments are appended to the given playback in the
    /// order they are built.
    /// </summary>
    public static void AddSkillConsequences(EntityVisualization visualization, Playback playback, List<Simulation.Consequence> consequences)
    {
        string skillKey = string.Empty;
        string entityId = string.Empty;
        string targetId = string.Empty;
        int targetX = -1;
        int targetZ = -1;

        // Only the first UseSkill consequence is read, and the break leaves any later ones
        // unscanned. The direct casts throw InvalidCastException if an argument holds another
        // type.
        foreach (Simulation.Consequence consequence in consequences)
        {
            if (consequence.ConsequenceType == Simulation.Consequence.Type.UseSkill)
            {
                skillKey = (string)consequence._arguments["skillId"];
                entityId = (string)consequence._arguments["entityId"];
                targetId = (string)consequence._arguments["targetId"];
                targetX = (int)consequence._arguments["targetX"];
                targetZ = (int)consequence._arguments["targetZ"];
                break;
            }
        }

        // A script registered for the key takes precedence; otherwise the visuals are built from
        // the skill data alone.
        SkillScript skillScript = SkillScriptManager.Instance.GetSkillScript(skillKey);
        if (skillScript != null)
        {
            AddScriptedSkillConsequences(skillScript, skillKey, entityId, targetId, targetX, targetZ, visualization, playback, consequences);
        }
        else
        {
            AddStandardSkillConsequences(skillKey, entityId, targetId, targetX, targetZ, visualization, playback, consequences);
        }
    }

    /// <summary>
    /// Scripted path: nothing is added when no SkillData exists for the key, not even the usage
    /// animation.
    /// </summary>
    private static void AddScriptedSkillConsequences(SkillScript skillScript, string skillKey, string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences)
    {
        SkillData skillData = GameData.Content.GetData<SkillData>(skillKey);
        if (skillData != null)
        {
            // The effect count comes from SkillData, not from the script, so a script can only
            // override effects by index and never adds extra ones.
            int numEffects = skillData.Effects.Count;

            // Create a playback node that has actor play the skill usage animation from the very beginning of the playback for this skill
            PlaybackSegment skillUsageSegment = CreateSkillUsageSegment(visualization, entityId, skillKey);
            parent.AddSegment(skillUsageSegment);

            // Create execution visuals/playbacks for any of the skill segments
            foreach (SkillScriptSegment segment in skillScript.Segments)
            {
                // Skill-level script segments go straight onto the parent, ahead of any effect
                // playback. The last two arguments name no effect or hit (-1), while the effect
                // and hit levels below pass their own indices.
                segment.CreatePlaybackSegment(entityId, targetId, targetX, targetZ, visualization, parent, consequences, -1, -1);
            }

            // Create execution visuals/playbacks for each skill effect
            {
                SkillScript.SequencingMode effectSequencingMode = skillScript.EffectSequencingMode;

                // In parallel mode a wait-for-visuals segment comes before the per-effect nodes,
                // so those nodes are queued after the visuals added above.
                if (effectSequencingMode == SkillScript.SequencingMode.Parallel)
                {
                    PlaybackSegment waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                    parent.AddSegment(waitSegment);
                }

                for (int effectIdx = 0; effectIdx < numEffects; effectIdx++)
                {
                    // Sequential mode appends every effect's segments to the parent in turn.
                    // Parallel mode gives each effect its own child Playback with WaitNone, so the
                    // parent does not wait on one effect before starting the next.
                    Playback effectPlaybackNode = parent;
                    if (effectSequencingMode == SkillScript.SequencingMode.Parallel)
                    {
                        effectPlaybackNode = new Playback();
                        effectPlaybackNode.WaitMode = PlaybackSegment.EWaitMode.WaitNone;
                        parent.AddSegment(effectPlaybackNode);
                    }

                    // A null script effect for this index falls back to the standard per-effect
                    // visuals, built into the same node.
                    SkillScript_Effect skillScriptEffect = skillScript.GetSkillScriptEffect(effectIdx);
                    if (skillScriptEffect != null)
                    {
                        AddScriptedSkillConsequencesForEffect(effectIdx, skillScriptEffect, skillData, entityId, targetId, targetX, targetZ, visualization, effectPlaybackNode, consequences);
                    }
                    else
                    {
                        AddStandardSkillConsequencesForEffect(effectIdx, skillData, entityId, targetId, targetX, targetZ, visualization, effectPlaybackNode, consequences);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the skill level one step down: effect script segments come first, then one playback
    /// per hit. The hit count comes from SkillData, and the effect script's HitSequencingMode
    /// decides whether hits are sequential or parallel.
    /// </summary>
    private static void AddScriptedSkillConsequencesForEffect(int effectIdx, SkillScript_Effect effectScript, SkillData skillData, string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences)
    {
        // Create execution visuals/playbacks for any of the effect segments
        foreach (SkillScriptSegment segment in effectScript.Segments)
        {
            segment.CreatePlaybackSegment(entityId, targetId, targetX, targetZ, visualization, parent, consequences, effectIdx, -1);
        }

        // Create execution visuals/playbacks for each effect hit
        {
            int numHits = skillData.Effects[effectIdx].Hits;
            SkillScript.SequencingMode hitSequencingMode = effectScript.HitSequencingMode;

            if (hitSequencingMode == SkillScript.SequencingMode.Parallel)
            {
                PlaybackSegment waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                parent.AddSegment(waitSegment);
            }

            for (int hit = 0; hit < numHits; hit++)
            {
                Playback hitPlaybackNode = parent;
                if (hitSequencingMode == SkillScript.SequencingMode.Parallel)
                {
                    hitPlaybackNode = new Playback();
                    hitPlaybackNode.WaitMode = PlaybackSegment.EWaitMode.WaitNone;
                    parent.AddSegment(hitPlaybackNode);

                    // Only parallel hits after the first get a delay, and only when HitDelay is
                    // positive. The delay grows with the index (HitDelay 0.25 gives hit 2 a 0.5 s
                    // delay), so side-by-side hit nodes are staggered. Sequential hits get no
                    // delay.
                    if (hit > 0 && effectScript.HitDelay > 0f)
                    {
                        // add in delay between the hits if this is not the very first hit
                        PlaybackSegment delaySegment = PlaybackFactory.CreateDelaySegment(hit * effectScript.HitDelay);
                        hitPlaybackNode.AddSegment(delaySegment);

                        // make sure that the delay has finished before playing this hit
                        PlaybackSegment waitSegment = PlaybackFactory.CreateWaitForAllSegment();
                        hitPlaybackNode.AddSegment(waitSegment);
                    }
                }

                // As with effects, a missing hit script falls back to plain consequence playback
                // for exactly this effect and hit.
                SkillScript_Hit skillScriptHit = effectScript.GetSkillScriptHit(hit);
                if (skillScriptHit != null)
                {
                    AddScriptedSkillConsequencesForHit(effectIdx, hit, skillScriptHit, skillData, entityId, targetId, targetX, targetZ, visualization, hitPlaybackNode, consequences);
                }
                else
                {
                    AddStandardSkillConsequencesForHit(visualization, hitPlaybackNode, consequences, effectIdx, hit);
                }
            }
        }
    }

    /// <summary>
    /// Leaf of the scripted path: only the hit script's segments are added, each given both indices
    /// along with the full consequence list. No standard consequence playback is added here.
    /// </summary>
    private static void AddScriptedSkillConsequencesForHit(int effectIdx, int hitIdx, SkillScript_Hit hitScript, SkillData skillData, string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences)
    {
        // Create execution visuals/playbacks for any of the hit segments
        foreach (SkillScriptSegment segment in hitScript.Segments)
        {
            segment.CreatePlaybackSegment(entityId, targetId, targetX, targetZ, visualization, parent, consequences, effectIdx, hitIdx);
        }
    }

    /// <summary>
    /// Standard path with no script. After the usage segment, each effect in SkillData is built in
    /// order on the parent itself. Nothing is added when the key has no SkillData.
    /// </summary>
    private static void AddStandardSkillConsequences(string skillKey, string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences)
    {
        SkillData skillData = GameData.Content.GetData<SkillData>(skillKey);
        if (skillData != null)
        {
            int numEffects = skillData.Effects.Count;

            // Create a playback node that has actor play the skill usage animation from the very beginning of the playback for this skill
            PlaybackSegment skillUsageSegment = CreateSkillUsageSegment(visualization, entityId, skillKey);
            parent.AddSegment(skillUsageSegment);

            // Create execution visuals/playbacks for each skill effect
            for (int effectIdx = 0; effectIdx < numEffects; effectIdx++)
            {
                AddStandardSkillConsequencesForEffect(effectIdx, skillData, entityId, targetId, targetX, targetZ, visualization, parent, consequences);
            }
        }
    }

    /// <summary>
    /// Picks the visuals for one effect from its target team string: attack visuals for Opposing or
    /// Any, a radio signal for Friendly, and only a warning for anything else. In both handled
    /// cases each hit gets its own WaitNone child node, so hits are staggered by delay rather than
    /// run one after another.
    /// </summary>
    private static void AddStandardSkillConsequencesForEffect(int effectIdx, SkillData skillData, string entityId, string targetId, int targetX, int targetZ, EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences)
    {
        Simulation.SkillEffectTeam targetTeam = EnumHelpers.GetSkillTargetTeamFromString(skillData.Effects[effectIdx].TargetTeamKey);

        switch (targetTeam)
        {
            case Simulation.SkillEffectTeam.Opposing:
            case Simulation.SkillEffectTeam.Any:
                {
                    // The aim segment is itself WaitNone, so the explicit waits before and after
                    // it keep it apart from earlier playback and from the first shot.
                    PlaybackSegment waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                    parent.AddSegment(waitSegment);

                    PlaybackSegment aimSegment = CreateAimSegment(visualization, entityId, targetId);
                    parent.AddSegment(aimSegment);

                    waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                    parent.AddSegment(waitSegment);

                    // The hit count is reread from SkillData on every pass; zero hits leaves only
                    // the waits and the aim.
                    for (int hit = 0; hit < skillData.Effects[effectIdx].Hits; hit++)
                    {
                        Playback hitPlaybackNode = new Playback();
                        hitPlaybackNode.WaitMode = PlaybackSegment.EWaitMode.WaitNone;
                        parent.AddSegment(hitPlaybackNode);

                        // The first hit starts at once, and hit n waits n × 0.2 s, so three hits
                        // fire at 0, 0.2 and 0.4 s into their nodes. Here the delay itself is
                        // marked WaitVisual, instead of being followed by a wait-for-all segment
                        // as on the scripted path.
                        if (hit > 0)
                        {
                            // add in delay between the hits if this is not the very first hit
                            waitSegment = PlaybackFactory.CreateDelaySegment(hit * DefaultDelayBetweenHits);
                            waitSegment.WaitMode = PlaybackSegment.EWaitMode.WaitVisual;
                            hitPlaybackNode.AddSegment(waitSegment);
                        }

                        PlaybackSegment shootSegment = CreateShootSegment(visualization, entityId);
                        shootSegment.WaitMode = PlaybackSegment.EWaitMode.WaitVisual;
                        hitPlaybackNode.AddSegment(shootSegment);

                        // The projectile is WaitNone, so the hit effect starts together with it.
                        // Both effects use the target's RayCast locator and the attacker's Gun0 as
                        // the source, and only the hit effect is marked WaitVisual ahead of this
                        // hit's consequences.
                        PlaybackSegment projectileSegment = CreatePlayEffectSegment(visualization, entityId, targetId, targetX, targetZ, "DefaultProjectile", EntityVisualization.ContextualEntity.Target, Tank.Locator.RayCast, EntityVisualization.ContextualEntity.Attacker, Tank.Locator.Gun0);
                        projectileSegment.WaitMode = PlaybackSegment.EWaitMode.WaitNone;
                        hitPlaybackNode.AddSegment(projectileSegment);

                        PlaybackSegment vfxSegment = CreatePlayEffectSegment(visualization, entityId, targetId, targetX, targetZ, "DefaultHitEffect", EntityVisualization.ContextualEntity.Target, Tank.Locator.RayCast, EntityVisualization.ContextualEntity.Attacker, Tank.Locator.Gun0);
                        vfxSegment.WaitMode = PlaybackSegment.EWaitMode.WaitVisual;
                        hitPlaybackNode.AddSegment(vfxSegment);

                        AddStandardSkillConsequencesForHit(visualization, hitPlaybackNode, consequences, effectIdx, hit);
                    }
                }
                break;

            // Friendly effects show no aim or shot. A radio signal plays on the attacker's Base
            // locator with no target cell (-1, -1), between two visual waits, and each hit node
            // carries only the delay and the consequences.
            case Simulation.SkillEffectTeam.Friendly:
                {
                    PlaybackSegment waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                    parent.AddSegment(waitSegment);

                    PlaybackSegment radioSignalSegment = CreatePlayEffectSegment(visualization, entityId, targetId, -1, -1, "RadioSignal", EntityVisualization.ContextualEntity.Attacker, Tank.Locator.Base, EntityVisualization.ContextualEntity.Attacker, Tank.Locator.Base);
                    parent.AddSegment(radioSignalSegment);

                    waitSegment = PlaybackFactory.CreateWaitForVisualsSegment();
                    parent.AddSegment(waitSegment);

                    for (int hit = 0; hit < skillData.Effects[effectIdx].Hits; hit++)
                    {
                        Playback hitPlaybackNode = new Playback();
                        hitPlaybackNode.WaitMode = PlaybackSegment.EWaitMode.WaitNone;
                        parent.AddSegment(hitPlaybackNode);

                        if (hit > 0)
                        {
                            // add in delay between the hits if this is not the very first hit
                            waitSegment = PlaybackFactory.CreateDelaySegment(hit * DefaultDelayBetweenHits);
                            waitSegment.WaitMode = PlaybackSegment.EWaitMode.WaitVisual;
                            hitPlaybackNode.AddSegment(waitSegment);
                        }

                        AddStandardSkillConsequencesForHit(visualization, hitPlaybackNode, consequences, effectIdx, hit);
                    }
                }
                break;

            // An unrecognised team adds nothing for this effect. The warning names the skill and
            // the effect index, and the caller's loop goes on to the remaining effects.
            default:
                Debug.LogWarning(string.Format("Skill '{0}' effect #{1} has an undefined target team!", skillData.Name, effectIdx));
                break;
        }
    }

    /// <summary>
    /// Adds playback for every consequence whose HitIdx and EffectIdx match, keeping list order. A
    /// value of -1 for either argument matches anything, so effectIdx 1 with hitIdx -1 takes all of
    /// effect 1's consequences whatever their hit.
    /// </summary>
    public static void AddStandardSkillConsequencesForHit(EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, int effectIdx, int hitIdx)
    {
        foreach (Simulation.Consequence consequence in consequences)
        {
            if (consequence.HitIdx == hitIdx || hitIdx == -1)
            {
                if (consequence.EffectIdx == effectIdx || effectIdx == -1)
                {
                    PlaybackFactory.AddConsequencePlayback(visualization, parent, consequence);
                }
            }
        }
    }

    #endregion


    #region Skill Segments

    /// <summary>
    /// Aim and shoot both use gun index 0, acting on the entity playback the visualization returns
    /// for the acting entity.
    /// </summary>
    private static PlaybackSegment CreateAimSegment(EntityVisualization visualization, string entityId, string targetId)
    {
        EntityPlayback entityPlayback = visualization.GetEntityPlayback(entityId);
        return new PlaybackSegment_Aim(visualization, entityPlayback, entityId, targetId, 0);
    }

    private static PlaybackSegment CreateShootSegment(EntityVisualization visualization, string entityId)
    {
        EntityPlayback entityPlayback = visualization.GetEntityPlayback(entityId);
        return new PlaybackSegment_Shoot(visualization, entityPlayback, 0);
    }

    private static PlaybackSegment CreateSkillUsageSegment(EntityVisualization visualization, string entityId, string skillKey)
    {
        EntityPlayback entityPlayback = visualization.GetEntityPlayback(entityId);
        return new PlaybackSegment_SkillUsage(visualization, entityPlayback, skillKey);
    }

    /// <summary>
    /// The locator and source arguments default to Base on the attacker. The segment is bound to
    /// the acting entity's playback even when the effect plays on the target.
    /// </summary>
    private static PlaybackSegment CreatePlayEffectSegment(EntityVisualization visualization, string entityId, string targetId, int targetX, int targetZ, string effectId, EntityVisualization.ContextualEntity entity, Tank.Locator locator = Tank.Locator.Base, EntityVisualization.ContextualEntity sourceEntity = EntityVisualization.ContextualEntity.Attacker, Tank.Locator sourceLocator = Tank.Locator.Base)
    {
        EntityPlayback entityPlayback = visualization.GetEntityPlayback(entityId);
        return new PlaybackSegment_PlayEffect(visualization, entityPlayback, entityId, targetId, targetX, targetZ, effectId, entity, locator, sourceEntity, sourceLocator);
    }

    #endregion
}
