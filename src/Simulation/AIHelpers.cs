/*
 * Chooses one action for an AI-controlled entity. GetBestAction runs four steps in order. It
 * collects a move intention and one intention per usable skill and target. It scores each
 * intention and adds randomness, recording a consequence for each one. It sorts the list to pick
 * the top intention. Finally it turns that intention into an Action owned by the entity. The
 * Intention list is built and changed in place by every step, so the indices set during collection
 * are what break score ties later.
 */
using System.Collections.Generic;

namespace Simulation
{
  public class AIHelpers
  {
    /// <summary>
    /// One candidate action with its target, its score and the tallies the scoring code fills in.
    /// </summary>
    public class Intention
    {
      public Action.Type actionType;
      public SkillState  skill;
      /// <summary>
      /// Set by GetPossibleIntentions from 100 upward in list order, and used only as the
      /// tie-breaker when sorting.
      /// </summary>
      public int         index;
      public string      targetId;
      public int         x;
      public int         z;
      /// <summary>
      /// Holds the score after AddRandomness; rawScore keeps the value from before the random
      /// bonus.
      /// </summary>
      public int         score;
      public int         rawScore;
      public int         potentialDamage;
      public int         potentialHealing;
      public int         beneficialEffectTurns;
      public int         beneficialEffectApplications;
      public int         detrementalEffectTurns;
      public int         detrementalEffectApplications;
      public int         stripTurns;
      public int         cleanseTurns;
      public int         nbrEmergencySaves;
      public int         nbrPotentialKills;
      public int         zoneImprovementHealCnt;
      public int         zoneImprovementBuffCnt;
      public int         zoneImprovementDamageCnt;
      public int         positionalAdvantageImprovementCnt;

      /// <summary>
      /// Zeroes the damage, healing, effect-turn, save, kill, strip and cleanse tallies so that
      /// scoring starts fresh for each intention.
      /// </summary>
      public void ClearPotentialEffects()
      {
        potentialDamage                   = 0;
        potentialHealing                  = 0;
        beneficialEffectTurns             = 0;
        detrementalEffectTurns            = 0;
        nbrEmergencySaves                 = 0;
        nbrPotentialKills                 = 0;
        stripTurns                        = 0;
        cleanseTurns                      = 0;
      }

      public override string ToString()
      {
        return string.Format(@"Score: {0} Index: {1}", score, index);
      }
    }

    public class IntentionScoreSorter : IComparer<Intention>
    {
      /// <summary>
      /// Orders by descending score, then by descending index. For example, scores 80 and 50 put
      /// the 80 first, and two scores of 60 with indices 101 and 104 put index 104 first.
      /// </summary>
      public int Compare(Intention i1, Intention i2)
      {
        if (i1.score != i2.score)
        {
          return i2.score - i1.score; // Sort highest score first.
        }

        return i2.index - i1.index;  // Sort higher index first.
      }
    }

    /// <summary>
    /// Each call builds a fresh intention list. The consequences list receives one AI-intention
    /// entry per scored intention. If no intention exists, the result is an ActionNone.
    /// </summary>
    public static Action GetBestAction(GameState state, EntityState entityState, List<Consequence> consequences)
    {
      List<Intention> intentions = new List<Intention>();
      GetPossibleIntentions(state, entityState, intentions);
      CalculateIntentionScores(state, entityState, intentions, consequences);
      Intention bestIntention = GetBestIntention(state, entityState, intentions); 
      return CreateActionFromIntention(state, entityState, bestIntention);
    }

    private static void GetPossibleIntentions(GameState state, EntityState entityState, List<Intention> potentialIntentions)
    {
      // The move intention is added first, so when present it gets index 100 and loses every score
      // tie to a skill intention.
      if (MovementHelpers.CanMove(entityState))
      {
        AddMoveIntention(state, entityState, potentialIntentions);
      }
          
      List<SkillState> availableSkills = GetPossibleSkills(state, entityState);
          
      foreach (SkillState availableSkill in availableSkills)
      {
        AddPossibleSkillTargetPermutations(state, entityState, availableSkill, potentialIntentions);
      }

      // Numbering follows list order: the move intention first, then skills in the order
      // GetPossibleSkills returned them, each expanded per target.
      int index = 100;

      foreach (Intention intention in potentialIntentions)
      {
        intention.index = index++;
      }
    }

    private static List<SkillState> GetPossibleSkills(GameState state, EntityState entityState)
    {
      List<SkillState> availableSkills = new List<SkillState>();
      TeamState team = EntityHelpers.GetTeamState(state, entityState);
      // While taunted, only skills whose base Cooldown is 0 pass, for both active skills and
      // ultimates.
      bool underTaunt = BuffHelpers.HasBuff(entityState, Buff.Taunt);

      // Walks the skill array from last to first, so later slots come first in the result and get
      // lower intention indices.
      for(int index = entityState.Skills.Length - 1; index >= 0; index--)
      {
        if (entityState.Skills[index] != null)
        {
          // Make sure it's an active skill
          if (entityState.Skills[index].Type == SkillType.Active && 
              entityState.Skills[index].RemainingCooldown <= 0)
          {
            // Tauntable skills - can't be used when taunted
            if (!underTaunt || entityState.Skills[index].Cooldown == 0)
            {
              availableSkills.Add(entityState.Skills[index]);
            }
          }

          // Check for active ultimate
          if (team != null && 
              entityState.Skills[index].Type == SkillType.Ultimate && 
              entityState.Skills[index].RemainingCooldown <= 0 && 
              entityState.Skills[index].ManaCost <= UltimateHelpers.GetAvailableManaPoints(team))
          {
            // Tauntable skills - can't be used when taunted
            if (!underTaunt || entityState.Skills[index].Cooldown == 0)
            {
              // An ultimate also needs a team and a ManaCost no higher than the team's available
              // mana points.
              availableSkills.Add(entityState.Skills[index]);
            }
          }
        }
      }
          
      return availableSkills;
    }

