/*
 * Decides whether the player can pay every entry cost of a level and totals that level's
 * ENERGY_PVE cost through the out value.
 */
using UnityEngine;

public class CostHelpers
{
    public static bool CanAffordLevelStart(string levelId, out int energyCost)
    {
        energyCost = 0;

        bool toReturn = false;

        LevelData levelData = GameData.Content.GetData<LevelData>(levelId);
        if (levelData != null)
        {
            toReturn = true;
            // The loop never stops early, so energyCost sums every ENERGY_PVE entry even when some
            // cost is unaffordable; an unknown level returns false with cost 0.
            foreach (var levelResourceCostData in levelData.ResourceCosts)
            {
                toReturn &= GameData.Player.CanAfford(levelResourceCostData.ResourceKey, levelResourceCostData.Amount);
                if (levelResourceCostData.ResourceKey.Equals("ENERGY_PVE"))
                {
                    energyCost += levelResourceCostData.Amount;
                }
            }
        }
        return toReturn;
    }
}
