/*
 * Runs a grid level editor in which a cursor moves one cell (2 units) at a time within ±100 on X
 * and Z, and prefabs from a palette loaded in Awake are placed, rotated, moved or deleted at the
 * cursor cell. Every object tagged "LevelEditor" is part of the map. OnGUI draws the palette,
 * arrow pad, tool buttons and at most one full-screen window chosen by loadMenu, and _lock holds
 * editing input while a window is open. Maps are written as JSON under Utils.Path and listed in
 * myMaps.bin, and Publish also posts the JSON and handles the reply in WaitForRequest. Test Map
 * saves test.json, sets testActive and switches scene, and Start reloads test.json when that flag
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LevelCreator
{
	public class EditorScript : MonoBehaviour
	{
		/// <summary>
		/// Selects which window OnGUI opens. CLOSE has no case in the OnGUI switch, so the window
		/// function stays null and no window is drawn.
		/// </summary>
		enum LOAD_MENU {
			SETTINGS,
			OPEN,
			SAVE,
			PUBLISH,
			CLOSE
		}

		/// <summary>
		/// Four blocked-side flags for a fence piece, filled by FindFence from a fence name and a
		/// direction.
		/// </summary>
		private class FENCE {
			public bool left;
			public bool right;
			public bool top;
			public bool botton;
			
			/// <summary>
			/// Starts with no side set, so a name or direction FindFence does not match comes back
			/// with all four flags false.
			/// </summary>
			public FENCE() {
				left = false;
				right = false;
				top = false;
				botton = false;
			}
			
			public void Set(bool left, bool right, bool top, bool botton) {
				this.left = left;
				this.right = right;
				this.top = top;
				this.botton = botton;
			}
		}

		public GUISkin thisOrangeGUISkin;
		
		public Texture arrayLeft;
		public Texture arrayRight;
		public Texture arrayTop;
		public Texture arrayBotton;
		public Texture[] imgMove;
		public Texture[] imgSave;
		public Texture[] imgOpen;
		public Texture2D[] imgRotate;
		public Texture[] imgDelete;
		public Texture[] imgRun;
		public Texture[] imgMenu;

		ArrayList list = new ArrayList();
		/// <summary>
		/// Index into gameObjects of the chosen palette entry. At -1 the place button shows "?" and
		/// places nothing.
		/// </summary>
		public int currentSelect = -1;
		public float guiSize = 2.0f;
		/// <summary>
		/// Scaled through Gu.Dim and subtracted from the screen width and height to size the scroll
		/// view in the load window.
		/// </summary>
		public Vector2 scrool = new Vector2(38, 118);
		private Vector2 scrollPosition = Vector2.zero;

		/// <summary>
		/// The next currentId to stamp on a placed object. It goes up by one after each placement,
		/// is saved as "lastID" and is restored by Load.
		/// </summary>
		private int lastId = 2;
		
		public GameObject[] gameObjects;
		public Texture currentImg;
		public GameObject cursor;
		
		/// <summary>
		/// Object count shown in the info box. Load also uses the file's "count" as the number of
		/// "data" entries to read.
		/// </summary>
		private int count = 2;
		/// <summary>
		/// Movement methods write only this target, and FixedUpdate copies it onto the cursor
		/// transform on every physics step.
		/// </summary>
		public static Vector3 cursorTarget;
		
		/// <summary>
		/// Each has* flag picks the pressed image (index 1) over the normal one (index 0) for its
		/// tool button. hasMove also marks move mode.
		/// </summary>
		private bool hasMove;
		private bool hasSave;
		private bool hasOpen;
		private bool hasRotate;
		private bool hasDelete;
		private bool hasRun;
		private bool hasMenu;
		
		/// <summary>
		/// Empty until the first save or publish assigns a new GUID. The GUID names the map file
		/// "&lt;mapID&gt;.json" and is its key in myMaps.
		/// </summary>
		private string mapID = string.Empty;
		private string author = "Unknow";
		private string mapName = "New Map";
		
		List<Item>myMaps = new List<Item>();
		
		private Rect rctWindow1, rctWindow2;
		private int buttonWidth = 400;
		private int buttonHeight = 150;
		
		/// <summary>
		/// True while a window is open. The palette, the tool buttons and the arrow input check it
		/// before acting.
		/// </summary>
		private bool _lock = false;
		
		private LOAD_MENU loadMenu = LOAD_MENU.CLOSE;
		
		private string selectedName = string.Empty;
		
		public Rect size = new Rect(Gu.Left(0), Gu.Bottom(180), Gu.Dim(Screen.width), Gu.Dim(180));
		
		GameObject objMove;
		
		public static bool buttonPress = false;
		
		private int countMap;
		
		/// <summary>
		/// Read from and written to the map file, and shown in the publish window once the map is
		/// tested.
		/// </summary>
		private int steps;

		/// <summary>
		/// True when the map has changed since it was loaded as tested. SaveJSONMyMap then writes
		/// tested=false for this map's entry in the list.
		/// </summary>
		private bool modyfi;

		/// <summary>
		/// Cursor coordinates in world units. Moves keep them even and clamp X and Z to [-100,
		/// 100], and Y only changes when Load reads "cy".
		/// </summary>
		private int currentPosX;
		private int currentPosY;
		private int currentPosZ;
		
		private string userUID = string.Empty;
		
		public int userID;
		
		/// <summary>
		/// Count how many GUI passes or key presses a direction has been held. A move fires once a
		/// count passes 10 and resets it to 0, so holding a button repeats a move every 11 counts.
		/// </summary>
		private int repButtonUp;
		private int repButtonDown;
		private int repButtonLeft;
		private int repButtonRight;
		
		/// <summary>
		/// Moves fired during the current press. Update reads 0 here as a short tap that still
		/// needs one move.
		/// </summary>
		private int moves;
		
		/// <summary>
		/// Whether the current map has passed a test run. Publishing requires it, and every edit
		/// clears it.
		/// </summary>
		private bool tested;
		
		private Vector2 v;
		
		/// <summary>
		/// Result of the last upload: 0 is none, 1 and 2 are the name clashes shown in the publish
		/// window, and -1 comes from a network or parse failure.
		/// </summary>
		private int UploadError;
		
		/// <summary>
		/// Restores author and user identity from PlayerPrefs, finds the object named "cursor" and
		/// matches cursorTarget to it so FixedUpdate does not move it. Awake has already filled the
		/// palette, so Load can resolve ids here.
		/// </summary>
		void Start ()
		{
			currentSelect = -1;
			CallAds.HideBanner();
			CallAdsRabbit.HideBanner();
			
			
			author = PlayerPrefs.GetString("author", author);
			
			UploadError = 0;
			
			userID = PlayerPrefs.GetInt("userID", 0);
			userUID = PlayerPrefs.GetString("useruid");
			
			loadMenu = LOAD_MENU.CLOSE;
			
			cursor = GameObject.Find("cursor");
			cursorTarget = cursor.transform.position;
			
			countMap = PlayerPrefs.GetInt("countMap", 0);
			
			currentPosX = 0;
			currentPosY = 0;
			currentPosZ = 0;
			
			int testActive = PlayerPrefs.GetInt("testActive", 0);
			
			// A value of 1 means the scene was entered back from a test run. The flag is cleared
			// first so a later reload starts blank, and then the tested map is restored from
			// test.json.
			if(testActive == 1) {
				PlayerPrefs.SetInt("testActive", 0);
				Load("test.json");
			}
			
			
			LoadJSONMyMap();
		}
		
		////////////////////////////////////////////////
		/////

		private void LoadJSONMyMap() {
			// Creates an empty index file if none exists, so the load below always has a file to
			// read, and a fresh file lists no maps.
			if(System.IO.File.Exists(Utils.Path("myMaps.bin"))==false) {
				SimpleJSON.JSONClass jNode = new SimpleJSON.JSONClass();
				jNode.SaveToFile(Utils.Path("myMaps.bin"));
			}
			
			SimpleJSON.JSONNode node = SimpleJSON.JSONNode.LoadFromFile(Utils.Path("myMaps.bin"));
			if (node != null)
			{
				// Each "data" entry becomes one Item carrying name, author and filename (the
				// mapID), which the load window lists.
				for(int i=0;i<node["data"].Count;i++) {
					SimpleJSON.JSONNode data = node["data"][i];
					Item item = new Item();
					item.name = data["name"];
					item.author = data["author"];
					item.filename = data["filename"];
					myMaps.Add(item);
				}
			}
			else
			{
				Debug.LogWarning("Failed parse json from file 'myMaps.bin'");
			}
		}
		
		/// <summary>
		/// Keeps one entry per filename by removing any older entry with the same mapID and
		/// appending the new one, so a re-saved map moves to the end of the list. The whole file is
		/// then rewritten.
		/// </summary>
		private void UpdateJSONMyMaps(Item item) {
			Item _item = myMaps.Find(it => it.filename == item.filename);
			
			if(_item != null) {
				_item.name = item.name;
				myMaps.Remove(_item);
			}
			
			myMaps.Add(item);
			
			SaveJSONMyMap();
		}
		
		/// <summary>
		/// Rebuilds myMaps.bin from the in-memory list each time, so an entry dropped from myMaps
		/// also leaves the file.
		/// </summary>
		private void SaveJSONMyMap() {
			SimpleJSON.JSONClass jNode = new SimpleJSON.JSONClass();
			
			foreach(Item item in myMaps) {
				SimpleJSON.JSONClass _jNode = new SimpleJSON.JSONClass();
				_jNode["name"] = item.name;
				_jNode["author"] = item.author;
				_jNode["filename"] = item.filename;
				_jNode["steps"].AsInt = item.steps;
				
				if(modyfi && mapID == item.filename) {
					_jNode["tested"].AsBool = false;
				} else {
					_jNode["tested"].AsBool = item.tested;
				}

				// Index -1 appends to the SimpleJSON array, so entries keep the list's order.
				jNode["data"][-1] = _jNode;
			}

			jNode.SaveToFile(Utils.Path("myMaps.bin"));
		}

		/////
		////////////////////////////////////////////////////////////
		
		private void Save(string fname, bool publish = false) {
			
			// Writes a header (count as a string, name, lastID, author, steps, tested, mapID,
			// cursor position), then one "data" entry per tagged object with its palette id,
			// currentId, position and direction.
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			SimpleJSON.JSONClass jNode = new SimpleJSON.JSONClass();
			
			jNode["count"] = gsObjParent.Length.ToString();
			jNode["mapName"] = mapName;
			jNode["lastID"].AsInt = lastId;
			jNode["author"] = author;
			
			PlayerPrefs.SetString("author", author);
			
			jNode["steps"].AsInt = steps;
			jNode["tested"].AsBool = tested;
			
			// Any save, including the one to test.json, gives an unsaved map its GUID here, so
			// later saves reuse the same identity.
			if(mapID == string.Empty) {
				mapID = System.Guid.NewGuid().ToString();
			}
			
			jNode["mapID"] = mapID;
			
			jNode["cx"].AsInt = currentPosX;
			jNode["cy"].AsInt = currentPosY;
			jNode["cz"].AsInt = currentPosZ;
			
			foreach (GameObject go in gsObjParent)
			{
				GameObjectItem gsItem = go.GetComponent<GameObjectItem>();
				SimpleJSON.JSONClass _jNode = new SimpleJSON.JSONClass();
				_jNode["id"].AsInt = gsItem.id;
				_jNode["cid"].AsInt = gsItem.currentId;
				// The position is cast to int, which drops any fraction: 3.7 is stored as 3.
				// Placed objects sit on the even grid, so their positions are whole numbers.
				_jNode["x"].AsInt = (int)go.transform.position.x;
				_jNode["y"].AsInt = (int)go.transform.position.y;
				_jNode["z"].AsInt = (int)go.transform.position.z;
				_jNode["d"].AsInt = gsItem.direction;
				jNode["data"][-1] = _jNode;
			}
			
			jNode.Add("version", "1.0");
			
			jNode.SaveToFile(Utils.Path(fname));
			
			
			// Publishing sends the same JSON that was just written, base64-encoded, with user id,
			// uid and device. WaitForRequest handles the response asynchronously.
			if(publish) {
				string urlPublishMap = OnlineMaps.PPUBLIC_URL + "upload.php";
				
				WWWForm form = new WWWForm();
				form.AddField("data", Utils.Base64Encode(jNode.ToString()));
				form.AddField("id", userID);
				form.AddField("uid", userUID);
				form.AddField("device", Utils.Device());

				WWW www = new WWW(urlPublishMap, form);
				StartCoroutine(WaitForRequest(www));
			}
		}
		
		/// <summary>
		/// Searches the palette in order for the prefab whose GameObjectItem.id matches. It throws
		/// if none matches, which aborts Load for a file that names an id the palette lacks.
		/// </summary>
		private GameObject GetFromId(int id) {
			foreach (GameObject go in gameObjects)
			{
				GameObjectItem gsItem = go.GetComponent<GameObjectItem>();
				if(gsItem.id == id) {
					return go;
				}
			}
			
			throw new Exception("GetFromId: GameObject Not found - id:" + id);
		}
		
		/// <summary>
		/// Replaces the scene map with the file's contents: existing editor objects are destroyed,
		/// the header fields are restored, and each "data" entry is instantiated from a prefab
		/// chosen by its id.
		/// </summary>
		private void Load(string fname) {
			
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			foreach (GameObject go in gsObjParent) {
				Destroy(go);
			}
			
			SimpleJSON.JSONNode data = SimpleJSON.JSONNode.LoadFromFile(Utils.Path(fname));
			count = data["count"].AsInt;
			mapName = data["mapName"];
			int _lastId = data["lastID"].AsInt;
			
			author = data["author"];
			mapID = data["mapID"];
			
			tested = data["tested"].AsBool;
			
			// A map loaded as untested counts as modified, so the next list save writes
			// tested=false for it.
			if(tested) {
				modyfi = false;
			} else {
				modyfi = true;
			}
			
			steps = data["steps"].AsInt;
			
			currentPosX = data["cx"].AsInt;
			currentPosY = data["cy"].AsInt;
			currentPosZ = data["cz"].AsInt;
			
			// The cursor and cursorTarget are set together so the next FixedUpdate does not pull
			// the cursor back to its old place.
			cursor.transform.position = new Vector3(currentPosX, currentPosY, currentPosZ);
			cursorTarget = cursor.transform.position;
			
			for(int i=0;i<count;i++) {
				
				SimpleJSON.JSONNode node = data["data"][i];
				int id = node["id"].AsInt;
				
				GameObject go = null;
				
				// Ids below 100 come from the start and finish resources rather than the palette.
				// Ids from 100 up are looked up with GetFromId.
				if(id < 100){
					//start or finish
					if(id == 10) //LEVEL_ENTITY_START_ID 
						go = (GameObject)Resources.Load("LevelCreator/GameObjects/start");
					if(id == 11) //LEVEL_ENTITY_FINISH_ID
						go = (GameObject)Resources.Load("LevelCreator/GameObjects/finish");
					
				} else {
					go = GetFromId(node["id"].AsInt);
				}
				
				Vector3 pos = new Vector3(node["x"].AsInt,node["y"].AsInt,node["z"].AsInt);
				
				GameObject objGo = Instantiate(go,pos,go.transform.rotation) as GameObject;
				GameObjectItem item = objGo.GetComponent<GameObjectItem>();
								
				item.direction = node["d"].AsInt;
				
				Vector3 rot = objGo.transform.localEulerAngles;
				// Each direction step is 90 degrees about Y, for example direction 3 gives 270,
				// which matches Rotate.
				rot.y = item.direction * 90;
				objGo.transform.localEulerAngles = rot;
				
				item.currentId = node["cid"].AsInt;
				objGo.name = item.Name;
				
				// This is assigned inside the loop, so lastId is only restored when the file holds
				// at least one object.
				lastId = _lastId;

			}
		}
		

		/// <summary>
		/// Immediate-mode GUI that runs several times per frame. It draws the info box, the palette
		/// strip, the arrow pad with the place button, the tool column, and the window selected by
		/// loadMenu, in that order.
		/// </summary>
		void OnGUI() {
			GUI.skin = thisOrangeGUISkin;
			
			float yArrow = 25;
			
			// These lines resize the shared skin on every call through Gu.Dim, so the button and
			// scrollbar sizes follow the screen scale.
			GUI.skin.button.fontSize = (int)Gu.Dim(60);
			
			float itemWidth = 140;
			float itemHeight = 140;
			
			// Uses the array length, not the number of loaded prefabs. With 32 slots the strip is
			// Gu.Dim(10 + 32 × 140) = Gu.Dim(4490) wide.
			float width = Gu.Dim(10+gameObjects.Length*itemWidth);
			
			yArrow = 30+(itemHeight+5);
			
			GUI.skin.horizontalScrollbar.fixedHeight = (int)Gu.Dim(40);
			GUI.skin.horizontalScrollbarThumb.fixedHeight = (int)Gu.Dim(40);
			
			GUI.skin.button.margin = new RectOffset((int)Gu.Dim(6), (int)Gu.Dim(6), (int)Gu.Dim(6), (int)Gu.Dim(6));
			GUI.skin.button.padding = new RectOffset((int)Gu.Dim(8), (int)Gu.Dim(8), (int)Gu.Dim(8), (int)Gu.Dim(8));
			
			GUIStyle styleInfo = GUI.skin.GetStyle("InfoBox");
			styleInfo.fontSize = (int)Gu.Dim(40);
			// Shows the cursor in grid cells through integer halving. For example currentPosZ = -6
			// and currentPosX = 4 display as x: 3 y: 2.
			GUI.Box(new Rect(0, 0, Gu.Dim(600), Gu.Dim(200)), "Objekts Count: "+count +  "\nx: " + (-currentPosZ/2)+" y: "+(currentPosX/2) + "\nObjekt: " + selectedName, styleInfo);
			
			Rect rectScr = new Rect(Gu.Left(0), Gu.Bottom(40+itemHeight), Screen.width, Gu.Dim(itemHeight+40));
			Rect r = new Rect(Gu.Dim(0), Gu.Dim(0), width+Gu.Dim(itemHeight+20), Gu.Dim(itemHeight-3));
			v = GUI.BeginScrollView(rectScr, v, r, true, false);
			GUILayout.BeginHorizontal();
			for(int i=0;i<gameObjects.Length;i++) {
				GameObjectItem go = gameObjects[i].GetComponent<GameObjectItem>();
				// A click selects that prefab for placing and remembers its icon for the place
				// button, unless a window holds the lock.
				if(GUILayout.Button(go.icon, GUILayout.Width(Gu.Dim(itemWidth)), GUILayout.Height(Gu.Dim(itemHeight))) && !_lock){
		            currentSelect = i;
					currentImg = go.icon;
					break;
				}
			}
			GUILayout.EndHorizontal();
			GUI.EndScrollView();
			
			yArrow += 148.0f;
			// RepeatButton reports true on every pass while held, and a key press adds one count.
			// A move only fires once the count passes 10, and short taps are completed on mouse
			// release in Update.
			if (GUI.RepeatButton(new Rect(Gu.Left(5+(69*guiSize)), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), arrayBotton) ||
				(Input.GetKeyDown(KeyCode.DownArrow) && !_lock)) {
				repButtonDown++;
				if(repButtonDown > 10) {
					MoveDown();
				}
			}
			
			yArrow += 276;
			if (GUI.RepeatButton(new Rect(Gu.Left(143), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), arrayTop) ||
				(Input.GetKeyDown(KeyCode.UpArrow) && !_lock)) {
				repButtonUp++;
				if(repButtonUp > 10) {
					MoveUp();
				}
			}
			
			yArrow -= 138;
			// This arrow checks _lock inside the branch, so neither the on-screen button nor the
			// key counts while a window is open.
			if (GUI.RepeatButton(new Rect(Gu.Left(5), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), arrayLeft) ||
				Input.GetKeyDown(KeyCode.LeftArrow)) {
				if(_lock==false) {
					repButtonLeft++;
					if(repButtonLeft > 10) {
						MoveLeft();
					}
				}
			}
			
			// Placing first deletes any object with id 100 or more in the cursor cell, so a cell
			// keeps one such object. The new instance gets the next lastId, direction 0, and the
			// map is marked untested.
			if(currentSelect != -1) {
	   			if (GUI.Button(new Rect(Gu.Left(143), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), currentImg) && !_lock) {
					Delete();
					GameObject prefab = gameObjects[currentSelect];
					UnityEngine.Object obj = Instantiate(prefab, cursor.transform.position, Quaternion.identity);
					GameObjectItem item = ((GameObject)obj).GetComponent<GameObjectItem>();
					obj.name = item.Name;
					item.currentId = lastId;
					lastId++;
					
					tested = false;
					modyfi = true;
					
					item.direction = 0;
					
					// The count is taken from the tagged objects in the scene after placement
					// rather than kept as a running sum.
					count = GameObject.FindGameObjectsWithTag("LevelEditor").Length;
					
					buttonPress = true;
					
				}
			} else {
				if (GUI.Button(new Rect(Gu.Left(143), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), "?", GUI.skin.GetStyle("ButtonWait")) && !_lock) {
				}
			}
			
			if (GUI.RepeatButton(new Rect(Gu.Left(5+(69*guiSize*2)), Gu.Bottom(yArrow), Gu.Dim(69*guiSize), Gu.Dim(69*guiSize)), arrayRight) ||
				(Input.GetKeyDown(KeyCode.RightArrow) && !_lock)) {
				repButtonRight++;
				if(repButtonRight > 10) {
					MoveRight();
				}

			}
			
			// Lights up the tool images on mouse down by testing the pointer against the button
			// rectangles. The Y test flips the axis because Input.mousePosition starts at the
			// bottom while GUI starts at the top. FixedUpdate clears the flags on release.
			if(Input.GetMouseButtonDown(0) && !_lock) {
				if(Input.mousePosition.x > Gu.Right(5+itemWidth*2) && Input.mousePosition.x < Gu.Right(5+itemWidth*2)+Gu.Dim(itemWidth) &&
					Input.mousePosition.y > Screen.height-Gu.Top(5+itemHeight*2) && Input.mousePosition.y <= Screen.height-Gu.Top(5+itemHeight*2)+Gu.Dim(itemHeight)) {
					hasRotate = true;
				}
				
				if(Input.mousePosition.x > Gu.Right(5+itemWidth) && Input.mousePosition.x < Gu.Right(5+itemWidth)+Gu.Dim(itemWidth) &&
					Input.mousePosition.y > Screen.height-Gu.Top(5+itemHeight) && Input.mousePosition.y <= Screen.height-Gu.Top(5+itemHeight)+Gu.Dim(itemHeight)) {
					hasMenu = true;
				}
				
				if(Input.mousePosition.x > Gu.Right(5+itemWidth*2) && Input.mousePosition.x < Gu.Right(5+itemWidth*2)+Gu.Dim(itemWidth) &&
					Input.mousePosition.y > Screen.height-Gu.Top(5+itemHeight) && Input.mousePosition.y <= Screen.height-Gu.Top(5+itemHeight)+Gu.Dim(itemHeight)) {
					hasSave = true;
				}
				
				if(Input.mousePosition.x > Gu.Right(5+itemWidth) && Input.mousePosition.x < Gu.Right(5+itemWidth)+Gu.Dim(itemWidth) &&
					Input.mousePosition.y > Screen.height-Gu.Top(5+itemHeight*2) && Input.mousePosition.y <= Screen.height-Gu.Top(5+itemHeight*2)+Gu.Dim(itemHeight)) {
					hasDelete = true;
				}
				
				if(Input.mousePosition.x > Gu.Right(5+itemWidth) && Input.mousePosition.x < Gu.Right(5+itemWidth)+Gu.Dim(itemWidth) &&
					Input.mousePosition.y > Screen.height-Gu.Top(5+itemHeight*3) && Input.mousePosition.y <= Screen.height-Gu.Top(5+itemHeight*3)+Gu.Dim(itemHeight)) {
					hasRotate = true;
				}
			}
			
			// The tool column is stacked at the right edge: Menu at the top, then Delete, Rotate
			// and Move one button height apart. Menu opens the settings window and takes the lock.
			if (GUI.Button(new Rect(Gu.Right(5+itemWidth),Gu.Top(5), Gu.Dim(itemWidth), Gu.Dim(itemHeight)), imgMenu[hasMenu?1:0]) && !_lock) {
				hasMenu = false;
				loadMenu = LOAD_MENU.SETTINGS;
				_lock = true;
			}
			
			
			if (GUI.Button(new Rect(Gu.Right(5+itemWidth*1),Gu.Top(5+itemHeight), Gu.Dim(itemWidth), Gu.Dim(itemHeight)), imgDelete[hasDelete?1:0]) && !_lock) {
				hasDelete = false;
				Delete();
			}
 			if (GUI.Button(new Rect(Gu.Right(5+itemWidth*1),Gu.Top(5+itemHeight*2), Gu.Dim(itemWidth), Gu.Dim(itemHeight)), imgRotate[hasRotate?1:0]) && !_lock) {
				hasRotate = false;
				Rotate();
			}
			// Move toggles move mode. hasMove also picks this button's pressed image.
			if (GUI.Button(new Rect(Gu.Right(5+itemWidth*1),Gu.Top(5+itemHeight*3), Gu.Dim(itemWidth), Gu.Dim(itemHeight)), imgMove[hasMove?1:0]) && !_lock) {
				Move();
			}
			
			GUI.skin = thisOrangeGUISkin;
			GUI.WindowFunction func = null;
			string title = string.Empty;
			// Maps the window state to a draw function and title. The window fills the whole
			// screen under id 0.
			switch(loadMenu) {
			case LOAD_MENU.SAVE:
				func = DoSaveWindow;
				title = "Save Map";
				break;
			case LOAD_MENU.OPEN:
				func = DoLoadWindow;
				title = "Load Map";
				break;
			case LOAD_MENU.SETTINGS:
				func = DoSettingsWindow;
				title = "Settings";
				break;
			case LOAD_MENU.PUBLISH:
				func = DoPublishWindow;
				title = "Publish Map";
				break;
			}
			
			if(func != null) {
				rctWindow1 = new Rect(0, 0, Screen.width, Screen.height);
				rctWindow1 = GUI.Window(0, rctWindow1, func, title, GUI.skin.GetStyle("window"));
			}
		}
		
		/// <summary>
		/// Returns the sides a fence piece blocks for its name and direction 0–3. "Fence" only
		/// depends on parity: 1 or 3 gives left and right, and other values give top and bottom.
		/// For example "Fence 3" at direction 2 blocks left and top.
		/// </summary>
		FENCE FindFence(string name, int dir) {
			FENCE f = new FENCE();
			if(name == "Fence") {
				if(dir == 1 || dir == 3) {
					f.Set(true, true, false, false);
				} else {
					f.Set(false, false, true, true);
				}
			} else if(name == "Fence 2") {
				switch(dir) {
				case 0:
					f.Set(false, true, false, false);
					break;
				case 1:
					f.Set(false, false, false, true);
					break;
				case 2:
					f.Set(true, false, false, false);
					break;
				case 3:
					f.Set(false, false, true, false);
					break;
				}
			} else if(name == "Fence 3") {
				switch(dir) {
				case 0:
					f.Set(false, true, false, true);
					break;
				case 1:
					f.Set(true, false, false, true);
					break;
				case 2:
					f.Set(true, false, true, false);
					break;
				case 3:
					f.Set(false, true, true, false);
					break;
				}
			} else if(name == "Fence 4") {
				switch(dir) {
				case 0:
					f.Set(true, true, false, true);
					break;
				case 1:
					f.Set(true, false, true, true);
					break;
				case 2:
					f.Set(true, true, true, false);
					break;
				case 3:
					f.Set(false, true, true, true);
					break;
				}
			} else if(name == "Fence 5") {
				f.Set(true, true, true, true);
			}

			return f;
		}
		
		/// <summary>
		/// Shifts the position by x along −Z and by y along +X, the same axes the info box shows.
		/// It returns the first tagged object there whose id is 104 to 108, or null.
		/// </summary>
		GameObject Find(Vector3 position, int x, int y) {
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			
			position.z -= x;
			position.x += y;
			
			foreach (GameObject go in gsObjParent) {
				GameObjectItem item = go.GetComponent<GameObjectItem>();
				// Compares with Unity's Vector3 equality, which allows a tiny tolerance, so grid
				// positions match even with float rounding.
				if(go.transform.position == position) {
					switch(item.id) {
						case 104:
						case 105:
						case 106:
						case 107:
						case 108:
							return go;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Each move shifts the cursor target by 2 units (one cell) on one axis and clamps it to
		/// ±100. Up and down change X, and left and right change Z. The count reset restarts the
		/// hold delay, and moves++ stops Update from adding a tap move on release.
		/// </summary>
		void MoveDown() {
			moves++;
				
			currentPosX -= 2;
			buttonPress = true;
			
			repButtonDown = 0;
			
			if(currentPosX < -100) {
				currentPosX = -100;
			}
			cursorTarget.x = currentPosX;
		}
		
		void MoveLeft() {
			moves++;
			
			buttonPress = true;
			
			currentPosZ += 2;
			
			repButtonLeft = 0;
			
			if(currentPosZ > 100) {
				currentPosZ = 100;
			}
			cursorTarget.z = currentPosZ;

		}
		
		void MoveRight() {
			moves++;
			
			currentPosZ -= 2;
			buttonPress = true;
			
			repButtonRight = 0;
			
			if(currentPosZ < -100) {
				currentPosZ = -100;
			}
			cursorTarget.z = currentPosZ;

		}
		
		void MoveUp() {
			moves++;
			
			currentPosX += 2;
			buttonPress = true;
			
			repButtonUp = 0;
			
			if(currentPosX > 100) {
				currentPosX = 100;
			}
			cursorTarget.x = currentPosX;
		}
		
		/// <summary>
		/// Fills the next free slot, so a prefab's palette index, and with it currentSelect, is its
		/// position in the Awake call order.
		/// </summary>
		private void LoadObject(string name) {
			gameObjects[loadedObjects] = (GameObject)Resources.Load("LevelCreator/GameObjects/"+name);
			loadedObjects++;
		}
		
		int loadedObjects;
		
		/// <summary>
		/// Runs before Start, so the palette exists before Start may call Load. Its 32 calls fill
		/// every slot of the 32-element array.
		/// </summary>
		void Awake() {
			gameObjects = new GameObject[32];
			
			LoadObject("trawa");
			LoadObject("Ground");
			LoadObject("grass");
			LoadObject("grasBlock2x");
			
			//BUTTONS
			LoadObject("ButtonPlatformOff");
			LoadObject("ButtonPlatformOn");
			LoadObject("platform");
			
			LoadObject("ButtonStoneOff");
			LoadObject("ButtonStoneOn");
			
			LoadObject("rotateStone");
			LoadObject("rotateStone2");
			
			//GAME OBJECTS
			LoadObject("carrot");
			
			//FENCES
			LoadObject("fence");
			LoadObject("fence2");
			LoadObject("fence3");
			LoadObject("fence4");
			LoadObject("fence5");
			
			//KEYS
			LoadObject("KeyBlue");
			LoadObject("KeyOrange");
			LoadObject("KeyRed");
			LoadObject("KeySilver");
			LoadObject("KeyYellow");
			
			LoadObject("KeyBlue");
			
			//LOCKS
			LoadObject("LockBlue");
			LoadObject("LockOrange");
			LoadObject("LockRed");
			LoadObject("LockSilver");
			LoadObject("LockYellow");
			
			//TRAPS
			LoadObject("trapOff");
			LoadObject("trapOn");
			
			//LANDSCAPE
			LoadObject("Tree");
			LoadObject("Tree2");
		}
		
		/// <summary>
		/// One list row per saved map. Clicking it loads "&lt;filename&gt;.json", closes the window
		/// and releases the lock.
		/// </summary>
		void gcListItem(Item item) {
    		GUILayout.BeginHorizontal();
   			if (GUILayout.Button(item.name, GUI.skin.GetStyle("ListBoxItem"))) {
				Load(item.filename+".json");
				loadMenu = LOAD_MENU.CLOSE;
				_lock = false;
				
				if(Debug.isDebugBuild) {
				}
			}
			GUILayout.EndHorizontal();
		}

		void DoLoadWindow(int id)
		{
			GUI.FocusWindow(id);
			
			GUILayout.BeginVertical(GUI.skin.GetStyle("Box"));
			
			// Sized from the screen minus the scaled scrool margins so the Cancel button below
			// stays visible.
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(Screen.width-Gu.Dim(scrool.x)), GUILayout.Height(Screen.height-Gu.Dim(scrool.y)));
			
			foreach(Item item in myMaps) {
				gcListItem(item);
			}

			if(myMaps.Count == 0) {
				Gu.Label(Gu.Center(0), Gu.Top(100), Gu.Dim(36), "There are no maps.");
			}

			GUILayout.EndScrollView();
			
			GUILayout.Space(8);
	
			if (GUI.Button(new Rect(Gu.Center(-buttonWidth/2), Gu.Bottom(buttonHeight*1.25f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Cancel")) {
				_lock = false;
				loadMenu = LOAD_MENU.SETTINGS;
			}
			
			
			GUILayout.EndVertical();
		}
		
		/// <summary>
		/// Clears testActive so the reloaded scene's Start does not restore test.json. Reloading
		/// the scene resets every field to its initial value.
		/// </summary>
		private void NewMap() {
			PlayerPrefs.SetInt("testActive", 0);
			Application.LoadLevel(Application.loadedLevel);
		}

		void DoSettingsWindow(int id)
		{
			float h = 280;
			
			GUI.FocusWindow(id);
			
			GUILayout.BeginHorizontal(GUI.skin.GetStyle("Box"));
			
			// Each button either switches the window state with the lock kept, or acts at once:
			// New reloads the scene and Test Map saves and leaves the scene.
			if (GUILayout.Button("New", GUILayout.Height(Gu.Dim(h)))) {

				NewMap();
			}
			if (GUILayout.Button("Open", GUILayout.Height(Gu.Dim(h)))) {
				loadMenu = LOAD_MENU.OPEN;
				_lock = true;
			}
			if (GUILayout.Button("Save", GUILayout.Height(Gu.Dim(h)))) {
				loadMenu = LOAD_MENU.SAVE;
				_lock = true;
			}
			if (GUILayout.Button("Publish", GUILayout.Height(Gu.Dim(h)))) {
				loadMenu = LOAD_MENU.PUBLISH;
				_lock = true;
			}
			if (GUILayout.Button("Test Map", GUILayout.Height(Gu.Dim(h)))) {
				hasRun = true;
				Test();
			}
			
			GUILayout.Space(Gu.Dim(16));
			GUILayout.EndHorizontal();
			
			// Exit switches to the "UsersMaps" scene without saving.
			if (GUI.Button(new Rect(Gu.Center(-buttonWidth-10), Gu.Bottom(buttonHeight*1.50f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Exit", GUI.skin.GetStyle("ButtonDelete"))) {
				Application.LoadLevel("UsersMaps");
			}
			
			if (GUI.Button(new Rect(Gu.Center(10), Gu.Bottom(buttonHeight*1.50f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Cancel")) {
				loadMenu = LOAD_MENU.CLOSE;
				_lock = false;
			}
		}

		void DoPublishWindow(int id)
		{
			GUI.FocusWindow(id);
			
			GUILayout.BeginVertical();
			
			// These lines change the shared skin, and the label font size is saved and restored
			// around the two fields so other windows keep their size.
			GUI.skin.textField.fixedHeight = Gu.Dim(150);
			GUI.skin.textField.fontSize = (int)Gu.Dim(100);
			GUI.skin.button.fontSize = (int)Gu.Dim(100);
			
			int fs = GUI.skin.label.fontSize;
			GUI.skin.label.fontSize = (int)Gu.Dim(40);
			GUILayout.Label("Map Name:");
			// Both fields are capped at 15 characters by the TextField limit.
			mapName = GUILayout.TextField(mapName, 15);
			GUILayout.Label("Author:");
			author = GUILayout.TextField(author, 15);
			
			GUI.skin.label.fontSize = fs;
			
			GUILayout.Space(Gu.Dim(10));
			GUILayout.BeginHorizontal();

			// Messages follow a fixed priority: an upload error first, then the untested warning,
			// and only then the step count.
			if(UploadError != 0) {
				GUIStyle style = GUI.skin.GetStyle("RedText");
				style.fontSize = (int)Gu.Dim(40);
				if(UploadError == 1) {
					GUILayout.Label("Map name already exists!", style);
				} else if(UploadError == 2) {
					GUILayout.Label("User name already exists!", style);
				} else {
					GUILayout.Label("Unknown Error!", style);
				}
			} else if(!tested) {
				GUIStyle style = GUI.skin.GetStyle("RedText");
				style.fontSize = (int)Gu.Dim(40);
				GUILayout.Label("*You must first test the map.", style);
			} else {
				GUILayout.Label("Steps: " + steps);
			}
			
			// The button is drawn greyed when the map is untested, and the && tested check makes a
			// click do nothing then. On success the map is listed, saved locally and posted, and
			// the window stays open until WaitForRequest sees error 0.
			if (GUI.Button(new Rect(Gu.Center(-buttonWidth-10), Gu.Bottom(buttonHeight*1.25f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Publish", GUI.skin.GetStyle(tested?"button":"ButtonWait")) && tested) {
				
				if(mapID == string.Empty) {
					mapID = System.Guid.NewGuid().ToString();
				}
				
				Item item = new Item();
				item.name = mapName;
				item.filename = mapID;
				item.author = author;
				UpdateJSONMyMaps(item);

				Save(mapID+".json", true);
			}
			
			if (GUI.Button(new Rect(Gu.Center(10), Gu.Bottom(buttonHeight*1.25f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Cancel")) {
				_lock = false;
				loadMenu = LOAD_MENU.SETTINGS;
			}
			
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
		}

		void DoSaveWindow(int id)
		{
			GUI.FocusWindow(id);
			
			GUILayout.BeginVertical();
	
			GUI.skin.textField.fixedHeight = Gu.Dim(150);
			GUI.skin.textField.fontSize = (int)Gu.Dim(100);
			GUI.skin.button.fontSize = (int)Gu.Dim(100);
			
			int fs = GUI.skin.label.fontSize;
			GUI.skin.label.fontSize = (int)Gu.Dim(26);
			GUILayout.Label("Map Name:");
			mapName = GUILayout.TextField(mapName, 15);
			GUILayout.Label("Author:");
			author = GUILayout.TextField(author,15);
			
			GUI.skin.label.fontSize = fs;

			GUILayout.Space(Gu.Dim(10));
			GUILayout.BeginHorizontal();
			
			// Registers the map in the list before writing its file, then closes the window.
			// Unlike Publish, it needs no prior test.
			if (GUI.Button(new Rect(Gu.Center(-buttonWidth-10), Gu.Bottom(buttonHeight*1.25f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Save"))
			{
				if(mapID == string.Empty) {
					mapID = System.Guid.NewGuid().ToString();
				}
				
				Item item = new Item();
				item.name = mapName;
				item.filename = mapID;
				item.author = author;
				UpdateJSONMyMaps(item);
				
				Save(mapID+".json");
				loadMenu = LOAD_MENU.CLOSE;
				_lock = false;
			}
			
			if (GUI.Button(new Rect(Gu.Center(10), Gu.Bottom(buttonHeight*1.25f), Gu.Dim(buttonWidth), Gu.Dim(buttonHeight)), "Cancel"))
			{
				_lock = false;
				loadMenu = LOAD_MENU.SETTINGS;
			}
			
			GUILayout.EndHorizontal();

			GUILayout.EndVertical();
		}
	
		/// <summary>
		/// Runs every FixedUpdate. It clears the selection on all tagged objects and then marks
		/// those exactly at the cursor, and selectedName reads "NULL" when the cell is empty.
		/// </summary>
		private void Selected() {
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			selectedName = "NULL";
			foreach (GameObject go in gsObjParent) {
				GameObjectItem item = go.GetComponent<GameObjectItem>();
				item.SetSelected(false);
				
				if(go.transform.position == cursor.transform.position) {
					selectedName = item.Name;
					item.SetSelected(true);
				}
			}
		}
	
		/// <summary>
		/// The first press picks, in order, a tagged object at the cursor, then the object named
		/// "start", then "finish", tints it orange, and FixedUpdate carries it with the cursor. If
		/// nothing is found it falls through and leaves move mode off. The second press tints the
		/// carried object blue and releases it.
		/// </summary>
		void Move() {
			hasMove = !hasMove;
			GameObjectItem item;
			if(hasMove) {
				GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
				foreach (GameObject go in gsObjParent) {
					if(go.transform.position == cursor.transform.position) {
						objMove = go;
						item = objMove.GetComponent<GameObjectItem>();
						item.ChangeColorOrange();
						tested = false;
						modyfi = true;
						return;
					}
				}
				GameObject goStart = GameObject.Find("start");
				if(goStart.transform.position == cursor.transform.position) {
					objMove = goStart;
					item = objMove.GetComponent<GameObjectItem>();
					item.ChangeColorOrange();
					tested = false;
					modyfi = true;
					return;
				}
				GameObject goFinish = GameObject.Find("finish");
				if(goFinish != null && goFinish.transform.position == cursor.transform.position) {
					objMove = goFinish;
					item = objMove.GetComponent<GameObjectItem>();
					item.ChangeColorOrange();
					tested = false;
					modyfi = true;
					return;
				}				
			}
			else {
	
				item = objMove.GetComponent<GameObjectItem>();

				item.ChangeColorBlue();
			}
			
			hasMove = false;
			objMove = null;
			return;
		}
		
		/// <summary>
		/// Saves the current map to test.json and sets testActive to 1 before switching scene,
		/// which is how Start restores this map on return.
		/// </summary>
		void Test() {
			PlayerPrefs.SetInt("testActive",1);
			PlayerPrefs.SetString("LevelName", mapName);
			Save("test.json");
			Application.LoadLevel("levelEditorTest");
		}

		/// <summary>
		/// Only objects with id 100 or more are removed, so start (10) and finish (11) can be moved
		/// but not deleted.
		/// </summary>
		void Delete() {
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			foreach (GameObject go in gsObjParent) {
				GameObjectItem item = go.GetComponent<GameObjectItem>();
				if(item.id >= 100 && go.transform.position == cursor.transform.position) {
					Destroy(go);
					tested = false;
					modyfi = true;
				}
			}
			count = GameObject.FindGameObjectsWithTag("LevelEditor").Length;
		}
		
		/// <summary>
		/// Turns every object with id 100 or more in the cursor cell by 90 degrees and cycles
		/// direction 0→1→2→3→0, so the angle stays direction × 90 as Load rebuilds it.
		/// </summary>
		void Rotate() {
			GameObject[] gsObjParent = GameObject.FindGameObjectsWithTag("LevelEditor");
			foreach (GameObject go in gsObjParent) {
				GameObjectItem item = go.GetComponent<GameObjectItem>();
				if(item.id >= 100 && go.transform.position == cursor.transform.position) {
					tested = false;
					modyfi = true;
					Vector3 rot = go.transform.localEulerAngles;
					rot.y += 90;
					go.transform.localEulerAngles = rot;
					item.direction++;
					if(item.direction > 3) {
						item.direction = 0;
					}
				}
			}
		}
		
		
		/// <summary>
		/// On mouse release, a press that never passed the hold threshold (moves == 0) still gets
		/// one move. Holding Up for 5 counts moves once on release. Holding it for 25 counts moves
		/// at counts 11 and 22, and the release adds nothing.
		/// </summary>
		void Update() {	
			if(Input.GetMouseButtonUp(0)) {
				if(repButtonUp > 0 && moves == 0) {
					MoveUp();
				}
				if(repButtonDown > 0 && moves == 0) {
					MoveDown();
				}
				if(repButtonLeft > 0 && moves == 0) {
					MoveLeft();
				}
				if(repButtonRight > 0 && moves == 0) {
					MoveRight();
				}
				
				repButtonUp = 0;
				repButtonDown = 0;
				repButtonLeft = 0;
				repButtonRight = 0;
				moves = 0;
			}
		}
		
		/// <summary>
		/// Applies the cursor target, clears the pressed tool images on release and refreshes the
		/// selection. In move mode it also keeps the carried object at the cursor coordinates and
		/// marks the map untested on every step.
		/// </summary>
		void FixedUpdate() {
			cursor.transform.position = cursorTarget;
			if(Input.GetMouseButtonUp(0)) {
				buttonPress = false;
				
				hasSave = false;
				hasOpen = false;
				hasRotate = false;
				hasDelete = false;
				hasRun = false;
				hasMenu = false;
			}

			Selected();
			
			if(hasMove && objMove != null) {
				objMove.transform.position = new Vector3(currentPosX, currentPosY, currentPosZ);
				tested = false;
				modyfi = true;
				return;
			}

		}

		/// <summary>
		/// Waits for the upload to finish and reads the JSON reply. The first reply for a user with
		/// id 0 stores the id the server returns. Error 0 closes the publish window, and any other
		/// value keeps it open with a message.
		/// </summary>
		private IEnumerator WaitForRequest(WWW www)
		{
		    yield return www;

		    // check for errors
		    if (www.error == null)
		    {
		    	try {
		        	SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse(www.text);
		        	if(node != null) {
						
						if(userID == 0) {
							userID = node["id"].AsInt;
							PlayerPrefs.SetInt("userID", userID);
						}
						
						UploadError = node["error"].AsInt;
						
						if(UploadError == 0) {
							loadMenu = LOAD_MENU.CLOSE;
							_lock = false;
						}
						
		        	}
		        } catch(Exception ex) {
		        	Debug.Log("Exception: "+ex);
		        	// Parse failures and transport errors both set -1, which the publish window
		        	// shows as "Unknown Error!".
		        	UploadError = -1;
		        }
		        
		    } else {
		        Debug.Log("WWW Error: "+ www.error);
		        UploadError = -1;
		    }
		}


	}
}
