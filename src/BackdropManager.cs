using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton that loads and unloads backdrop scenes additively, tracked by ids it hands
/// out.
/// </summary>
public class BackdropManager : MonoBehaviour
{
    /// <summary>
    /// Fallback active scene when no backdrop is loaded.
    /// </summary>
    private static string MainMenuSceneName = "Menu";

    private static BackdropManager _instance;
    public static BackdropManager Instance { get { return _instance; } }

    public void Awake()
    {
        if (_instance != null)
        {
            // Only the duplicate component is destroyed, not its GameObject.
            DestroyImmediate(this);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this);
    }


    private enum RequestType { Load, Unload, COUNT }

    private struct SceneRequest
    {
        public string SceneName;
        public System.Action<bool> Callback;
    }

    // The scene UID is just an unbounded sequence of unique IDs handed out by the BackdropManager,
    // to the clients who request loading a scene. THE ID DOES NOT SIGNIFY THE INDEX OF A SCENE ASSET
    // (e.g. 0 DOES NOT MEAN FIRST SCENE MATCHING STRING CASE SENSITIVE SORT ), only that the
    // same ID given by the BackdropManager, by contract, will be used in an unloading request.
    // Loaded and queried scenes are stored in a hashtable associated with this ID and user
    // is passed back this "UID" with the request to load; whatever they do with that, they
    // can later pass it back in a request to unload a scene.
    private const int _sceneUidStart = 131;
    /// <summary>
    /// The first id handed out is 131; lower values are refused by UnloadBackdrop.
    /// </summary>
    private int _sceneUidCounter = _sceneUidStart;

    /// <summary>
    /// Indexed by RequestType; these dictionaries only exist after OnEnable has run.
    /// </summary>
    private Dictionary<int, SceneRequest>[] _requests = new Dictionary<int, SceneRequest>[(int)RequestType.COUNT];
    private Dictionary<int, Scene> _loadedScenes = new Dictionary<int, Scene>();

    private void OnEnable()
    {
        // Allocate requests
        _requests[(int)RequestType.Load] = new Dictionary<int, SceneRequest>();
        _requests[(int)RequestType.Unload] = new Dictionary<int, SceneRequest>();

        // Subscribe to Unity Scene Management's notifications
        SceneManager.sceneLoaded += OnSceneLoaded;
        // These are never unsubscribed, so a re-enable would register the handlers twice.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Associate a SceneRequest Uid with the Scene object loaded, so that the scene
        // can be unloaded later by UID (as our API intends)
        int sceneUid = GetSceneUidFromName(scene.name, RequestType.Load);
        SceneRequest sceneRequest;

        if (sceneUid >= 0 && TryGetRequest(RequestType.Load, sceneUid, out sceneRequest))
        {
            // Scene Load Technically Done but not Cool; Remove the pending load request
            _requests[(int)RequestType.Load].Remove(sceneUid);

            // User requested to Unload while it was being loaded -- do it now instead
            if (_requests[(int)RequestType.Unload].ContainsKey(sceneUid))
            {
                if (scene.IsValid() && scene.isLoaded)
                {
                    // The queued unload is kept, so OnSceneUnloaded later fires its callback; the
                    // load callback is never called.
                    SceneManager.UnloadSceneAsync(scene);
                }
            }
            else // Load completed successfully: attribute a UID mapped to the Scene object
            {
                // Add throws if the id is already mapped.
                _loadedScenes.Add(sceneUid, scene);

                if (sceneRequest.Callback != null)
                    sceneRequest.Callback(true);

                SetActiveScene();
            }
        }
    }

    private void OnSceneUnloaded(Scene scene)
    {
        // Scenes this manager did not unload return -1 and are ignored.
        int sceneUid = GetSceneUidFromName(scene.name, RequestType.Unload);

        if (sceneUid >= 0)
        {
            SceneRequest sceneRequest;
            if (TryGetRequest(RequestType.Unload, sceneUid, out sceneRequest))
            {
                _requests[(int)RequestType.Unload].Remove(sceneUid);

                if (sceneRequest.Callback != null)
                    sceneRequest.Callback(true);

                SetActiveScene();
            }

            _loadedScenes.Remove(sceneUid);
        }
    }

    private void SetActiveScene()
    {
        // The most recently requested backdrop that is still loaded becomes active; with none, the
        // menu scene does.
        int sceneUid = GetLoadedSceneWithHighestRequestUid();

        Scene scene;
        if (_loadedScenes.TryGetValue(sceneUid, out scene))
        {
            SceneManager.SetActiveScene(scene);
        }
        else
        {
            Scene mainMenuScene = SceneManager.GetSceneByName(MainMenuSceneName);
            if (mainMenuScene.IsValid())
            {
                SceneManager.SetActiveScene(mainMenuScene);
            }
        }
    }

    /// <summary>
    /// Returns -1 when no pending request of that type has this name.
    /// </summary>
    private int GetSceneUidFromName(string sceneName, RequestType requestType)
    {
        int sceneUid = -1;

        // Search hashmap for matching scene name to get request UID
        foreach (var item in _requests[(int)requestType])
        {
            if (item.Value.SceneName == sceneName)
            {
                sceneUid = item.Key;
                break;
            }
        }

        return sceneUid;
    }

    private int GetLoadedSceneWithHighestRequestUid()
    {
        int sceneUid = -1;

        // Get UID for the active scene, namely the one which is loaded with the highest UID
        foreach (var item in _loadedScenes)
        {
            if (item.Value.isLoaded && item.Key > sceneUid)
            {
                sceneUid = item.Key;
            }
        }

        return sceneUid;
    }

    public int LoadBackdrop(string sceneName, System.Action<bool> callback)
    {
        // Ids increase without bound and are never reused.
        int sceneUid = _sceneUidCounter++;

        SceneRequest request = new SceneRequest()
        {
            SceneName = sceneName,
            Callback = callback
        };

        _requests[(int)RequestType.Load].Add(sceneUid, request);

        SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        return sceneUid;
    }

    public void UnloadBackdrop(int sceneUid, System.Action<bool> callback)
    {
        // Only restrict to UIDs we have handed out
        if (sceneUid < _sceneUidStart) return;

        SceneRequest request = new SceneRequest()
        {
            Callback = callback
        };

        Scene scene;
        if (_loadedScenes.TryGetValue(sceneUid, out scene))
        {
            // Scene was loaded; unload it
            request.SceneName = scene.name;

            // Add throws if an unload is already queued for this id.
            _requests[(int)RequestType.Unload].Add(sceneUid, request);

            if (scene.IsValid() && scene.isLoaded)
            {
                SceneManager.UnloadSceneAsync(scene);
            }
        }
        else
        {
            // Scene had not finished loading in context of request, yet
            // Technically a loaded request. We don't restrict but also queue an unload request
            // to be issued after the async load completes

            SceneRequest sceneRequest;
            if (TryGetRequest(RequestType.Load, sceneUid, out sceneRequest))
            {
                request.SceneName = sceneRequest.SceneName;
                _requests[(int)RequestType.Unload].Add(sceneUid, request);
            }
        }
    }

    private bool TryGetRequest(RequestType requestType, int sceneUid, out SceneRequest sceneRequest)
    {
        return _requests[(int)requestType].TryGetValue(sceneUid, out sceneRequest);
    }

    /// <summary>
    /// Same lookup as ContainsKey; not called in this class.
    /// </summary>
    private bool ContainsRequest(RequestType requestType, int sceneUid)
    {
        return _requests[(int)requestType].ContainsKey(sceneUid);
    }
}
