/*
 * Signs the game in to GameSparks and loads its first data. Start hooks the GS availability and
 * authentication callbacks, and for the two Pops methods it also listens for PopsStartSession. A
 * device login, begun once the platform is available, or a Pops session token leads to an
 * authentication or registration request. A successful response goes through FinishLoggingIn,
 * which parses the player data and then asks for config, language and content, each with its own
 * Synced flag and queued event. Failed Pops requests are retried by coroutines after a fixed
 * delay, and the Account record is saved to PlayerPrefs around each step.
 */
using System;
using System.Collections;
using Prilalio.Events;
using Prilalio.Json;
using Prilalio.Networking.Gamesparks.Events;
using Prilalio.Networking;
using Prilalio.Networking.Gamesparks;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class GameSparksGoldenGirls : MonoBehaviour {
	/// <summary>
	/// Created in Start and disposed in OnDestroy.
	/// </summary>
	private GameSparksEventMediator _mediator;

	public enum GameSparksAuthenticationMethods
	{
		DEVICE,
		POPS_SHADOW,
		POPS_USER_PASS,
		USER_PASS
	}

	/// <summary>
	/// Each retry coroutine checks its counter before incrementing it. A counter starting at 0
	/// passes the check at 0 through 4, so there are five resends after the first failure, and the
	/// sixth failure quits the application.
	/// </summary>
	public const int MaxRegRetries = 5;
	public const int MaxAuthRetries = 5;
	public const float RetryDelaySeconds = 1f;
	public bool PlatformAvailable;
	public bool PlatformAuthenticated;
	public bool LoggedIn;
	/// <summary>
	/// Each Synced flag is set when its callback runs, even if the server sent no new data.
	/// </summary>
	public bool SyncedConfig;
	public bool SyncedContent;
	public bool SyncedLanguage;
	public bool DebugMode = true;
	public GameSparksAuthenticationMethods AuthMethod;
	public GameSparksAccount Account;
	public int AuthRetries;
	public int RegRetries;
	/// <summary>
	/// When non-empty, this replaces the stored or generated id in BeginAuthenticateByDevice.
	/// </summary>
	public string SpoofDeviceID = string.Empty;
	public string UsingDeviceID = string.Empty;

	/// <summary>
	/// These are kept from the last Pops request so RetryAuth and RetryReg can resend the same
	/// credentials.
	/// </summary>
	private string lastSessionToken;
	private string lastUserID;

	public JSONObject LastPlayerDataFromServer;
	public PopsGoldenGirls Pops;

	/// <summary>
	/// A config value that is empty or not an object leaves the cached config loaded by
	/// FinishLoggingIn in place. The flag and the event are raised either way.
	/// </summary>
	private void SyncConfigCallback(JSONObject response)
	{
		JSONObject config = response.GetField("scriptData").GetField("config");
		if (config.IsObject && config.keys.Count > 0) {
			GameData.Config.Load(config);
		}
		SyncedConfig = true;
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.GameSparksSyncedConfig);
	}

	/// <summary>
	/// Content must be a non-empty array, while config and language must be objects.
	/// </summary>
	private void SyncContentCallback(JSONObject response)
	{
		JSONObject content = response.GetField("scriptData").GetField("content");
		if (content.IsArray && content.Count > 0) {
			GameData.Content.LoadAll(content);
		}
		SyncedContent = true;
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.GameSparksSyncedContent);
	}

	private void SyncLanguageCallback(JSONObject response)
	{
		JSONObject language = response.GetField("scriptData").GetField("language");
		if (language.IsObject && language.Count > 0) {
			GameData.Language.Load(language);
		}
		SyncedLanguage = true;
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.GameSparksSyncedLanguage);
	}

	/// <summary>
	/// If scriptData or playerData is missing, only an error is logged, so LoggedIn stays false and
	/// no sync request is sent.
	/// </summary>
	private void FinishLoggingIn(string responseText)
	{
		JSONObject response = JSONObject.Create(responseText);

		// Ensure the response has a valid "scriptData" object
		if (response.HasField("scriptData") && response.GetField("scriptData").IsObject) {
			JSONObject script = response.GetField("scriptData");

			// Ensure the scriptData has a valid playerData object
			if (script.HasField("playerData") && script.GetField("playerData").IsObject) {

				JSONObject playerData = script.GetField("playerData");

				LastPlayerDataFromServer = playerData;

				// Attempt to load the Config from the playerPrefs
				GameData.Config.LoadFromCache();
				GameData.Language.LoadFromCache();
				GameData.Content.LoadAllFromCache();

				// Load the player data to the client
				PlayerDataParser.Parse(playerData);

				// Syncronize the server time
				GameData.Player.SynchronizeServerTime();

				// Sync the config
				ConfigAndContent.SyncConfig(GameData.Config.GetJsonData().Version, SyncConfigCallback);
				// Each of the three requests completes through its own callback, so code waiting
				// for all the data should check all three Synced flags.
				ConfigAndContent.SyncLanguage(GameData.Language.GetCurrentVersion(), SyncLanguageCallback);
				ConfigAndContent.SyncContent(GameData.Content.GetCurrentVersions(), SyncContentCallback);

				// Tell the system we are logged in
				LoggedIn = true;
			} else {
				Debug.LogError("Response from login or signup missing playerData");
			}
		} else {
			Debug.LogError("Response from login or signup missing scriptData");
		}
	}

	/// <summary>
	/// Waits RetryDelaySeconds, then resends registration with lastUserID and lastSessionToken.
	/// Once MaxRegRetries is reached it quits at once, with no wait.
	/// </summary>
	public IEnumerator RetryReg()
	{
		if (RegRetries < MaxRegRetries) {
			yield return new WaitForSeconds(RetryDelaySeconds);
			RegRetries++;
			BeginRegisterByPops(lastUserID, lastSessionToken);
		} else {
			Debug.LogError("Fatal error, could not register with Gamesparks");
			Application.Quit();
		}
	}

	/// <summary>
	/// Same scheme as RetryReg, but it resends authentication and uses AuthRetries.
	/// </summary>
	public IEnumerator RetryAuth()
	{
		if (AuthRetries < MaxAuthRetries) {
			yield return new WaitForSeconds(RetryDelaySeconds);
			AuthRetries++;
			BeginAuthenticateByPops(lastUserID, lastSessionToken);
		} else {
			Debug.LogError("Fatal error, could not authenticate with Gamesparks");
			Application.Quit();
		}
	}

	private void Start()
	{
		_mediator = new GameSparksEventMediator(DebugMode);
		// Only the Pops methods start from a session event, and DEVICE starts from
		// AvailabilityCallback. This class starts no login for USER_PASS.
		if (AuthMethod == GameSparksAuthenticationMethods.POPS_SHADOW || AuthMethod == GameSparksAuthenticationMethods.POPS_USER_PASS) {
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSession);
		}
		GS.GameSparksAvailable = AvailabilityCallback;
		GS.GameSparksAuthenticated = AuthenticationCallback;
		// The Account is restored here so OnPopsSession can choose between registering and
		// authenticating.
		Account = GameSparksAccount.GetFromPlayerPrefs();
	}

	/// <summary>
	/// When "success" is true, "token" and "userId" must be present as strings. Otherwise the
	/// PopsGoldenGirls found in the scene is asked to fetch a token again.
	/// </summary>
	public void OnPopsSession(QueuedEventManager.QueuedEventType type, System.Collections.Generic.Dictionary<string, object> args)
	{
		var pops = FindObjectOfType<PopsGoldenGirls>();
		if (args.ContainsKey("success") && (bool)args["success"]) {
			string sessionToken = (string)args["token"];
			string userId = (string)args["userId"];			
			pops.TokenRetries = 0;
			// An account not yet registered registers first, and a successful registration also
			// counts as authenticated.
			if (!Account.Registered) {
				BeginRegisterByPops(userId, sessionToken);
				Debug.LogWarning("Client doesn't think it's registered before");
			} else {
				BeginAuthenticateByPops(userId, sessionToken);
			}
		} else {
			pops.StartCoroutine(pops.RetryToken());
		}
	}

	private void AvailabilityCallback(bool isAvailable)
	{
		// It acts only on a change, so repeated notifications with the same value do not start
		// another device login.
		if (isAvailable != PlatformAvailable)
		{
			PlatformAvailable = isAvailable;
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.GameSparksAvailabilityChange, "available", isAvailable);

			if (PlatformAvailable && AuthMethod == GameSparksAuthenticationMethods.DEVICE && !LoggedIn) {
				BeginAuthenticateByDevice();
			}
		}
	}

	/// <summary>
	/// Sends the Pops user id as the user name with an empty password, and passes the session token
	/// in scriptData. The Account is saved as registered but not authenticated before the request
	/// goes out.
	/// </summary>
	private void BeginAuthenticateByPops(string userId, string sessionId)
	{
		GSRequestData scriptData = new GSRequestData();
		scriptData.AddString("sessionToken", sessionId);
		AuthenticationRequest request = new AuthenticationRequest()
			.SetPassword(string.Empty)
			.SetUserName(userId)
			.SetScriptData(scriptData);
		Account.Authenticated = false;
		Account.Registered = true;
		Account.SaveToPlayerPrefs();
		lastSessionToken = sessionId;
		lastUserID = userId;
		Log("session ID " + (string.IsNullOrEmpty(sessionId) ? "missing" : "received"));
		request.Send((response) => {
				Log("AuthenticationRequest.JSON:" + response.JSONString);
				Log("AuthenticationRequest.HasErrors:" + response.HasErrors);
				Log("AuthenticationRequest.UserId:" + response.UserId);
				if (!response.HasErrors) {
					Log("Authenticated with GS by POPS");
					Account.UserID = response.UserId;
					Account.Authenticated = true;
					Account.SaveToPlayerPrefs();
					AuthRetries = 0;
					FinishLoggingIn(response.JSONString);
				}
				else {
					string invalidReason = string.Empty;
					// An UNRECOGNISED error wipes every PlayerPrefs key, including the stored
					// device id and the account. It then reloads a fresh Account and restarts Pops
					// so a new session begins.
					if (IsAccountInvalid(response.JSONString, out invalidReason)) {
						Log("GS User not found on this server - trying to register a new account");
						QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning,
							"message", "INVALID ACCOUNT: Creating new one");
						PlayerPrefs.DeleteAll();
						PlayerPrefs.Save();
						Account = GameSparksAccount.GetFromPlayerPrefs();
						Pops.Restart();
					}
					else {
						Log("GS POPS auth failed");
						QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning,
							new System.Collections.Generic.Dictionary<string, object>() {
								{"message", "AUTH_ERROR: [" + invalidReason + "] Try deleting data?"},
								{"fatal", true}
							});
						// Any other error retries with the same user id and token.
						StartCoroutine(RetryAuth());
					}
				}
			});
	}

	/// <summary>
	/// Same request shape as BeginAuthenticateByPops, plus an empty display name. The Account is
	/// saved as unregistered until the response succeeds.
	/// </summary>
	private void BeginRegisterByPops(string userId, string sessionId)
	{
		GSRequestData scriptData = new GSRequestData();
		scriptData.AddString("sessionToken", sessionId);
		RegistrationRequest request = new RegistrationRequest()
			.SetPassword(string.Empty)
			.SetUserName(userId)
			.SetDisplayName(string.Empty)
			.SetScriptData(scriptData);
		Account.Authenticated = false;
		Account.Registered = false;
		Account.SaveToPlayerPrefs();
		lastSessionToken = sessionId;
		lastUserID = userId;
		Log("Session id: " + (string.IsNullOrEmpty(sessionId) ? "missing" : "received"));
		request.Send((response) => {
				Log("RegistrationRequest.JSON:" + response.JSONString);
				Log("RegistrationRequest.HasErrors:" + response.HasErrors);
				Log("RegistrationRequest.UserId:" + response.UserId);
				if (!response.HasErrors) {
					Log("Registered with GS by POPS");
					Account.UserID = response.UserId;
					Account.Registered = true;
					Account.Authenticated = true;
					Account.SaveToPlayerPrefs();
					// Publishes the current GS.Authenticated state before the player data is
					// loaded.
					PostAuthentication();
					RegRetries = 0;
					FinishLoggingIn(response.JSONString);
				} else {
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SetLoginWarning,
							new System.Collections.Generic.Dictionary<string, object>() {
							{"message","SIGNUP_ERROR: Try deleting data?"},
							{"fatal", true}
						});
					StartCoroutine(RetryReg());
				}
			});
	}

	/// <summary>
	/// Returns true only when scriptData.error equals "UNRECOGNISED". Otherwise reason stays
	/// "UNKNOWN", and that is the text shown in the auth warning.
	/// </summary>
	private bool IsAccountInvalid(string responseText, out string reason)
	{
		reason = "UNKNOWN";
		JSONObject response = JSONObject.Create(responseText);
		if (response.HasField("scriptData") && response.GetField("scriptData").IsObject) {
			JSONObject script = response.GetField("scriptData");
			if (script.HasField("error")) {
				JSONObject errorReason = script.GetField("error");
				if (errorReason.str == "UNRECOGNISED") {
					reason = errorReason.str;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The device id is chosen in this order: SpoofDeviceID, then the id stored in PlayerPrefs,
	/// else a new "fakeDeviceID_" plus GUID. A new id is saved so later launches reuse it.
	/// </summary>
	private void BeginAuthenticateByDevice()
	{
		string deviceToAuth = SpoofDeviceID;
		if (deviceToAuth.Length == 0) {
			if (PlayerPrefs.HasKey ("GAMESPARKS_DeviceId")) {
				deviceToAuth = PlayerPrefs.GetString ("GAMESPARKS_DeviceId");
			} else {
				deviceToAuth = string.Format("fakeDeviceID_{0}", Guid.NewGuid().ToString());
				PlayerPrefs.SetString ("GAMESPARKS_DeviceId", deviceToAuth);
				PlayerPrefs.Save ();
			}
		}
		DeviceAuthenticationRequest req = new DeviceAuthenticationRequest ();
		req.JSONData ["deviceId"] = deviceToAuth;
		UsingDeviceID = deviceToAuth;
		req.Send ((response) => {
			Log ("DeviceAuthenticationRequest.JSON:" + response.JSONString);
			Log ("DeviceAuthenticationRequest.HasErrors:" + response.HasErrors);
			Log ("DeviceAuthenticationRequest.UserId:" + response.UserId);

			if (!response.HasErrors) {
				Log ("Authenticated with GS by device");
				Account.UserID = response.UserId;
				Account.Authenticated = true;
				Account.SaveToPlayerPrefs ();
				AuthRetries = 0;
				FinishLoggingIn (response.JSONString);
			} else {				
				Log ("GS device auth failed");
			}
			});
	}

	private void PostAuthentication()
	{
		PlatformAuthenticated = GS.Authenticated;
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.GameSparksAuthentication, "authenticated", PlatformAuthenticated);
	}

	/// <summary>
	/// GS calls this whenever its authentication state changes, and the state is published through
	/// PostAuthentication.
	/// </summary>
	private void AuthenticationCallback(string message)
	{
		PlatformAuthenticated = GS.Authenticated;
		if (DebugMode) {
			Debug.Log(string.Format("GS Auth response: {0}", message));
		}
		PostAuthentication();
	}

	private void Log(string message)
	{
		if (DebugMode) {
			Debug.Log(message);
		}
	}

	public void OnDestroy()
	{
		_mediator.Dispose ();
		// Removes the listener under the same AuthMethod test that Start used to add it.
		if (AuthMethod == GameSparksAuthenticationMethods.POPS_SHADOW || AuthMethod == GameSparksAuthenticationMethods.POPS_USER_PASS) {
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopsStartSession, OnPopsSession);
		}
	}
}
