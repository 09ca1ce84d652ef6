/*
 * Converts between simulation and tank enums and the upper-case string keys used in data and asset
 * names. Most parsers upper-case their input and fall back to a default, None, Unknown or Count
 * value on text they don't recognise; the writers map each enum value to a key and use a fallback
 * for other values. Asset keys take the form PREFIX_NAME using the prefix constants below. The
 * matching parsers strip those prefixes with RemoveKeyPrefix before matching, so a key written by
 * GetIconAssetKeyFromBuff, GetgradientKeyFromElement or GetBgFlagKeyFromFaction parses back to its
 * enum value. All methods are static and keep no state.
 */
using System;
using UnityEngine;

public class EnumHelpers
{
	/// <summary>
	/// Icon key prefix. GetIconAssetKeyFromBuff passes the same text as a literal, and
	/// GetBuffFromString strips it.
	/// </summary>
	public const string ICON_ASSET_PREFIX = "ICON";

	/// <summary>
	/// Notification key prefix, written by GetNotificationAssetKeyFromBuff and stripped by
	/// GetBuffFromString.
	/// </summary>
	public const string NOTIFICATION_ASSET_PREFIX = "NOTI";

	/// <summary>
	/// Prefix that GetBgFlagKeyFromFaction writes and GetFactionFromString strips.
	/// </summary>
	public const string BGFLAG_ASSET_PREFIX = "BGFLAG";

	/// <summary>
	/// Prefix that GetgradientKeyFromElement writes and GetElementFromString strips.
	/// </summary>
	public const string ELEMENT_GRADIENT_PREFIX = "GRADIENT";

	/// <summary>
	/// Any value other than Normal or MachineGun falls back to the Normal key, so the result is
	/// never empty.
	/// </summary>
	public static string MuzzleFlashTypeToKey(Tank.MuzzleFlashType type)
	{
		string result = string.Empty;
		switch (type)
		{
		case Tank.MuzzleFlashType.Normal:
			result = "MUZZLEFLASH_NORMAL";
			break;
		case Tank.MuzzleFlashType.MachineGun:
			result = "MUZZLEFLASH_MACHINEGUN";
			break;
		default:
			result = "MUZZLEFLASH_NORMAL";
			break;
		}
		return result;
	}

	/// <summary>
	/// Matching here is exact and case-sensitive, unlike most parsers in this class. Null,
	/// lower-case or unknown keys all fall through to Normal, so the result can't tell a bad key
	/// from a real Normal one.
	/// </summary>
	public static Tank.MuzzleFlashType MuzzleFlashTypeFromKey(string key)
	{
		Tank.MuzzleFlashType result = Tank.MuzzleFlashType.Normal;
		if (key != null)
		{
			if (key == "MUZZLEFLASH_NORMAL")
			{
				result = Tank.MuzzleFlashType.Normal;
				return result;
			}
			if (key == "MUZZLEFLASH_MACHINEGUN")
			{
				result = Tank.MuzzleFlashType.MachineGun;
				return result;
			}
		}
		result = Tank.MuzzleFlashType.Normal;
		return result;
	}

	/// <summary>
	/// Matching ignores case, so "all_within_area" becomes ALL_WITHIN_AREA and gives AllWithinArea.
	/// Null and unmatched text both keep the initial Target, so an unknown value looks the same as
	/// "TARGET".
	/// </summary>
	public static Simulation.SkillEffectTarget GetSkillEffectTargetFromString(string s)
	{
		Simulation.SkillEffectTarget result = Simulation.SkillEffectTarget.Target;
		if (s != null)
		{
			string a = s.ToUpper();
			if (!(a == "TARGET"))
			{
				if (!(a == "SELF"))
				{
					if (!(a == "RANDOM"))
					{
						if (!(a == "ALL_WITHIN_AREA"))
						{
							if (a == "ALL")
							{
								result = Simulation.SkillEffectTarget.All;
							}
						}
						else
						{
							result = Simulation.SkillEffectTarget.AllWithinArea;
						}
					}
					else
					{
						result = Simulation.SkillEffectTarget.Random;
					}
				}
				else
				{
					result = Simulation.SkillEffectTarget.Self;
				}
			}
			else
			{
				result = Simulation.SkillEffectTarget.Target;
			}
		}
		return result;
	}

