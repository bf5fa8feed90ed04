// Stand-in for the Unity engine (not the engine itself): UnityEngine.Object with Unity's null rules, Destroy, Instantiate and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal int m_InstanceID;
		internal bool m_Destroyed;
		internal bool m_Dying;
		internal string m_Name = "";

		public Object() { InitObject(); }

		internal void InitObject() { m_InstanceID = ++s_nextId; m_Destroyed = false; m_Dying = false; if (m_Name == null) m_Name = ""; }
		internal static void ResetIds() { s_nextId = 0; }

		public string name
		{
			get { Component c = this as Component; return c is not null && c.m_GameObject is not null ? c.m_GameObject.m_Name : m_Name; }
			set { Component c = this as Component; if (c is not null && c.m_GameObject is not null) c.m_GameObject.m_Name = value; else m_Name = value; }
		}

		static bool IsNull(Object o) { return o is null || o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			if (other != null) return false;
			return m_Destroyed;
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- destruction ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			// allowDestroyingAssets is not passed on here; Unity refuses to destroy an asset
			// unless it is true.
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go is null && target is Component c) go = c.m_GameObject;
			if (IsNull(go)) return;
			GameObject root = go.transform.root.gameObject;
			root.SetSceneRecursive(Engine.DontDestroyOnLoadScene);
		}

		// ---- instantiation ----

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, position, rotation); }

		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.InitObject();
			return copy;
		}

		// ---- finding ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
			for (int i = 0; i < found.Count; i++) result[i] = found[i];
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
