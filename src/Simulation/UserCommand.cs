/*
 * Shared simulation enumerations for buffs, skills, stats, targeting zones, directions, elements,
 * factions, teams and hit outcomes, plus the data needed to create an entity. Several enums end
 * with a Count member equal to the number of real values before it. Members declared after Count,
 * such as None, Both or HP, fall outside that counted range.
 */
using System;
using UnityEngine;

namespace Simulation{
    public enum BuffType {
        Offensive,
        Defensive,
        Unknown,
        Count
    }

    public enum SkillType {
        Active,
        Passive,
        Ultimate
    }

    /// <summary>
    /// The four skill slots of an entity (EntityData.Skill is indexed by slot).
    /// </summary>
    public enum SkillKey {
        Slot0,
        Slot1,
        Slot2,
        Slot3,
        /// <summary>
        /// SkillKeyCount is 4, one past Slot3.
        /// </summary>
        SkillKeyCount
    }

    public enum SkillTargetType {
        Entity,
        Ground,
        Unknown
    }

    public enum Stat {
        CON,
        ATK,
        ARM,
        PEN,
        SPD,
        CRI,
        CRD,
        TAC,
        GRI,
        /// <summary>
        /// Count is 9, so HP gets the value 10 and is left out of any range bounded by Count.
        /// </summary>
        Count,

        // This has specific handling at the play set calculation and is therefore out of order for the
        // play set array. This allows us to iterate and set the stats where we want plus the base ones
        HP
    }

    public enum Buff {
        PowerIncrease,
        PenetrationIncrease,
        DefenseIncrease,
        InitiativeIncrease,
        PowerDecrease,
        PenetrationDecrease,
        DefenseDecrease,
        InitiativeDecrease,
        CritRateIncrease,
        CritRateProtection,
        GlancingIncrease,
        Stun,
        Invincibility,
        Endure,
        Incinerate,
        HealingOverTime,
        Taunt,
        /// <summary>
        /// Count is 17, and None is 18.
        /// </summary>
        Count,
        None
    }

    /// <summary>
    /// Combinable bits; each shift matches the position of the Zone member with the same name, e.g.
    /// Front|FlankLeft is 2|32 = 34.
    /// </summary>
    [Flags]
    public enum TargetZoneFlag {
      None = 0,
      Flag_TargetArtillery = 1 << 0,
      Flag_TargetFront = 1 << 1,
      Flag_TargetSupportRight = 1 << 2,
      Flag_TargetSupportLeft = 1 << 3,
      Flag_TargetFlankRight = 1 << 4,
      Flag_TargetFlankLeft = 1 << 5,
    }

    /// <summary>
    /// Listed clockwise, so adding 1 modulo Count gives the next direction clockwise, e.g. West (3)
    /// + 1 wraps to North (0).
    /// </summary>
    public enum Direction {
        North,
        East,
        South,
        West,
        Count,
        None
    }

    public enum Element {
        Red,
        Green,
        Blue,
        Count,
        None
    }

    public enum Faction {
        UK,
        USA,
        GER,
        RUS,
        COUNT
    }

    public enum HitEfficiency {
        Glancing,
        Normal,
        Critical,
        Heal,
        Count
    }

    public struct InitializeEntityDataStruct {
        public string EntityId;
        public string EntityKey;
        public int Grade;
        public int Level;
        public int Xp;
        public Team Team;
        public int StartX;
        public int StartZ;
        public Direction Facing;
        public string LevelEnemyKey;
    }

    public enum RelativeDirection {
        Forward,
        Right,
        Backward,
        Left,
        None
    }

    public enum SkillEffectTarget {
        Target,
        Self,
        Random,
        AllWithinArea,
        All
    }

    public enum SkillEffectTeam {
        Friendly,
        Opposing,
        Any,
        Unknown
    }

    public enum Team {
        Player,
        Enemy,
        /// <summary>
        /// Count is 2; None and Both lie beyond it.
        /// </summary>
        Count,
        None,
        Both
    }

    public enum Zone {
        Artillery,
        Front,
        SupportRight,
        SupportLeft,
        FlankRight,
        FlankLeft,
        Count,
        None
    }
}
