using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO;
using UnityEngine;
using Xunit;
using static PRILALIO.SDK;
using static PRILALIO.SDK.Account.Result;
using static PRILALIO.SDK.Legal;
using static PRILALIO.SDK.Legal.Result;

// The maker's SDK against its server stand-in: sign-in and legal documents as PopsGoldenGirls and
// PopupLegal drive them through PrilalioFacade, telemetry, error replies, and the SDK's other calls.
public class SdkTests : IDisposable
{
	public SdkTests()
	{
		EngineHost.Reset();
		EngineHost.FixedDeltaTime = null;
		NewDataFolder();
		Environment.SetEnvironmentVariable("PRILALIO_HOST", PrilalioServer.Server.Start());
	}

	public void Dispose()
	{
		PrilalioServer.Server.Stop();
		Environment.SetEnvironmentVariable("PRILALIO_HOST", null);
		EngineHost.Reset();
	}

	// A fresh install: the SDK keeps its session and viewed documents under the persistent data path.
	static void NewDataFolder()
	{
		EngineHost.DataFolder = Path.Combine(Path.GetTempPath(), "tank-game-tests", Guid.NewGuid().ToString("N"));
	}

	static string NewId() => Guid.NewGuid().ToString("N");

	// Runs frames until the call's reply is in, as the game's frame loop does.
	static T Wait<T>(Task<T> task)
	{
		Assert.True(EngineHost.RunUntil(() => task.IsCompleted, 10f));
		return task.Result;
	}

	static void Initialize()
	{
		PrilalioFacade.Initialize(PrilalioHelpers.GetCurrentPlatform(), PrilalioFacade.PrilalioNamespace, false, "3.1.0");
	}

	// Start and first sign-in as PopsGoldenGirls does them: Initialize, shadow create, shadow login.
	static (Create created, Login login) SignIn(string deviceId)
	{
		Initialize();
		Create created = Wait(PrilalioFacade.CreateShadowAccount(deviceId, PrilalioFacade.DeviceIdtype));
		Login login = Wait(PrilalioFacade.LoginShadowAccount(deviceId, PrilalioFacade.DeviceIdtype));
		return (created, login);
	}

	// An SDK context as a caller of the library makes one, pointed at the stand-in.
	static SDK.Context NewContext()
	{
		return SDK.Context.Create(SDK.Platform.Linux, PrilalioFacade.PrilalioNamespace, new SDK.Config { Environment = SDK.BackendEnvironment.Local });
	}

	[Fact]
	public void ShadowAccountIsCreatedAndSignedIn()
	{
		var (created, login) = SignIn(NewId());
		Assert.False(string.IsNullOrEmpty(created.UserID));
		Assert.True(login.Success);
		Assert.Equal(created.UserID, login.UserID);
		Assert.False(string.IsNullOrEmpty(login.SessionToken));
		Assert.Equal(SDK.TrustLevel.Level.Shadow, login.TrustLevel);
	}

	[Fact]
	public void DocumentsSignedAtFirstLoginAreNotListedAgain()
	{
		string device = NewId();
		Login first = SignIn(device).login;
		Assert.Equal(new[] { DocumentType.Privacy, DocumentType.TermsOfUse, DocumentType.Notice }, first.LegalDocuments.Select(d => d.Type).OrderBy(t => t));
		Assert.All(first.LegalDocuments, d => Assert.False(string.IsNullOrEmpty(d.Text) || string.IsNullOrEmpty(d.URL)));
		foreach (Document document in first.LegalDocuments)
		{
			Assert.True(Wait(PrilalioFacade.SignLegalDocument(document)).Success);
		}

		// A new install folder, so only the server's record of viewed documents counts.
		NewDataFolder();
		Initialize();
		Login next = Wait(PrilalioFacade.LoginShadowAccount(device, PrilalioFacade.DeviceIdtype));
		Assert.True(next.Success);
		Assert.Empty(next.LegalDocuments);
	}

