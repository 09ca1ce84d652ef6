/*
 * Initializes the shared game from player data with a random seed, then sets Initialized, which
 * StateObjectLoading polls before moving on.
 */
using System;
using UnityEngine;

public class dummyLevelLoader : LevelLoader
{
    private const int NbrHeroes = 3;
    private const int NbrEnemies = 3;

    public override void Load()
    {
        System.Random rnd = new System.Random();
        Simulation.InitializationHelpers.InitializeGameStateFromPlayerData(ClientState.Instance.Game, rnd.Next());
        ClientState.Instance.Game.Initialized = true;
    }
}
