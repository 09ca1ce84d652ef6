/*
 * Drives the level's on-screen shell in response to game and UI events. It loads and swaps
 * environment backdrops through BackdropManager, fades between rooms, turns HUD groups on and off
 * for each game-flow state, and shows the victory screen. Start registers every handler and
 * OnDestroy removes the same set, so the two lists must change together. A room change runs as a
 * chain: fade out, load the backdrop, queue the banner event, then fade back in once the banner
 * reports completion. Level and room data come from ClientState.Instance.Game and
 * GameData.Content, keyed by the current level key.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using Simulation;

public class LevelVisualization : MonoBehaviour {

    /// <summary>
    /// Environment key used when no room matches, and as the fallback when loading the requested
    /// backdrop fails.
    /// </summary>
    public const string DefaultEnvironment = "DefaultEnvironment";

    public Fader Fader;

    public GameObject VictoryScreenGroup;
    public GameObject LoadingScreenGroup;
    public GameObject LowerLeftButtonGroup;
    public GameObject LowerRightGroup;
    public GameObject CommandBarGroup;

    public GameObject VictoryScreenPrefab;
    public GameObject LoadingScreenPrefab;

    /// <summary>
    /// A single reusable highlight object that is moved and toggled rather than created per tile;
    /// every highlight method does nothing while it is unassigned.
    /// </summary>
    private GameObject m_HighlightedTile;

    /// <summary>
    /// Handle returned by BackdropManager.LoadBackdrop for the current backdrop, passed to
    /// UnloadBackdrop on the next switch; it is zero until the first load assigns it.
    /// </summary>
    private int _backdropUid;

    private List<GameObject> _hudInstances = new List<GameObject>();

    /// <summary>
    /// Set in Awake, so a later-awakened instance replaces an earlier one; it stays null until some
    /// instance has awoken.
    /// </summary>
    private static LevelVisualization _instance = null;
    public static LevelVisualization Instance {
        get { return _instance; }
    }

    public void Awake() {
        _instance = this;
    }

    public void Start() {
        InitializeTheme();

        // game events
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PauseSimulation, OnPause);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ResumeSimulation, OnResume);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestLoadLevelBackdrop, OnRequestLoadLevel);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ExecuteTurn, OnExecuteTurn);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ExecuteActions, OnExecuteActions);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowVictoryScreen, OnShowVictoryScreen);

        // ui events
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.RequestUIState, OnRequestUIState);

        // All three touch phases share one handler, which receives the phase as its type argument.
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TileTouchDown, OnTilePressed);
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TileTouchEnter, OnTilePressed);
        ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.TileTouchUp, OnTilePressed);

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ChangeRoomVisualRequest, OnChangeRoomRequest);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ChangeRoomCompleted, OnChangeRoomBannerCompleted);
    }
    /// <summary>
    /// Removes exactly the listeners Start added, with the same handler references, so the managers
    /// drop every callback into this component.
    /// </summary>
    public void OnDestroy() {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PauseSimulation, OnPause);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ResumeSimulation, OnResume);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestLoadLevelBackdrop, OnRequestLoadLevel);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ExecuteTurn, OnExecuteTurn);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ExecuteActions, OnExecuteActions);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowVictoryScreen, OnShowVictoryScreen);

        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.RequestUIState, OnRequestUIState);

        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TileTouchDown, OnTilePressed);
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TileTouchEnter, OnTilePressed);
        ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.TileTouchUp, OnTilePressed);

        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ChangeRoomVisualRequest, OnChangeRoomRequest);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ChangeRoomCompleted, OnChangeRoomBannerCompleted);
    }

    private void OnPause(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
    }
    private void OnResume(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
    }

    private void InitializeTheme() {

        // Both the prefab and its parent group must be assigned, or no loading screen is created.
        if (LoadingScreenPrefab != null && LoadingScreenGroup != null) {
            Instantiate(LoadingScreenPrefab, LoadingScreenGroup.transform);
        }
    }

    /// <summary>
    /// Destroys every tracked HUD object, then empties the list so a later call finds nothing to
    /// destroy.
    /// </summary>
    void ClearHUD() {
        foreach (GameObject hudInstance in _hudInstances) {
            Destroy(hudInstance);
        }

        _hudInstances.Clear();
    }

    private void OnChangeRoomRequest(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args) {

        // Everything in a room change hangs off the fade-out callback: after the 0.5 fade to
        // black, the next backdrop loads and ChangeRoomShowBanner is queued. Without a Fader the
        // request does nothing, so neither the backdrop nor the banner appears.
        if (Fader != null) {
            Fader.StartFade(Fader.Type.Out, Color.black, 0.5f, delegate() {
                LoadNextRoomBackdrop();
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ChangeRoomShowBanner);
            });            
        }        
    }

    /// <summary>
    /// Ends the room change started by OnChangeRoomRequest by fading back in from black once the
    /// banner has finished.
    /// </summary>
    private void OnChangeRoomBannerCompleted(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args) {
        if (Fader != null) {
            Fader.StartFade(Fader.Type.In, Color.black, 0.5f, null);
        }        
    }

    private void LoadNextRoomBackdrop() {
        string levelKey = ClientState.Instance.Game.LevelKey;
        LevelData levelData = GameData.Content.GetData<LevelData>(levelKey);

        if (levelData != null) {
            string newBackdropEnvironmentKey = LevelVisualization.DefaultEnvironment;

            // Picks the room whose Index equals the game's current room index. With no match the
            // default environment stays, and if several rooms share that index the last one wins.
            foreach (LevelRoomData roomData in levelData.Rooms) {
                if (roomData.Index == ClientState.Instance.Game.CurrentRoomIndex) {
                    newBackdropEnvironmentKey = roomData.EnvironmentKey;
                }
            }
            
            // The callback ignores the success flag and always tears down and rebuilds the
            // visuals, queuing DestroyVisuals before RequestVisuals in that order.
            UnloadCurrentAndLoadBackdrop(newBackdropEnvironmentKey, null, delegate (bool success) {
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DestroyVisuals);
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestVisuals);

            });  
          
        }
    }

    // Call this instead of UnloadBackdrop when switching backdrops to safely load the new one before unloading
    private void UnloadCurrentAndLoadBackdrop(string newBackdropName, System.Action<bool> unloadCallback, System.Action<bool> loadCallback) {
        // The current backdrop is unloaded first, then the new one is loaded, and the returned
        // handle replaces _backdropUid. The unload callback goes straight to BackdropManager and
        // may be null.
        BackdropManager.Instance.UnloadBackdrop(_backdropUid, unloadCallback);
        _backdropUid = BackdropManager.Instance.LoadBackdrop(newBackdropName, delegate (bool success) {
            // On a failed load the default environment is tried once; the caller's callback runs
            // on both paths, unless it is null.
            if (success) {
                if (loadCallback != null)
                    loadCallback(success);
            } else {
                // Something went wrong loading the specified backdrop. Load the default instead.
                BackdropManager.Instance.LoadBackdrop(DefaultEnvironment, delegate (bool successYetAgain) {
                    if (loadCallback != null)
                        loadCallback(success);
                });
            }
        });
    }

    public void OnRequestLoadLevel(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        string environmentKey = LevelVisualization.DefaultEnvironment;

        string levelKey = ClientState.Instance.Game.LevelKey;
        LevelData levelData = GameData.Content.GetData<LevelData>(levelKey);

        if (levelData != null) {
            // The loop keeps the room with the smallest Index, and the strict comparison keeps the
            // earliest of equal indices. For rooms indexed 2, 0, 1 the environment of room 0 is
            // chosen; with no level data or no rooms the default is used.
            int currentIndex = int.MaxValue;
            foreach (LevelRoomData roomData in levelData.Rooms) {
                if (roomData.Index < currentIndex) {
                    currentIndex = roomData.Index;
                    environmentKey = roomData.EnvironmentKey;
                }
            }
        }

        // LevelBackdropLoaded is queued whether the requested backdrop or the fallback was loaded,
        // because the callback ignores the success flag.
        UnloadCurrentAndLoadBackdrop(environmentKey, null, delegate (bool success) { QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.LevelBackdropLoaded); });
    }

    /// <summary>
    /// A new turn or a new action run hides any tile highlight left from player input.
    /// </summary>
    public void OnExecuteTurn(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        ClearTileHighlight();
    }

    public void OnExecuteActions(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        ClearTileHighlight();
    }

    public Color GetColorByEntityType(string type) {
        return Color.gray;
       
    }

    public void OnTilePressed(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args) {

        int x = (int)args["x"];
        int z = (int)args["z"];
    }

    void ClearTileHighlight() {
        if (m_HighlightedTile != null) {
            m_HighlightedTile.SetActive(false);
        }
    }

    void AddTileHighlight(int x, int z) {
        if (m_HighlightedTile != null) {
            // Coordinates outside the game's SizeX by SizeZ grid hide the highlight instead of
            // moving it.
            if (x >= 0 && x < ClientState.Instance.Game.SizeX &&
                z >= 0 && z < ClientState.Instance.Game.SizeZ) {

                // The world position is the tile index times the tile size, at height zero. For
                // example, x = 3 with a tile width of 2 gives posX = 6.
                float posX = VisualizationConstants.TileSizeX * x;
                float posZ = VisualizationConstants.TileSizeZ * z;

                m_HighlightedTile.transform.position = new Vector3(posX, 0, posZ);
                m_HighlightedTile.SetActive(true);
            } else {
                ClearTileHighlight();
            }

        }
    }

    /// <summary>
    /// Expects the rewards under the "data" key: a missing key throws from the dictionary indexer,
    /// and a value of another type fails the cast. OnRequestUIState queues this event with that key
    /// when the flow reaches LevelComplete.
    /// </summary>
    public void OnShowVictoryScreen(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args) {
        if (VictoryScreenPrefab != null) {
            GameObject victoryScreenObject = Instantiate(VictoryScreenPrefab, VictoryScreenGroup.transform);
            if (victoryScreenObject != null) {
                VictoryScreen victoryScreen = victoryScreenObject.GetComponent<VictoryScreen>();
                if (victoryScreen != null) {
                    object rewards = args["data"];
                    victoryScreen.SetResultData((VO_BattleRewards)rewards);
                }
            }
        }
    }

    private void OnRequestUIState(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args) {
        // The "state" entry is required and read by indexer, while "data" is optional and stays
        // null when absent. States without a case change nothing.
        GameFlow.State stateTo = (GameFlow.State)args["state"];
        object stateData = null;
        args.TryGetValue("data", out stateData);
        switch (stateTo) {
            case GameFlow.State.Loading:
                StateObjectPlayerDeployment.HideConfirmButton();
                if (LowerLeftButtonGroup != null) {
                    LowerLeftButtonGroup.SetActive(false);
                }
                break;
            // Deployment shows the confirm button and the deployment grid and hides both lower
            // groups.
            case GameFlow.State.PlayerDeployment:
                StateObjectPlayerDeployment.ShowConfirmButton();
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowDeploymentGrid);
                if (LowerLeftButtonGroup != null) {
                    LowerLeftButtonGroup.SetActive(false);
                }
                if (LowerRightGroup != null) {
                    LowerRightGroup.SetActive(false);
                }
                break;
            // Entering play hides the grid and shows the lower-right group. The lower-left group
            // is shown only outside tutorial levels, and the command bar only when some player
            // entity has an ultimate skill.
            case GameFlow.State.InGame:
                StateObjectPlayerDeployment.HideConfirmButton();
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.HideGrid);
                if (LowerLeftButtonGroup != null) {
                    if (!LevelVisualization.IsTutorial()) {
                        LowerLeftButtonGroup.SetActive(true);
                    }
                    else {
                        LowerLeftButtonGroup.SetActive(false);
                    }
                    
                }
                if (LowerRightGroup != null) {
                    LowerRightGroup.SetActive(true);
                }
                if (CommandBarGroup!= null ) {
                    if (LevelVisualization.PlayerHasUltimate()) {
                        CommandBarGroup.SetActive(true);
                    } else {
                        CommandBarGroup.SetActive(false);
                    }
                }
                break;
            case GameFlow.State.WaitForLevelComplete:
                if (LowerLeftButtonGroup != null) {
                    LowerLeftButtonGroup.SetActive(false);
                }
                if (LowerRightGroup != null) {
                    LowerRightGroup.SetActive(false);
                }
                break;
            case GameFlow.State.LevelComplete:
                StateObjectPlayerDeployment.HideConfirmButton();
                if (LowerLeftButtonGroup != null) {
                    LowerLeftButtonGroup.SetActive(false);
                }
                if (LowerRightGroup != null) {
                    LowerRightGroup.SetActive(false);
                }
                // The state data, which may be null, is passed on as the victory screen's rewards.
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowVictoryScreen, "data", stateData);
                break;
        }
    }

    public static bool IsTutorial() {
        // string.Contains is case-sensitive, so only level keys that contain the uppercase
        // substring TUTORIAL count.
        return GameData.Player.CurrentLevel.Contains("TUTORIAL");
    }

    public static bool PlayerHasUltimate() {
        bool playerHasUltimate = false;
        List<EntityState> playerEntities = EntityHelpers.GetAllEntitiesOfTeam(ClientState.Instance.Game, Team.Player);
        foreach (EntityState entity in playerEntities) {
            // Scans every skill slot of every player-team entity and skips empty slots. The break
            // only leaves the skill loop, but the result stays true once any ultimate is found.
            for (int i = 0; i < entity.Skills.Length; i++) {
                if (entity.Skills[i] != null && entity.Skills[i].Type == SkillType.Ultimate) {
                    playerHasUltimate = true;
                    break;
                }
            }
        }

        return playerHasUltimate;
    }
}
