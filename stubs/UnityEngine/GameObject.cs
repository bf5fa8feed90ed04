// Stand-in for the Unity engine (not the engine itself): GameObject with components, active state, tags, Find and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_Asset;
		internal int m_Scene;
		string m_Tag = "Untagged";

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			m_Name = name;
			m_Scene = Engine.ActiveSceneHandle;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Register(this);
			if (components != null)
				foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// This stub takes any string as a tag; Unity throws for a tag that is not defined in the
		/// project.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }

		public int layer { get; set; }

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				Transform t = m_Transform;
				while (t is not null)
				{
					GameObject g = t.m_GameObject;
					if (!g.m_ActiveSelf || g.m_Asset) return false;
					t = t.m_Parent;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.RefreshTree(this);
		}

		internal void SetSceneRecursive(int scene)
		{
			m_Scene = scene;
			foreach (Transform child in m_Transform.m_Children) child.m_GameObject.SetSceneRecursive(scene);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added.");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform)) return EnsureRectTransform();
				return m_Transform;
			}
			// Only each attribute's first required type is added here; Unity's RequireComponent
			// can name up to three, and adds them all.
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type r = ((RequireComponent)a).m_Type0;
				if (GetComponent(r) is null) AddComponent(r);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		internal RectTransform EnsureRectTransform()
		{
			if (m_Transform is RectTransform existing) return existing;
			Transform old = m_Transform;
			RectTransform rt = new RectTransform();
			rt.m_GameObject = this;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			rt.m_Children.AddRange(old.m_Children);
			foreach (Transform child in rt.m_Children) child.m_Parent = rt;
			if (old.m_Parent is not null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			m_Components[m_Components.IndexOf(old)] = rt;
			m_Transform = rt;
			old.m_Children.Clear();
			old.m_Parent = null;
			old.m_Destroyed = true;
			return rt;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			CollectOwn(type, list);
			return ToArray(type, list);
		}

		public T[] GetComponents<T>() { return (T[])(object)GetComponents(typeof(T)); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component own = GetComponent(type);
			if (own is not null) return own;
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				Component found = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (found is not null) return found;
			}
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return ToArray(type, list);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return (T[])(object)GetComponentsInChildren(typeof(T), includeInactive); }

		void CollectOwn(Type type, List<Component> list)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			CollectOwn(type, list);
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.m_GameObject.CollectInChildren(type, includeInactive, list);
		}

		internal static Component[] ToArray(Type type, List<Component> list)
		{
			Component[] result = typeof(Component).IsAssignableFrom(type) ? (Component[])Array.CreateInstance(type, list.Count) : new Component[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = list[i];
			return result;
		}

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = SendToOwn(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		bool SendToOwn(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
				received |= Engine.CallMessage(mb, methodName, value);
			}
			return received;
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in Engine.LiveGameObjects())
					if (go.m_Name == name && go.activeInHierarchy) return go;
				return null;
			}
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (go.m_Name != first || !go.activeInHierarchy) continue;
				if (rooted && go.m_Transform.m_Parent is not null) continue;
				Transform t = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
				if (t is not null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined finds nothing in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveGameObjects())
				if (go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}
	}
}
