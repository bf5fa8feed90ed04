// Stand-in for the Unity engine (not the engine itself): the frame loop, lifecycle calls, coroutines, Invoke,
// destruction, scene loads and Instantiate's copying. Internal; the host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Engine
	{
		internal const int DontDestroyOnLoadScene = -1;
		internal static int ActiveSceneHandle;
		internal static readonly Assembly StubsAssembly = typeof(Object).Assembly;

		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> s_Destroys = new List<DestroyEntry>();
		static readonly List<int> s_SceneLoads = new List<int>();
		static readonly List<GameObject> s_Pending = new List<GameObject>();
		static int s_Suspend;
		static bool s_QuitSent;
		static bool s_Initialised;

		sealed class InvokeEntry { public MonoBehaviour owner; public string name; public double due; public float rate; public int frame; public bool dead; }
		sealed class DestroyEntry { public Object obj; public double at; }

		internal static void Reset()
		{
			foreach (GameObject go in s_GameObjects)
			{
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
			}
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_StartQueue.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
			s_Destroys.Clear(); s_SceneLoads.Clear(); s_Pending.Clear();
			s_Suspend = 0; s_QuitSent = false; s_Initialised = false; ActiveSceneHandle = 0;
			Object.ResetIds();
		}

		// ---- registry ----

		internal static void Register(GameObject go) { s_GameObjects.Add(go); }

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			for (int i = 0; i < s_GameObjects.Count; i++)
			{
				GameObject go = s_GameObjects[i];
				if (!go.m_Destroyed) yield return go;
			}
		}

		// ---- reflection: lifecycle and message methods, found by name at any visibility, most derived first ----

		static readonly Dictionary<(Type, string, int, Type), MethodInfo> s_Methods = new Dictionary<(Type, string, int, Type), MethodInfo>();

		/// <summary>paramCount 1 with argType: the parameter must accept argType (null argType: a parameter that accepts null).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int paramCount, Type argType)
		{
			var key = (type, name, paramCount, argType);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length != paramCount) continue;
					if (paramCount == 1)
					{
						Type p = ps[0].ParameterType;
						if (argType == null ? (p.IsValueType && Nullable.GetUnderlyingType(p) == null) : !p.IsAssignableFrom(argType)) continue;
					}
					found = m;
					break;
				}
				if (found != null) break;
			}
			s_Methods[key] = found;
			return found;
		}

		static object Call(object target, MethodInfo m, params object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		static void CallLifecycle(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0, null);
			if (m != null) Call(mb, m);
		}

		internal static bool CallMessage(MonoBehaviour mb, string name, object value)
		{
			Type t = mb.GetType();
			MethodInfo m = value == null ? FindMethod(t, name, 0, null) ?? FindMethod(t, name, 1, null)
				: FindMethod(t, name, 1, value.GetType()) ?? FindMethod(t, name, 0, null);
			if (m == null) return false;
			if (m.GetParameters().Length == 1) Call(mb, m, value);
			else Call(mb, m);
			return true;
		}

		internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string name, object value)
		{
			Type t = mb.GetType();
			MethodInfo m = value == null ? FindMethod(t, name, 0, null) ?? FindMethod(t, name, 1, null) : FindMethod(t, name, 1, value.GetType());
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			return (IEnumerator)(m.GetParameters().Length == 1 ? Call(mb, m, value) : Call(mb, m));
		}

		// ---- lifecycle ----

		internal static void Suspend() { s_Suspend++; }

		/// <summary>Ends a Suspend; at the outermost one, objects made meanwhile get Awake/OnEnable (as after a scene or prefab is read).</summary>
		internal static void Resume()
		{
			if (--s_Suspend > 0) return;
			s_Suspend = 0;
			while (s_Pending.Count > 0)
			{
				GameObject[] batch = s_Pending.ToArray();
				s_Pending.Clear();
				HashSet<GameObject> seen = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
				foreach (GameObject go in batch)
					if (!go.m_Destroyed) Walk(go, seen);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				s_Behaviours.Add(mb);
				RefreshBehaviour(mb);
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			if (s_Suspend > 0) { s_Pending.Add(go); return; }
			Walk(go, null);
		}

		internal static void RefreshBehaviour(MonoBehaviour mb)
		{
			if (s_Suspend > 0) { s_Pending.Add(mb.m_GameObject); return; }
			RefreshOne(mb);
		}

		static void Walk(GameObject go, HashSet<GameObject> seen)
		{
			if (seen != null && !seen.Add(go)) return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb) RefreshOne(mb);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (!child.m_Destroyed) Walk(child.m_GameObject, seen);
		}

		static void RefreshOne(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || mb.m_Dying) return;
			GameObject go = mb.m_GameObject;
			bool active = go.activeInHierarchy;
			if (active && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				CallLifecycle(mb, "Awake");
				if (mb.m_Destroyed || mb.m_Dying) return;
				active = go.activeInHierarchy;
			}
			bool want = active && mb.m_Enabled && mb.m_Awoken;
			if (want && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				CallLifecycle(mb, "OnEnable");
				if (!mb.m_Started && !mb.m_StartQueued)
				{
					mb.m_StartQueued = true;
					s_StartQueue.Add(mb);
				}
			}
			else if (!want && mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				CallLifecycle(mb, "OnDisable");
			}
			if (!active && mb.m_Awoken && !mb.m_Destroyed) StopCoroutines(mb, c => true);
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_StartQueue.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				bool any = false;
				foreach (MonoBehaviour mb in batch)
				{
					if (mb.m_Destroyed) { mb.m_StartQueued = false; continue; }
					if (!mb.m_OnEnableCalled) { s_StartQueue.Add(mb); continue; }
					mb.m_StartQueued = false;
					mb.m_Started = true;
					any = true;
					MethodInfo m = FindMethod(mb.GetType(), "Start", 0, null);
					if (m == null) continue;
					object result = Call(mb, m);
					if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
				}
				if (!any) break;
			}
		}

		static void RunPhase(string name)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnableCalled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, 0, null);
				if (m != null) Call(mb, m);
			}
		}

		internal static void SendToAll(string name, object arg, Type argType)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
				MethodInfo m = argType == null ? null : FindMethod(mb.GetType(), name, 1, argType);
				if (m != null) Call(mb, m, arg);
				else if ((m = FindMethod(mb.GetType(), name, 0, null)) != null) Call(mb, m);
			}
		}

		// ---- the frame ----

		internal static void Frame()
		{
			if (EngineHost.quitRequested) { SendQuit(); return; }
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			Time.Advance();
			Input.NextFrame();
			// As the application initialises, the scripts of its first scene hear that it is not paused (after Awake).
			if (!s_Initialised)
			{
				s_Initialised = true;
				SendToAll("OnApplicationPause", false, typeof(bool));
			}
			RunStarts();
			double fdt = Time.fixedDeltaTime;
			if (fdt > 0)
			{
				int steps = 0;
				while (Time.s_FixedTime + fdt <= Time.s_Time + 1e-9)
				{
					// Catch-up stops after 50 fixed steps, and fixed time then jumps to the frame
					// time, so the remaining steps are dropped. Unity bounds catch-up through
					// Time.maximumDeltaTime rather than by a step count.
					if (++steps > 50) { Time.s_FixedTime = Time.s_Time; break; }
					Time.s_FixedTime += fdt;
					Time.s_InFixedStep = true;
					try { RunPhase("FixedUpdate"); }
					finally { Time.s_InFixedStep = false; }
				}
			}
			RunStarts();
			RunPhase("Update");
			RunInvokes();
			ResumeCoroutines(Phase.Main);
			RunPhase("LateUpdate");
			ResumeCoroutines(Phase.EndOfFrame);
			RunDestroys();
			RunSceneLoads();
			if (EngineHost.quitRequested) SendQuit();
		}

		static void SendQuit()
		{
			if (s_QuitSent) return;
			s_QuitSent = true;
			SendToAll("OnApplicationQuit", null, null);
			Application.RaiseQuitting();
		}

		// ---- coroutines ----

		enum Phase { Main, EndOfFrame }

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: the routine is null."); return null; }
			if (mb.m_Destroyed || mb.m_GameObject is null) return null;
			if (!mb.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = mb, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			object y;
			try
			{
				if (!c.m_Routine.MoveNext()) { Finish(c, true); return; }
				y = c.m_Routine.Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish(c, true);
				return;
			}
			if (c.m_Done) return;
			c.m_Frame = Time.frameCount;
			c.m_WaitObject = y;
			c.m_Wait = Coroutine.Wait.NextFrame;
			if (y == null) return;
			if (y is CustomYieldInstruction) c.m_Wait = Coroutine.Wait.Custom;
			else if (y is WaitForSeconds ws)
			{
				c.m_Wait = Coroutine.Wait.Seconds;
				c.m_Until = (Time.s_InFixedStep ? Time.s_FixedTime : Time.s_Time) + ws.m_Seconds;
			}
			else if (y is WaitForEndOfFrame) c.m_Wait = Coroutine.Wait.EndOfFrame;
			else if (y is Coroutine co) WaitFor(c, co);
			else if (y is IEnumerator nested) WaitFor(c, StartCoroutine(c.m_Owner, nested, null));
		}

		static void WaitFor(Coroutine c, Coroutine target)
		{
			if (target is null || target.m_Done) return;
			c.m_Wait = Coroutine.Wait.Coroutine;
			c.m_WaitObject = target;
			(target.m_Waiters ??= new List<Coroutine>()).Add(c);
		}

		/// <summary>A waiter on a coroutine that ran to its end resumes at once; one whose awaited coroutine was stopped resumes next frame.</summary>
		static void Finish(Coroutine c, bool completed)
		{
			c.m_Done = true;
			List<Coroutine> waiters = c.m_Waiters;
			c.m_Waiters = null;
			if (waiters == null) return;
			foreach (Coroutine w in waiters)
			{
				if (w.m_Done || w.m_Wait != Coroutine.Wait.Coroutine || !ReferenceEquals(w.m_WaitObject, c)) continue;
				if (completed && !w.m_Owner.m_Destroyed && w.m_Owner.m_GameObject.activeInHierarchy) Step(w);
				else { w.m_Wait = Coroutine.Wait.NextFrame; w.m_Frame = Time.frameCount; }
			}
		}

		static bool KeepWaiting(CustomYieldInstruction y)
		{
			try { return y.keepWaiting; }
			catch (Exception e) { Debug.LogException(e); }
			return false;
		}

		static void ResumeCoroutines(Phase phase)
		{
			if (s_Coroutines.Count == 0) return;
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				MonoBehaviour o = c.m_Owner;
				if (o.m_Destroyed || !o.m_GameObject.activeInHierarchy) { Finish(c, false); continue; }
				bool later = Time.frameCount > c.m_Frame;
				bool ready = false;
				switch (c.m_Wait)
				{
					case Coroutine.Wait.NextFrame: ready = phase == Phase.Main && later; break;
					case Coroutine.Wait.Seconds: ready = phase == Phase.Main && later && Time.s_Time >= c.m_Until; break;
					case Coroutine.Wait.Custom: ready = phase == Phase.Main && later && !KeepWaiting((CustomYieldInstruction)c.m_WaitObject); break;
					case Coroutine.Wait.EndOfFrame: ready = phase == Phase.EndOfFrame; break;
				}
				if (ready) Step(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			for (int i = 0; i < s_Coroutines.Count; i++)
			{
				Coroutine c = s_Coroutines[i];
				if (!c.m_Done && ReferenceEquals(c.m_Owner, mb) && match(c)) Finish(c, false);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
		{
			if (mb.m_Destroyed) return;
			s_Invokes.Add(new InvokeEntry { owner = mb, name = name, due = Time.s_Time + time, rate = rate, frame = Time.frameCount });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string name)
		{
			foreach (InvokeEntry e in s_Invokes)
				if (ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) e.dead = true;
		}

		internal static bool IsInvoking(MonoBehaviour mb, string name)
		{
			foreach (InvokeEntry e in s_Invokes)
				if (!e.dead && ReferenceEquals(e.owner, mb) && e.name == name) return true;
			return false;
		}

		static void RunInvokes()
		{
			if (s_Invokes.Count == 0) return;
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				for (int guard = 0; guard < 100 && !e.dead && Time.frameCount > e.frame && Time.s_Time >= e.due; guard++)
				{
					if (e.owner.m_Destroyed) { e.dead = true; break; }
					if (e.rate > 0f) e.due += e.rate; else e.dead = true;
					MethodInfo m = FindMethod(e.owner.GetType(), e.name, 0, null);
					if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
					else Call(e.owner, m);
				}
			}
			s_Invokes.RemoveAll(e => e.dead);
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float t)
		{
			s_Destroys.Add(new DestroyEntry { obj = obj, at = Time.s_Time + t });
		}

		static void RunDestroys()
		{
			if (s_Destroys.Count == 0) return;
			DestroyEntry[] all = s_Destroys.ToArray();
			s_Destroys.Clear();
			foreach (DestroyEntry e in all)
			{
				if (e.at <= Time.s_Time + 1e-9) DestroyNow(e.obj);
				else s_Destroys.Add(e);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed || obj.m_Dying) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Component c) DestroyComponent(c);
			else obj.m_Destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) Collect(child.m_GameObject, list);
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all) g.m_Dying = true;
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_OnEnableCalled)
					{
						mb.m_OnEnableCalled = false;
						CallLifecycle(mb, "OnDisable");
					}
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Dying)
					{
						mb.m_Dying = true;
						CallLifecycle(mb, "OnDestroy");
					}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components)
				{
					if (c is MonoBehaviour mb)
					{
						StopCoroutines(mb, x => true);
						CancelInvoke(mb, null);
					}
					c.m_Destroyed = true;
				}
				g.m_Destroyed = true;
			}
			Transform p = root.m_Transform.m_Parent;
			if (p is not null) p.m_Children.Remove(root.m_Transform);
		}

		/// <summary>
		/// A Transform that reaches here is removed like any other component. Unity refuses to
		/// destroy a Transform and logs an error saying to destroy the GameObject instead.
		/// </summary>
		static void DestroyComponent(Component c)
		{
			c.m_Dying = true;
			if (c is MonoBehaviour mb)
			{
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					CallLifecycle(mb, "OnDisable");
				}
				if (mb.m_Awoken) CallLifecycle(mb, "OnDestroy");
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
			}
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		// ---- scenes ----

		internal static void QueueSceneLoad(int index) { s_SceneLoads.Add(index); }

		internal static void RunSceneLoads()
		{
			for (int guard = 0; guard < 32 && s_SceneLoads.Count > 0; guard++)
			{
				int index = s_SceneLoads[0];
				s_SceneLoads.RemoveAt(0);
				LoadSceneNow(index);
			}
		}

		/// <summary>Ends the current scene's objects (not DontDestroyOnLoad ones), makes index active, lets the host create
		/// the scene (Awake/OnEnable after it has all been made), then sends OnLevelWasLoaded(index) to every active script.</summary>
		internal static void LoadSceneNow(int index)
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in s_GameObjects)
				if (!go.m_Destroyed && !go.m_Asset && go.m_Transform.m_Parent is null && go.m_Scene != DontDestroyOnLoadScene) roots.Add(go);
			foreach (GameObject go in roots) if (!go.m_Destroyed) DestroyGameObject(go);
			ActiveSceneHandle = index;
			Time.s_LevelLoadTime = Time.s_Time;
			Suspend();
			try { if (EngineHost.sceneCreator != null) EngineHost.sceneCreator(index); }
			catch (Exception e) { Debug.LogException(e); }
			finally { Resume(); }
			SendToAll("OnLevelWasLoaded", index, typeof(int));
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
			if (src is null)
			{
				Object copy = original.ShallowCopy();
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Suspend();
			try
			{
				GameObject clone = CloneTree(src, map);
				foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
					if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
				clone.m_Name = src.m_Name + "(Clone)";
				clone.m_Transform.m_LocalPosition = pos ?? src.m_Transform.position;
				clone.m_Transform.m_LocalRotation = rot ?? src.m_Transform.rotation;
				RefreshTree(clone);
				return map[original];
			}
			finally { Resume(); }
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.m_Name);
			map[src] = go;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			if (src.m_Transform is RectTransform) go.EnsureRectTransform();
			go.m_Transform.CopyLayoutFrom(src.m_Transform);
			map[src.m_Transform] = go.m_Transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = go;
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				go.m_Components.Add(nc);
				map[c] = nc;
				ComponentAdded(nc);
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cc = CloneTree(child.m_GameObject, map);
				cc.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(object);
		}

		/// <summary>The fields Instantiate copies: the game's serialized fields (public or [SerializeField], not [NonSerialized],
		/// of a type Unity serializes); on the stand-ins' own types every instance field.</summary>
		static FieldInfo[] FieldsToCopy(Type type)
		{
			if (s_CopyFields.TryGetValue(type, out FieldInfo[] cached)) return cached;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
			{
				bool stub = t.Assembly == StubsAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (!stub && !IsSerialized(f)) continue;
					list.Add(f);
				}
			}
			return s_CopyFields[type] = list.ToArray();
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			// decimal counts as serialized here, so Instantiate copies it. Unity's serializer does
			// not store decimal fields.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t) || t.Assembly == StubsAssembly) return true;
			if (depth > 0) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], 1);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in FieldsToCopy(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null reference stays null in the copy. Unity's serializer gives a null field of a
			// [Serializable] class a new instance, and a null string becomes empty.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string || depth > 10) return v;
			if (v is Array a && a.Rank == 1)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(CloneValue(item, map, depth + 1));
				return list;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != StubsAssembly && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType)
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
					foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(f)) f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}
	}
}
