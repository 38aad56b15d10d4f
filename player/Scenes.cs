// The scenes the player builds in code (engine scenes are not written): each creates the objects that
// the game's scene would hold. Texture fields get blank placeholder textures named after the field.
using System;
using System.Reflection;
using LevelCreator;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		Engine.AddScene("StartMenu", StartMenuScene);
		Engine.AddScene("LevelEditor", LevelEditor);
		Engine.AddScene("OnlineMaps", () => Behaviour<OnlineMaps>("OnlineMaps"));
		Engine.AddScene("MyMaps", () => Behaviour<MyMaps>("MyMaps"));
		Engine.AddScene("Level", Level);
	}

	static T Behaviour<T>(string name, GameObject go = null) where T : MonoBehaviour
	{
		T b = (go ?? new GameObject(name)).AddComponent<T>();
		foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (typeof(Texture).IsAssignableFrom(f.FieldType))
				f.SetValue(b, Placeholder(f.FieldType, f.Name));
			else if (f.FieldType.IsArray && typeof(Texture).IsAssignableFrom(f.FieldType.GetElementType()))
			{
				Array images = Array.CreateInstance(f.FieldType.GetElementType(), 2);
				for (int i = 0; i < images.Length; i++)
					images.SetValue(Placeholder(f.FieldType.GetElementType(), f.Name + i), i);
				f.SetValue(b, images);
			}
		}
		return b;
	}

	static Texture Placeholder(Type type, string name)
	{
		Texture t = (Texture)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type);
		t.name = name;
		return t;
	}

	static GameObject Box(string name, string tag, Vector3 position, Transform parent = null, bool trigger = false)
	{
		GameObject go = new GameObject(name);
		go.tag = tag;
		go.transform.parent = parent;
		go.transform.localPosition = position;
		Collider c = go.AddComponent<Collider>();
		c.isTrigger = trigger;
		return go;
	}

	/// <summary>The menu, a main camera 10 units before the origin, and the 3D start button 3 units below it.</summary>
	static void StartMenuScene()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>();
		Behaviour<StartMenu>("StartMenu");
		GameObject button = Box("StartButton", "Untagged", new Vector3(0, -3, 0));
		button.GetComponent<Collider>().size = new Vector3(5, 1.5f, 1);
		button.AddComponent<StartGameButton>();
	}

	/// <summary>The editor, the cursor at the origin, start on the cursor's cell and finish one cell to the right.</summary>
	static void LevelEditor()
	{
		new GameObject("cursor");
		Piece("start", Vector3.zero);
		Piece("finish", new Vector3(0, 0, -2));
		Behaviour<EditorScript>("EditorScript");
	}

	static void Piece(string prefab, Vector3 position)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("LevelCreator/GameObjects/" + prefab), position, Quaternion.identity);
		go.name = go.GetComponent<GameObjectItem>().Name;
	}

	/// <summary>
	/// The rabbit (holding the Blue key) with its four sensors one unit out (up is +x, left is +z), and
	/// ten units apart along x: a wall, LockBlue, LockRed, a rotate stone, a platform and a star.
	/// </summary>
	static void Level()
	{
		GameObject rabbit = new GameObject("Rabbit");
		GameObject model = new GameObject("model");
		model.transform.parent = rabbit.transform;
		foreach (RabbitCol.Typ typ in Enum.GetValues(typeof(RabbitCol.Typ)))
		{
			Vector3 at = typ == RabbitCol.Typ.UP ? new Vector3(1, 0, 0) : typ == RabbitCol.Typ.DOWN ? new Vector3(-1, 0, 0)
				: typ == RabbitCol.Typ.LEFT ? new Vector3(0, 0, 1) : new Vector3(0, 0, -1);
			GameObject sensor = Box("sensor" + typ, "Untagged", at, model.transform, true);
			sensor.GetComponent<Collider>().size = new Vector3(0.5f, 0.5f, 0.5f);
			sensor.AddComponent<Rigidbody>();
			sensor.AddComponent<RabbitCol>().typ = typ;
		}
		rabbit.AddComponent<Rabbit>().keys.Add(Key.KeyTyp.Blue);
		Box("wall", "collider", new Vector3(10, 0, 0));
		Box("LockBlue", "lock", new Vector3(20, 0, 0));
		Box("LockRed", "lock", new Vector3(30, 0, 0));
		Box("stone", "RotateStone", new Vector3(40, 0, 0)).AddComponent<RotateStone>();
		GameObject platform = Box("platform", "Untagged", new Vector3(50, 0, 0));
		GameObject plane = new GameObject("Plane");
		plane.transform.parent = platform.transform;
		plane.AddComponent<Renderer>();
		platform.AddComponent<Platform>();
		GameObject star = Box("Star", "Untagged", new Vector3(60, 0, 0));
		new GameObject("star").transform.parent = star.transform;
		Behaviour<Star>("Star", star);
	}
}
