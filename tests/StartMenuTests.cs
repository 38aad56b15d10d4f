/*
 * Tests the StartMenu scene: creating a user id on first start and keeping it afterwards, the
 * buttons that load scenes or open URLs, the sound toggle saved to prefs.txt, the Facebook link
 * that opens the app and then falls back to the web, and taps on the start area. Each test starts
 * from a fresh data folder. The first test quits and starts a second Player on the same folder to
 * see what persists.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartMenuTests
{
	[Fact]
	public void FirstStartMakesTheUserIdLaterStartsKeepIt()
	{
		string data = Temp.Dir();
		Player player = new Player(data);
		// Both flags are set before loading, and the test asserts that loading StartMenu resets
		// them.
		PlayerPrefs.SetInt("levelOnlinePlay", 1);
		LevelCreator.TestLevelStart.testLevel = true;
		Assert.Contains("Create User UID", player.Run("load StartMenu"));
		string uid = PlayerPrefs.GetString("useruid");
		Assert.Equal(0, PlayerPrefs.GetInt("levelOnlinePlay"));
		Assert.False(LevelCreator.TestLevelStart.testLevel);
		// Quitting before the second Player opens the same folder, so the id it shows comes from
		// saved data.
		player.Run("quit");

		Assert.Contains("User UID: " + uid, new Player(data).Run("load StartMenu"));
		Assert.Equal(uid, PlayerPrefs.GetString("useruid"));
	}

	[Fact]
	public void MenuButtonsLoadTheirScenesAndOpenTheStore()
	{
		Player player = new Player(Temp.Dir());
		player.Run("load StartMenu");
		Assert.Contains("loaded scene " + StaticSetting.selectLevelName, player.Run("click Play Now"));
		player.Run("load StartMenu");
		Assert.Contains("loaded scene UsersMaps", player.Run("click User's Maps"));
		player.Run("load StartMenu");
		Assert.Contains("open URL https://play.google.com/", player.Run("click More Apps"));
	}

	[Fact]
	public void SoundButtonFlipsTheSavedPrefAndItsTexture()
	{
		string data = Temp.Dir();
		Player player = new Player(data);
		player.Run("load StartMenu");
		Assert.Contains("button \"texSound1\"", player.Run("click texSound0"));
		// prefs.txt holds the pref as tab-separated fields: name, type letter, value.
		Assert.Contains("sound\ti\t0", File.ReadAllText(Path.Combine(data, "prefs.txt")));
		Assert.Contains("button \"texSound0\"", player.Run("click texSound1"));
		Assert.Equal(1, PlayerPrefs.GetInt("sound"));
	}

	[Fact]
	public void FacebookOpensTheAppPageThenTheWebPageUnlessPaused()
	{
		Player player = new Player(Temp.Dir());
		player.Run("load StartMenu");
		Assert.Contains("open URL fb://", player.Run("click texFacebook"));
		Assert.Contains("open URL https://www.facebook.com/", player.Run("wait 1"));

		player.Run("click texFacebook");
		// Pausing during that second, as happens when another app takes focus, stops the web page
		// from opening. Two seconds pass with no URL.
		player.Run("pause");
		Assert.DoesNotContain("open URL", player.Run("wait 2"));

		// Once unpaused, a new click falls back to the web page again.
		player.Run("pause");
		player.Run("click texFacebook");
		Assert.Contains("open URL https://www.facebook.com/", player.Run("wait 1"));
	}

	[Fact]
	public void TapOnTheStartButtonLoadsTheLevelSelectElsewhereNothing()
	{
		Player player = new Player(Temp.Dir());
		player.Run("load StartMenu");
		// A tap at (100, 100) loads nothing, while a tap at (540, 660) loads the level select.
		Assert.DoesNotContain("loaded scene", player.Run("tap 100 100"));
		Assert.Contains("loaded scene " + StaticSetting.selectLevelName, player.Run("tap 540 660"));

		player.Run("load StartMenu");
		// The same point is fed directly through Input.touches with phase Ended. The scene load is
		// expected within 0.02 s.
		Input.touches = new[] { new Touch { position = new Vector2(540, 660), phase = TouchPhase.Ended } };
		Assert.Contains("loaded scene " + StaticSetting.selectLevelName, player.Run("wait 0.02"));
	}
}
