/*
 * Records one event produced by the simulation as a typed entry with a phase context, optional
 * effect and hit indices, and a string-keyed argument dictionary whose keys are the constants
 * declared here. Producers fill _arguments with the keys that match ConsequenceType, and ToString
 * reads them back by the same keys to build a one-line debug description. Several constants share
 * one key string, such as "amount" for damage, healing and life gain, so those argument sets
 * cannot be held apart in one dictionary.
 */
using System.Collections.Generic;
using System.Text;

namespace Simulation
{
	public class Consequence
	{
		/// <summary>
		/// Tells in which part of a turn the event arose; Unknown is the default until a producer
		/// sets ContextType.
		/// </summary>
		public enum Context
		{
			// Happens at the start of the Action Phase
			PreAction,
			// Triggered by either the passive or Action
			Action,
			// Happens at the end of the Action Phase
			PostAction,
			// Happens during the choosing of the action
			AI,

			// To Be Used By The Simulation Quality Check
			Unknown
		}

		/// <summary>
		/// Members are grouped under the phases named in the comments below, and ToString gives
		/// extra detail for only some of them.
		/// </summary>
		public enum Type
		{
			// =======================================
			// Workflow Start
			// =======================================
			StartTurn,
			// =======================================
			// Action Phase (includes passive)
			// =======================================
			Action,
			// =======================================
			// Skill Execution Phase
			// =======================================
			UseSkill,
			MoveTo,
			// =======================================
			// Damage Calc And Absorb Phases
			// =======================================
			TakeDamage, // Damage is Calculated During This Step
			TakeHealing, // Damage is Calculated During This Step

			// =======================================
			// Death Phase
			// =======================================
			Death,

			// =======================================
			// Debuff Phase
			// =======================================
			ApplyBuff,
			RemoveBuff,
			ResistBuff,
			GlanceBuff,
			UpdateBuff,
			ResistStrip,

			UpdateCommandBar,
			ModifySkillBar,

			// =======================================
			// UI Updates
			// =======================================
			SetCurrentTick,
			AIIntention,

			// =======================================
			// Room Transition
			// =======================================
			ChangeRoom,

			Strip,
			Cleanse,

			// To Be Used By The Simulation Quality Check
			Unknown
		};

		// =======================================================================
		// Constants/Structs/Interfaces/etc
		// =======================================================================
		public const string EntityIdString = "entityId";
		public const string TicksString = "ticks";

		public const string Action_ActionTypeString = "actionType";

		public const string UseSkill_SkillIdString = "skillId";
		public const string UseSkill_TargetIdString = "targetId";
		public const string UseSkill_TargetXString = "targetX";
		public const string UseSkill_TargetZString = "targetZ";

		// For TakeDamage and TakeHealing
		public const string TakeDamage_AttackerIdString = "attackerId";
		public const string TakeDamage_AmountString = "amount";

		/// <summary>
		/// ApplyBuff_LocalIdString and RemoveBuff_LocalIdString are the same key, so both events
		/// store the buff id under "localId".
		/// </summary>
		public const string ApplyBuff_LocalIdString = "localId";
		public const string ApplyBuff_TypeString = "type";
		public const string ApplyBuff_DurationString = "duration";
		public const string RemoveBuff_LocalIdString = "localId";
		public const string TakeHealing_AttackerIdString = "attackerId";
		public const string TakeHealing_AmountString = "amount";
		public const string TakeDamage_HitEfficiencyString = "hitEfficiency";
		public const string GainLife_HealerIdString = "healerId";
		public const string GainLife_AmountString = "amount";
		public const string MoveTo_PositionString = "position";

		public const string UpdateCommandBar_TeamString = "team";
		public const string UpdateCommandBar_CurrentManaString = "currentMana";

		// For ModifySkillBar
		public const string ModifySkillBar_CurrentFrameString = "currentFrame";
		public const string ModifySkillBar_NextActionFrameString = "nextFrame";
		public const string ModifySkillBar_TotalActionBarLengthString = "totalLength";

		public const string AIIntention_IntentionString = "intention";

