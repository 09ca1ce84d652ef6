using UnityEngine;

public class ScalingHelpers
{
    /// <summary>
    /// Stats up to GRI are scaled linearly from MinLevelScale at level 1 to MaxLevelScale at max
    /// level, then rounded up.
    /// </summary>
    public static int GetScaledStat(Simulation.Stat stat, int baseValue, int level, int grade)
    {
        if (!StatScalesWithLevel(stat))
        {
            return baseValue;
        }

        LevelScalingGradeData levelScaling = GameData.Content.GetOneRecord<LevelScalingData>().GetScalingForGrade(grade);
        int maxLevel = levelScaling.MaxLevel;
        float minStatScale = levelScaling.MinLevelScale;
        float maxStatScale = levelScaling.MaxLevelScale;

        // Example: level 4 of 10 gives 3/9 ≈ 0.333, so with scales 1.0 and 2.5 the scale is 1.5
        // and a base of 10 becomes 15. A max level of 1 makes this a division by zero.
        float percentInLevel = (level - 1) / (float)(maxLevel - 1);
        float statScale = percentInLevel * maxStatScale + (1 - percentInLevel) * minStatScale;

        int trueValue = (int)System.Math.Ceiling((statScale * baseValue));

        return trueValue;
    }

    private static bool StatScalesWithLevel(Simulation.Stat stat)
    {
        // Relies on the enum order: every stat declared up to and including GRI scales with
        // level.
        return stat <= Simulation.Stat.GRI;
    }
}
