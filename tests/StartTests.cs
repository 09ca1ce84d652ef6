/*
 * Two start-up cases, both run through TestData.Boot and the Launcher's commands and screen text:
 * a first start in an empty data folder, and a second start that reuses the first start's folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static TestData;

/// <summary>
/// The game started as a player starts it: the start program boots the first scene and takes commands.
/// </summary>
public class StartTests
{
	[Fact]
	public void FirstStartAcceptsTheLegalDocumentsAndTouchReachesHome()
	{
		TestData.Boot(TestData.NewDataFolder());
		Assert.True(Shows("LegalPopup"));
		string legal = Launcher.ScreenText();
		Assert.Contains("Privacy Policy", legal);
		Assert.Contains("Terms Of Use", legal);

		Launcher.Execute("click AcceptButton");
		Assert.True(Shows("Touch to start"));
		Launcher.Execute("touch");
		Assert.True(Shows("<screen Home>"));
		string home = Launcher.ScreenText();
		Assert.Contains("Campaign", home);
		Assert.Contains("Continue the campaign.", home);
		Assert.Contains("5000", home);
	}

	[Fact]
	public void SecondStartLogsInWithTheStoredAccountAndShowsNoDocuments()
	{
		string data = TestData.NewDataFolder();
		TestData.Boot(data);
		Assert.True(Shows("LegalPopup"));
		Launcher.Execute("click AcceptButton");
		Assert.True(Shows("Touch to start"));
		// The stored user id and the player uid are kept so the second start can be shown to reuse
		// the account rather than make a new one.
		string user = PlayerPrefs.GetString("POPS_UserId");
		string player = GameData.Player.GetAccountData().UID;

		TestData.Boot(data);
		// One frame runs first so Shows does not match the touch text that is visible before
		// loading begins.
		Launcher.Frame();
		Assert.True(Shows("Touch to start"));
		Assert.DoesNotContain("LegalPopup", Launcher.ScreenText());
		Assert.Equal(user, PlayerPrefs.GetString("POPS_UserId"));
		Assert.Equal(player, GameData.Player.GetAccountData().UID);
	}
}
