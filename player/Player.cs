// The host example: does the engine's part of loading scenes, running frames and passing input, reads
// one command a line and prints the engine's events and the last frame's screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Player
{
	/// <summary>
	/// The last mouse position the host set. Click and Hold move it onto the control, tap sets it
	/// to the given point, and each later release reuses it.
	/// </summary>
	Vector3 mouse;

	public Player(string data, string maps = null)
	{
		Engine.Reset(data);
		if (maps != null)
			OnlineMaps.PPUBLIC_URL = MyMaps.PPUBLIC_URL = maps.TrimEnd('/') + "/";
		Scenes.Register();
	}

	public static void Main(string[] args)
	{
		// "--data" and "--maps" each take the next argument. Any other argument names the first
		// scene, and the last one given wins.
		string data = Path.Combine(Directory.GetCurrentDirectory(), "data"), maps = null, scene = "StartMenu";
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data")
				data = Path.GetFullPath(args[++i]);
			else if (args[i] == "--maps")
				maps = args[++i];
			else
				scene = args[i];
		}
		Player player = new Player(data, maps);
		Console.Write(player.Run("load " + scene));
		// The loop ends at the end of input, or when Run returns null after quit.
		for (string line; (line = Console.ReadLine()) != null;)
		{
			string output = player.Run(line);
			if (output == null)
				break;
			Console.Write(output);
		}
	}

	/// <summary>Carries out one command and gives what it prints; null for quit.</summary>
	public string Run(string line)
	{
		// Words are split on single spaces. rest is everything after the first word, so a caption
		// such as "Play Game" stays whole.
		string[] words = line.Trim().Split(' ');
		string rest = line.Trim().Substring(words[0].Length).Trim();
		string error = null;
		switch (words[0])
		{
			case "click":
				GuiControl c = Find(rest);
				if (c == null)
					error = "no control " + rest;
				else if (c.kind == "repeatbutton")
					Hold(rest, 1);
				else
				{
					// The mouse moves onto the control and is released in the same frame in which
					// Press marks the caption, so the control drawn in that frame sees both.
					Engine.Mouse(mouse = c.at, false, true);
					Engine.Press(rest);
					Engine.Frame();
				}
				break;
			case "hold":
				// The last word is the frame count and everything before it is the caption. For
				// "hold Up 5", rest is "Up 5", the last space is at 2, so "Up" is held for 5
				// frames.
				Hold(rest.Substring(0, rest.LastIndexOf(' ')), int.Parse(words.Last()));
				break;
			case "type":
				Engine.Type(int.Parse(words[1]), rest.Substring(words[1].Length).Trim());
				Engine.Frame();
				break;
			case "key":
				// Down and up go into separate frames, because Input is cleared after every frame.
				// GetKeyDown and GetKeyUp are therefore each true for exactly one frame.
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
				Engine.Key(key, true);
				Engine.Frame();
				Engine.Key(key, false);
				Engine.Frame();
				break;
			case "tap":
				mouse = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);
				Engine.Mouse(mouse, true, false);
				Engine.Frame();
				Engine.Mouse(mouse, false, true);
				Engine.Frame();
				break;
			case "wait":
				// The number of frames is seconds divided by the fixed frame time. "wait 1" at
				// 0.02 s a frame runs 50 frames.
				for (int i = 0; i < Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) / Time.deltaTime); i++)
					Engine.Frame();
				break;
			case "load":
				Engine.LoadScene(rest);
				break;
			case "pause":
				Engine.Pause();
				break;
			case "objects":
				return Objects();
			case "move":
				// The object's name is the words between the command and the last three, which are
				// x, y and z.
				GameObject go = GameObject.Find(string.Join(" ", words.Skip(1).Take(words.Length - 4)));
				if (go == null)
					return "no object\n";
				go.transform.position = new Vector3(float.Parse(words[words.Length - 3], CultureInfo.InvariantCulture),
					float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture), float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
				break;
			case "call":
				GameObject target = GameObject.Find(string.Join(" ", words.Skip(1).Take(words.Length - 2)));
				if (target == null)
					return "no object\n";
				// Every component that has a public parameterless method of that name gets it
				// called. The list is copied first, so components added by the call do not disturb
				// the loop.
				foreach (Component b in target.Components.ToList())
				{
					MethodInfo m = b.GetType().GetMethod(words.Last(), Type.EmptyTypes);
					if (m != null)
						m.Invoke(b, null);
				}
				break;
			case "quit":
				PlayerPrefs.Save();
				return null;
			default:
				error = "unknown command: " + words[0];
				break;
		}
		// Every command runs at least two more frames. While a coroutine waits on a request,
		// frames keep running up to 250 in all, which is 5 seconds of game time.
		for (int n = 0; n < 2 || (Engine.Waiting && n < 250); n++)
			Engine.Frame();
		return (error == null ? "" : error + "\n") + Print();
	}

	void Hold(string caption, int frames)
	{
		// If no such control was drawn, the mouse stays where it last was and the release happens
		// there.
		GuiControl c = Find(caption);
		if (c != null)
			mouse = c.at;
		for (int i = 0; i < frames; i++)
		{
			Engine.Hold(caption);
			Engine.Frame();
		}
		Engine.Mouse(mouse, false, true);
		Engine.Frame();
	}

	/// <summary>The control of the last screen with that caption ("name#2": the second one).</summary>
	GuiControl Find(string caption)
	{
		// Returns null when the last frame drew no such control.
		return Screen().Where(p => p.Key == caption || p.Key == caption + "#1").Select(p => p.Value).FirstOrDefault();
	}

	static IEnumerable<KeyValuePair<string, GuiControl>> Screen()
	{
		// Repeated captions are numbered in drawing order. "OK", "OK", "Back" become "OK", "OK#2",
		// "Back".
		Dictionary<string, int> seen = new Dictionary<string, int>();
		foreach (GuiControl c in Engine.controls)
		{
			int n;
			seen[c.caption] = n = seen.TryGetValue(c.caption, out n) ? n + 1 : 1;
			yield return new KeyValuePair<string, GuiControl>(n == 1 ? c.caption : c.caption + "#" + n, c);
		}
	}

	/// <summary>The events since the last print, then the last frame's controls.</summary>
	public string Print()
	{
		// The events are cleared after reading, so each one is printed once.
		string text = string.Concat(Engine.events.Select(e => e + "\n"));
		Engine.events.Clear();
		text += "--- screen\n";
		foreach (KeyValuePair<string, GuiControl> p in Screen())
		{
			GuiControl c = p.Value;
			if (c.kind == "textfield" || c.kind == "textarea")
				text += c.kind + " " + c.caption + ": \"" + c.text + "\"\n";
			else
				text += c.kind + (c.kind == "toggle" ? (c.on ? " [x]" : " [ ]") : "") + " \"" + p.Key + "\"" + (c.style == null ? "" : " (" + c.style + ")") + "\n";
		}
		return text;
	}

	/// <summary>Each object: name, tag, position, y angle, and the public fields of its behaviours.</summary>
	static string Objects()
	{
		string text = "";
		foreach (GameObject go in Engine.objects)
		{
			text += go.name + " [" + go.tag + "] " + go.transform.position + " y=" + go.transform.rotation.eulerAngles.y;
			// Only behaviours and renderers are listed, and fields declared by Component are left
			// out.
			foreach (Component b in go.Components.Where(b => b is MonoBehaviour || b is Renderer))
				text += "\n  " + b.GetType().Name + ": " + string.Join(", ", b.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType != typeof(Component))
					.Select(f => f.Name + "=" + Format(f.GetValue(b))));
			text += "\n";
		}
		return text;
	}

	static string Format(object value)
	{
		if (value == null)
			return "null";
		if (value is Material m)
			return "color " + m.color + " offset " + m.mainTextureOffset;
		// A string is also IEnumerable, so it is excluded here. Lists of more than six items show
		// only their count, so ten items print as "[10 items]".
		if (value is IEnumerable list && !(value is string))
		{
			object[] items = list.Cast<object>().ToArray();
			return items.Length > 6 ? "[" + items.Length + " items]" : "[" + string.Join(" ", items.Select(Format)) + "]";
		}
		return value.ToString();
	}
}
