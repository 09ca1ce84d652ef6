/*
 * Data for one skill: its id, cooldown tracking, mana cost, targeting team, type and bounds, and a
 * list of effects. Each effect has a target, a range and a hit count, and holds components such as
 * damage, buff, heal, strip, cleanse or taunt. Each component carries its buff, duration,
 * activation rate and stat multipliers. The classes only hold fields and contain no logic.
 */
using System;

namespace Simulation
{
    public class SkillState
    {
        public string Id = "ATK001";
        /// <summary>
        /// −1 is below any tick count, since counting starts at 0.
        /// </summary>
        public int LastTickActivated = -1;
        public int RemainingCooldown;
        public SkillType Type;
        public int Cooldown;
        public int ManaCost;
        public SkillEffectTeam TargetTeam;
        public SkillTargetType TargetType;
        public int TargetMinX;
        public int TargetMaxX;
        public int TargetMinZ;
        public int TargetMaxZ;

        public class Effect
        {
            public SkillEffectTarget Target;
            public int MinRange;
            public SkillEffectTeam TargetTeam = SkillEffectTeam.Any;
            public int Hits = 1;
            /// <summary>
            /// Default effect values: one hit, range 0 to 999, and any team as target.
            /// </summary>
            public int MaxRange = 999;
            public Component[] Components;
        }

        public class Component
        {
            public enum Type
            {
                None,
                Damage,
                ApplyBuff,
                Heal,
                Strip,
                StripAll,
                Cleanse,
                CleanseAll,
                Taunt,
            }

            public class SkillMultiplier
            {
                public Stat _stat = Stat.ATK;
                public int _multiplier = 100;
            }

            public Type _type;
            public SkillMultiplier[] _damageMultipliers;
            public Buff _buff = Buff.None;
            public int _buffDuration = 1;
            public int _activationRate = 100;
        }

        public Effect[] Effects;
    }
}
