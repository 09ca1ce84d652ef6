/*
 * Wraps a PRILALIO SDK context for a Unity game. Initialize builds a config, chooses the backend
 * environment, routes SDK log output into Unity's console, and stores one shared static context.
 * The remaining methods forward account, legal-document and telemetry calls to that context and
 * return the SDK results unchanged. Initialize must run before any other method, because each of
 * them reads _context.
 */
using UnityEngine;
using System.Threading.Tasks;
using static PRILALIO.SDK;
using static PRILALIO.SDK.Account;
using static PRILALIO.SDK.Account.Result;
using static PRILALIO.SDK.Telemetry;
using static PRILALIO.SDK.Credential;
using static PRILALIO.SDK.Legal;

public class PrilalioFacade
{	
	public const string PrilalioNamespace = "golden_girls";
	public const string DeviceIdtype = "generated";

	// The default context
	static Context _context;
	private static PRILALIO.SDK.Logger _logger;

	public static void Initialize(PRILALIO.SDK.Platform platform, string name_space, bool live, string version)
	{
		Config __config = new Config {
			GameVersion = version
		};

		if (live) {
			__config.Environment = BackendEnvironment.Live;
		} else {
			__config.Environment = BackendEnvironment.Sandbox;
		}
		// If PRILALIO_HOST is set to any value, the local backend is used and the live flag is
		// ignored.
		if (System.Environment.GetEnvironmentVariable("PRILALIO_HOST") != null) {
			__config.Environment = BackendEnvironment.Local;
		}

		__config.LogLevel = PRILALIO.SDK.LogLevel.L2_Warning;

		// The logger is created only once, so later Initialize calls reuse the same Logger while
		// replacing the context.
		if (_logger == null) {
			_logger = new PRILALIO.SDK.Logger(Log);
		}

		__config.Logger = _logger;

		_context = Context.Create(platform, name_space, __config, PRILALIO.SDK.Telemetry.StartType.Cold);
	}

	public static void Log(string message, PRILALIO.SDK.LogLevel level)
	{
		// The default level is logged like debug, and any level not matched by these branches is
		// dropped.
		if (level == default(PRILALIO.SDK.LogLevel) || level == PRILALIO.SDK.LogLevel.L1_Debug) {
			Debug.Log(message);
		}
		if (level == PRILALIO.SDK.LogLevel.L2_Warning) {
			Debug.LogWarning(message);
		}
		if (level == PRILALIO.SDK.LogLevel.L3_Error || level == PRILALIO.SDK.LogLevel.L4_Fatal) {
			Debug.LogError(message);
		}
	}

	/// <summary>
	/// Wraps the device ID and type in a shadow credential and delegates to the credential
	/// overload.
	/// </summary>
	public static async Task<PRILALIO.SDK.Account.Result.Create> CreateShadowAccount(string deviceID, string deviceType) {

		Credential.Shadow credential = new Credential.Shadow(deviceID, deviceType);
		PRILALIO.SDK.Account.Result.Create result = await CreateShadowAccount(credential);

		return result;
	}

	public static async Task<PRILALIO.SDK.Account.Result.Create> CreateShadowAccount(PRILALIO.SDK.Credential.Shadow credential) {
		PRILALIO.SDK.Account.Result.Create createResult = await _context.Account.Create(credential);
		return createResult;
	}

	public static async Task<PRILALIO.SDK.Account.Result.Login> LoginShadowAccount(PRILALIO.SDK.Credential.Shadow credential) {
		PRILALIO.SDK.Account.Result.Login loginResult = await _context.Account.Login(credential);
		return loginResult;
	}

	/// <summary>
	/// Same pattern as account creation: builds a shadow credential, then logs in through the
	/// credential overload.
	/// </summary>
	public static async Task<PRILALIO.SDK.Account.Result.Login> LoginShadowAccount(string deviceId, string deviceType) {
		Credential.Shadow tempCredential = new Credential.Shadow(deviceId, deviceType);
		PRILALIO.SDK.Account.Result.Login loginResult = await LoginShadowAccount(tempCredential);
		return loginResult;
	}
		
	public static void Shutdown() {
		_context.Shutdown(ExitType.Exit);
	}

	public static void Suspend() {

	}

	public static void Resume() {

	}

	/// <summary>
	/// Signing here means marking the document as viewed through the context's legal service.
	/// </summary>
	public static async Task<PRILALIO.SDK.Result> SignLegalDocument(PRILALIO.SDK.Legal.Result.Document doc) {

		PRILALIO.SDK.Result result = await _context.Legal.MarkDocumentAsViewed(doc);

		return result;
	}

	public static void EnableTelemetry() {
		_context.Telemetry.Enable();
	}

	/// <summary>
	/// The event is built from the builder at call time, and then sent.
	/// </summary>
	public static async Task<PRILALIO.SDK.Result> SendTelemetry(PRILALIO.SDK.Telemetry.Builder builder) {
		PRILALIO.SDK.Result result = await _context.Telemetry.Send(builder.Build());
		return result;
	}

}