	/// <summary>
	/// Writes the strings GetSkillEffectTargetFromString reads. Any value outside the five named
	/// cases keeps the initial "TARGET".
	/// </summary>
	public static string GetSkillEffectTargetStringFromEnum(Simulation.SkillEffectTarget e)
	{
		string result = "TARGET";
		switch (e)
		{
		case Simulation.SkillEffectTarget.Target:
			result = "TARGET";
			break;
		case Simulation.SkillEffectTarget.Self:
			result = "SELF";
			break;
		case Simulation.SkillEffectTarget.Random:
			result = "RANDOM";
			break;
		case Simulation.SkillEffectTarget.AllWithinArea:
			result = "ALL_WITHIN_AREA";
			break;
		case Simulation.SkillEffectTarget.All:
			result = "ALL";
			break;
		}
		return result;
	}

	/// <summary>
	/// Null returns the initial Entity, but non-null text that matches nothing returns Unknown.
	/// Callers can therefore detect bad text, but not missing text.
	/// </summary>
	public static Simulation.SkillTargetType GetSkillTargetTypeFromString(string s)
	{
		Simulation.SkillTargetType result = Simulation.SkillTargetType.Entity;
		if (s != null)
		{
			string a = s.ToUpper();
			if (!(a == "GROUND"))
			{
				if (a == "ENTITY")
				{
					result = Simulation.SkillTargetType.Entity;
				}
				else
				{
					result = Simulation.SkillTargetType.Unknown;
				}
			}
			else
			{
				result = Simulation.SkillTargetType.Ground;
			}
		}
		return result;
	}

	/// <summary>
	/// Same split as the target type: null gives Any and unmatched non-null text gives Unknown. For
	/// example, "friendly" upper-cases to FRIENDLY and gives Friendly.
	/// </summary>
	public static Simulation.SkillEffectTeam GetSkillTargetTeamFromString(string s)
	{
		Simulation.SkillEffectTeam result = Simulation.SkillEffectTeam.Any;
		if (s != null)
		{
			string a = s.ToUpper();
			if (!(a == "ANY"))
			{
				if (!(a == "OPPOSING"))
				{
					if (a == "FRIENDLY")
					{
						result = Simulation.SkillEffectTeam.Friendly;
					}
					else
					{
						result = Simulation.SkillEffectTeam.Unknown;
					}
				}
				else
				{
					result = Simulation.SkillEffectTeam.Opposing;
				}
			}
			else
			{
				result = Simulation.SkillEffectTeam.Any;
			}
		}
		return result;
	}

	/// <summary>
	/// Unknown and any other unlisted value are written as "ANY", so writing Unknown and reading it
	/// back gives Any.
	/// </summary>
	public static string GetSkillTargetTeamStringFromEnum(Simulation.SkillEffectTeam e)
	{
		string result = "ANY";
		switch (e)
		{
		case Simulation.SkillEffectTeam.Any:
			result = "ANY";
			break;
		case Simulation.SkillEffectTeam.Opposing:
			result = "OPPOSING";
			break;
		case Simulation.SkillEffectTeam.Friendly:
			result = "FRIENDLY";
			break;
		default:
			result = "ANY";
			break;
		}
		return result;
	}

	/// <summary>
	/// ToUpper runs before any null test, so the input must be non-null. Text other than the three
	/// names falls back to Active.
	/// </summary>
	public static Simulation.SkillType GetSkillTypeFromString(string s)
	{
		Simulation.SkillType result = Simulation.SkillType.Active;
		string a = s.ToUpper();
		if (a != null)
		{
			if (a == "ACTIVE")
			{
				result = Simulation.SkillType.Active;
				return result;
			}
			if (a == "PASSIVE")
			{
				result = Simulation.SkillType.Passive;
				return result;
			}
			if (a == "ULTIMATE")
			{
				result = Simulation.SkillType.Ultimate;
				return result;
			}
		}
		result = Simulation.SkillType.Active;
		return result;
	}

