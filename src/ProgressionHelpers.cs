/*
 * Looks up progression numbers from game content tables: XP per level, max level, evolution and
 * power-up costs, and the XP a unit gives when converted. Missing tables fall back to fixed
 * defaults.
 */
using UnityEngine;

public class ProgressionHelpers
{
    public static int GetXPFromEntityConversion(int grade, int level, int xp)
    {
        //Percent in level she is at currently.
        int xpForLevel = GetXPForLevel(level, grade);
        float percentInLevel = 0;
        // A level that needs no XP, or one missing from the XP table, gives 0 here; a missing
        // grade table yields int.MaxValue and a near-zero fraction.
        if (xpForLevel > 0)
        {
            percentInLevel = xp / (float)xpForLevel;
        }

        //Get xpRange
        LevelScalingGradeData levelScalingData = GameData.Content.GetOneRecord<LevelScalingData>().GetScalingForGrade(grade);
        int maxLevel = levelScalingData.MaxLevel;
        EntityConversionExperience conversionExperienceForGrade = GameData.Content.GetOneRecord<EntityConversionData>().Experience[grade];
        int minXp = conversionExperienceForGrade.Min;
        int maxXp = conversionExperienceForGrade.Max;
        int xpRange = (maxXp - minXp);

        //Benefit levels: 0 => 0, maxLvl => 1
        float lerpVal = (level + percentInLevel - 1) / (maxLevel - 1);

        //Defer xp based on starLevel.
        float adjustedXp = (xpRange * lerpVal) + minXp;
        // Rounds half up. Example: Min 100, Max 500, max level 30, level 15 and halfway through
        // it: (15 + 0.5 - 1) / 29 = 0.5, giving 100 + 400 * 0.5 = 300.
        return Mathf.FloorToInt(adjustedXp + 0.5f);
    }
    
    public static int GetXPForLevel(int level, int starLevel)
    {
        int toReturn = int.MaxValue;
        XpTableData xpTableData = GameData.Content.GetData<XpTableData>(string.Format("GRADE_{0}", starLevel));
        if (xpTableData != null)
        {
            // TryGetValue writes 0 when the level is missing, so int.MaxValue survives only when
            // no table exists for the grade, e.g. GRADE_3 for star level 3.
            xpTableData.Xp.TryGetValue(level, out toReturn);
        }

        return toReturn;
    }

    public static int GetMaxLevel(int starLevel)
    {
        int toReturn = 1;
        LevelScalingGradeData levelScalingData = GameData.Content.GetOneRecord<LevelScalingData>().GetScalingForGrade(starLevel);
        if (levelScalingData != null)
        {
            toReturn = levelScalingData.MaxLevel;
        }

        return toReturn;
    }
    
    public static int GetEvolutionCost(int grade)
    {
        int toReturn = 0;
        EvolutionData evolutionData = GameData.Content.GetOneRecord<EvolutionData>();
        if (evolutionData != null)
        {
            toReturn = evolutionData.GetSCCostForGrade(grade);
        }

        return toReturn;
    }

    public static int GetPowerUpCost(int activeGrade, int materialGrade)
    {
        int toReturn = 0;
        PowerupData powerupData = GameData.Content.GetOneRecord<PowerupData>();
        if (powerupData != null)
        {
            toReturn = powerupData.GetCost(activeGrade, materialGrade);
        }

        return toReturn;
    }
}
