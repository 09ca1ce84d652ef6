namespace Simulation
{
    /// <summary>
    /// Game-wide tuning values; percentages are whole numbers out of 100.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Ticks per second of game time; action and movement costs scale against it.
        /// </summary>
        public const int DefaultTicksPerSecond = 100;
        /// <summary>
        /// Action cost at a speed of 100; see ActionHelpers.GetActionCostFromSpeed.
        /// </summary>
        public const int BaseLineActionCost = 300;
        public const int BaseLineMovementCost = 200;
        public const int BaseLineWaitTime = 300;

        //Damage calculation constants
        public const int ArmorMitigationMultiplier = 6; //See GDD-Combat section
        public const int PenetrationMitigationMultiplier = 3; //See GDD-Combat section

        public const int ElementalDisadvantageGlancingBonus = 50; //GDD - "Elemental Disadvantage: ElementalDisadvantageGlancingBonus% bonus chance for this character to score a glancing hit."
        public const int ElementalAdvantageDamageIncrease = 15; // GDD - "Elemental Advantage:[User] deals ElementalAdvantageDamageIncrease% additional damage to [Target]"
        public const int ElementalDisadvantageDamageDecrease = 15; // GDD - "Elemental Disadvantage: [Target] takes ElementalDisadvantageDamageDecrease% additional damage from [User]
        public const int PositionalAdvantageDamageIncrease = 15; // GDD - "Positional Advantage: ConstantPositionalAdvantageDamageIncrease% more damage if in a zone that has a standing support on the user and less damage if the user is in a zone that has a standing support."
        public const int PositionalAdvantageHealingIncrease = 15;
        public const int PositionalAdvantageDefensiveBuffDurationIncrease = 1; // GDD - "Positional Advantage: [User] grants one extra turn of buffs if in their zone."
        public const int GlancingDamageReduction = 30;

        //Buff/Debuff constants
        //NOTE: These constants are currently intended to be hardcoded.
        //      If we need to make them variables in the future, we can move them to the database
        public const int MinimumResistanceChance = 15; // per GDD
        public const int IncinerateDamagePercent = 5;
        public const int HealingOverTimeHealingPercent = 10;

        //Modifier constants
        //NOTE: These constants are currently intended to be hardcoded.
        //      If we need to make them variables in the future, we can move them to the database
        public const int AttackIncreaseBonus = 50;
        public const int AttackDecreaseReduction = 50;
        public const int DefenseIncreaseBonus = 50;
        public const int DefenseDecreaseReduction = 70;
        public const int PenetrationIncreaseBonus = 50;
        public const int PenetrationDecreaseReduction = 70;
        public const int SpeedIncreaseBonus = 30;
        public const int SpeedDecreaseReduction = 30;
        public const int GlancingDebuffGlancingBonus = 50;
        public const int CriticalIncreaseCriticalChanceBonus = 50;
        public const int CriticalProtectionCriticalChanceDecrease = 50;

        // UI Constants
        public const int ManaPointPerManaSegment = 1000000;
        public const int NbrManaSegments = 10;
        public const int DefaultManaPointRechargeRatePerTick = 5000; // Default Per GDD: 5 ManaPoints per Second per Sub Tick Mana 5000 MPTicks

    }
}