	/// <summary>
	/// Offensive maps to the debuff notification key and Defensive to the buff key; any other buff
	/// type returns an empty string.
	/// </summary>
	public static string GetNotificationAssetKeyFromBuffType(Simulation.BuffType buffType)
	{
		string result = string.Empty;
		switch (buffType)
		{
		case Simulation.BuffType.Offensive:
			result = "NOTI_DEBUFF";
			break;
		case Simulation.BuffType.Defensive:
			result = "NOTI_BUFF";
			break;
		}
		return result;
	}

	public static string GetNotificationAssetKeyFromBuff(Simulation.Buff buff)
	{
		return EnumHelpers.GetAssetKeyFromBuff(buff, "NOTI");
	}

	public static string GetIconAssetKeyFromBuff(Simulation.Buff buff)
	{
		return EnumHelpers.GetAssetKeyFromBuff(buff, "ICON");
	}

	/// <summary>
	/// Builds PREFIX_NAME for a buff; for example, PowerIncrease with "ICON" gives "ICON_BUFF_ATK".
	/// Buffs not listed map to "BUFF_NONE".
	/// </summary>
	public static string GetAssetKeyFromBuff(Simulation.Buff buff, string prefix)
	{
		string text = string.Empty;
		switch (buff)
		{
		case Simulation.Buff.PowerIncrease:
			text = "BUFF_ATK";
			break;
		case Simulation.Buff.PowerDecrease:
			text = "DEBUFF_ATK";
			break;
		case Simulation.Buff.DefenseIncrease:
			text = "BUFF_ARM";
			break;
		case Simulation.Buff.DefenseDecrease:
			text = "DEBUFF_ARM";
			break;
		case Simulation.Buff.PenetrationIncrease:
			text = "BUFF_PEN";
			break;
		case Simulation.Buff.PenetrationDecrease:
			text = "DEBUFF_PEN";
			break;
		case Simulation.Buff.InitiativeIncrease:
			text = "BUFF_SPD";
			break;
		case Simulation.Buff.InitiativeDecrease:
			text = "DEBUFF_SPD";
			break;
		case Simulation.Buff.CritRateIncrease:
			text = "BUFF_CRITRATE";
			break;
		case Simulation.Buff.CritRateProtection:
			text = "BUFF_CRITPROTECTION";
			break;
		case Simulation.Buff.GlancingIncrease:
			text = "DEBUFF_GLANCING";
			break;
		case Simulation.Buff.Taunt:
			text = "DEBUFF_TAUNT";
			break;
		case Simulation.Buff.Stun:
			text = "DEBUFF_STUN";
			break;
		case Simulation.Buff.Invincibility:
			text = "BUFF_INVINCIBILITY";
			break;
		case Simulation.Buff.Endure:
			text = "BUFF_ENDURE";
			break;
		case Simulation.Buff.Incinerate:
			text = "DEBUFF_INCINERATE";
			break;
		case Simulation.Buff.HealingOverTime:
			text = "BUFF_HEALINGOVERTIME";
			break;
		default:
			text = "BUFF_NONE";
			break;
		}
		// A null or empty prefix returns the bare name, with no leading underscore.
		if (!string.IsNullOrEmpty(prefix))
		{
			return string.Format("{0}_{1}", prefix, text);
		}
		return text;
	}

