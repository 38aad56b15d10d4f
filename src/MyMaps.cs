/*
 * Shows the player's downloaded maps in an immediate-mode GUI and lets the player open, play,
 * update, rate, report or delete one. Start loads the map list from downloadedmaps.bin and the
 * player's ratings from myrates.bin, and merges the ratings into the maps by id. On every GUI
 * pass, OnGUI picks a window function from loadMenu. Buttons, the Escape key and the request
 * coroutines move between states by assigning loadMenu. Rate and report forms post to PHP
 * endpoints under PPUBLIC_URL, and coroutines wait for each reply, clear loading and write the
 * changed lists back to both files.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class MyMaps : MonoBehaviour
{
	public GUISkin skin;
	/// <summary>
	/// Zero means the server has given no id yet; each request coroutine replaces it with the
	/// reply's "id" and stores that in PlayerPrefs.
	/// </summary>
	public int userID;
	public float buttonWidth = 300f;
	/// <summary>
	/// Together with spaceTop and the banner height, these are subtracted from the screen size to
	/// size the scroll views in DoMyWindow and DoRateWindow.
	/// </summary>
	public int scroolWidth = 38;
	public int scroolHeight = 194;
	public int bottonFntSize = 64;
	public int spaceTop = 8;
	public int spaceCenter = 8;
	int page = 0;
	int selected = 6 / 2;
	int selectedRate = 0;
	/// <summary>
	/// Holds the downloadList index of the opened map, or -1 when none is open; DoShowWindow only
	/// looks the map up while this is not -1.
	/// </summary>
	int showMap = -1;
	int mapsCount = 0;
	static int INPAGE = 100;
	/// <summary>
	/// True while a rate or report request is in flight; it greys out the report Send button and
	/// blocks a second rate or report send.
	/// </summary>
	bool loading = false;
	bool loadingError = false;
	bool doDelete = false;
	string userUID = string.Empty;
	public static string PPUBLIC_URL = "http://maps.example/";
	Vector2 scrollPosition = Vector2.zero;
	Rect rctWindow;
	Vector2 scrollPosition2;
	/// <summary>
	/// One toggle per rating: rates[i] stands for rating i + 1, and at most one is true after
	/// DoRateWindow handles a click.
	/// </summary>
	bool[] rates = new bool[5];
	bool rateView = false;

	enum LOAD_MENU
	{
		RATE,
		MY_MAPS,
		SHOW_MAP,
		SORT_VIEW,
		REPORT,
		CLOSE,
	}

	/// <summary>
	/// Chooses the window that OnGUI draws; SORT_VIEW and CLOSE have no window function, so in
	/// those states only the message box can be drawn.
	/// </summary>
	LOAD_MENU loadMenu = LOAD_MENU.MY_MAPS;
	Item currentItem = new Item();
	/// <summary>
	/// Mirrors downloadedmaps.bin; the list view, show view and deletes index or search it, and
	/// Remove matches items by reference.
	/// </summary>
	List<Item> downloadList = new List<Item>();
	/// <summary>
	/// Mirrors myrates.bin, so that a map's own rating can be restored at load by matching map id.
	/// </summary>
	List<Item> rateList = new List<Item>();

	string raportTitle = string.Empty;
	string raportMesage = string.Empty;
	public int guiHeight = 300;
	
	void Start()
	{
		// Both values are read before any request is made, because every form sends id and uid.
		userID = PlayerPrefs.GetInt("userID", 0);
		userUID = PlayerPrefs.GetString("useruid");
		loadMenu = LOAD_MENU.MY_MAPS;

		try {
			//File exists ?
			if (!System.IO.File.Exists(Utils.Path("downloadedmaps.bin"))) {
				//Create file with 0 count.
				SimpleJSON.JSONClass js = new SimpleJSON.JSONClass();
				js["count"].AsInt = 0;
				js.SaveToFile(Utils.Path("downloadedmaps.bin"));
				Debug.Log("File downloadedmaps.bin no exists.");
			}
			if (!System.IO.File.Exists(Utils.Path("myrates.bin"))) {
				SimpleJSON.JSONClass js = new SimpleJSON.JSONClass();
				js.SaveToFile(Utils.Path("myrates.bin"));
			}

			// Items are read in file order, so the on-screen list keeps the order last written by
			// SaveMapList.
			SimpleJSON.JSONNode node = SimpleJSON.JSONNode.LoadFromFile(Utils.Path("downloadedmaps.bin"));
			if (node != null) {
				for (int i=0; i<node["data"].Count; i++) {
					SimpleJSON.JSONNode js = node["data"][i];
					Item item = new Item();
					item.name = js["name"];
					item.filename = js["filename"];
					item.id = js["id"].AsInt;
					item.author = js["author"];
					item.date = js["date"];
					item.update = js["update"];
					item.version = js["version"].AsInt;
					item.myrate = js["myrate"].AsInt;
					item.rateID = js["rateID"].AsInt;
					downloadList.Add(item);
				}
			} else {
				Debug.LogWarning("Failed parse json from file 'downloadedmaps.bin'");
			}
			// Must run after downloadList is filled, since it copies each stored rating onto the
			// map with the same id.
			MyRateJSONLoad();

		} catch (Exception e) {
			Debug.Log("Exception: " + e);
		}
	}

	/// <summary>
	/// Rebuilds the whole of myrates.bin from rateList, appending one object per rating to "data"
	/// in list order.
	/// </summary>
	void MyRateJSONSave()
	{
		SimpleJSON.JSONClass root = new SimpleJSON.JSONClass();
		foreach (Item item in rateList) {
			SimpleJSON.JSONClass js = new SimpleJSON.JSONClass();
			js["myrate"].AsInt = item.myrate;
			js["rateID"].AsInt = item.rateID;
			js["id"].AsInt = item.id;
			root["data"][-1] = js;
		}
		root.Add("version", "1.0");
		root.SaveToFile(Utils.Path("myrates.bin"));
	}
	/// <summary>
	/// Fills rateList from myrates.bin, then copies myrate and rateID onto each map whose id
	/// matches. A map with no stored rating keeps its values from downloadedmaps.bin. If several
	/// ratings share an id, Find takes the first in file order.
	/// </summary>
	void MyRateJSONLoad()
	{
		SimpleJSON.JSONNode node = SimpleJSON.JSONNode.LoadFromFile(Utils.Path("myrates.bin"));
		if (node != null) {
			for (int i=0; i<node["data"].Count; i++) {
				SimpleJSON.JSONNode js = node["data"][i];
				Item item = new Item();
				item.id = js["id"].AsInt;
				// The rate file's "myrate" value is copied into a map's myrate below, when the ids
				// match.
				item.myrate = js["myrate"].AsInt;
				item.rateID = js["rateID"].AsInt;
				rateList.Add(item);
			}

			for (int i=0; i<downloadList.Count; i++) {
				Item findItem = rateList.Find(it=>it.id==downloadList[i].id);
				if (findItem != null) {
					Debug.Log("findItem != null");
					downloadList[i].myrate = findItem.myrate;
					downloadList[i].rateID = findItem.rateID;
				}
			}
		} else {
			Debug.LogWarning("Failed parse json from file 'myrates.bin'");
		}
	}

	/// <summary>
	/// Rebuilds the whole of downloadedmaps.bin from downloadList in list order; it is called after
	/// a delete and after a rating reply changes a map.
	/// </summary>
	void SaveMapList()
	{
		SimpleJSON.JSONClass root = new SimpleJSON.JSONClass();
		foreach (Item item in downloadList) {
			SimpleJSON.JSONClass js = new SimpleJSON.JSONClass();
			js["name"] = item.name;
			js["filename"] = item.filename;
			js["author"] = item.author;
			js["id"].AsInt = item.id;
			js["date"] = item.date;
			js["update"] = item.update;
			js["rate"].AsInt = item.rate;
			js["myrate"].AsInt = item.myrate;
			js["rateID"].AsInt = item.rateID;
			js["version"].AsInt = item.version;
			root["data"][-1] = js;
		}
		root.Add("version", "1.0");
		root.SaveToFile(Utils.Path("downloadedmaps.bin"));
	}

	void OnGUI()
	{
		// Font sizes on the shared skin are reset on every pass, because DoMyWindow and
		// DoReportWindow change the button size.
		GUI.skin = skin;
		GUI.skin.button.fontSize = (int)Gu.Dim(60f);
		for (int i=0; i < GUI.skin.customStyles.Length; i++) {
			GUIStyle stile = GUI.skin.customStyles[i];
			stile.fontSize = (int)Gu.Dim(60f);
		}

		GUI.WindowFunction windowfunc = null;
		string windowTitle = string.Empty;

		rctWindow = new Rect(Gu.Left(0), Gu.Top(CallAds.BANNER_HEIGHT), Screen.width, Screen.height-CallAds.BANNER_HEIGHT);

		switch (loadMenu) {
			case LOAD_MENU.MY_MAPS:
				{
					windowfunc = DoMyWindow;
					windowTitle = "My Maps";
					break;
				}
			case LOAD_MENU.RATE:
				{
					windowfunc = DoRateWindow;
					windowTitle = "Rate Maps";
					break;
				}
			case LOAD_MENU.SORT_VIEW:
				{
					windowTitle = "Sort Maps";
					break;
				}
			case LOAD_MENU.SHOW_MAP:
				{
					windowfunc = DoShowWindow;
					windowTitle = "Show Map";
					break;
				}
			case LOAD_MENU.REPORT:
				{
					windowfunc = DoReportWindow;
					windowTitle = "Report Map";
					break;
				}
		}
		if (windowfunc!=null) {
			rctWindow = GUI.Window(0, rctWindow, windowfunc, windowTitle, GUI.skin.GetStyle("window"));
		}

		//Custom messagebox.
		if (messageBoxShow) {
			// Register the window.
			Rect rect = new Rect(Gu.Center(-500), Gu.Middle(-200), Gu.Dim(500*2), Gu.Dim(200*2));
			// Drawn as window 1 after window 0 on each pass while messageBoxShow is set; its
			// buttons store the answer that ShowMessage returns on a later pass.
			rect = GUI.Window(1, rect, DoMessageBox, "MessageBox", GUI.skin.GetStyle("window"));
		}
	}

	/// <summary>
	/// Shows the opened map's details and its actions; most action buttons check messageBoxShow, so
	/// they do nothing while the delete prompt is up.
	/// </summary>
	void DoShowWindow(int id)
	{
		GUI.skin = skin;
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		GUILayout.Label("Name: " + currentItem.name);
		GUILayout.Label("Version: " + currentItem.version);
		GUILayout.Label("Author: " + currentItem.author);
		GUILayout.Label("Created: " + currentItem.date);
		GUILayout.Label("Last Upd: " + (currentItem.date.Equals(currentItem.update)?"---":currentItem.update));
		GUILayout.Label("Downloads: " + currentItem.downloads);
		if (currentItem.count > 0) {
			// Divides the summed rating by the count, so rate 14 and count 4 show 3.5; a count of
			// 0 shows --- instead of dividing.
			GUILayout.Label("Rate: " + ((float)currentItem.rate / currentItem.count));
		} else {
			GUILayout.Label("Rate: ---");
		}
		if (currentItem.myrate > 0) {
			GUILayout.Label("My Rate: " + currentItem.myrate);
		}
		GUI.FocusWindow(0);
		GUILayout.EndVertical();
		GUILayout.Space(spaceCenter);

		GUILayout.BeginHorizontal();
		if (GUI.Button(new Rect(Gu.Left(25), Gu.Bottom(130)-CallAds.BANNER_HEIGHT, Gu.Dim(buttonWidth), Gu.Dim(105)), "Back")) {
			if (!messageBoxShow) {
				showMap = -1;
				loadMenu = LOAD_MENU.MY_MAPS;
			}
		}
		Item item = null;
		// item is the stored entry found by map id, and the action buttons below appear only when
		// it exists.
		if (showMap != -1) {
			item = downloadList.Find(it=>it.id==currentItem.id);
		}
		if (item != null) {
			// Update is offered instead of Play when the stored update stamp differs from the one
			// on currentItem.
			if (!item.update.Equals(currentItem.update)) {
				if (GUILayout.Button("Update", GUILayout.Width(Gu.Dim(350)), GUILayout.Height(Gu.Dim(105)))) {
					if (!messageBoxShow) {
						// Swaps the stored entry for currentItem before the download request; the
						// request is only started here, and its reply is not read.
						downloadList.Remove(item);
						downloadList.Add(currentItem);
						
						string URL = PPUBLIC_URL + "downloadMap.php";
						WWWForm form = new WWWForm();
						form.AddField("mid", currentItem.id);
						form.AddField("update", 1);
						form.AddField("id", userID);
						form.AddField("uid", userUID);
						WWW www = new WWW(URL, form);
					}
				}
			} else if (GUILayout.Button("Play", GUILayout.Width(Gu.Dim(350)), GUILayout.Height(Gu.Dim(105))) && !messageBoxShow) {
				// The play scene is told which map file to load, and backLevel and backItem record
				// this scene and the map id.
				PlayerPrefs.SetString("onlineMapPlay", item.filename + ".map");
				PlayerPrefs.SetString("backLevel", Application.loadedLevelName);
				PlayerPrefs.SetInt("backItem", item.id);
				PlayerPrefs.SetInt("levelOnlinePlay", 1);
				PlayerPrefs.SetString("LevelName", item.name);
				Application.LoadLevel("levelOnlinePlay");
			} else if (GUILayout.Button("Rate", GUILayout.Width(Gu.Dim(350)), GUILayout.Height(Gu.Dim(105))) && !messageBoxShow) {
				// Pre-selects the toggle for the existing rating, so myrate 3 sets rates[2];
				// myrate is expected to be between 0 and 5.
				selectedRate = currentItem.myrate;
				for (int i=0; i < rates.Length; i++) {
					rates[i] = false;
				}

				if (selectedRate != 0) {
					rates[selectedRate - 1] = true;
				}

				loadMenu = LOAD_MENU.RATE;
			}

			if (GUILayout.Button("Report", GUILayout.Width(Gu.Dim(350)), GUILayout.Height(Gu.Dim(105)))) {
				if (!messageBoxShow) {
					loadMenu = LOAD_MENU.REPORT;
				}
			}

			if (GUILayout.Button("Delete", GUI.skin.GetStyle("ButtonDelete"), GUILayout.Width(Gu.Dim(350)), GUILayout.Height(Gu.Dim(105)))) {
				doDelete = true;
			}

			// doDelete keeps the prompt alive across passes: ShowMessage shows the box again on
			// each pass and returns the last answer, so OK or Cancel is acted on in a pass after
			// the click.
			if (doDelete) {
				GUI.FocusWindow(1);
				MESSAGEBOX ret = ShowMessage("Delece map '" + item.name + "'?");
				if (ret == MESSAGEBOX.OK) {
					// Removes the entry, rewrites the list file, then deletes the map file named
					// filename + ".map"; the flags are then reset so the box closes and the next
					// prompt starts from UNCKNOW.
					downloadList.Remove(item);
					SaveMapList();
					System.IO.File.Delete(Utils.Path(item.filename + ".map"));
					doDelete = false;
					messageBoxShow = false;
					GUI.FocusWindow(0);
					messageBoxRet = MESSAGEBOX.UNCKNOW;
				}
				if (ret == MESSAGEBOX.CANCEL) {
					doDelete = false;
					messageBoxShow = false;
					GUI.FocusWindow(0);
					messageBoxRet = MESSAGEBOX.UNCKNOW;
				}
			}
		}
		GUILayout.EndHorizontal();

		if (loading) {
			Gu.Label(Gu.Center(0), Gu.Middle(0), Gu.Dim(36), "Loading...");
		}
	}

	/// <summary>
	/// id is the position in downloadList, not the map id; a click stores it in showMap and makes
	/// currentItem the same object that is held in the list.
	/// </summary>
	void gcListItem(string strItemName, int id)
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button(strItemName, GUI.skin.GetStyle("ListBoxItem"))) {
			showMap = id;
			currentItem = downloadList[id];
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Escape steps back one level: from rate or report to the map view, from the map view to the
	/// list, and from any other state it loads the UsersMaps scene.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape) == true) {
			if (loadMenu == LOAD_MENU.RATE || loadMenu == LOAD_MENU.REPORT) {
				loadMenu = LOAD_MENU.SHOW_MAP;
			} else if (loadMenu == LOAD_MENU.SHOW_MAP) {
				loadMenu = LOAD_MENU.MY_MAPS;
			} else {
				Application.LoadLevel("UsersMaps");
			}
		}
	}

	void DoMyWindow(int id)
	{
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(Screen.width-Gu.Dim(scroolWidth)), GUILayout.Height(Screen.height-Gu.Dim(scroolHeight+spaceTop)-CallAds.BANNER_HEIGHT));
		for (int j=0; j < downloadList.Count; j++) {
			gcListItem(downloadList[j].name, j);
		}
		if (downloadList.Count == 0) {
			GUI.skin.label.fontSize = (int)Gu.Dim(35);
			GUI.Label(new Rect(Gu.Center(-300), Gu.Middle(-200), Gu.Dim(600), Gu.Dim(200)), "You must first download the map.");
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.Space(spaceCenter);
		// This button font size stays on the shared skin until OnGUI resets it on the next pass.
		GUI.skin.button.fontSize = (int)Gu.Dim(bottonFntSize);

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Back", GUILayout.Width(Gu.Dim(buttonWidth)), GUILayout.Height(Gu.Dim(105)))) {
			Application.LoadLevel("UsersMaps");
		}
		GUILayout.EndHorizontal();

		GUI.FocusWindow(0);
	}

	void DoRateWindow(int id)
	{
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, GUILayout.Width(Screen.width-Gu.Dim(scroolWidth)), GUILayout.Height(Screen.height-Gu.Dim(scroolHeight+spaceTop)-CallAds.BANNER_HEIGHT));
		// Makes the toggles act as one choice: any change, on or off, clears them all and sets the
		// clicked one. Clicking the current rating therefore keeps it, and selectedRate becomes i
		// + 1.
		for (int i=0; i<rates.Length; i++) {
			bool prevVal = rates[i];
			rates[i] = GUILayout.Toggle(rates[i], "Rate " + (i + 1));
			if (rates[i] != prevVal) {
				for (int j=0; j < rates.Length; j++) {
					rates[j] = false;
				}
				rates[i] = true;
				selectedRate = i + 1;
			}
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Ok", GUI.skin.GetStyle((selectedRate == 0) ? "ButtonWait" : "button"), GUILayout.Width(Gu.Dim(buttonWidth)), GUILayout.Height(Gu.Dim(105)))) {
			// Returns to the map view at once and leaves the reply to WaitRateRequest; rid carries
			// the rateID stored from the last rating reply.
			if (!loading && selectedRate > 0) {
				loadMenu = LOAD_MENU.SHOW_MAP;
				string URL = PPUBLIC_URL + "rate.php";
				WWWForm form = new WWWForm();
				form.AddField("uid", userUID);
				form.AddField("map", currentItem.id);
				form.AddField("rate", selectedRate);
				form.AddField("d", Utils.Device());
				form.AddField("id", userID);
				form.AddField("rid", currentItem.rateID);
				WWW www = new WWW(URL, form);

				StartCoroutine(WaitRateRequest(www));
			}
		}
		if (GUILayout.Button("Cancel", GUILayout.Width(Gu.Dim(buttonWidth)), GUILayout.Height(Gu.Dim(105)))) {
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal();
	}
	/// <summary>
	/// Keeps one entry per rateID: an existing entry gets the new myrate and moves to the end;
	/// otherwise the passed item itself is added, so rateList and downloadList may share that
	/// object. myrates.bin is saved on every call.
	/// </summary>
	void RateUpdate(Item value)
	{
		Item item = rateList.Find(id => id.rateID == value.rateID);
		if (item != null) {
			rateList.Remove(item);
			item.myrate = value.myrate;
			rateList.Add(item);
		} else {
			rateList.Add(value);
		}
		MyRateJSONSave();
	}

	/// <summary>
	/// The textField height and the font sizes set here stay on the shared skin after this window;
	/// only the label size is restored.
	/// </summary>
	void DoReportWindow(int id)
	{
		int width = 400;
		int height = 150;

		GUI.FocusWindow(id);
		GUILayout.BeginVertical();
		GUI.skin.textField.fixedHeight = Gu.Dim(150);
		GUI.skin.textField.fontSize = (int)Gu.Dim(100);
		GUI.skin.button.fontSize = (int)Gu.Dim(100);

		int pfntSize = GUI.skin.label.fontSize;
		GUI.skin.label.fontSize = (int)Gu.Dim(26);
		GUILayout.Label("Title:");
		// The title is limited to 30 characters and the message to 500.
		raportTitle = GUILayout.TextField(raportTitle, 30);
		GUILayout.Label("Reason for the report(only english):");
		GUI.skin.textArea.fontSize = (int)Gu.Dim(26);
		raportMesage = GUILayout.TextArea(raportMesage, 500, GUILayout.Height(Gu.Dim(guiHeight)));
		GUI.skin.label.fontSize = pfntSize;

		GUILayout.Space(Gu.Dim(10));
		GUILayout.BeginHorizontal();
		// The style only shows when sending is not possible. The empty-field and loading checks are
		// repeated at the click itself.
		GUIStyle style = (raportTitle==string.Empty || raportMesage==string.Empty || loading) ? GUI.skin.GetStyle("ButtonWait") : GUI.skin.GetStyle("button");
		if (GUI.Button(new Rect(Gu.Center(-width-10), Gu.Bottom(height*1.25f)-CallAds.BANNER_HEIGHT, Gu.Dim(width), Gu.Dim(height)), (loading) ? "Wait..." : "Send", style)) {
			// Title and message are Base64-encoded by Utils before posting, and
			// WaitForReportRequest handles the reply.
			if (raportTitle!=string.Empty && raportMesage!=string.Empty && !loading) {
				string URL = PPUBLIC_URL + "report.php";
				Debug.Log(URL);
				WWWForm form = new WWWForm();
				form.AddField("mid", currentItem.id);
				form.AddField("v", currentItem.version);
				form.AddField("id", userID);
				form.AddField("uid", userUID);
				string raportTitleBase64 = Utils.Base64Encode(raportTitle);
				string raportMesageBase64 = Utils.Base64Encode(raportMesage);
				Debug.Log("raportTitleBase64: " + raportTitleBase64);
				Debug.Log("raportMesageBase64: " + raportMesageBase64);
				form.AddField("title", Utils.Base64Encode(raportTitle));
				form.AddField("message", Utils.Base64Encode(raportMesage));
				form.AddField("device", Utils.Device());
				WWW www = new WWW(URL, form);
				StartCoroutine(WaitForReportRequest(www));
			}
		}
		if (GUI.Button(new Rect(Gu.Center(10), Gu.Bottom(height*1.25f)-CallAds.BANNER_HEIGHT, Gu.Dim(width), Gu.Dim(height)), "Cancel")) {
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// On success it adopts the server's id only while userID is still 0; on a transport error it
	/// sets loadingError. It never sets or clears loading.
	/// </summary>
	IEnumerator WaitForDownloadRequest(WWW www)
	{
		yield return www;

		try {
			if (www.error == null) {
				SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.text);
				if (node != null) {
					if (userID == 0) {
						userID = node["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}
				}
			} else {
				Debug.Log("WWW Error: " + www.error);
				loadingError = true;
			}
		} catch (Exception e) {
			Debug.Log("Exception: " + e);
		}
	}

	/// <summary>
	/// loading stays true from the start of the wait until the reply, and both outcomes return to
	/// SHOW_MAP. Because loading is cleared before parsing, an exception while parsing leaves
	/// loading false and loadMenu unchanged.
	/// </summary>
	IEnumerator WaitForReportRequest(WWW www)
	{
		loading = true;
		yield return www;

		try {
			if (www.error == null) {
				Debug.Log(www.text);
				loading = false;
				SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.text);
				if (node != null) {
					if (userID == 0) {
						userID = node["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}
				} else {
					Debug.LogWarning("Report json parse error");
				}
				loading = false;
				loadMenu = LOAD_MENU.SHOW_MAP;
			} else {
				Debug.Log("WWW Error: " + www.error);
				loading = false;
				loadingError = true;
				loadMenu = LOAD_MENU.SHOW_MAP;
			}
		} catch (Exception e) {
			Debug.Log("Exception: " + e);
		}
	}

	/// <summary>
	/// The reply's "rid" becomes the map's rateID, and selectedRate, read when the reply arrives,
	/// becomes myrate.
	/// </summary>
	IEnumerator WaitRateRequest(WWW www)
	{
		loading = true;
		yield return www;

		try {
			if (www.error == null) {
				Debug.Log(www.text);
				loading = false;
				SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.text);
				if (node != null) {
					if (userID == 0) {
						userID = node["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}

					int rid = node["rid"].AsInt;

					// Remove and Add move currentItem to the end of downloadList, so the rated map
					// is listed last in My Maps; RateUpdate and SaveMapList then write both files.
					downloadList.Remove(currentItem);
					currentItem.rateID = rid;
					Debug.Log("currentItem.rateID:" + currentItem.rateID);
					currentItem.myrate = selectedRate;
					downloadList.Add(currentItem);
					RateUpdate(currentItem);

					SaveMapList();
				} else {
					Debug.LogWarning("Rate json parse error");
				}
			} else {
				Debug.Log("WWW Error: " + www.error);
				loading = false;
				loadingError = true;
			}
		} catch (Exception e) {
			Debug.Log("Exception: " + e);
		}
	}

	/// <summary>
	/// The message box's shared state: message holds its text, messageBoxShow decides whether
	/// window 1 is drawn, and messageBoxRet holds the last answer.
	/// </summary>
	bool messageBoxShow = false;
	string message = string.Empty;
	enum MESSAGEBOX
	{
		OK,
		CANCEL,
		UNCKNOW,
	}
	MESSAGEBOX messageBoxRet = MESSAGEBOX.UNCKNOW;

	void DoMessageBox(int id)
	{
		GUI.BringWindowToFront(id);
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		GUILayout.Label(message);
		GUILayout.EndVertical();

		GUILayout.BeginHorizontal();
		// Reset at the start of each pass, so an OK or CANCEL answer is only seen until the box is
		// drawn again.
		messageBoxRet = MESSAGEBOX.UNCKNOW;
		if (GUILayout.Button("Ok", GUILayout.Width(Gu.Dim(buttonWidth)), GUILayout.Height(Gu.Dim(105)))) {
			messageBoxRet = MESSAGEBOX.OK;
			messageBoxShow = false;
			Debug.Log("Press OK");
		}
		if (GUILayout.Button("Cancel", GUILayout.Width(Gu.Dim(buttonWidth)), GUILayout.Height(Gu.Dim(105)))) {
			messageBoxRet = MESSAGEBOX.CANCEL;
			messageBoxShow = false;
			Debug.Log("Press CANCEL");
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Returns the stored answer at once instead of waiting, so a caller must call it on every pass
	/// until it gets OK or CANCEL and then reset messageBoxRet.
	/// </summary>
	private MESSAGEBOX ShowMessage(string Text)
	{
		message = Text;
		messageBoxShow = true;
		return messageBoxRet;
	}
}
