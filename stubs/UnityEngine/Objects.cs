// Stand-in for the Unity engine: objects, components, the scene list and the box physics.
// Not Unity itself; only the members the game's scripts and its host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		/// <summary>
		/// Casts the original to GameObject, so a component cannot be passed here; Unity clones the
		/// component's whole object and returns the copied component.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Clone((GameObject)original, null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.name = original.name + "(Clone)";
			Engine.Awake(copy);
			return copy;
		}

		static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.rotation = original.transform.rotation;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				Component cc = (Component)c.MemberwiseClone();
				cc.gameObject = copy;
				if (cc is Renderer r)
					r.material = new Material { color = r.material.color, mainTextureOffset = r.material.mainTextureOffset };
				copy.components.Add(cc);
			}
			foreach (Transform child in original.transform.children)
				Clone(child.gameObject, copy.transform);
			return copy;
		}

		/// <summary>
		/// Removes the object at once; Unity destroys it only after the current frame's updates.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
				Engine.Remove(go);
			else if (obj is Component c)
				c.gameObject.components.Remove(c);
		}

		public override string ToString()
		{
			return name;
		}
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		public readonly Transform transform;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			transform = AddComponent<Transform>();
			if (inScene)
				Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (inScene)
				Engine.Send(c, "Awake");
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public IEnumerable<Component> Components { get { return components; } }

		/// <summary>
		/// Matches the whole name only; Unity also accepts a slash-separated path and skips
		/// inactive objects.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Engine.objects.Find(o => o.name == name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.FindAll(o => o.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (_parent != null)
					_parent.children.Remove(this);
				_parent = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		/// <summary>
		/// Adds only the parent's position; Unity applies the parent's rotation and scale as well.
		/// </summary>
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		public Vector3 localEulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation.eulerAngles = value; }
		}

		public Transform FindChild(string name)
		{
			return children.Find(c => c.name == name);
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(this, routine);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class AudioClip : Object { }

	public class Material
	{
		public Color color = Color.white;
		public Vector2 mainTextureOffset;
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class Rigidbody : Component
	{
		public bool sleeping;

		public bool IsSleeping()
		{
			return sleeping;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	/// <summary>A box of the given size around its transform's position.</summary>
	public class Collider : Component
	{
		public bool isTrigger;
		public Vector3 size = new Vector3(1, 1, 1);

		internal bool Overlaps(Collider other)
		{
			Vector3 d = transform.position - other.transform.position;
			return Math.Abs(d.x) < (size.x + other.size.x) / 2 && Math.Abs(d.y) < (size.y + other.size.y) / 2
				&& Math.Abs(d.z) < (size.z + other.size.z) / 2;
		}

		/// <summary>
		/// An origin inside the box hits at distance 0 here; Unity does not report a collider that
		/// the ray starts inside.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float near = 0, far = maxDistance;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			Vector3 p = transform.position;
			float[] min = { p.x - size.x / 2, p.y - size.y / 2, p.z - size.z / 2 }, max = { p.x + size.x / 2, p.y + size.y / 2, p.z + size.z / 2 };
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far)
				return false;
			hitInfo.distance = near;
			hitInfo.point = ray.origin + ray.direction * near;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
	}

	/// <summary>Orthographic, looking along +z; orthographicSize is half the screen's height in units.</summary>
	public class Camera : Component
	{
		public float orthographicSize = 9.6f;

		public static Camera main
		{
			get
			{
				GameObject go = Engine.objects.Find(o => o.tag == "MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		/// <summary>
		/// Ignores the camera's rotation and always points along +z; Unity's ray follows the
		/// camera's facing.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 point)
		{
			float unit = orthographicSize * 2 / Screen.height;
			Vector3 p = transform.position;
			return new Ray(new Vector3(p.x + (point.x - Screen.width / 2f) * unit, p.y + (point.y - Screen.height / 2f) * unit, p.z), new Vector3(0, 0, 1));
		}
	}
}
