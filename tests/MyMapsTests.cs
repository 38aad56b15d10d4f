/*
 * Tests the My Maps screen, which lists the maps this player has downloaded, against its own
 * Online server. Maps are uploaded as another user, downloaded through OnlineMaps and then opened
 * from MyMaps. Assertions read the screen text, files in the data folder, PlayerPrefs and the
 * reports the server recorded.
 */
using SimpleJSON;
using UnityEngine;
using Xunit;

public class MyMapsTests
{
	[Fact]
	public void ListsTheDownloadedMapsWithTheirRatings()
	{
		using (Online o = new Online())
		{
			// With nothing downloaded, the screen shows only this message.
			Assert.Contains("You must first download the map.", o.player.Run("load MyMaps"));
			o.Upload("Alpha");
			o.Upload("Beta");
			// Only Alpha is rated 4 here. Beta is downloaded unrated, so rating Beta 2 later can
			// be checked to leave Alpha's 4 untouched.
			o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nclick Rate\nclick Rate 4\nclick Ok\nclick Back\nclick Beta\nclick Download");
			string screen = o.player.Run("load MyMaps");
			Assert.Contains("button \"Alpha\" (ListBoxItem)\nbutton \"Beta\" (ListBoxItem)", screen);
			Assert.Contains("My Rate: 4", o.player.Run("click Alpha"));
			o.player.Do("click Back\nclick Beta\nclick Rate\nclick Rate 2\nclick Ok");
			Assert.Contains("My Rate: 4", o.player.Do("load MyMaps\nclick Alpha"));
		}
	}

	[Fact]
	public void DetailsPlayRateReportDeleteAndBack()
	{
		using (Online o = new Online())
		{
			o.Upload("Alpha");
			o.player.Do("load OnlineMaps\nclick Alpha\nclick Download\nload MyMaps");
			Assert.Contains("Name: Alpha\"\nlabel \"Version: 1\"", o.player.Run("click Alpha"));
			Assert.Contains("My Rate: 2", o.player.Do("click Rate\nclick Rate 2\nclick Ok"));
			// The rating is saved under data[0].myrate in myrates.bin.
			Assert.Equal(2, JSONNode.Parse(o.File("myrates.bin"))["data"][0]["myrate"].AsInt);
			o.player.Do("click Report\ntype 1 Title\nclick Send\ntype 2 Reason\nclick Send");
			string report = Assert.Single(o.server.reports);
			// Only the start and the end of the report are checked. The first upload is map 1,
			// version 1, and the end is the title, a colon and the reason.
			Assert.StartsWith("report on map 1 v1 ", report);
			Assert.EndsWith("Title: Reason", report);
			Assert.Contains("Show Map", o.player.Do("click Report\nkey Escape"));
			Assert.Contains("My Maps", o.player.Run("key Escape"));
			Assert.Contains("loaded scene levelOnlinePlay", o.player.Do("click Alpha\nclick Play"));
			// Playing from here records MyMaps as the scene to return to.
			Assert.Equal("MyMaps", PlayerPrefs.GetString("backLevel"));
			o.player.Do("load MyMaps\nclick Alpha\nclick Delete\nclick Cancel");
			Assert.NotNull(o.File("Alpha.map"));
			Assert.Contains("My Maps", o.player.Do("click Delete\nclick Ok\nclick Back"));
			Assert.Null(o.File("Alpha.map"));
			// After the only downloaded map is deleted, the list shows the empty message again a
			// short wait later.
			Assert.Contains("You must first download the map.", o.player.Run("wait 0.1"));
			Assert.Contains("loaded scene UsersMaps", o.player.Run("key Escape"));
		}
	}
}
