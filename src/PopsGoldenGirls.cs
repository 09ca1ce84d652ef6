/*
 * Drives sign-in to the shadow account service. Start registers listeners, initializes the facade
 * and calls init, which loads the saved account, checks it, and then either registers a new
 * account or logs in. Results come back as PopsRegistration and PopsStartSession queued events:
 * OnPopsRegistration saves the new user id and moves on to login, and OnPopsSession saves the
 * session token. A failed step is retried by a coroutine after one second. Once its counter
 * reaches five, a blocking popup offers a manual retry that resets the counter. When login reports
 * legal documents, the session event waits until the player accepts them in a popup and each
 * document is signed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;
using Prilalio.Networking;
using static PRILALIO.SDK;
using static PRILALIO.SDK.Account;
using static PRILALIO.SDK.Account.Result;
using static PRILALIO.SDK.Legal.Result;

public class PopsGoldenGirls : MonoBehaviour {

    public bool OutputToConsole = false;


    /// <summary>
    /// init does nothing unless this is set, so no account work starts without it.
    /// </summary>
    public bool ConnectToGamesparks = false;

    
    public const int MaxRegRetries = 5;
    public const int MaxTokenRetries = 5;
    public const float RetryDelaySeconds = 1f;

    public PopsAccount CurrentAccount;

    private WebRequestClient _client;

    //HACK - block accounts being created for real
    public bool DebugAccountCreation = true;

    /// <summary>
    /// Each counts retries since its last reset, and each Retry coroutine compares its counter with
    /// the matching Max constant.
    /// </summary>
    public int RegRetries = 0;
    public int TokenRetries = 0;

    public IEnumerator RetryReg()
    {
        // With MaxRegRetries at 5, the counter climbs from 0 to 5 over five delayed retries. The
        // next failure, seen with RegRetries at 5, shows the popup instead of retrying.
        if (RegRetries < MaxRegRetries)
        {
            yield return new WaitForSeconds(RetryDelaySeconds);
            RegRetries++;
            CreateShadowAccount();
        }
        else
        {
            Debug.LogError("Fatal error, could not register with POPS");

            var arguments = new Dictionary<string, object>();
            arguments.Add("message", "Fatal error, POPS unavailable, please try again later.");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, arguments);
            // The popup cannot be closed by hand, so its Retry button is the only way forward from
            // here.
            ShowRetryPopup(new PopupStandard.ButtonCallback(ResetRegRetriesAndRetry));
        }
    }

    private void ResetRegRetriesAndRetry()
    {
        // Closes the popup first, then restarts the counter at 0 so a fresh run of five automatic
        // retries is available.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup, "SystemClose", true);
        RegRetries = 0;
        CreateShadowAccount();
    }

    public IEnumerator RetryToken()
    {
        if (TokenRetries < MaxTokenRetries)
        {
            yield return new WaitForSeconds(RetryDelaySeconds);
            TokenRetries++;
            // LoginShadowAccount reads the device id from CurrentAccount, so every retry logs in
            // with the same account.
            LoginShadowAccount(CurrentAccount);
        }
        else
        {
            Debug.LogError("Fatal error, could not get POPS session token");
            var arguments = new Dictionary<string, object>();
            arguments.Add("message", "Fatal error, POPS unavailable, please try again later.");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, arguments);
            ShowRetryPopup(new PopupStandard.ButtonCallback(ResetTokenTriesAndRetryLoginShadowAccount));
        }
    }

    private void ResetTokenTriesAndRetryLoginShadowAccount()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup, "SystemClose", true);
        TokenRetries = 0;
        LoginShadowAccount(CurrentAccount);
    }

    private void ShowRetryPopup(PopupStandard.ButtonCallback callback)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        List<PopupStandard.ButtonDesc> buttons = new List<PopupStandard.ButtonDesc>();

        PopupStandard.ButtonDesc retryButton = new PopupStandard.ButtonDesc();
        retryButton.UnLocalizedButtonLabel = "Retry";
        retryButton.Callback = callback;
        buttons.Add(retryButton);

        args.Add("Buttons", buttons);
        args.Add("TextString", "Failed to connect to server");
        args.Add("AllowManualClose", false);
        args.Add("ShowCloseButton", false);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowDebugPopup, args);
    }

    public string GetAFakeDeviceId()
    {
        // Not secure, just appending a guid with shadow to show clearly that this is not a real device id.
        return string.Format("justashadow_{0}", Guid.NewGuid().ToString()); 
    }

    public string GetDeviceId()
    {

        // Unity's per-device identifier, used only when DebugAccountCreation is off.
        return SystemInfo.deviceUniqueIdentifier;
    }

    //validate the account for dev clients on devices
    public bool ValidateAccount()
    {
        // Example: with DebugAccountCreation on, a created account whose id is "justashadow_..."
        // passes, while one holding a device id without "shadow" in any letter case fails.
        // Accounts that are not yet created always pass.
        var accountValidated = true;
        if (DebugAccountCreation)
        {
            if (CurrentAccount.IsCreated && CurrentAccount.DeviceId.ToLower().Contains("shadow") == false)
            {
                accountValidated = false;
            }
        }

        return accountValidated;
    }

    /// <summary>
    /// Reads CurrentAccount from PlayerPrefs on every call, replacing any account already held in
    /// memory.
    /// </summary>
    private void init()
    {
        if (ConnectToGamesparks)
        {

            CurrentAccount = PopsAccount.GetFromPlayerPrefs();

            if(ValidateAccount())
            {
                if (!CurrentAccount.IsCreated)
                {
                    CreateShadowAccount();
                }
                else
                {
                    LoginShadowAccount(CurrentAccount);
                }
            }
            else
            {
                var data = new Dictionary<string, object>();
                data.Add("message", "INVALID ACCOUNT: Creating new one");
                data.Add("fatal", false);
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, data);
                // PlayerPrefs is cleared and saved before Restart, so init reloads the account
                // from the emptied preferences.
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
                Restart();
            }
        }        
    }

    public void Restart()
    {
        // init runs first, and IsCreated is cleared afterwards on whatever account it loaded.
        init();
        CurrentAccount.IsCreated = false;
    }

    public void Start()
    {
        // Listeners are added before init so the events its account flow queues have handlers.
        // OnDestroy removes the same two.
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopsRegistration, OnPopsRegistration);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSession);

        // Keeps this object alive across scene loads, and with it these listeners and retry
        // coroutines.
        DontDestroyOnLoad(this.gameObject);
        var sei = AssetHelpers.LoadServerEnvironmentInfoBuild();
        // Example: MajorVersion 2 and Application.version "1.4" give "2.1.4".
        string appVersion = sei.MajorVersion + "." + Application.version;
        PrilalioFacade.Initialize(PrilalioHelpers.GetCurrentPlatform(), "golden_girls", sei.IsLive, appVersion);
        init();
    }

    async private void CreateShadowAccount() {
        // In debug mode each call makes a new GUID-based id, so every registration retry uses a
        // fresh device id.
        string deviceId = (DebugAccountCreation) ? GetAFakeDeviceId() : GetDeviceId();
        CurrentAccount.DeviceId = deviceId;
        var response = new Create();
        try {
            // Any exception becomes a failed result here, so the registration event is queued
            // whether or not the call throws.
            response = await PrilalioFacade.CreateShadowAccount(deviceId, PrilalioFacade.DeviceIdtype);
        } catch(Exception e) {
            response.Success = false;
            Debug.LogError(string.Format("{0}: {1}", e.GetType().ToString(), e.Message));
            response.Error = new Error(null, null, e.Message, e.GetType().ToString());
        }

        var arguments = PrilalioHelpers.GetEventArgsFromPrilalioResult(response);
        arguments.Add("DeviceId", deviceId);
        // On success, OnPopsRegistration reads "PlayerId" as a string.
        arguments.Add("PlayerId", response.UserID);
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopsRegistration, arguments);
    }

    async private void LoginShadowAccount(PopsAccount account) {
        // The device id comes from CurrentAccount, which init loads and CreateShadowAccount
        // updates.
        string deviceId = CurrentAccount.DeviceId;
        var response = new Login();
        try {
            response = await PrilalioFacade.LoginShadowAccount(deviceId, PrilalioFacade.DeviceIdtype);
        } catch(Exception e) {
            response.Success = false;
            Debug.LogError(string.Format("{0}: {1}", e.GetType().ToString(), e.Message));
            response.Error = new Error(null, null, e.Message, e.GetType().ToString());
        }

        var arguments = PrilalioHelpers.GetEventArgsFromPrilalioResult(response);
        arguments.Add("DeviceId", deviceId);
        arguments.Add("token", response.SessionToken);
        // userId comes from the saved account, not from the login response.
        arguments.Add("userId", CurrentAccount.UserId);
        var hasLegalDocsToSign = false;
        // Success is checked first, so LegalDocuments is read only after a successful login.
        if (response.Success && response.LegalDocuments.Count > 0) {
            hasLegalDocsToSign = true;
            RequestLegalPopup(response, arguments);
        }

        // When documents are pending, SignDocuments queues PopsStartSession later instead, so
        // OnPopsSession sees the login only after signing.
        if (!hasLegalDocsToSign) {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopsStartSession, arguments);
        }
    }

    private void RequestLegalPopup(Login result, Dictionary<string, object> args) {
        var arguments = new Dictionary<string, object> ();
        arguments.Add ("Popup", "LegalPopup");
        // The callback captures the login arguments, which already hold the session token, so the
        // later event carries the same data.
        var signDocuments = new System.Action (() => SignDocuments (args, result.LegalDocuments));
        arguments.Add("callback", signDocuments);
        arguments.Add ("legalDocuments", result.LegalDocuments);
        QueuedEventManager.QueueEvent (QueuedEventManager.QueuedEventType.ShowPopup, arguments);
    }

    async private void SignDocuments(Dictionary<string, object> args, List<Document> legalDocuments) {
        // Documents are signed one at a time. A failed signature is logged and the loop continues,
        // so the session still starts.
        foreach (var legalDoc in legalDocuments) {
            var response = await PrilalioFacade.SignLegalDocument(legalDoc);
            if (!response.Success) {
                Debug.LogError(string.Format("{0}: {1}", response.Error.Raw, response.Error.Details));
            }
        }
        // Within this class, telemetry is switched on only along this signing path.
        PrilalioFacade.EnableTelemetry();

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PopsStartSession, args);
    }

    public void OnPopsRegistration( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        // A missing "success" key counts as failure and leads to a retry.
        if(args.ContainsKey("success") && (bool)args["success"] == true)//success
        {
            var userId = (string)args["PlayerId"];

            CurrentAccount.UserId = userId;
            CurrentAccount.IsCreated = true;
            // Saved before login, so a restart finds IsCreated set and goes straight to
            // LoginShadowAccount.
            CurrentAccount.Save();

            // Success clears the counter, so a later registration failure gets the full five
            // retries.
            RegRetries = 0;
            LoginShadowAccount(CurrentAccount);
        }
        else//error
        {
            Debug.Log("Failed POPS registration, retrying");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, "message", "Network error sending POPS registration - retrying");
            StartCoroutine(RetryReg());
        }
    }

    public void OnPopsSession( QueuedEventManager.QueuedEventType type, Dictionary<string, object> args )
    {
        //account SHOULD be created ...
        CurrentAccount.IsLoggedIn = (args.ContainsKey("success") && (bool)args["success"] == true);

        // IsLoggedIn is set from "success" on every session event, so a failed retry marks the
        // account as logged out.
        if (CurrentAccount.IsLoggedIn)
        {
            // The token is the SessionToken that LoginShadowAccount placed under "token".
            string sessionToken = (string)args["token"];
            CurrentAccount.SessionId = sessionToken;
            CurrentAccount.Save();
        }
        else
        {
            Debug.Log("Failed to get POPS session token, retrying");
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning, "message", "Network error establishing POPS token - retrying");
            StartCoroutine(RetryToken());
        }
    }

    public void OnDestroy() {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopsRegistration, OnPopsRegistration);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSession);
    }

}
