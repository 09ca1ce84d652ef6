/*
 * Holds a powerup's cost table, keyed first by active grade and then by material grade; GetCost
 * returns -1 when either key is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;

public class PowerupData
{
  public string Key;
  public Dictionary<int, Dictionary<int, int>> costs = new Dictionary<int, Dictionary<int, int>>();

  public int GetCost(int activeGrade, int materialGrade)
  {
    if(this.costs.ContainsKey(activeGrade))
    {
      if(this.costs[activeGrade].ContainsKey(materialGrade))
      {
        return this.costs[activeGrade][materialGrade];
      }
      return -1;
    }
    return -1;
  }
}