    /// <summary>
    /// Adds one intention per possible target. Target types other than Entity and Ground add
    /// nothing.
    /// </summary>
    private static void AddPossibleSkillTargetPermutations(GameState state, EntityState entityState, SkillState skillState, List<Intention> potentialIntentions)
    {
      if (skillState.TargetType == SkillTargetType.Entity)
      {
        List<EntityState> potentialTargets = SkillHelpers.GetPossibleTargets(state, entityState.Id, skillState.Id);
              
        foreach (EntityState targetState in potentialTargets)
        {
          Intention newIntention = new Intention();
          newIntention.actionType = Action.Type.Skill;
          newIntention.skill = skillState;
          newIntention.targetId = targetState.Id;
          potentialIntentions.Add(newIntention);
        }
      }
      else if (skillState.TargetType == SkillTargetType.Ground)
      {
        List<EntityState> potentialTargets = SkillHelpers.GetPossibleTargets(state, entityState.Id, skillState.Id);
              
        foreach (EntityState targetState in potentialTargets)
        {
          Intention newIntention = new Intention();
          newIntention.actionType = Action.Type.Skill;
          newIntention.skill = skillState;
          // Ground skills aim at the target entity's tile, while also keeping its id.
          newIntention.x = targetState.Position.X;
          newIntention.z = targetState.Position.Z;
          newIntention.targetId = targetState.Id;
          potentialIntentions.Add(newIntention);
        }
      }
    }

    public static void AddMoveIntention(GameState state, EntityState entityState, List<Intention> potentialIntentions)
    {
      // x and z start at -1. CreateActionFromIntention copies whatever values they hold when this
      // intention wins.
      Intention intention = new Intention
      {
        actionType = Action.Type.Move,
        x = -1,
        z = -1
      };

      potentialIntentions.Add(intention);
    }

    public static void CalculateIntentionScores(GameState state, EntityState entityState, List<Intention> intentions, List<Consequence> consequences)
    {
      foreach (Intention intention in intentions)
      {
        // Tallies are cleared first so no values from an earlier scoring pass remain.
        intention.ClearPotentialEffects();
        
        switch (intention.actionType)
        {
          case Action.Type.Skill:{
            // Potential effects are computed before CalculateSkillScore is called on the same
            // intention.
            AIIntentionScoring.CalculateSkillPotentialEffects(intention, state, entityState);
            AIIntentionScoring.CalculateSkillScore(            intention, state, entityState);
            break;
          }
          case Action.Type.Move:{
            AIIntentionScoring.CalculateMoveScore(intention, state, entityState);
            break;
          }
          default:{
            intention.score = 0;
            break;
          }
        }

        // Add Randomness to the score
        AddRandomness(state, intention);

        // Records the final, randomized intention.
        ConsequenceHelpers.CreateConsequence_AIIntention(consequences, entityState.Id, Consequence.Context.AI, -1, -1, intention);
      }
    }

    public static Intention GetBestIntention(GameState state, EntityState entityState, List<Intention> intentions)
    {
      if (intentions.Count > 0)
      {
        // Sorting is done in place, so the caller's list ends up in ranked order.
        intentions.Sort(new IntentionScoreSorter());

        return intentions[0];
      }

      return null;
    }


    private static void AddRandomness(GameState state, Intention intention)
    {
      // rng is drawn from state.Random.Range(0, Randomness + 1) and used as a percentage bonus.
      int rng = state.Random.Range(0, state.Ai.Randomness+1);
      intention.rawScore = intention.score;
      // Integer division truncates toward zero. For example, score 250 with rng 7 gives 1750 / 100
      // = 17, so the score becomes 267. A score of -50 with rng 10 becomes -55.
      int adjustment = (intention.score * rng) / 100;
      intention.score = intention.score + adjustment;
    }

    private static Action CreateActionFromIntention(GameState state, EntityState entityState, Intention intention)
    {
      Action action = null;

      // A null intention, from an empty list, yields a no-op action.
      if (intention == null)
      {
        action = ActionHelpers.CreateAction<ActionNone>(state);
      }
      else
      {
        switch (intention.actionType)
        {
          case Action.Type.Move:{
            ActionMove actionMove = ActionHelpers.CreateAction<ActionMove>(state);
            actionMove.entityId = entityState.Id;
            actionMove.position.X = intention.x;
            actionMove.position.Z = intention.z;
            action = actionMove;
            break;
          }
          case Action.Type.Skill:{
            ActionSkill actionSkill  = ActionHelpers.CreateAction<ActionSkill>(state);
            actionSkill.SkillId      = intention.skill.Id;
            actionSkill.TargetId     = intention.targetId;
            actionSkill.TargetX      = intention.x;
            actionSkill.TargetZ      = intention.z;
            action = actionSkill;
            break;
          }
          default:{
            action = ActionHelpers.CreateAction<ActionNone>(state);
            break;
          }
        }
      }
            
      if (action != null)
      {
        // Every created action is stamped with the acting entity's id, including ActionNone.
        action.entityId = entityState.Id;
      }

      return action;
    }
  }
}
