/*
 * Tests the online map features: publishing from the level editor, the paged and sortable list,
 * and the details screen's download, update, play, rate, report and delete. Each test uses its own
 * Online server, or an address with nothing listening, to bring out network errors. Screens are
 * checked as text. Rows counts list entries, and MarkTested edits the editor's test.json so a map
 * passes the publish check.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class OnlineMapsTests
{
	static int Rows(string screen)
	{
		// Each list entry appears in the screen dump with this marker.
		return Regex.Matches(screen, @"\(ListBoxItem\)").Count;
	}

	/// <summary>Marks the editor's test.json as won, as the test level (not among these scripts) would.</summary>
	static void MarkTested(string data)
	{
		string file = Path.Combine(data, "test.json");
		// This is a plain text replace, so it takes effect only when the file holds exactly
		// "tested":"false" with no spaces. Otherwise the file is rewritten unchanged and the map
		// still counts as untested.
		File.WriteAllText(file, File.ReadAllText(file).Replace("\"tested\":\"false\"", "\"tested\":\"true\""));
	}

	[Fact]
	public void PublishRefusesAnUntestedMapSendsATestedOneAndShowsTheServersErrors()
	{
		using (Online o = new Online())
		{
			Player p = o.player;
			p.Do("load LevelEditor\nclick Tree\nclick arrayTop\nclick Tree#2\nclick imgMenu0");
			// An untested map is refused with this message and nothing reaches the server.
			Assert.Contains("*You must first test the map.", p.Do("click Publish\nclick Publish"));
			Assert.Equal(0, o.Count());

			// Test Map leaves a test.json in the data folder, and MarkTested flips its flag. The
			// editor is then reloaded.
			p.Do("click Cancel\nclick Test Map");
			MarkTested(o.data);
			p.Do("load LevelEditor\nclick imgMenu0\nclick Publish\ntype 1 First\ntype 2 Alice");
			// A successful publish closes the Publish Map window.
			Assert.DoesNotContain("Publish Map", p.Run("click Publish"));
			Assert.Equal(1, o.Count());

			// Seeds both "Taken" and the author "Bob", so the next two attempts hit the name error
			// and then the user error.
			o.Upload("Taken", "Bob");
			Assert.Contains("Map name already exists!", p.Do("click imgMenu0\nclick Publish\ntype 1 Taken\nclick Publish"));
			Assert.Contains("User name already exists!", p.Do("type 1 Second\ntype 2 Bob\nclick Publish"));
			// After the errors the window stays open. The count of 2 is "First" plus "Taken", so
			// neither refused attempt was stored.
			Assert.Contains("Publish Map", p.Run("wait 0.1"));
			Assert.Equal(2, o.Count());
		}
	}

	[Fact]
	public void Publish_WithoutAServerShowsUnknownErrorAndKeepsTheWindow()
	{
		string data = Temp.Dir();
		// Nothing listens on port 1 of loopback, so every request fails.
		Player p = new Player(data, "http://127.0.0.1:1/");
		p.Do("load LevelEditor\nclick imgMenu0\nclick Test Map");
		MarkTested(data);
		Assert.Contains("Unknown Error!", p.Do("load LevelEditor\nclick imgMenu0\nclick Publish\nclick Publish"));
	}

	[Fact]
	public void Download_RefusesAFileNameOutsideTheDataFolder()
	{
		using (Online o = new Online())
		{
			// A mapID of "../evil" points one folder above the data folder. The test asserts that
			// no file lands there and that no download entry is saved.
			o.Upload("Evil", mapID: "../evil");
			o.player.Do("load OnlineMaps\nclick Evil\nclick Download");
			Assert.False(File.Exists(Path.Combine(o.data, "..", "evil.map")));
			Assert.Equal(0, JSONNode.Parse(o.File("downloadedmaps.bin"))["data"].Count);
		}
	}

	[Fact]
	public void ListPagesByHundredSortsAndSaysErrorWithoutAServer()
	{
		using (Online o = new Online())
		{
			// Three-digit names keep name order the same as upload order. 105 maps fill a first
			// page of 100 rows and a second page of 5.
			for (int i = 0; i < 105; i++)
				o.Upload("Map" + i.ToString("000"));
			string screen = o.player.Run("load OnlineMaps");
			Assert.Equal(100, Rows(screen));
			// By default the last upload, Map104, is listed first. Sorting by Name Up puts Map000
			// first.
			Assert.StartsWith("button \"Map104\"", screen.Substring(screen.IndexOf("button")));
			Assert.Equal(5, Rows(o.player.Run("click Next")));
			Assert.Equal(100, Rows(o.player.Run("click Prev")));
			screen = o.player.Do("click Sort\nclick Name Up\nclick Ok");
			Assert.StartsWith("button \"Map000\"", screen.Substring(screen.IndexOf("button")));

			// Stopping the server makes the next sort show Error. A new MapServer on the same port
			// makes the following sort succeed, without reloading the scene.
			o.server.Stop();
			Assert.Contains("label \"Error\"", o.player.Do("click Sort\nclick Ok"));
			MapServer again = new MapServer(new System.Uri(o.url).Port);
			Assert.DoesNotContain("Error", o.player.Do("click Sort\nclick Ok"));
			again.Stop();
		}
		// With no server from the start, the screen ends on Error rather than staying on
		// Loading....
		string offline = new Player(Temp.Dir(), "http://127.0.0.1:1/").Run("load OnlineMaps");
		Assert.Contains("label \"Error\"", offline);
		Assert.DoesNotContain("Loading...", offline);
	}

	[Fact]
	public void DetailsDownloadAndUpdateAfterARepublish()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			string screen = o.player.Do("load OnlineMaps\nclick Alpha");
			Assert.Contains("Name: Alpha\"\nlabel \"Version: 1\"\nlabel \"Author: Bob\"", screen);
			// A map nobody has downloaded shows "---" for last update and rate, and 0 downloads.
			Assert.Contains("Last Upd: ---\"\nlabel \"Downloads: 0\"\nlabel \"Rate: ---\"", screen);
			Assert.Contains("button \"Play\"", o.player.Run("click Download"));
			Assert.Equal("Alpha", (string)JSONNode.Parse(o.File("Alpha.map"))["mapName"]);
			Assert.Equal("Alpha", (string)JSONNode.Parse(o.File("downloadedmaps.bin"))["data"][0]["name"]);

			// The second upload has the same mapID, so it becomes version 2, and the details
			// screen offers Update in place of Download.
			o.Upload("Alpha");
			screen = o.player.Do("load OnlineMaps\nclick Alpha");
			Assert.Contains("Version: 2", screen);
			Assert.Contains("button \"Play\"", o.player.Run("click Update"));
			// The 2 counts the first download and the update. Once updated, the Update button is
			// gone.
			Assert.Contains("Downloads: 2", screen = o.player.Do("load OnlineMaps\nclick Alpha"));
			Assert.DoesNotContain("Update", screen);
		}
	}

	[Fact]
	public void PlayStoresTheMapAndTheWayBackThenLoadsTheOnlineLevel()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			Assert.Contains("loaded scene levelOnlinePlay", o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Play"));
			// Play stores the file to play, the screen and item to return to, the online-play flag
			// and the level name in PlayerPrefs.
			Assert.Equal("Alpha.map", PlayerPrefs.GetString("onlineMapPlay"));
			Assert.Equal("OnlineMaps", PlayerPrefs.GetString("backLevel"));
			Assert.Equal(1, PlayerPrefs.GetInt("backItem"));
			Assert.Equal(1, PlayerPrefs.GetInt("levelOnlinePlay"));
			Assert.Equal("Alpha", PlayerPrefs.GetString("LevelName"));
		}
	}

	[Fact]
	public void RateIsSentShownAndKeptAndTheDownloadStaysOnce()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Rate");
			// Pressing Ok before picking a rate leaves the dialog showing its Ok as ButtonWait.
			Assert.Contains("button \"Ok\" (ButtonWait)", o.player.Run("click Ok"));
			Assert.Contains("My Rate: 3", o.player.Do("click Rate 3\nclick Ok"));
			Assert.Contains("My Rate: 5", o.player.Do("load OnlineMaps\nclick Alpha\nclick Rate\nclick Rate 5\nclick Ok"));
			Assert.Contains("Rate: 5", o.player.Do("load OnlineMaps\nclick Alpha"));
			JSONNode rates = JSONNode.Parse(o.File("myrates.bin"))["data"];
			// Rating again replaces the saved rating: one entry, holding the latest value 5. The
			// server's Rate also shows 5, and the map stays listed once among the downloads.
			Assert.Equal(1, rates.Count);
			Assert.Equal(5, rates[0]["myrate"].AsInt);
			Assert.Equal(1, JSONNode.Parse(o.File("downloadedmaps.bin"))["data"].Count);
		}
	}

	[Fact]
	public void ReportIsSentInBase64OnlyWithBothFieldsFilled()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Report\ntype 1 Bad map");
			// With only the title filled, Send keeps the Report Map window open and nothing is
			// recorded.
			Assert.Contains("Report Map", o.player.Run("click Send"));
			Assert.Empty(o.server.reports);
			Assert.Contains("Show Map", o.player.Do("type 2 It can't be won, ok?\nclick Send"));
			// The stored report ends with the title, a colon and the reason, with the apostrophe
			// and comma intact.
			Assert.EndsWith("Bad map: It can't be won, ok?", Assert.Single(o.server.reports));

			o.server.Stop();
			// With the server gone, Send still returns to Show Map instead of staying on
			// Loading....
			string screen = o.player.Do("click Report\nclick Send");
			Assert.Contains("Show Map", screen);
			Assert.DoesNotContain("Loading...", screen);
		}
	}

	[Fact]
	public void DeleteAsksThenOkRemovesTheFileAndEntryCancelKeepsThem()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			Assert.Contains("window \"MessageBox\"", o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Delete"));
			o.player.Run("click Cancel");
			Assert.NotNull(o.File("Alpha.map"));
			// Ok deletes the file and its entry, and the details screen offers Download again.
			Assert.Contains("button \"Download\"", o.player.Do("click Delete\nclick Ok"));
			Assert.Null(o.File("Alpha.map"));
			Assert.Equal(0, JSONNode.Parse(o.File("downloadedmaps.bin"))["data"].Count);
		}
	}

	[Fact]
	public void BackAndEscapeStepBackOneScreen()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Rate");
			// Each Escape goes back one screen: Rate to Show Map, then to the list. From the list,
			// both Escape and Back load UsersMaps.
			Assert.Contains("Show Map", o.player.Run("key Escape"));
			Assert.Contains("Online Maps", o.player.Run("key Escape"));
			Assert.Contains("Online Maps", o.player.Do("click Sort\nkey Escape"));
			Assert.Contains("Online Maps", o.player.Do("click Alpha\nclick Back"));
			Assert.Contains("loaded scene UsersMaps", o.player.Run("key Escape"));
			Assert.Contains("loaded scene UsersMaps", o.player.Do("load OnlineMaps\nclick Back"));
		}
	}
}
