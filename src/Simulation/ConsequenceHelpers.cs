/*
 * Builds the event records that the simulation appends while it resolves turns, such as StartTurn,
 * UseSkill, TakeDamage, Death or ChangeRoom entries. Each public method is a thin wrapper over
 * CreateConsequence at the bottom. That helper creates the Consequence, appends it to the caller's
 * list, and stamps its type, context, effect index, hit index and an "entityId" argument. It then
 * hands the record back so the wrapper can add type-specific arguments under string keys. A null
 * list makes every call record nothing, so the same combat code can run with or without a list.
 * Values are stored only by key string, so renaming a key changes what a reader of the list has to
 * look up.
 */
using System.Collections.Generic;

namespace Simulation
{
	public class ConsequenceHelpers
	{
		/// <summary>
		/// Stores the AI's chosen intention under "intention". The ?. skips the argument write when
		/// CreateConsequence returned null because no list was given.
		/// </summary>
		public static void CreateConsequence_AIIntention(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, AIHelpers.Intention intention)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.AIIntention, entityId, context, effectIdx, hitIdx);
			consequence?._arguments.Add("intention", intention);
		}

		/// <summary>
		/// Carries no arguments beyond the entityId that CreateConsequence always adds.
		/// </summary>
		public static void CreateConsequence_StartTurn(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.StartTurn, entityId, context, effectIdx, hitIdx);
		}

		public static void CreateConsequence_Action(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, Action.Type actionType)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.Action, entityId, context, effectIdx, hitIdx);
			consequence?._arguments.Add("actionType", actionType);
		}

		/// <summary>
		/// The skill cost goes under "ticks", the same key MoveTo uses for its action cost. The
		/// target id and the target tile X/Z are all written on every call, whichever of them the
		/// skill actually uses.
		/// </summary>
		public static void CreateConsequence_UseSkill(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, string skillId, int skillCost, string targetId, int targetX, int targetZ)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.UseSkill, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("ticks", skillCost);
				consequence._arguments.Add("skillId", skillId);
				consequence._arguments.Add("targetId", targetId);
				consequence._arguments.Add("targetX", targetX);
				consequence._arguments.Add("targetZ", targetZ);
			}
		}

		/// <summary>
		/// Called from CombatHelpers.ModifyRemainingActionBar after a speed change rescales the
		/// bar. The keys differ from the parameter names: nextActionFrame is stored as "nextFrame"
		/// and totalActionBarLength as "totalLength". Example: at tick 500 with 120 ticks left on
		/// the bar, the caller passes currentFrame 500 and nextActionFrame 620.
		/// </summary>
		public static void CreateConsequence_ModifySkillBar(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int currentFrame, int nextActionFrame, int totalActionBarLength)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.ModifySkillBar, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("currentFrame", currentFrame);
				consequence._arguments.Add("nextFrame", nextActionFrame);
				consequence._arguments.Add("totalLength", totalActionBarLength);
			}
		}

		/// <summary>
		/// Records only the frame, under "currentFrame", the same key ModifySkillBar uses.
		/// </summary>
		public static void CreateConsequence_SetCurrentTick(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int currentFrame)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.SetCurrentTick, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("currentFrame", currentFrame);
			}
		}
		
		/// <summary>
		/// CombatHelpers.ExecuteDeath calls this only after it has freed the entity's grid cell
		/// and, for enemies, added its drops to the game state.
		/// </summary>
		public static void CreateConsequence_Death(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.Death, entityId, context, effectIdx, hitIdx);
		}

		/// <summary>
		/// Refers to the buff by "localId", the same key ApplyBuff and UpdateBuff write, so all
		/// three name a buff instance the same way.
		/// </summary>
		public static void CreateConsequence_RemoveBuff(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int buffLocalId)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.RemoveBuff, entityId, context, effectIdx, hitIdx);
			consequence?._arguments.Add("localId", buffLocalId);
		}

		/// <summary>
		/// Stores the move's action cost under "ticks" and the destination Pos2d under "position".
		/// </summary>
		public static void CreateConsequence_MoveTo(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int actionCost, Pos2d position)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.MoveTo, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("ticks", actionCost);
				consequence._arguments.Add("position", position);
			}
		}

		/// <summary>
		/// This method and the two below record only the event type and entityId. They take no
		/// extra arguments.
		/// </summary>
		public static void CreateConsequence_ResistBuff(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.ResistBuff, entityId, context, effectIdx, hitIdx);
		}
		
		public static void CreateConsequence_ResistStrip(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.ResistStrip, entityId, context, effectIdx, hitIdx);
		}

		public static void CreateConsequence_GlanceBuff(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.GlanceBuff, entityId, context, effectIdx, hitIdx);
		}

		/// <summary>
		/// The amount is stored exactly as passed in, with no clamping against the target's health.
		/// The hit efficiency is kept so a reader can tell glancing, normal and critical hits
		/// apart.
		/// </summary>
		public static void CreateConsequence_TakeDamage(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int amount, string attackerId, HitEfficiency hitEfficiency)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.TakeDamage, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("amount", amount);
				consequence._arguments.Add("attackerId", attackerId);
				consequence._arguments.Add("hitEfficiency", hitEfficiency);
			}
		}

		/// <summary>
		/// Same layout as TakeDamage but without a hit efficiency. The healer's id is still stored
		/// under the "attackerId" key.
		/// </summary>
		public static void CreateConsequence_TakeHealing(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int amount, string attackerId)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.TakeHealing, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("amount", amount);
				consequence._arguments.Add("attackerId", attackerId);
			}
		}

		/// <summary>
		/// Writes "localId", "type" and "duration". UpdateBuff below writes the same three keys, so
		/// the two records differ only in consequence type.
		/// </summary>
		public static void CreateConsequence_ApplyBuff(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int buffLocalId, Buff buffType, int buffDuration)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.ApplyBuff, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("localId", buffLocalId);
				consequence._arguments.Add("type", buffType);
				consequence._arguments.Add("duration", buffDuration);
			}
		}
		
		public static void CreateConsequence_UpdateBuff(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx, int buffLocalId, Buff buffType, int buffDuration)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.UpdateBuff, entityId, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("localId", buffLocalId);
				consequence._arguments.Add("type", buffType);
				consequence._arguments.Add("duration", buffDuration);
			}
		}

		/// <summary>
		/// Team-wide event, so it passes an empty entityId instead of an entity's id. The command
		/// points are stored under "currentMana".
		/// </summary>
		public static void CreateConsequence_UpdateCommandBar(List<Consequence> consequences, Consequence.Context context, int effectIdx, int hitIdx, Team team, int currentCommandPoints)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.UpdateCommandBar, System.String.Empty, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("team", team);
				consequence._arguments.Add("currentMana", currentCommandPoints);

			}
		}

		/// <summary>
		/// Also has no owning entity and uses an empty entityId. It records the level title, the
		/// index of the room being entered and the total room count.
		/// </summary>
		public static void CreateConsequence_ChangeRoom(List<Consequence> consequences, Consequence.Context context, int effectIdx, int hitIdx, string levelTitle, int nextRoomIndex, int amountOfRooms)
		{
			var consequence = CreateConsequence(consequences, Consequence.Type.ChangeRoom, System.String.Empty, context, effectIdx, hitIdx);
			if (consequence != null)
			{
				consequence._arguments.Add("levelTitle", levelTitle);
				consequence._arguments.Add("nextRoomIndex", nextRoomIndex);
				consequence._arguments.Add("amountOfRooms", amountOfRooms);
			}
		}

		public static void CreateConsequence_Cleanse(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.Cleanse, entityId, context, effectIdx, hitIdx);
		}

		public static void CreateConsequence_Strip(List<Consequence> consequences, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			CreateConsequence(consequences, Consequence.Type.Strip, entityId, context, effectIdx, hitIdx);
		}

		#region Private functions
		/// <summary>
		/// Returns null when the list is null, which is why every wrapper guards its argument
		/// writes with a null check or ?. .
		/// </summary>
		private static Consequence CreateConsequence(List<Consequence> consequences, Consequence.Type consequenceType, string entityId, Consequence.Context context, int effectIdx, int hitIdx)
		{
			if (consequences != null)
			{
				// The record is appended before its fields are filled. The list holds a reference
				// to this same object, so it ends up with the filled-in values.
				Consequence newConsequence = new Consequence();
			consequences.Add(newConsequence);
			newConsequence.ConsequenceType = consequenceType;
			newConsequence.ContextType = context;
			newConsequence.EffectIdx = effectIdx;
			newConsequence.HitIdx = hitIdx;
			// Every consequence gets its "entityId" argument here, so the wrappers never add that
			// key themselves.
			newConsequence._arguments.Add("entityId", entityId);
				return newConsequence;
			}
			else
			{
				return null;
			}
		}
		#endregion
	}
}
