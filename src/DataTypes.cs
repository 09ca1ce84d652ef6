using UnityEngine;
using Simulation;

public struct VO_BattleRewards
{
    public bool Won;
    public string[] Entities;
    public string[] Scrolls;
    public int HardCurrency;
    public int SoftCurrency;
    public int Energy;
    public int XP;
}

///<Summary>This enumeration allows us to check what type of loot drops we will get during holding</Summary>
public enum LootDropType
{
    RESOURCE = 0,
    SCROLL = 1,
    ENTITY = 2,
    /// <summary>
    /// Count equals the number of drop types above it, three.
    /// </summary>
    Count
}

public enum DropTableRewardType 
{
    Tank,
    Scroll,
    Count
}

public enum LevelProgressState
{
    NONE,
    UNLOCKED,
    INIT,
    DEPLOYED,
    FINISHED,
    /// <summary>
    /// Count is five, the number of states before it.
    /// </summary>
    Count
}