	/// <summary>
	/// Removes the first listed prefix found at the start of s, where the prefix must be followed
	/// by an underscore. It drops everything up to the first underscore and rejoins the rest, and
	/// strings with no listed prefix come back unchanged. For example, "icon_buff_atk" with ICON
	/// splits into icon, buff and atk and returns "buff_atk", keeping the original case of the
	/// remainder.
	/// </summary>
	public static string RemoveKeyPrefix(string s, params string[] match)
	{
		foreach (string str in match)
		{
			// Only s is upper-cased, so each entry in match must already be upper-case to ever
			// match.
			if (s.ToUpper().StartsWith(str + "_"))
			{
				string[] array = s.Split(new char[]
				{
					'_'
				});
				// array[1] exists because s is known to start with the prefix followed by an
				// underscore.
				s = array[1];
				if (array.Length > 2)
				{
					for (int j = 2; j < array.Length; j++)
					{
						s = s + "_" + array[j];
					}
				}
				// Only one prefix is removed: "ICON_NOTI_X" checked against ICON and NOTI becomes
				// "NOTI_X".
				break;
			}
		}
		return s;
	}

	/// <summary>
	/// Accepts keys with or without an ICON or NOTI prefix, so the output of
	/// GetIconAssetKeyFromBuff or GetNotificationAssetKeyFromBuff parses back. The input must be
	/// non-null because RemoveKeyPrefix upper-cases it. Text that matches nothing gives None and
	/// logs a warning; the initial Count is overwritten on every path.
	/// </summary>
	public static Simulation.Buff GetBuffFromString(string s)
	{
		Simulation.Buff result = Simulation.Buff.Count;
		s = EnumHelpers.RemoveKeyPrefix(s, new string[]
		{
			"ICON",
			"NOTI"
		});
		string a = s.ToUpper();
		if (a != null)
		{
			if (a == "BUFF_ATK")
			{
				result = Simulation.Buff.PowerIncrease;
			}
			else if (a == "DEBUFF_ATK")
			{
				result = Simulation.Buff.PowerDecrease;
			}
			else if (a == "BUFF_ARM")
			{
				result = Simulation.Buff.DefenseIncrease;
			}
			else if (a == "DEBUFF_ARM")
			{
				result = Simulation.Buff.DefenseDecrease;
			}
			else if (a == "BUFF_PEN")
			{
				result = Simulation.Buff.PenetrationIncrease;
			}
			else if (a == "DEBUFF_PEN")
			{
				result = Simulation.Buff.PenetrationDecrease;
			}
			else if (a == "BUFF_SPD")
			{
				result = Simulation.Buff.InitiativeIncrease;
			}
			else if (a == "DEBUFF_SPD")
			{
				result = Simulation.Buff.InitiativeDecrease;
			}
			else if (a == "BUFF_CRITRATE")
			{
				result = Simulation.Buff.CritRateIncrease;
			}
			else if (a == "BUFF_CRITPROTECTION")
			{
				result = Simulation.Buff.CritRateProtection;
			}
			else if (a == "DEBUFF_GLANCING")
			{
				result = Simulation.Buff.GlancingIncrease;
			}
			else if (a == "DEBUFF_STUN")
			{
				result = Simulation.Buff.Stun;
			}
			else if (a == "BUFF_INVINCIBILITY")
			{
				result = Simulation.Buff.Invincibility;
			}
			else if (a == "BUFF_ENDURE")
			{
				result = Simulation.Buff.Endure;
			}
			else if (a == "DEBUFF_INCINERATE")
			{
				result = Simulation.Buff.Incinerate;
			}
			else if (a == "BUFF_HEALINGOVERTIME")
			{
				result = Simulation.Buff.HealingOverTime;
			}
			else
			{
				result = Simulation.Buff.None;
				Debug.LogWarning(string.Format("unrecognised bufftype {0}", s));
			}
		}
		else
		{
			result = Simulation.Buff.None;
			Debug.LogWarning(string.Format("unrecognised bufftype {0}", s));
		}
		return result;
	}

