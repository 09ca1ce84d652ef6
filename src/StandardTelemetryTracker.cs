/*
 * Tracks the app session lifecycle and queues standard telemetry events for it as
 * QueueTelemetryEvent events under the key "event". LastResumed marks when the current play span
 * began, and both the pause and exit paths measure session_length from it in whole seconds; Paused
 * records whether a suspend event has been sent, so OnApplicationPause does not send it twice. The
 * identity fields are filled from outside, and ReadyToSend checks that five of them are set. Start
 * keeps the object across scene loads and hands the sibling WebRequestClient to the request
 * handler.
 */
using System;
using Prilalio.Events;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class StandardTelemetryTracker : MonoBehaviour
{
    #region Variables

    public DateTime LastPaused;
    public DateTime LastResumed;
    public bool Paused;

    public string Namespace;

    public string AccountId;
    public string Universe;

    public string UserId;
    private string _userIdHash;
    public string UserIdHash
    {
        get
        {
            // The hash is computed once and cached; only a null or empty cache leads to the
            // computation, and later calls return the stored hex string.
            if (_userIdHash == null || _userIdHash.Length < 1)
            {
                // Perform the sha256 hash
                if (UserId.Length > 1)
                {
                    var byteArray = Encoding.UTF8.GetBytes(UserId);
                    
			        var sha = new SHA256Managed();
                    var hashed = sha.ComputeHash(byteArray);

                    var sb = new StringBuilder();
                    for (var i = 0; i < hashed.Length; ++i)
                    {
                        // Each of the 32 SHA-256 bytes becomes two lowercase hex digits, giving a
                        // 64-character string.
                        sb.Append(hashed[i].ToString("x2"));
                    }
                    _userIdHash = sb.ToString();
                }
            }
            return _userIdHash;
        }
    }

    public string ApplicationSessionId;
    public string ApplicationVersion;

    private WebRequestClient _client;
    private TelemetryWebRequestHandler _requestHandler = new TelemetryWebRequestHandler();

    #endregion

    public bool ReadyToSend()
    {
        return AccountId != null && Universe != null && UserId != null && ApplicationSessionId != null && ApplicationVersion != null;
    }

    public void StartGame()
    {
        LastResumed = DateTime.Now;
        Paused = false;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.StartGame(true));
    }

    public void ResumeSession()
    {
        LastResumed = DateTime.Now;
        Paused = false;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.StartGame(false));
    }

    public void CreateAccount()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.CreateAccount());
    }

    public void Login()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.Login());
    }

    public void ExitGame()
    {
        // Floors the elapsed seconds, so a span of 125.8 seconds is reported as 125.
        int length = (int)Math.Floor((DateTime.Now - LastResumed).TotalSeconds);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.ExitGame(false, length));
    }

    public void PauseSession()
    {
        LastPaused = DateTime.Now;
        Paused = true;
        
        int length = (int)Math.Floor((LastPaused - LastResumed).TotalSeconds);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.QueueTelemetryEvent, "event", StandardTelemetryEvent.ExitGame(true, length));
    }

    public void Start()
    {
        DontDestroyOnLoad(gameObject);
        _client = gameObject.GetComponent<WebRequestClient>();
        _requestHandler.Client = _client;
    }


    private void OnApplicationFocus(bool hasFocus)
    {
        // Opportunity to disconnect from services here...
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Resuming sends a hot start only after a pause was recorded, and pausing sends a suspend
        // only while not already paused; a second pause callback with Paused already true falls
        // through both branches.
        if (!pauseStatus && Paused)
        {
            ResumeSession();
        }
        else if (!Paused)
        {
            if (pauseStatus)
            {
                PauseSession();
            }
        }
    }

}
