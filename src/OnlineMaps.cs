/*
 * Runs the online map browser screen. It pages through a server map list, shows one map's details,
 * and downloads, updates, plays, rates, reports and deletes maps. The downloaded maps and the
 * player's ratings are kept in two local JSON files. OnGUI draws one window chosen by loadMenu,
 * Update steps loadMenu back on Escape, and the window methods either change loadMenu or post
 * forms whose replies the Wait coroutines handle. currentItem is shared by the detail, rate,
 * report and download paths, so a list entry must be clicked before those run.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class OnlineMaps : MonoBehaviour {
	
	/// <summary>
	/// Selects the window OnGUI draws. CLOSE has no case there, so nothing is drawn in that state,
	/// and Escape from it loads the UsersMaps scene.
	/// </summary>
	enum LOAD_MENU { RATE, ONLINE_MAPS, SHOW_MAP, SORT_VIEW, REPORT, CLOSE };
	/// <summary>
	/// Answer of the confirmation box; UNCKNOW means no button has been pressed yet or the last
	/// answer was already consumed.
	/// </summary>
	enum MESSAGEBOX { OK, CANCEL, UNCKNOW };
	
	
	public GUISkin skin;
	private Rect rctWindow;
	/// <summary>
	/// Prefix for every server request; the endpoint script names such as mapList.php are appended
	/// to it.
	/// </summary>
	public static string PPUBLIC_URL =  "http://maps.example/";
	/// <summary>
	/// Marks a running list, rate or report request; it blocks the rate Ok and report Send buttons
	/// and shows Loading....
	/// </summary>
	private bool loading = false;
	/// <summary>
	/// Set by failed requests and shown as Error over the list window; Reload clears it.
	/// </summary>
	private bool loadingError = false;
	/// <summary>
	/// Marks a running download or update; while set, the detail window shows only a Wait... button
	/// in place of the actions.
	/// </summary>
	private bool downloading = false;
	private Vector2 scrollPosition = Vector2.zero;
	
	/// <summary>
	/// Index into list of the map opened from the list, or -1 when none is open; DoShowWindow looks
	/// up the downloaded copy only when it is not -1.
	/// </summary>
	private int showMap = -1;
	
	private LOAD_MENU loadMenu = LOAD_MENU.ONLINE_MAPS;
	
	public float buttonWidth = 300 ;
	public int scroolWidth = 38;
	public int scroolHeight = 194;
	public int bottonFntSize = 64;
	
	/// <summary>
	/// 0 means the server has not assigned an id yet; each response handler then takes the id field
	/// from the reply and stores it in PlayerPrefs.
	/// </summary>
	public int userID = 0;
	
	private string userUID = string.Empty;
	
	public int spaceTop = 8;
	public int spaceCenter = 8;
	
	/// <summary>
	/// The map shown in the detail window. It is the same object as the clicked list entry and may
	/// later be put into downloadList and rateList, so edits to it reach those lists.
	/// </summary>
	Item currentItem = new Item();
	
	/// <summary>
	/// Current server page of maps, cleared by Reload and refilled by WaitForRequest.
	/// </summary>
	List<Item> list = new List<Item>() ;
	/// <summary>
	/// Maps saved locally, mirrored in downloadedmaps.bin by SaveMapList.
	/// </summary>
	List<Item> downloadList = new List<Item>();
	/// <summary>
	/// Ratings the player has sent, mirrored in myrates.bin by MyRateJSONSave.
	/// </summary>
	List<Item> rateList = new List<Item>();
	
	/// <summary>
	/// One flag per sort choice, with one kept ticked by DoSortWindow. The loops run over
	/// tools.Length, so only the first eight flags are used.
	/// </summary>
	bool[] toolsToogle = new bool[9];
	string[] tools = {"Name Up",
						"Name Down",
						"Created Up",
						"Created Down",
						"Downloads Up",
						"Downloads Down",
						"Rate Up",
						"Rate Down"
						};
	
	/// <summary>
	/// Sort codes posted to mapList.php, parallel to tools: the label at index selected is shown
	/// and the code at the same index is sent, so selected 3 posts i1.
	/// </summary>
	string[] toolsPost = {"n0",
						"n1",
						"i0",
						"i1",
						"d0",
						"d1",
						"r0",
						"r1"
						};
	/// <summary>
	/// Index of the active sort; it starts at 3, and Start ticks the matching toggle.
	/// </summary>
	int selected = 3;
	
	string raportTitle = string.Empty;
	string raportMesage = string.Empty;
	
	/// <summary>
	/// 0 means no rating is chosen; 1 to 5 is the chosen rating, and rates[selectedRate - 1] is its
	/// toggle.
	/// </summary>
	int selectedRate = 0;
	bool rateView = false;
	/// <summary>
	/// One toggle per rating from 1 to 5; DoRateWindow keeps at most one ticked.
	/// </summary>
	bool[] rates = new bool[5];
	
	int page = 0;
	
	int mapsCount = 0;
	
	private Vector2 scrollPosition2 = Vector2.zero;
	public int guiHeight = 300;
	
	// MESSAGE BOX VARIABLE
	private string message = string.Empty;
	private MESSAGEBOX messageBoxRet = MESSAGEBOX.UNCKNOW;
	/// <summary>
	/// While set, OnGUI draws the box as window 1; ShowMessage sets it and either button in the box
	/// clears it.
	/// </summary>
	private bool messageBoxShow = false;
	// MESAGE BOX
	static int INPAGE = 100;
	
	/// <summary>
	/// Keeps the delete question asked on every frame until Ok or Cancel is handled, since
	/// ShowMessage returns an answer only on a later frame.
	/// </summary>
	bool doDelete = false;
	public float space;
	
	
	/// <summary>
	/// Reads the saved ids, starts the first page request, creates missing local files, loads the
	/// downloaded maps and then merges the saved ratings into them. Any exception is only printed.
	/// </summary>
	void Start(){
		
		
		userID =  PlayerPrefs.GetInt("userID",0);
		// useruid is only read in this class, never written.
		userUID = PlayerPrefs.GetString("useruid");
		
		loadMenu = LOAD_MENU.ONLINE_MAPS;
		downloading = false;
		loading = false;
		loadingError = false;
		showMap = -1;
			
		Reload();
		try{
			// A new downloadedmaps.bin has no data entries, so the list below starts empty.
			if(!File.Exists (Utils.Path("downloadedmaps.bin"))){
				JSONClass dm = new JSONClass();
				dm["count"].AsInt = 0;
				dm.SaveToFile(Utils.Path("downloadedmaps.bin"));
				Debug.Log("File downloadedmaps.bin no exists.");
			}
			
			if(!File.Exists (Utils.Path("myrates.bin"))){
				JSONClass dm = new JSONClass();
				dm.SaveToFile(Utils.Path("myrates.bin"));
			}
			
			JSONNode dowm = JSONNode.LoadFromFile(Utils.Path("downloadedmaps.bin"));
			if(dowm != null){
				for(int i = 0; i < dowm["data"].Count; i++){
					JSONNode item = dowm["data"][i];
					Item map = new Item();
					map.name = item["name"];
					map.filename = item["filename"];
					map.id = item["id"].AsInt;
					map.author = item["author"];
					map.date = item["date"];
					map.update = item["update"];
					map.version = item["version"].AsInt;
					map.myrate = item["myrate"].AsInt;
					map.rateID = item["rateID"].AsInt;
					downloadList.Add (map);
				}
			}
			else{
				Debug.LogWarning("Failed parse json from file 'downloadedmaps.bin'");
			}
			// Ticks the default sort so that the sort window opens with it chosen.
			toolsToogle[selected] = true;
			
			// Must run after downloadList is filled, because it copies ratings onto those entries.
			MyRateJSONLoad();
		}
		catch(Exception e){
			print("Exception: " + e);
		}
	}
	
	/// <summary>
	/// Rewrites myrates.bin from rateList; the -1 index appends each entry to the data array.
	/// </summary>
	void MyRateJSONSave(){
		JSONClass myrates = new JSONClass();
		foreach(Item i in rateList){
			JSONClass mrate = new JSONClass();
			mrate["myrate"].AsInt = i.myrate;
			mrate["rateID"].AsInt = i.rateID;
			mrate["id"].AsInt = i.id;
			myrates["data"][-1] = mrate;
			
		}
		myrates.Add("version", "1.0");
		myrates.SaveToFile(Utils.Path ("myrates.bin"));
	}
	
	
	/// <summary>
	/// Rebuilds rateList from myrates.bin, then gives each downloaded map the myrate and rateID of
	/// the first rating with the same map id.
	/// </summary>
	void MyRateJSONLoad(){
		JSONNode myrates = JSONNode.LoadFromFile(Utils.Path("myrates.bin"));
		
		if(myrates != null){
			for(int i = 0; i < myrates["data"].Count; i++){
				JSONNode item = myrates["data"][i];
				Item rate = new Item();
				rate.id = item["id"].AsInt;
				rate.myrate = item["myrate"].AsInt;
				rate.rateID = item["rateID"].AsInt;
				rateList.Add (rate);
			}
			
			for(int i = 0; i < downloadList.Count; i++){
				Item findItem = rateList.Find(it => it.id == downloadList[i].id );
				if(findItem != null){
					Debug.Log ("findItem != null");
					downloadList[i].myrate = findItem.myrate;
					downloadList[i].rateID = findItem.rateID;
				}
			}
		}
		else{
			Debug.LogWarning("Failed parse json from file 'myrates.bin'");
		}
	}
	
	/// <summary>
	/// Saves the downloaded map under its file name, counts the download, and adds currentItem to
	/// downloadList when no entry uses that file name. Any failure, such as a bad name or a map
	/// that does not parse, ends in the catch, which clears downloading and sets loadingError.
	/// </summary>
	void SaveMap(string fname, string map){
		try{
		if(!IsPlainFileName(fname)){
			throw new ArgumentException("Invalid map file name: " + fname);
		}
		// The map arrives Base64-encoded inside the JSON reply. It is decoded and parsed before
		// saving, so text that is not JSON fails here or at the save and lands in the catch.
		JSONNode mapJSON = JSONNode.Parse(Utils.Base64Decode(map));
		mapJSON.SaveToFile(Utils.Path (fname + ".map"));
		// Counts the download on the opened map, which stays currentItem after Back.
		currentItem.downloads++;
		
		Item findItem = downloadList.Find(it => it.filename == fname );
		// The Update path has already swapped currentItem into the list, so this finds it and does
		// not add it twice.
		if(findItem == null){
			downloadList.Add (currentItem);
			Debug.Log ("Download New Map: " + currentItem.name);
		}
		// Keeps the list in name order with null names first, for example null, Alpha, Beta.
		downloadList.Sort(delegate(Item x, Item y) {
			if(x.name == null && y.name == null) return 0;
			else if(x.name == null) return -1;
			else if(y.name == null) return 1;
			else return x.name.CompareTo(y.name);
		});
		
		SaveMapList();
		downloading = false;
		}
		catch(Exception e){
			print ("Exception: " + e);
			downloading = false;
			loadingError = true;
		}
	}
	
	/// <summary>
	/// Accepts only a bare file name. 'maps/a' fails because GetFileName gives 'a', and '..' fails
	/// the last test. It is checked before a .map file is written or deleted, so the name carries
	/// no directory part.
	/// </summary>
	private static bool IsPlainFileName(string name){
		return !string.IsNullOrEmpty(name)
			&& name == Path.GetFileName(name)
			&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
			&& name != "." && name != "..";
	}
	
	/// <summary>
	/// Rewrites downloadedmaps.bin from downloadList. rate is written but Start does not read it
	/// back, and downloads and count are not stored, so those values come only from the server
	/// list.
	/// </summary>
	void SaveMapList(){
		JSONClass dm = new JSONClass();
		foreach(Item i in downloadList){
			JSONClass mapJson = new JSONClass();
			mapJson["name"] = i.name;
			mapJson["filename"] = i.filename;
			// A null author is stored as placeholder text, so a reloaded entry gets an author
			// string.
			if(i.author == null){
				mapJson["author"] = "Uncknow";
			}
			else{
				mapJson["author"] = i.author;
			}
			mapJson["id"].AsInt = i.id;
			mapJson["date"] = i.date;
			mapJson["update"] = i.update;
			mapJson["rate"].AsInt = i.rate;
			mapJson["myrate"].AsInt = i.myrate;
			mapJson["rateID"].AsInt = i.rateID;
			mapJson["version"].AsInt = i.version;
			dm["data"][-1] = mapJson;
			
		}
		dm.Add("version", "1.0");
		dm.SaveToFile(Utils.Path ("downloadedmaps.bin"));
	}
	
	/// <summary>
	/// Draws one list row. A click opens the detail window for list[id] and copies the player's
	/// saved rating from the downloaded copy, if there is one, so the detail and rate windows show
	/// it.
	/// </summary>
	void gcListItem(string strItemName, int id)
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button(strItemName, GUI.skin.GetStyle("ListBoxItem")))
		{
			showMap = id;
			currentItem = list[id];
			Item mapFind = downloadList.Find(it => it.id == currentItem.id );
			if(mapFind != null){
				currentItem.myrate = mapFind.myrate;
				currentItem.rateID = mapFind.rateID;
				selectedRate = mapFind.myrate;
			}
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Escape steps back one level: rate and report return to the detail window, sort and detail
	/// return to the list, and from the list it leaves for the UsersMaps scene.
	/// </summary>
	void Update(){
		if(Input.GetKeyUp(KeyCode.Escape)){
			if(loadMenu == LOAD_MENU.RATE || loadMenu == LOAD_MENU.REPORT){
				loadMenu = LOAD_MENU.SHOW_MAP;
			}
			else if(loadMenu == LOAD_MENU.SORT_VIEW || loadMenu == LOAD_MENU.SHOW_MAP){
				loadMenu = LOAD_MENU.ONLINE_MAPS;
			}
			else{
				Application.LoadLevel("UsersMaps");
			}
		}
	}
	
	/// <summary>
	/// Draws the current page with Back, Sort and paging buttons; Loading... and Error are drawn on
	/// top while a request runs or after it fails.
	/// </summary>
	void DoLoadWindow( int id ){
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width (Screen.width - Gu.Dim(scroolWidth)), GUILayout.Height (Screen.height - Gu.Dim(scroolHeight + spaceTop) - CallAds.BANNER_HEIGHT));
				for (int i = 0; i < list.Count; i++)
				{ gcListItem(list[i].name, i); }
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.Space(spaceCenter);
		GUI.skin.button.fontSize = (int)Gu.Dim (bottonFntSize);
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Back", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			Application.LoadLevel("UsersMaps");
		}
		if(GUILayout.Button("Sort", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			loadMenu = LOAD_MENU.SORT_VIEW;
		}
		// ButtonWait only makes Prev look disabled on the first page. A click there still runs,
		// and the check below puts page back to 0 without a new request.
		if(GUILayout.Button("Prev", (page <= 0) ? GUI.skin.GetStyle("ButtonWait") : GUI.skin.GetStyle("button"), GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			page--;
			if(page < 0){ page = 0; }
			else{ Reload(); }
		}
		// Next works while later maps exist. With mapsCount 250, pages 0 and 1 can advance; on
		// page 2 the test 300 < 250 fails.
		if(GUILayout.Button("Next", ((page+1) * INPAGE < mapsCount ) ? GUI.skin.GetStyle("button") : GUI.skin.GetStyle("ButtonWait"), GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105))))
		{
			if(((page+1) * INPAGE) < mapsCount ) {
				page++;
				Reload();
			}
		}
		GUILayout.EndHorizontal();
		
		GUI.FocusWindow(0);
		
		if(loading){
			Gu.Label(Gu.Center(0), Gu.Middle(0), Gu.Dim (36), "Loading...");
		}
		if(loadingError){
			Gu.Label(Gu.Center(0), Gu.Middle(0), Gu.Dim (36), "Error", true);
		}
	}
	
	/// <summary>
	/// Draws the opened map's details and the actions that fit its local state: Download when it is
	/// not saved, and Update when the saved copy's update stamp differs. Otherwise it shows Play
	/// and Rate, plus Report and Delete for saved maps. While downloading is set, only Wait... is
	/// drawn.
	/// </summary>
	void DoShowWindow( int id ){
		
		GUI.skin = skin;
		
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
		GUILayout.Label("Name: " + currentItem.name);
		GUILayout.Label("Version: " + currentItem.version );
		GUILayout.Label("Author: " + currentItem.author );
		GUILayout.Label("Created: " + currentItem.date);
		// --- means the map was never updated: its update stamp equals its creation date.
		GUILayout.Label("Last Upd: " + ((currentItem.date.Equals (currentItem.update)) ? "---" : currentItem.update  ) );
		GUILayout.Label("Downloads: " + currentItem.downloads);
		// Shows rate divided by count as a float, so rate 14 with count 4 shows 3.5; with count 0
		// it shows --- instead of dividing.
		if(currentItem.count > 0)
			GUILayout.Label("Rate: " + (float)currentItem.rate / currentItem.count);
		else
			GUILayout.Label("Rate: ---");
		
		if(currentItem.myrate > 0){
			GUILayout.Label("My Rate: " + currentItem.myrate);
		}
		
		
		GUI.FocusWindow(0);
		
		GUILayout.EndVertical();
		GUILayout.Space (spaceCenter);
		GUILayout.BeginHorizontal();
		// Back is ignored while the confirmation box is up, so the map cannot be left while the
		// question is open.
		if(GUI.Button(new Rect( Gu.Left(25), Gu.Bottom(130) - CallAds.BANNER_HEIGHT, Gu.Dim(buttonWidth), Gu.Dim(105)), "Back") && ( messageBoxShow == false ) ){
			showMap = -1;
			loadMenu = LOAD_MENU.ONLINE_MAPS;
		}
		if(!downloading){
			Item findItem = null;
			if(showMap != -1){
				findItem = downloadList.Find(it => it.id == currentItem.id );
			}
			if(findItem != null){
				
				if( !findItem.update.Equals(currentItem.update)){
					if(GUILayout.Button("Update", GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105))) && ( messageBoxShow == false )){
						// The saved entry is replaced by currentItem before the request, so the
						// saved list carries the server's newer fields once SaveMap writes it.
						downloadList.Remove (findItem);
						downloadList.Add (currentItem);
						string myUrl = PPUBLIC_URL + "downloadMap.php";
						WWWForm form = new WWWForm();
						
						form.AddField("mid", currentItem.id);
						form.AddField("update", 1);
						form.AddField("id", userID);
						form.AddField("uid", userUID);
						
						downloading = true;
						WWW www = new WWW(myUrl, form);
						StartCoroutine(WaitForDownloadRequest(www));
					}
				}
				else{
					if(GUILayout.Button("Play", GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105))) && ( messageBoxShow == false )){
						PlayerPrefs.SetString("onlineMapPlay", findItem.filename + ".map");
						PlayerPrefs.SetString ("backLevel", Application.loadedLevelName);
						PlayerPrefs.SetInt("backItem", findItem.id);
						PlayerPrefs.SetInt ("levelOnlinePlay",1 );
						PlayerPrefs.SetString("LevelName", findItem.name);
						Application.LoadLevel("levelOnlinePlay");
					}
					else if(GUILayout.Button("Rate", GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105))) && ( messageBoxShow == false )){
						// Preselects the saved rating: myrate 3 ticks rates[2], and myrate 0
						// leaves all five clear.
						selectedRate = currentItem.myrate;
						for(int i = 0; i < rates.Length; i++) { rates[i] = false; }
						if(selectedRate != 0 ) { rates[selectedRate-1] = true;}
						loadMenu = LOAD_MENU.RATE;
					}
				}
				
				if(GUILayout.Button("Report", GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105))) && ( messageBoxShow == false ) ){
					loadMenu = LOAD_MENU.REPORT;
				}
				if(GUILayout.Button("Delete", GUI.skin.GetStyle("ButtonDelete"), GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105)))){
					doDelete =  true;
				}

				if(doDelete){
					GUI.FocusWindow(1);
					MESSAGEBOX boxRet = ShowMessage(	"Delece map '" + findItem.name + "'?" );
					if(boxRet == MESSAGEBOX.OK){
						// The entry is removed and the list saved before the file is deleted; a
						// name that fails IsPlainFileName leaves the file on disk but still drops
						// the entry.
						downloadList.Remove(findItem); SaveMapList();
						if(IsPlainFileName(findItem.filename)){
							File.Delete (Utils.Path(findItem.filename + ".map"));
						}
						doDelete = false; messageBoxShow =  false;
						GUI.FocusWindow(0); messageBoxRet = MESSAGEBOX.UNCKNOW;
					}
					if(boxRet == MESSAGEBOX.CANCEL){ doDelete = false; messageBoxShow =  false; GUI.FocusWindow(0);  messageBoxRet = MESSAGEBOX.UNCKNOW;}
				}
			}
			else{
				// downloading is not set here. WaitForDownloadRequest sets it before its first
				// yield, which StartCoroutine runs at once, so Wait... shows from the next frame.
				if(GUILayout.Button("Download", GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105)))){
					string myUrl = PPUBLIC_URL + "downloadMap.php";
					WWWForm form = new WWWForm();
					
					form.AddField("mid", currentItem.id);
					form.AddField("update", 0);
					form.AddField("id", userID);
					form.AddField("uid", userUID);
					
					WWW www = new WWW(myUrl, form);
					StartCoroutine(WaitForDownloadRequest(www));
				}
			}
		}
		else{
			if(GUILayout.Button("Wait...", GUI.skin.GetStyle("ButtonWait"), GUILayout.Width (Gu.Dim(350)), GUILayout.Height (Gu.Dim(105)))){
				
			}
		}
		
		GUILayout.EndHorizontal();
		if(loading){
			Gu.Label(Gu.Center(0), Gu.Middle(0), Gu.Dim (36), "Loading...");
		}
	}
	
	/// <summary>
	/// Five toggles act as one choice. Clicking the ticked one unticks it, the change is detected,
	/// and it is ticked again, so a choice cannot be cleared back to zero.
	/// </summary>
	void DoRateWindow( int id ){
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
			scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, GUILayout.Width (Screen.width - Gu.Dim(scroolWidth)), GUILayout.Height (Screen.height - Gu.Dim(scroolHeight+ spaceTop) - CallAds.BANNER_HEIGHT));
				
				for(int i = 0; i < rates.Length; i++){
					bool irate = rates[i];
					rates[i] = GUILayout.Toggle(rates[i], "Rate " + (i+1));
					if(rates[i] != irate){
						for(int y = 0; y < rates.Length; y++) { rates[y] = false; }
						rates[i] = true;
						selectedRate = i+1;
					}
				}
				
			GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.BeginHorizontal();
		// Ok works only with a rating chosen and no request running. It returns to the detail
		// window at once and sends the stored rateID together with the new rating.
		if(GUILayout.Button("Ok", (selectedRate == 0) ? GUI.skin.GetStyle("ButtonWait") : GUI.skin.GetStyle("button") , GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105))) && loading == false && selectedRate > 0){
			loadMenu = LOAD_MENU.SHOW_MAP;
			string myUrl = PPUBLIC_URL + "rate.php";
			WWWForm form = new WWWForm();
			
			form.AddField("uid", userUID);
			form.AddField("map", currentItem.id);
			form.AddField("rate", selectedRate);
			form.AddField("d", Utils.Device());
			form.AddField("id", userID);
			
			form.AddField("rid", currentItem.rateID);
			
			WWW www = new WWW(myUrl, form);
			StartCoroutine(WaitRateRequest(www));
		}
		if(GUILayout.Button("Cancel", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal();
		
	}
	
	/// <summary>
	/// Records a rating in rateList, matched by rateID. A match gets the new myrate and moves to
	/// the end; otherwise the item itself is added. Then myrates.bin is rewritten.
	/// </summary>
	void RateUpdate(Item value){
		Item findItem = rateList.Find(id => id.rateID == value.rateID );
		if(findItem != null) {
			rateList.Remove(findItem);
			findItem.myrate = value.myrate;
			rateList.Add(findItem);
		}
		else{
			rateList.Add (value);
			
		}
		MyRateJSONSave();
	}
	
	/// <summary>
	/// Draws the report form. Send posts the Base64-encoded title and reason with the map id and
	/// version, and Cancel returns to the detail window.
	/// </summary>
	void DoReportWindow( int id ){
		int width = 400;
		
		int height = 150;
		
		GUI.FocusWindow (id);
		
		GUILayout.BeginVertical ();
			
		// These skin sizes stay set after this window, because only the label size is restored
		// below; OnGUI resets the button size on every frame.
		GUI.skin.textField.fixedHeight = Gu.Dim (150);
		
		int labelFntSize = GUI.skin.label.fontSize;
		GUI.skin.textField.fontSize = (int)Gu.Dim (100);
		GUI.skin.button.fontSize = (int)Gu.Dim (100);
		GUI.skin.label.fontSize = (int)Gu.Dim (26);
		
		GUILayout.Label("Title:");
		// The title is capped at 30 characters, and the reason below at 500, by the TextField and
		// TextArea limits.
		raportTitle = GUILayout.TextField(raportTitle, 30);
		
		
		GUILayout.Label("Reason for the report(only english):");
		GUI.skin.textArea.fontSize = (int)Gu.Dim (26);
		raportMesage = GUILayout.TextArea(raportMesage, 500, GUILayout.Height (Gu.Dim(guiHeight)));
		
		GUI.skin.label.fontSize = labelFntSize;
		
		GUILayout.Space (Gu.Dim (10));
		GUILayout.BeginHorizontal ();
		
		// Send looks disabled while a field is empty or a request is running. The click check
		// below tests the same.
		GUIStyle buttonStyle = GUI.skin.GetStyle((raportTitle == string.Empty || raportMesage == string.Empty || loading == true )? "ButtonWait" : "button");
		
		if(GUI.Button (new Rect( Gu.Center(-width - 10), Gu.Bottom(height*1.25F) - CallAds.BANNER_HEIGHT, Gu.Dim(width), Gu.Dim (height)), (loading) ?  "Wait..." : "Send", buttonStyle) && raportTitle != string.Empty && raportMesage != string.Empty && loading == false)
		{
			
			string myUrl = PPUBLIC_URL + "report.php";
			print (myUrl);
				WWWForm form = new WWWForm();
				form.AddField("mid", currentItem.id);
				form.AddField("v", currentItem.version);
				form.AddField("id", userID);
				form.AddField("uid", userUID);
				
				string raportTitleBase64 = Utils.Base64Encode(raportTitle);
				string raportMesageBase64 = Utils.Base64Encode(raportMesage);
				print ("raportTitleBase64: " + raportTitleBase64);
				print ("raportMesageBase64: " + raportMesageBase64);
				
					form.AddField("title", Utils.Base64Encode(raportTitle));
		
					form.AddField("message", Utils.Base64Encode(raportMesage));
		
					form.AddField("device", Utils.Device());
				
				WWW www = new WWW(myUrl, form);
				StartCoroutine(WaitForReportRequest(www));
		}
		if (GUI.Button (new Rect( Gu.Center(10), Gu.Bottom(height*1.25F) - CallAds.BANNER_HEIGHT, Gu.Dim(width), Gu.Dim (height)), "Cancel")){
			loadMenu = LOAD_MENU.SHOW_MAP;
		}
		GUILayout.EndHorizontal ();
		GUILayout.EndVertical ();
	}
	
	/// <summary>
	/// Uses the same one-choice toggles as the rate window, over the sort labels. Ok reloads with
	/// the new sort; Cancel only leaves the window, and selected keeps any new choice, which later
	/// Reload calls use.
	/// </summary>
	void DoSortWindow( int id ){
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
			scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, GUILayout.Width (Screen.width - Gu.Dim(scroolWidth)), GUILayout.Height (Screen.height - Gu.Dim(scroolHeight+ spaceTop) - CallAds.BANNER_HEIGHT));
				
				for(int i = 0; i < tools.Length; i++){
					bool x = toolsToogle[i];
					toolsToogle[i] = GUILayout.Toggle(toolsToogle[i], tools[i]);
					if(toolsToogle[i] != x){
						for(int y = 0; y < tools.Length; y++) { toolsToogle[y] = false; }
						toolsToogle[i] = true;
						selected = i;
					}
				}
				
			GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Ok", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			loadMenu = LOAD_MENU.ONLINE_MAPS;
			// page is kept, so the reload fetches the same page number under the new order.
			Reload();
		}
		if(GUILayout.Button("Cancel", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
			loadMenu = LOAD_MENU.ONLINE_MAPS;
		}
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// The old page and its error are cleared first so they do not remain while the new page loads.
	/// </summary>
	void Reload(){
		list.Clear();
		loadingError = false;
		
		string myUrl = PPUBLIC_URL + "mapList.php";
		WWWForm form = new WWWForm();
		
		form.AddField("page", page);
		form.AddField("sort",  toolsPost[selected]);
		
		WWW www = new WWW(myUrl, form);
		StartCoroutine(WaitForRequest(www));
	}
	
	/// <summary>
	/// Each frame applies the skin and scaled font sizes, draws window 0 for the current loadMenu
	/// below the banner, and draws the confirmation box as window 1 while messageBoxShow is set.
	/// </summary>
	void OnGUI(){
		GUI.skin = skin;
		GUI.skin.button.fontSize = (int)Gu.Dim (60);
		for(int i = 0; i < GUI.skin.customStyles.Length; i++ ){
			GUIStyle s = GUI.skin.customStyles[i];
			s.fontSize = (int)Gu.Dim (60);
		}
		GUI.WindowFunction doMethod = null;
		
		string title = string.Empty;
		// Rebuilt every frame from the screen size, so the window always fills the area below the
		// ad banner.
		rctWindow = new Rect( Gu.Left(0), Gu.Top (CallAds.BANNER_HEIGHT), Screen.width, Screen.height - CallAds.BANNER_HEIGHT);
		switch(loadMenu){
			case LOAD_MENU.ONLINE_MAPS:
				doMethod = DoLoadWindow;
				title = "Online Maps";
			break;
			case LOAD_MENU.RATE:
			doMethod = DoRateWindow;
			title = "Rate Maps";
			break;
			case LOAD_MENU.SORT_VIEW:
			doMethod = DoSortWindow;
			title = "Sort Maps";
			break;
			case LOAD_MENU.SHOW_MAP:
			doMethod = DoShowWindow;
			title = "Show Map";
			break;
			case LOAD_MENU.REPORT:
			doMethod = DoReportWindow;
			title = "Report Map";
			break;
			default: break;
		}
		if(doMethod != null){
			rctWindow = GUI.Window( 0, rctWindow, doMethod, title, GUI.skin.GetStyle("window") );
		}
		
		if(messageBoxShow){
			Rect rctMessages = new Rect( Gu.Center(-500), Gu.Middle(-200), Gu.Dim(1000), Gu.Dim(400));
			rctMessages = GUI.Window( 1, rctMessages, DoMessageBox, "MessageBox", GUI.skin.GetStyle("window") );
		}
	}
	/// <summary>
	/// Draws the pending question with Ok and Cancel; either button hides the box and leaves its
	/// answer in messageBoxRet.
	/// </summary>
	void DoMessageBox(int id){
		GUI.BringWindowToFront(id);
		GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
			GUILayout.Label(message);
		GUILayout.EndVertical();
		GUILayout.BeginHorizontal();
			// Cleared on each drawn frame, so only a click in this frame leaves OK or CANCEL. Once
			// the box is hidden it is no longer drawn, and the answer stays until ShowMessage
			// reads it.
			messageBoxRet = MESSAGEBOX.UNCKNOW;
			if(GUILayout.Button("Ok", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
				messageBoxRet = MESSAGEBOX.OK;
				messageBoxShow = false;
				Debug.Log ("Press OK");
			}
			if(GUILayout.Button("Cancel", GUILayout.Width (Gu.Dim(buttonWidth)), GUILayout.Height (Gu.Dim(105)))){
				messageBoxRet = MESSAGEBOX.CANCEL;
				messageBoxShow = false;
				Debug.Log ("Press CANCEL");
			}
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Returns the result stored on an earlier frame, never one from this call. The caller keeps
	/// calling every frame, and after Ok or Cancel hides the box, the next call shows it again and
	/// returns that answer. The caller must then reset messageBoxRet to UNCKNOW and clear its
	/// own flag, or the old answer is returned again.
	/// </summary>
	MESSAGEBOX ShowMessage(string Text){
		message = Text;
		messageBoxShow = true;
		return messageBoxRet;
	}
	
	
	
	/// <summary>
	/// Waits for downloadMap.php, adopts the server id if none is stored, and passes the reply's
	/// map field to SaveMap under currentItem's file name. Every failure path clears downloading
	/// and sets loadingError, so the action buttons return.
	/// </summary>
	IEnumerator WaitForDownloadRequest(WWW www)
    {
		downloading = true;
        yield return www;
		try{
		
			if (www.error == null)
	        {
				JSONNode rootNode = JSON.Parse(www.text);
				
				if (rootNode != null){
										
					if(userID == 0){
						userID = rootNode["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}
					
					SaveMap(currentItem.filename, rootNode["map"]);
				}
				else{
					loadingError = true;
					downloading = false;
				}
	        }
	        else
	        {
	        	Debug.Log("WWW Error: "+ www.error);
				loadingError = true;
				downloading = false;
	        }    
		}
		catch(Exception e){
			print("Exception: " + e);
			loadingError = true;
			downloading = false;
		}
    }   
	
	/// <summary>
	/// Waits for report.php and returns to the detail window on success and on a transport error;
	/// only the transport error sets loadingError. The reply is used only for the user id.
	/// </summary>
	IEnumerator WaitForReportRequest(WWW www)
    {
		loading = true;
        yield return www;
		try{
		
			if (www.error == null)
	        {
				Debug.Log (www.text);
	        	loading = false;
				
				JSONNode rootNode = JSON.Parse(www.text);
				
				if (rootNode != null){
					if(userID == 0){
						userID = rootNode["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}
				}
				else{
					Debug.LogWarning("Report json parse error");
				}
				
	        	loading = false; loadMenu = LOAD_MENU.SHOW_MAP;
	        }
	        else
	        {
	        	Debug.Log("WWW Error: "+ www.error);
				loadingError = true;
				loading = false;
				loadMenu = LOAD_MENU.SHOW_MAP;
	        }    
		}
		catch(Exception e){
			print("Exception: " + e);
		}
    } 
	
	/// <summary>
	/// Waits for rate.php. On a parsed reply it stores the returned rid and the chosen rating on
	/// currentItem and saves both local files; an unparsable reply is only logged.
	/// </summary>
	IEnumerator WaitRateRequest(WWW www)
    {
		loading = true;
        yield return www;
		try{
		
			if (www.error == null)
	        {
				Debug.Log (www.text);
	        	loading = false;
				
				JSONNode rootNode = JSON.Parse(www.text);
				
				if (rootNode != null){
					if(userID == 0){
						userID = rootNode["id"].AsInt;
						PlayerPrefs.SetInt("userID", userID);
					}
					
					int rID = rootNode["rid"].AsInt;
					
					// Remove and then add makes sure downloadList holds currentItem exactly once,
					// carrying the new rateID and myrate before both files are saved. The entry read
					// from downloadedmaps.bin is another object than the server's row, so it goes by id.
					downloadList.RemoveAll (it => it.id == currentItem.id);
					currentItem.rateID = rID;
					Debug.Log("currentItem.rateID:" + currentItem.rateID);
					currentItem.myrate = selectedRate;
					downloadList.Add (currentItem);
					RateUpdate(currentItem);
					SaveMapList();
				}
				else{
					Debug.LogWarning("Rate json parse error");
				}
	        }
	        else
	        {
	        	Debug.Log("WWW Error: "+ www.error);
				loadingError = true;
				downloading = false;
				loading = false;
	        }    
		}
		catch(Exception e){
			print("Exception: " + e);
			loadingError = true;
			downloading = false;
			loading = false;
		}
    } 
	
    /// <summary>
    /// Fills list from mapList.php, whose reply body is Base64 text wrapping JSON. count sets
    /// mapsCount for the Next button, and each maps element becomes one Item appended to list,
    /// which Reload emptied.
    /// </summary>
    IEnumerator WaitForRequest(WWW www)
    {
		loading = true;
        yield return www;

        // check for errors
        if (www.error == null)
        {
			try{
			JSONNode rootNode = JSONNode.Parse(Utils.Base64Decode(www.text));
			
			if (rootNode != null){
				mapsCount = rootNode["count"].AsInt;
				
				if(userID == 0){
					userID = rootNode["id"].AsInt;
					PlayerPrefs.SetInt("userID", userID);
				}
				
				JSONNode array = rootNode["maps"];
				for(int i = 0; i < array.Count; i++){
					list.Add(new Item(array[i]["i"].AsInt, array[i]["m"].Value, array[i]["a"].Value, array[i]["t"].Value, array[i]["u"].Value, array[i]["r"].AsInt, array[i]["c"].AsInt, array[i]["d"].AsInt, array[i]["f"].Value, array[i]["v"].AsInt )); 
				}
			}
			else{
				loadingError = true;
				Debug.LogWarning("Failed parse json from WEB");
			}
				
			loading = false;
			}
			catch(Exception e){
				print("Exception: " + e);
				loadingError = true;
				loading = false;
			}
        }
        else
        {
        	Debug.Log("WWW Error: "+ www.error);
			loadingError = true;
			loading = false;
        }    
    }
}
