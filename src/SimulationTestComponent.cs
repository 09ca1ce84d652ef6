/*
 * Test harness: Start builds a new GameState, passing 666 to InitializeGameState. Each release of
 * the Space key advances the simulation one tick with an empty action list, then logs the tick
 * count and the consequences produced.
 */
using UnityEngine;
using System.Collections.Generic;
using Simulation;
using System.Text;

public class SimulationTestComponent : MonoBehaviour
{
    GameState s;

    // Use this for initialization
    void Start()
    {
        s = new GameState();
        InitializationHelpers.InitializeGameState(s,666);
    }

    public void Update()
    {
        // New lists every frame, so the logged consequences come only from the tick just run.
        List<Action> actions = new List<Action>();
        List<Consequence> consequences = new List<Consequence>();
        if (Input.GetKeyUp(KeyCode.Space))
        {
            actions.Clear();
            TickHelpers.Tick(s, actions, consequences);
            PrintState(s, actions, consequences);
        }
    }

    public static void PrintState(GameState state, List<Action> actions, List<Consequence> consequences)
    {
        StringBuilder sb = new StringBuilder();
        // The log holds the tick count followed by one line per consequence.
        sb.Append(string.Format("Tick: {0}\n", state.TotalTickCount));

        if (consequences != null)
        {
            foreach (Consequence c in consequences)
            {
                sb.Append(string.Format("{0}\n", c.ToString()));
            }
        }

        Debug.Log(sb.ToString());
    }
}
