// Stand-in for the Unity engine's UnityEngine.Object (no native side): a name, Unity's null
// semantics (a destroyed object compares equal to null and converts to false), and the static
// Destroy / DestroyImmediate / DontDestroyOnLoad / Instantiate that hand on to the frame loop in
// UnityEngine.Host.Player. No instance ids, no asset database, no serialisation to disk.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Host;

namespace UnityEngine
{
	public class Object
	{
		private string _name = "";

		// Set once the object is destroyed; from then on it counts as null.
		internal bool destroyed;

		public virtual string name {
			get { return _name; }
			set { _name = value ?? ""; }
		}

		internal static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = !IsAlive(x);
			bool yNull = !IsAlive(y);
			if(xNull || yNull) {
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		public override bool Equals(object other)
		{
			if(other != null && !(other is Object)) {
				return false;
			}
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Destroys the object at the end of the current frame.</summary>
		public static void Destroy(Object obj)
		{
			Player.DestroyLater(obj, 0f);
		}

		/// <summary>Destroys the object at the end of the frame in which t seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			Player.DestroyLater(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Player.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Player.KeepOnLoad(target);
		}

		public static Object Instantiate(Object original)
		{
			return Player.Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Player.Clone(original, position);
		}
	}
}