		// For RoomChange
		public const string ChangeRoom_LevelTitle = "levelTitle";
		public const string ChangeRoom_NextRoomIndexString = "nextRoomIndex";
		public const string ChangeRoom_AmountOfRooms = "amountOfRooms";

		// =======================================================================
		// Variables
		// =======================================================================
		public Dictionary<string, object> _arguments = new Dictionary<string, object>();
		private Type _type;

		public Type ConsequenceType
		{

			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Marks EffectIdx and HitIdx as unset; both start at this value.
		/// </summary>
		public const int NoIdx = -1;

		Context _context = Context.Unknown;
		public Context ContextType
		{
			get { return _context; }
			set { _context = value; }
		}

		int _effectIdx = NoIdx;
		public int EffectIdx
		{
			get { return _effectIdx; }
			set { _effectIdx = value; }
		}

		int _hitIdx = NoIdx;
		public int HitIdx
		{
			get { return _hitIdx; }
			set { _hitIdx = value; }
		}

		// =======================================================================
		// Methods
		// =======================================================================
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();

			// Start
			object val = null;
			string id = "???";
			// A missing entity id prints "???" instead of failing, but a stored value that is not
			// a string makes the cast throw.
			if (_arguments.TryGetValue(EntityIdString, out val))
			{
				id = (string)val;
			}
			str.Append(string.Format("{0}\tId: {1} Context: {2} ", _type.ToString(), id, _context.ToString()));

			// Effect and hit indices are printed only for Action-context events, e.g. "EffectIdx:
			// 0 HitIdx: 2 ".
			if (_context == Context.Action)
			{
				str.Append(string.Format("EffectIdx: {0} HitIdx: {1} ", _effectIdx, _hitIdx));
			}

			// End
			switch (_type)
			{
				case Type.Action:
					// The dictionary indexer throws KeyNotFoundException when a required key is
					// absent, so each case here depends on its producer having set those keys.
					str.Append(string.Format("Action: {0}", _arguments[Action_ActionTypeString]));
					break;

				case Type.UseSkill:
					str.Append(string.Format("Skill: {0}", _arguments[UseSkill_SkillIdString]));
					break;

				case Type.ModifySkillBar:
					break;

				case Type.MoveTo:
					// The stored position must be a Pos2d, otherwise the cast throws
					// InvalidCastException.
					str.Append(string.Format("Position: {0}", (Pos2d)(_arguments[MoveTo_PositionString])));
					break;

				case Type.TakeDamage:
					// Reads three keys; "amount" and "attackerId" are the same strings the healing
					// and life-gain constants use.
					str.Append(string.Format("Damage: {0} From: {1} Efficiency: {2}", _arguments[TakeDamage_AmountString], _arguments[TakeDamage_AttackerIdString], _arguments[TakeDamage_HitEfficiencyString]));
					break;

				case Type.TakeHealing:
					str.Append(string.Format("Health: {0} From: {1}", _arguments[TakeHealing_AmountString], _arguments[TakeHealing_AttackerIdString]));
					break;

				case Type.Death:
					break;

				case Type.UpdateCommandBar:
					str.Append(string.Format("Team: {0} Current Mana: {1}", _arguments[UpdateCommandBar_TeamString], _arguments[UpdateCommandBar_CurrentManaString]));
					break;

				case Type.ApplyBuff:
					str.Append(string.Format("Buff Type: {0} Duration: {1}", _arguments[ApplyBuff_TypeString], _arguments[ApplyBuff_DurationString]));
					break;

				case Type.ResistBuff:
					break;

				case Type.GlanceBuff:
					break;

				case Type.RemoveBuff:
					break;

				case Type.UpdateBuff:
					// Buff updates are described with the ApplyBuff keys, so an UpdateBuff event
					// must carry "type" and "duration".
					str.Append(string.Format("Buff Type: {0} Duration: {1}", _arguments[ApplyBuff_TypeString], _arguments[ApplyBuff_DurationString]));
					break;

				// Types with no case, such as StartTurn, ChangeRoom or Strip, end with this
				// marker, while the empty cases above add nothing after the header.
				default:
					str.Append("NO DEBUG STRING!");
					break;
			}

			return str.ToString();
		}
	}
}