	/// <summary>
	/// Matches whole upper-cased codes, so "spd" gives SPD. Null and unmatched text both return
	/// Count, which serves as the "no stat" value.
	/// </summary>
	public static Simulation.Stat GetStatFromString(string s)
	{
		Simulation.Stat result = Simulation.Stat.Count;
		if (s != null)
		{
			string a = s.ToUpper();
			if (a != null)
			{
				if (a == "ATK")
				{
					result = Simulation.Stat.ATK;
					return result;
				}
				if (a == "CON")
				{
					result = Simulation.Stat.CON;
					return result;
				}
				if (a == "ARM")
				{
					result = Simulation.Stat.ARM;
					return result;
				}
				if (a == "CRD")
				{
					result = Simulation.Stat.CRD;
					return result;
				}
				if (a == "CRI")
				{
					result = Simulation.Stat.CRI;
					return result;
				}
				if (a == "GRI")
				{
					result = Simulation.Stat.GRI;
					return result;
				}
				if (a == "PEN")
				{
					result = Simulation.Stat.PEN;
					return result;
				}
				if (a == "SPD")
				{
					result = Simulation.Stat.SPD;
					return result;
				}
				if (a == "TAC")
				{
					result = Simulation.Stat.TAC;
					return result;
				}
				if (a == "HP")
				{
					result = Simulation.Stat.HP;
					return result;
				}
			}
			result = Simulation.Stat.Count;
		}
		return result;
	}

	/// <summary>
	/// Inverse of GetStatFromString. Count or any unlisted value gives an empty string, which
	/// GetStatFromString maps back to Count.
	/// </summary>
	public static string GetStatStringFromEnum(Simulation.Stat stat)
	{
		string result = string.Empty;
		switch (stat)
		{
		case Simulation.Stat.ATK:
			result = "ATK";
			break;
		case Simulation.Stat.CON:
			result = "CON";
			break;
		case Simulation.Stat.ARM:
			result = "ARM";
			break;
		case Simulation.Stat.CRD:
			result = "CRD";
			break;
		case Simulation.Stat.CRI:
			result = "CRI";
			break;
		case Simulation.Stat.GRI:
			result = "GRI";
			break;
		case Simulation.Stat.PEN:
			result = "PEN";
			break;
		case Simulation.Stat.SPD:
			result = "SPD";
			break;
		case Simulation.Stat.TAC:
			result = "TAC";
			break;
		case Simulation.Stat.HP:
			result = "HP";
			break;
		default:
			result = string.Empty;
			break;
		}
		return result;
	}

	/// <summary>
	/// The data word "BUFF" maps to ApplyBuff. Whole strings are compared, so CLEANSE_ALL and
	/// STRIP_ALL are distinct from CLEANSE and STRIP. Null or unmatched text gives None.
	/// </summary>
	public static Simulation.SkillState.Component.Type GetSkillComponentTypeFromString(string s)
	{
		Simulation.SkillState.Component.Type result = Simulation.SkillState.Component.Type.None;
		if (s != null)
		{
			string a = s.ToUpper();
			if (a != null)
			{
				if (a == "DAMAGE")
				{
					result = Simulation.SkillState.Component.Type.Damage;
					return result;
				}
				if (a == "BUFF")
				{
					result = Simulation.SkillState.Component.Type.ApplyBuff;
					return result;
				}
				if (a == "HEAL")
				{
					result = Simulation.SkillState.Component.Type.Heal;
					return result;
				}
				if (a == "TAUNT")
				{
					result = Simulation.SkillState.Component.Type.Taunt;
					return result;
				}
				if (a == "CLEANSE")
				{
					result = Simulation.SkillState.Component.Type.Cleanse;
					return result;
				}
				if (a == "CLEANSE_ALL")
				{
					result = Simulation.SkillState.Component.Type.CleanseAll;
					return result;
				}
				if (a == "STRIP")
				{
					result = Simulation.SkillState.Component.Type.Strip;
					return result;
				}
				if (a == "STRIP_ALL")
				{
					result = Simulation.SkillState.Component.Type.StripAll;
					return result;
				}
			}
			result = Simulation.SkillState.Component.Type.None;
		}
		return result;
	}

