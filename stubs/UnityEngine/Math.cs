// Stand-in for the Unity engine: the math types the game's scripts use.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public static readonly Vector2 zero = new Vector2(0, 0);

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		/// <summary>
		/// Prints each float in full here; Unity's ToString rounds to a fixed number of decimals.
		/// </summary>
		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3(0, 0, 0);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }

		/// <summary>As in Unity, equal when closer than 1e-5.</summary>
		public static bool operator ==(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
		}

		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector3 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	/// <summary>Keeps its euler angles plainly; eulerAngles reads them in [0, 360).</summary>
	public struct Quaternion
	{
		/// <summary>
		/// Only the angles as set are kept, wrapped on read; Unity stores a rotation and may read
		/// back a different triple for the same turn.
		/// </summary>
		Vector3 euler;
		public static readonly Quaternion identity = new Quaternion();

		public Vector3 eulerAngles
		{
			get { return new Vector3(Wrap(euler.x), Wrap(euler.y), Wrap(euler.z)); }
			set { euler = value; }
		}

		static float Wrap(float a)
		{
			a %= 360;
			return a < 0 ? a + 360 : a;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public static readonly Color white = new Color(1, 1, 1);
		public static readonly Color blue = new Color(0, 0, 1);

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public override string ToString()
		{
			return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}
	}
}
