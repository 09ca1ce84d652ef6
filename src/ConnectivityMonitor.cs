using Prilalio.Events;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The goal of this class is to monitor network availability and make sure the player knows when we don't have a consistent connection to the server.
/// We use the built-in Network reachability feature, combined with the GameSparks availability change notifications, so that losing and
/// reestablishing the connection can be recognized.
/// </summary>
public class ConnectivityMonitor : MonoBehaviour
{
    /// <summary>
    /// False until the first availability notification or reachability change reports a working
    /// connection.
    /// </summary>
    public bool HasConnectivity = false;    

    /// <summary>
    /// Localisation ids for the popup text, used only once the language data has loaded.
    /// </summary>
    public const int ERR_SERVER_HEADER_ID = 142;
    public const int ERR_SERVER_TEXT_ID = 143;
    public const int ERR_INTERNET_HEADER_ID = 144;
    public const int ERR_INTERNET_TEXT_ID = 145;

    bool _internetAvailable;
    bool _serverAvailable;
    bool _hasRequestedPopup;

    public bool DebugBreakInternet;
    public bool PopupsInEditor;

    /// <summary>
    /// The last reachability seen. A change is detected by comparing against it each frame.
    /// </summary>
    NetworkReachability _reachability;

    public void Start()
    {
        // Persists across scene loads, so monitoring and the popup flag survive scene changes.
        DontDestroyOnLoad(gameObject);

        // Update internet connectivity and then provide initial start monitoring.
        _reachability = Application.internetReachability;
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.GameSparksAvailabilityChange, OnGameSparksReady);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.GameSparksAvailabilityChange, OnGameSparksReady);
    }

    /// <summary>
    /// Runs on every availability change, not only when the server first becomes ready. Ignores
    /// events that have no "available" key.
    /// </summary>
    void OnGameSparksReady(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        if(args.ContainsKey("available"))
        {
            // Set server availability.
            bool avail = (bool)args["available"];

            // Update our connectivity
            NetworkReachability reachability = Application.internetReachability;
            // Must run before _serverAvailable is updated, because UpdateConnectivity compares
            // against the previous value.
            UpdateConnectivity(reachability, avail);
            _serverAvailable = avail;
        }
    }

    void Update()
    {
        DoUpdate();
    }

    void DoUpdate()
    {
        // Monitor internet reachabiltiy.
        NetworkReachability reachability = Application.internetReachability;

        // Forces offline for testing without touching the real network.
        if (DebugBreakInternet)
        {
            reachability = NetworkReachability.NotReachable;
        }

        _internetAvailable = reachability != NetworkReachability.NotReachable;

        if (reachability != _reachability)
        {
            // Update our connectivity
            UpdateConnectivity(reachability, _serverAvailable);
            // Stored after UpdateConnectivity for the same reason: the comparison needs the old
            // value.
            _reachability = reachability;
        }
    }

    void UpdateConnectivity(NetworkReachability currentReachability, bool currentServerAvailability)
    {
        // Fires only on a change in either input, so repeated identical reports do not re-queue
        // events.
        if(currentReachability != _reachability || currentServerAvailability != _serverAvailable)
        {
            if (currentReachability == NetworkReachability.NotReachable || currentServerAvailability == false)
            {
                LostConnectivity(currentReachability, currentServerAvailability);
            }
            else
            {
                EstablishedConnectivity();
            }
        }
    }

    void LostConnectivity(NetworkReachability reachability, bool serverAvailable)
    {
        HasConnectivity = false;

        // Disconnected.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.LostConnection);

        int header = ERR_INTERNET_HEADER_ID;
        int desc = ERR_INTERNET_TEXT_ID;

        // If we are using (e.g. wireless data or wifi) but don't have a server connection assume the server is the problem.
        if (DebugBreakInternet == false && reachability != NetworkReachability.NotReachable && !serverAvailable)
        {
            header = ERR_SERVER_HEADER_ID;
            desc = ERR_SERVER_TEXT_ID;
        }

        if (Application.isEditor == false || PopupsInEditor == true)
        {
            // At most one popup is requested per outage. The flag is cleared only when
            // connectivity returns.
            if (_hasRequestedPopup == false)
            {
                // Popup.
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("ShowHeader", true);
                dict.Add("ShowCloseButton", false);
                dict.Add("AllowManualClose", false);

                // Before the language table has loaded, the localisation ids cannot be resolved,
                // so hard-coded English is shown in a debug popup instead.
                if (GameData.Language.Loaded)
                {
                    dict.Add("HeaderUid", header);
                    dict.Add("TextUid", desc);

                    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowStandardPopup, dict);
                }
                else
                {
                    dict.Add("HeaderString", "Network Connection Lost");
                    dict.Add("TextString", "This game requires an internet connection, please check your network settings or contact your administrator.");

                    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowDebugPopup, dict);
                }

                _hasRequestedPopup = true;
            }
        }
    }

    void EstablishedConnectivity()
    {
        HasConnectivity = true;

        // Re-Connected.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.EstablishedConnection);

        // Close popup if open.
        if (Application.isEditor == false || PopupsInEditor == true)
        {
            // Closes the popup only if this monitor opened it.
            if (_hasRequestedPopup)
            {
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup, "SystemClose", true);
                _hasRequestedPopup = false;
            }
        }
    }
}
