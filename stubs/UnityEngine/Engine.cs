// Stand-in for the Unity engine: the frame loop, messages, coroutines, scene loading and the static
// services (Application, PlayerPrefs, Resources, Input, Screen, Time, Debug, WWW). Engine is the host's
// side of it: a host registers scenes, sets each frame's input and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static readonly List<GameObject> objects = new List<GameObject>();
		public static readonly List<string> events = new List<string>();
		public static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		internal static string sceneName = "", pendingScene, dataPath = ".";
		internal static float time;
		static int frame;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
			public float until;
		}

		/// <summary>Empties the scene and the engine's state, and reads the prefs of this data folder.</summary>
		public static void Reset(string dataFolder)
		{
			objects.Clear();
			events.Clear();
			routines.Clear();
			touching.Clear();
			scenes.Clear();
			sceneOrder.Clear();
			dataPath = dataFolder;
			Directory.CreateDirectory(dataFolder);
			PlayerPrefs.Read();
			time = 0;
			pendingScene = null;
			GUI.defaultSkin = new GUISkin();
			GUI.skin = null;
			Screen.width = 1080;
			Screen.height = 1920;
			Input.Clear();
			Input.mousePosition = Vector3.zero;
		}

		public static void AddScene(string name, Action build)
		{
			scenes[name] = build;
			sceneOrder.Add(name);
		}

		public static void LoadScene(string name)
		{
			foreach (GameObject go in objects.ToList())
				Remove(go);
			sceneName = name;
			Action build;
			if (scenes.TryGetValue(name, out build))
			{
				events.Add("loaded scene " + name);
				build();
			}
			else
				events.Add("loaded scene " + name + " (the host has no such scene: empty)");
		}

		/// <summary>
		/// Removed objects get no OnDisable or OnDestroy here, unlike Unity, which sends both when
		/// a scene load destroys them.
		/// </summary>
		internal static void Remove(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToList())
				Remove(child.gameObject);
			go.inScene = false;
			objects.Remove(go);
			routines.RemoveAll(r => r.owner.gameObject == go);
		}

		internal static void Awake(GameObject go)
		{
			foreach (Component c in go.components.ToList())
				Send(c, "Awake");
			foreach (Transform child in go.transform.children)
				Awake(child.gameObject);
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());
		}

		/// <summary>Calls a behaviour's method by name, public or private, as Unity's messages do.</summary>
		public static void Send(Component c, string message, params object[] args)
		{
			if (!(c is MonoBehaviour) || !c.gameObject.inScene)
				return;
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == message && mi.GetParameters().Length <= args.Length);
				if (m != null)
				{
					try
					{
						m.Invoke(c, args.Take(m.GetParameters().Length).ToArray());
					}
					catch (TargetInvocationException e)
					{
						events.Add("exception in " + t.Name + "." + message + ": " + e.InnerException);
					}
					return;
				}
			}
		}

		static void SendAll(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
				Send(b, message);
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body };
			if (Step(r))
				routines.Add(r);
		}

		static bool Step(Routine r)
		{
			if (!r.body.MoveNext())
				return false;
			r.frame = frame;
			if (r.body.Current is WaitForSeconds w)
				r.until = time + w.seconds;
			return true;
		}

		static bool Ready(Routine r)
		{
			object wait = r.body.Current;
			if (wait is WWW www)
				return www.isDone;
			if (wait is WaitForSeconds)
				return time >= r.until - 1e-4f;
			return frame > r.frame;
		}

		/// <summary>True while a coroutine waits on a request.</summary>
		public static bool Waiting
		{
			get { return routines.Any(r => r.body.Current is WWW); }
		}

		/// <summary>The controls that the last frame drew.</summary>
		public static List<GuiControl> controls = new List<GuiControl>();

		/// <summary>One frame: Start, FixedUpdate, the physics step, Update, coroutines, OnGUI; then a pending scene load.</summary>
		public static void Frame()
		{
			foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			// FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
			// more times a frame to keep a fixed physics step.
			SendAll("FixedUpdate");
			Physics();
			SendAll("Update");
			foreach (Routine r in routines.ToList())
				if (routines.Contains(r) && Ready(r) && !Step(r))
					routines.Remove(r);
			GUI.controls = new List<GuiControl>();
			SendAll("OnGUI");
			controls = GUI.controls;
			GUI.press = GUI.hold = null;
			GUI.typeText = null;
			Input.Clear();
			frame++;
			time += Time.deltaTime;
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		static void Physics()
		{
			List<Collider> all = objects.SelectMany(o => o.components.OfType<Collider>()).ToList();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					// Only pairs with a trigger are tested, and no Rigidbody is needed. Unity
					// sends trigger messages only when one of the two has a Rigidbody, and it
					// sends collision messages for solid pairs, which this stub never does.
					if (!(a.isTrigger || b.isTrigger))
						continue;
					bool was = touching.Contains((a, b)), now = a.gameObject.inScene && b.gameObject.inScene && a.Overlaps(b);
					if (now && !was)
					{
						touching.Add((a, b));
						Trigger(a, b, "OnTriggerEnter");
					}
					if (now)
						Trigger(a, b, "OnTriggerStay");
					if (!now && was)
					{
						touching.Remove((a, b));
						Trigger(a, b, "OnTriggerExit");
					}
				}
			touching.RemoveWhere(p => !p.Item1.gameObject.inScene || !p.Item2.gameObject.inScene);
		}

		static void Trigger(Collider a, Collider b, string message)
		{
			foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList())
				Send(m, message, b);
			foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList())
				Send(m, message, a);
		}

		/// <summary>Presses the control drawn with that caption in the next frame ("name#2": the second one).</summary>
		public static void Press(string caption)
		{
			int hash = caption.LastIndexOf('#');
			int nth;
			if (hash > 0 && int.TryParse(caption.Substring(hash + 1), out nth))
				caption = caption.Substring(0, hash);
			else
				nth = 1;
			GUI.press = caption;
			GUI.pressNth = nth;
			Input.mouseUp[0] = true;
		}

		public static void Hold(string caption)
		{
			GUI.hold = caption;
		}

		public static void Type(int field, string text)
		{
			GUI.typeField = field;
			GUI.typeText = text;
		}

		/// <summary>Sets the next frame's mouse (screen point, y up) and its one touch.</summary>
		public static void Mouse(Vector3 position, bool down, bool up)
		{
			Input.mousePosition = position;
			Input.mouseDown[0] = down;
			Input.mouseUp[0] = up;
			// Each mouse event also counts as one touch here, unlike Unity on a desktop, where the
			// mouse makes no touches.
			Input.touches = new[] { new Touch { position = position, phase = down ? TouchPhase.Began : TouchPhase.Ended } };
		}

		public static void Key(KeyCode key, bool down)
		{
			(down ? Input.keysDown : Input.keysUp).Add(key);
		}

		public static void Pause()
		{
			foreach (MonoBehaviour b in Behaviours())
				Send(b, "OnApplicationPause", true);
		}
	}

	public static class Application
	{
		public static string loadedLevelName { get { return Engine.sceneName; } }
		public static int loadedLevel { get { return Engine.sceneOrder.IndexOf(Engine.sceneName); } }
		public static string persistentDataPath { get { return Engine.dataPath; } }

		public static void LoadLevel(string name)
		{
			Engine.pendingScene = name;
		}

		public static void LoadLevel(int index)
		{
			Engine.pendingScene = Engine.sceneOrder[index];
		}

		/// <summary>Nothing opens: the host is told the address.</summary>
		public static void OpenURL(string url)
		{
			Engine.events.Add("open URL " + url);
		}
	}

	/// <summary>Kept in the file prefs.txt of the data folder, one "key, kind, value" a line.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		static string File { get { return Path.Combine(Engine.dataPath, "prefs.txt"); } }

		internal static void Read()
		{
			prefs.Clear();
			if (!System.IO.File.Exists(File))
				return;
			foreach (string line in System.IO.File.ReadAllLines(File))
			{
				string[] p = line.Split('\t');
				prefs[p[0]] = p[1] == "i" ? (object)int.Parse(p[2]) : p[2];
			}
		}

		public static void Save()
		{
			// Only Save writes the file. Unity also saves when the application quits, but here
			// changes without a later Save are lost.
			System.IO.File.WriteAllLines(File, prefs.Select(p => p.Key + "\t" + (p.Value is int ? "i" : "s") + "\t" + p.Value));
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			return prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			return prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetString(string key, string value) { prefs[key] = value; }
	}

	/// <summary>
	/// Reads the prefab files that the game ships under src/Resources (PATH.txt in the build output):
	/// "tag TAG", then a line a component, "Type: field=value; field=value". A Texture field gets a
	/// blank placeholder texture of that name.
	/// </summary>
	public static class Resources
	{
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file))
				return null;
			GameObject go = new GameObject(Path.GetFileName(path), false);
			foreach (string line in File.ReadAllLines(file).Where(l => l.Trim() != ""))
			{
				if (line.StartsWith("tag "))
				{
					go.tag = line.Substring(4).Trim();
					continue;
				}
				string[] parts = line.Split(new[] { ':' }, 2);
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0].Trim()) ?? a.GetType("UnityEngine." + parts[0].Trim()))
					.First(t => t != null);
				Component c = go.AddComponent(type);
				if (parts.Length > 1)
					foreach (string assignment in parts[1].Split(';'))
					{
						string[] kv = assignment.Split(new[] { '=' }, 2);
						FieldInfo f = type.GetField(kv[0].Trim());
						string value = kv[1].Trim();
						f.SetValue(c, typeof(Texture).IsAssignableFrom(f.FieldType)
							? new Texture2D { name = value }
							: Convert.ChangeType(value, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
					}
			}
			return go;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild = false;

		public static void Log(object message)
		{
			Engine.events.Add("log: " + message);
		}

		public static void LogWarning(object message)
		{
			Engine.events.Add("warning: " + message);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Every frame lasts a fixed 0.02 seconds here, unlike Unity, where deltaTime is the
		/// measured time of the last frame. Waits and Time.time therefore follow the frame count.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
		public static float time { get { return Engine.time; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Stays at the reference size unless the host changes it, unlike Unity, which reports the
		/// real window or display size.
		/// </summary>
		public static int width = 1080, height = 1920;
	}

	public enum KeyCode { None, Escape, Return, Space, UpArrow, DownArrow, RightArrow, LeftArrow }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		internal static bool[] mouseDown = new bool[3], mouseUp = new bool[3];
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

		internal static void Clear()
		{
			mouseDown = new bool[3];
			mouseUp = new bool[3];
			keysDown.Clear();
			keysUp.Clear();
			touches = new Touch[0];
		}
	}

	/// <summary>Describes the machine this runs on.</summary>
	public static class SystemInfo
	{
		/// <summary>
		/// Gives the machine's name here, unlike Unity, which gives the device model.
		/// </summary>
		public static string deviceModel { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	/// <summary>POSTs the form's fields, url-encoded, when made; done when the answer or the error is in.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public WWW(string url, WWWForm form)
		{
			try
			{
				// The request completes inside the constructor and blocks the frame for up to the
				// ten-second timeout, unlike Unity, whose WWW loads in the background. isDone is
				// therefore already true when a coroutine yields it.
				HttpResponseMessage answer = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				text = answer.Content.ReadAsStringAsync().Result;
				if (!answer.IsSuccessStatusCode)
					error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
				text = "";
			}
			isDone = true;
		}
	}
}
