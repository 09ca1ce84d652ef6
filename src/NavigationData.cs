using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Global version of the nav data.
/// On navigation, checks to see if the named screen exists within the heirarchy already, and if not, dynamically creates it. 
/// Note: dynamic screens should never be found since creating a new screen should always be hit.
/// </summary>
public class NavigationData : MonoBehaviour
{
    /// <summary>
    /// Parent transform that every screen instance is created under.
    /// </summary>
    public GameObject ScreenPanel;
    public GameObject[] ScreenPrefabs;

    public TopBar TopBar;

    NavigationScreen _activeScreen;
    /// <summary>
    /// Keyed by ScreenName. Adding a second screen with the same name throws, so ScreenName must be
    /// unique across ScreenPrefabs.
    /// </summary>
    Dictionary<string, NavigationScreen> _navigationScreens = new Dictionary<string, NavigationScreen>();

    // Use this for initialization
    void Start ()
    {
        // Subscribe before queuing the first event so the initial ShowScreen reaches this handler.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowScreen, OnShowScreen);

        // Shows whatever screen ScreenManager currently reports, so the view matches its state at
        // startup.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowScreen, "Screen", ScreenManager.Instance.GetCurrentScreen());
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowScreen, OnShowScreen);
    }

    /// <summary>
    /// Instantiates every prefab up front, hidden, and registers it by name.
    /// </summary>
    void CacheScreens()
    {
        foreach(GameObject prefab in ScreenPrefabs)
        {
            GameObject instantiated = prefab;

            // In the editor a throwaway copy is cloned instead of the prefab asset itself, and
            // that copy is destroyed once the real instance exists.
            if (Application.isEditor)
            {
                // Instantiate copy of object just to create editor version (has issues with UI otherwise on first append).
                // Afterwards destroy this instance if appropriate.
                instantiated = Instantiate(instantiated, ScreenPanel.transform);
            }

            bool active = instantiated.activeSelf;
            // Deactivating the source before cloning makes the clone start inactive, so its Awake
            // and OnEnable do not run yet. The source's active state is restored right after.
            instantiated.SetActive(false);

            // Instantiate all screens.
            GameObject inst = Instantiate(instantiated, ScreenPanel.transform);
            instantiated.SetActive(active);

            if (Application.isEditor)
            {
                Destroy(instantiated);
            }
            
            if (inst != null)
            {
                NavigationScreen screen = inst.GetComponent<NavigationScreen>();

                if (screen != null)
                {
                    screen.OnCreated();
                    screen.SetVisible(false);

                    _navigationScreens.Add(screen.ScreenName, screen);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no prefab carries a NavigationScreen with this name. Only the first match
    /// is created.
    /// </summary>
    NavigationScreen CreateScreen(string name)
    {
        NavigationScreen screen = null;

        foreach (GameObject prefab in ScreenPrefabs)
        {
            NavigationScreen prefabScreen = prefab.GetComponent<NavigationScreen>();

            if (prefabScreen != null && prefabScreen.ScreenName.Equals(name))
            {
                screen = Instantiate(prefabScreen, ScreenPanel.transform);
                screen.OnCreated();
                screen.SetVisible(false);

                _navigationScreens.Add(screen.ScreenName, screen);

                break;
            }
        }

        return screen;
    }

    /// <summary>
    /// Expects args["Screen"] to be a string. A missing key throws, and so does a null name on the
    /// dictionary lookup.
    /// </summary>
    void OnShowScreen(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        string screen = (string)args["Screen"];
        NavigationScreen newTopScreen = null;

        if (!_navigationScreens.TryGetValue(screen, out newTopScreen))
        {
            // Attempt to create screen.
            newTopScreen = CreateScreen(screen);
        }

        if (newTopScreen != null)
        {
            // Showing the screen that is already active does nothing, so its show events do not
            // fire twice.
            if (_activeScreen != null && _activeScreen != newTopScreen)
            {
                _activeScreen.SetVisible(false);
                _activeScreen = null;
            }

            if(newTopScreen != null && _activeScreen != newTopScreen)
            {
                _activeScreen = newTopScreen;
                _activeScreen.SetVisible(true);

                if(TopBar != null)
                {
                    TopBar.SetScreen(_activeScreen);
                }
            }
        }
        else
        {
            Debug.LogWarning(string.Format("Failed to find screen \"{0}\"", screen));
        }
    }
}