	/// <summary>
	/// Always returns "GRADIENT_" plus a colour name; for example, Blue gives "GRADIENT_BLUE". None
	/// and any other value give "GRADIENT_NONE".
	/// </summary>
	public static string GetgradientKeyFromElement(Simulation.Element e)
	{
		string text = string.Empty;
		switch (e)
		{
		// Listing default first doesn't change which case matches; case order doesn't affect a
		// switch.
		default:
			text = "NONE";
			break;
		case Simulation.Element.Red:
			text = "RED";
			break;
		case Simulation.Element.Green:
			text = "GREEN";
			break;
		case Simulation.Element.Blue:
			text = "BLUE";
			break;
		}
		return "GRADIENT_" + text;
	}

	/// <summary>
	/// Strips the GRADIENT prefix, so "GRADIENT_RED" becomes "RED" and gives Red. "GRADIENT_NONE"
	/// and unknown text give None, and the initial Count is never returned. The input must be
	/// non-null.
	/// </summary>
	public static Simulation.Element GetElementFromString(string s)
	{
		Simulation.Element result = Simulation.Element.Count;
		s = EnumHelpers.RemoveKeyPrefix(s, new string[]
		{
			"GRADIENT"
		});
		string a = s.ToUpper();
		if (a != null)
		{
			if (a == "RED")
			{
				result = Simulation.Element.Red;
				return result;
			}
			if (a == "BLUE")
			{
				result = Simulation.Element.Blue;
				return result;
			}
			if (a == "GREEN")
			{
				result = Simulation.Element.Green;
				return result;
			}
		}
		result = Simulation.Element.None;
		return result;
	}

	/// <summary>
	/// The input must be non-null, since ToUpper runs first. Text other than the four compass names
	/// gives None.
	/// </summary>
	public static Simulation.Direction GetDirectionFromString(string s)
	{
		Simulation.Direction result = Simulation.Direction.Count;
		string a = s.ToUpper();
		if (a != null)
		{
			if (a == "NORTH")
			{
				result = Simulation.Direction.North;
				return result;
			}
			if (a == "EAST")
			{
				result = Simulation.Direction.East;
				return result;
			}
			if (a == "SOUTH")
			{
				result = Simulation.Direction.South;
				return result;
			}
			if (a == "WEST")
			{
				result = Simulation.Direction.West;
				return result;
			}
		}
		result = Simulation.Direction.None;
		return result;
	}

	/// <summary>
	/// The parser accepts "US" or "USA", so the "BGFLAG_USA" key from GetBgFlagKeyFromFaction parses
	/// back to USA.
	/// </summary>
	public static Simulation.Faction GetFactionFromString(string s)
	{
		// COUNT is both the starting value and the result for unmatched text. For example,
		// "bgflag_ger" loses its prefix, upper-cases to GER and gives GER.
		Simulation.Faction result = Simulation.Faction.COUNT;
		s = EnumHelpers.RemoveKeyPrefix(s, new string[]
		{
			"BGFLAG"
		});
		string a = s.ToUpper();
		if (a != null)
		{
			if (a == "UK")
			{
				result = Simulation.Faction.UK;
				return result;
			}
			if (a == "US" || a == "USA")
			{
				result = Simulation.Faction.USA;
				return result;
			}
			if (a == "GER")
			{
				result = Simulation.Faction.GER;
				return result;
			}
			if (a == "RUS")
			{
				result = Simulation.Faction.RUS;
				return result;
			}
		}
		result = Simulation.Faction.COUNT;
		return result;
	}

	/// <summary>
	/// COUNT and any other unlisted faction fall back to the UK flag, so parsing this output never
	/// yields COUNT.
	/// </summary>
	public static string GetBgFlagKeyFromFaction(Simulation.Faction faction)
	{
		string result = string.Empty;
		switch (faction)
		{
		case Simulation.Faction.UK:
			result = "BGFLAG_UK";
			break;
		case Simulation.Faction.GER:
			result = "BGFLAG_GER";
			break;
		case Simulation.Faction.RUS:
			result = "BGFLAG_RUS";
			break;
		case Simulation.Faction.USA:
			result = "BGFLAG_USA";
			break;
		default:
			result = "BGFLAG_UK";
			break;
		}
		return result;
	}
}
