/*
 * Drives the level editor through the player's text commands and checks three things: the screen
 * text the commands return, the scene's objects and the files written into a temporary data
 * folder. Each test starts from a freshly loaded LevelEditor scene over an empty folder, so no
 * saved map carries over between tests. Clicks name a control by its caption, holds give a frame
 * count, and types give a text field's number.
 */
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class LevelEditorTests
{
	readonly string data = Temp.Dir();
	readonly Player player;

	public LevelEditorTests()
	{
		player = new Player(data);
		player.Run("load LevelEditor");
	}

	JSONNode Map(string file)
	{
		return JSONNode.LoadFromFile(Path.Combine(data, file));
	}

	[Fact]
	public void PaletteHoldsTheLoadedPiecesAndPickingOneShowsItOnThePlaceButton()
	{
		string screen = player.Run("click Tree");
		Assert.DoesNotContain("button \"?\"", screen);
		Assert.Contains("button \"Tree#2\"", screen);
		Assert.Equal(32, GameObject.Find("EditorScript").GetComponent<LevelCreator.EditorScript>().gameObjects.Count(g => g != null));
	}

	[Fact]
	public void ArrowsMoveTheCursorTwoUnitsATapOrEveryElevenHeldFramesWithinTheArea()
	{
		// A tap moves the cursor one shown step; holding for 22 frames gives two steps at one per
		// eleven frames, so x reads -2.
		Assert.Contains("x: 0 y: 1", player.Run("click arrayTop"));
		Assert.Contains("x: -2 y: 1\nObjekt: NULL", player.Run("hold arrayLeft 22"));
		// 660 frames would be 60 steps down from y 1, but the shown y stops at -50, which puts the
		// cursor at -100 in world units.
		player.Run("hold arrayBotton 660");
		Assert.Equal(new Vector3(-100, 0, 4), GameObject.Find("cursor").transform.position);
		// At the limit, one more tap changes neither the shown y nor the cursor.
		Assert.Contains("x: -2 y: -50", player.Run("click arrayBotton"));
		Assert.Equal(new Vector3(-100, 0, 4), GameObject.Find("cursor").transform.position);
	}

	[Fact]
	public void PlaceReplacesDeleteKeepsStartAndFinishRotateTurnsAQuarter()
	{
		player.Do("click Tree\nclick Tree#2");
		Assert.Equal(2, GameObject.Find("Tree").GetComponent<LevelCreator.GameObjectItem>().currentId);
		player.Do("click trawa\nclick trawa#2");
		Assert.Contains("Objekts Count: 3\nx: 0 y: 0\nObjekt: trawa", player.Run("click imgRotate0"));
		GameObject trawa = GameObject.Find("trawa");
		Assert.Equal(3, trawa.GetComponent<LevelCreator.GameObjectItem>().currentId);
		Assert.Null(GameObject.Find("Tree"));
		Assert.Equal(90, trawa.transform.rotation.eulerAngles.y);
		// These three quarter turns, after the first, make four, so direction wraps back to 0.
		player.Do("click imgRotate0\nclick imgRotate0\nclick imgRotate0");
		Assert.Equal(0, trawa.GetComponent<LevelCreator.GameObjectItem>().direction);
		// Delete removes trawa but keeps start on the same cell, so the count drops from 3 to 2.
		Assert.Contains("Objekts Count: 2\nx: 0 y: 0\nObjekt: start", player.Run("click imgDelete0"));
		Assert.NotNull(GameObject.Find("start"));
	}

	[Fact]
	public void MoveGrabsThePieceTintsItAndItFollowsTheCursorUntilLetGo()
	{
		// Grabbing tints the piece orange and moves it with the cursor; letting go with imgMove1
		// sets it blue and leaves it where it was.
		player.Do("click imgMove0\nclick arrayTop");
		GameObject start = GameObject.Find("start");
		Assert.Equal(new Vector3(2, 0, 0), start.transform.position);
		Assert.Equal(new Color(1, 0.5f, 0), start.GetComponent<Renderer>().material.color);
		player.Do("click imgMove1\nclick arrayTop");
		Assert.Equal(Color.blue, start.GetComponent<Renderer>().material.color);
		Assert.Equal(new Vector3(2, 0, 0), start.transform.position);
	}

	[Fact]
	public void SaveWritesTheMapAndTheIndexWithNamesCutTo15()
	{
		// The name field keeps only its first 15 characters, 'A name that is '; a blank map holds
		// two pieces, so the saved data has 2 entries.
		player.Do("click imgMenu0\nclick Save\ntype 1 A name that is too long\ntype 2 Author\nclick Save");
		JSONNode index = Map("myMaps.bin")["data"][0];
		Assert.Equal("A name that is ", (string)index["name"]);
		JSONNode map = Map(index["filename"] + ".json");
		Assert.Equal("Author", (string)map["author"]);
		Assert.Equal(2, map["data"].Count);
	}

	[Fact]
	public void OpenRebuildsTheSavedMapKeepingCidAndLastId()
	{
		Assert.Contains("There are no maps.", player.Do("click imgMenu0\nclick Open"));
		// Builds two Trees, one cell apart, with the first turned a quarter, giving four pieces
		// and ids up to 4.
		player.Do("click Cancel\nclick Cancel\nclick Tree\nclick arrayTop\nclick Tree#2\nclick imgRotate0\nclick arrayTop\nclick Tree#2");
		player.Do("click imgMenu0\nclick Save\nclick Save");
		string file = Map("myMaps.bin")["data"][0]["filename"] + ".json";
		string saved = File.ReadAllText(Path.Combine(data, file));

		player.Do("load LevelEditor\nclick imgMenu0\nclick Open\nclick New Map");
		Assert.Equal(90, GameObject.FindGameObjectsWithTag("LevelEditor").Single(g => g.transform.position == new Vector3(2, 0, 0)).transform.rotation.eulerAngles.y);
		// Saving the reopened map again writes identical text, so ids and the rotation survive the
		// round trip.
		Assert.Contains("Objekts Count: 4\nx: 0 y: 2\nObjekt: Tree", player.Do("click imgMenu0\nclick Save\nclick Save"));
		Assert.Equal(saved, File.ReadAllText(Path.Combine(data, file)));
		Assert.Equal(4, Map(file)["lastID"].AsInt);
	}

	[Fact]
	public void NewReloadsABlankEditorExitLeavesCancelCloses()
	{
		player.Do("click Tree\nclick arrayTop\nclick Tree#2");
		Assert.Contains("Objekts Count: 2\nx: 0 y: 0", player.Do("click imgMenu0\nclick New"));
		Assert.DoesNotContain("window", player.Do("click imgMenu0\nclick Cancel"));
		Assert.Contains("loaded scene UsersMaps", player.Do("click imgMenu0\nclick Exit"));
	}

	[Fact]
	public void TestMapSavesTestJsonAndTheNextEditorStartRebuildsItOnce()
	{
		player.Do("click Tree\nclick arrayTop\nclick Tree#2\nclick imgMenu0");
		Assert.Contains("loaded scene levelEditorTest", player.Run("click Test Map"));
		Assert.Equal("New Map", PlayerPrefs.GetString("LevelName"));
		Assert.Equal(3, Map("test.json")["data"].Count);
		// The first load after a test run rebuilds the three pieces of test.json; the next load is
		// blank again, with two.
		Assert.Contains("Objekts Count: 3", player.Run("load LevelEditor"));
		Assert.Contains("Objekts Count: 2", player.Run("load LevelEditor"));
	}
}