	[Fact]
	public void TelemetryHeldUntilDocumentsAreSignedReachesTheServer()
	{
		Login login = SignIn(NewId()).login;
		var output = new StringWriter();
		TextWriter console = Console.Out, captured = TextWriter.Synchronized(output);
		Console.SetOut(captured);
		try
		{
			// What PopsGoldenGirls.SignDocuments does once the player accepts the legal popup.
			foreach (Document document in login.LegalDocuments)
			{
				Wait(PrilalioFacade.SignLegalDocument(document));
			}
			PrilalioFacade.EnableTelemetry();
			var gameplay = new TelemetryEvent { EventName = "level_end", KeyValues = { ["level"] = "LEVEL_01_01" } };
			var events = new Queue<TelemetryEvent>(new[] { gameplay });
			new GameObject("Telemetry").AddComponent<TelemetryHandler_PRILALIO_SDK>().SendTelemetry(events);

			string[] expected = { "[telemetry] start_game loadtype=cold", "[telemetry] create_account", "[telemetry] login", "[telemetry] level_end level=LEVEL_01_01" };
			Func<string> text = () => { lock (captured) { return output.ToString(); } };
			EngineHost.RunUntil(() => expected.All(text().Contains), 10f);
			Assert.All(expected, line => Assert.Contains(line, text()));
		}
		finally
		{
			Console.SetOut(console);
		}
	}

	[Fact]
	public void ErrorRepliesComeBackAsSdkErrors()
	{
		string device = NewId();
		Initialize();
		Login unknown = Wait(PrilalioFacade.LoginShadowAccount(device, PrilalioFacade.DeviceIdtype));
		Assert.False(unknown.Success);
		Assert.Equal(SDK.Error.BaseCategory.NotAuthorized, unknown.Error.Category);

		Create created = Wait(PrilalioFacade.CreateShadowAccount(device, PrilalioFacade.DeviceIdtype));
		Assert.True(created.Success);
		// A successful call has no Error; comparing it with an error kind is simply false.
		Assert.True(SDK.Error.NotFound.NoAccount != created.Error && created.Error != SDK.Error.BaseCategory.NotAuthorized);
		Create again = Wait(PrilalioFacade.CreateShadowAccount(device, PrilalioFacade.DeviceIdtype));
		Assert.False(again.Success);
		Assert.Equal(SDK.Error.DuplicateEntry.AccountExists, again.Error.SubCategory);

		SDK.Context sdk = NewContext();
		string email = NewId() + "@mail.example";
		Assert.True(Wait(sdk.Account.Create(new Credential.EmailAndPassword(email, "password1"), "en", "se", null)).Success);
		Login wrong = Wait(sdk.Account.Login(new Credential.EmailAndPassword(email, "password2")));
		Assert.False(wrong.Success);
		Assert.Equal(SDK.Error.NotAuthorized.ForbiddenAccess, wrong.Error.SubCategory);
	}

	// J17: the SDK's calls for callers, each answered by the stand-in.
	[Fact]
	public void SdkCallsForCallersReachTheServer()
	{
		SDK.Context sdk = NewContext();
		var email = new Credential.EmailAndPassword(NewId() + "@mail.example", "password1");
		Create created = Wait(sdk.Account.Create(email, "en", "se", "2000-01-01"));
		Assert.True(created.Success);
		Assert.True(Wait(sdk.Account.Exists(email)).AccountExists);

		var shadow = new Credential.Shadow(NewId(), PrilalioFacade.DeviceIdtype);
		Assert.True(Wait(sdk.Account.Create(shadow)).Success);
		Login login = Wait(sdk.Account.Login(email));
		Assert.Equal(created.UserID, login.UserID);
		Assert.Equal(SDK.TrustLevel.Level.Full, login.TrustLevel);
		Assert.True(Wait(sdk.Account.Merge(shadow)).Success);
		Assert.False(Wait(sdk.Account.Exists(shadow)).AccountExists);

		Assert.True(Wait(sdk.Profile.Create("Commander")).Success);
		SDK.Profile.Result.Get profile = Wait(sdk.Profile.GetMe());
		Assert.True(profile.Success);
		Assert.Equal("Commander", profile.Game.DisplayName);
		Assert.Null(profile.Social.DisplayName);
	}
}
