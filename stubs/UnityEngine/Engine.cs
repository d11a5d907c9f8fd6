// Stand-in for the Unity engine's player loop: the one global world of objects, the messages sent by
// reflection (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnLevelWasLoaded,
// OnApplicationPause, OnTransformChildrenChanged), coroutines, Invoke by name, the virtual clock,
// Instantiate of object trees, and the scenes that the host registers. Not part of Unity's API: the
// host (start/) and the tests drive it through the public members of this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Keeps one global world in static lists and sets and drives it by reflection: Created,
	/// Activate, EnabledChanged, Deactivate and DestroyNow move components into or out of awoken
	/// and live, and membership there decides who gets Awake, OnEnable, OnDisable, OnDestroy and
	/// the per-frame calls. Every frame runs through RunInEngine on the private FrameScheduler, so
	/// task continuations queue there and are drained late in the same frame. Game time moves by
	/// the fixed FrameTime per frame rather than by the real time elapsed, as it does in Unity, so
	/// a run gives the same timings each time. A Destroy without delay and a scene load asked for
	/// during a frame take effect at that frame's end.
	/// </summary>
	public static class Engine
	{
		/// <summary>Game time that every frame advances.</summary>
		public const float FrameTime = 1f / 30f;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Behaviour> live = new HashSet<Behaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		static int? sceneToLoad;
		internal static bool buildingPrefab;
		static bool deferMessages;
		/// <summary>True while the host builds a scene or a prefab: what is set then is what the inspector would hold.</summary>
		internal static bool Building { get { return deferMessages || buildingPrefab; } }

		/// <summary>Work that other stand-ins (tweens, tasks) run once a frame, after LateUpdate.</summary>
		public static readonly List<Action> FrameHooks = new List<Action>();
		/// <summary>Stand-ins that keep state of their own clear it here when the world starts afresh.</summary>
		public static event Action OnReset;

		public static float time { get; private set; }
		public static float levelLoadTime { get; private set; }
		public static int frameCount { get; private set; }
		public static bool quitRequested { get; internal set; }
		public static int loadedScene { get; private set; } = -1;
		public static string loadedSceneName { get { return scenes.TryGetValue(loadedScene, out var s) ? s.name : ""; } }

		/// <summary>Empties the world, the clock and the registries; the next run starts afresh.</summary>
		public static void Reset()
		{
			foreach (var g in AllSceneObjects().ToArray())
			{
				g.destroyed = true;
				foreach (var c in g.components) c.destroyed = true;
			}
			roots.Clear(); behaviours.Clear(); awoken.Clear(); live.Clear(); pendingStart.Clear();
			coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); scenes.Clear(); prefabs.Clear();
			FrameHooks.Clear(); laterQueue.Clear();
			mainThread = Environment.CurrentManagedThreadId;
			WatchThreads();
			sceneToLoad = null; buildingPrefab = false; deferMessages = false;
			time = 0; levelLoadTime = 0; frameCount = 0; quitRequested = false; loadedScene = -1;
			// The seed is fixed at 0 on each Reset, unlike Unity, which seeds its generator
			// differently at each start, so random draws repeat from run to run.
			Random.InitState(0);
			PlayerPrefs.Reload();
			Clock.Start();
			OnReset?.Invoke();
		}

		// ---- scenes and prefabs (the host's part) ----

		public static void RegisterScene(int index, string name, Action build) { scenes[index] = (name, build); }

		/// <summary>Builds objects outside the scene: they get no messages until instantiated.</summary>
		public static T BuildPrefab<T>(Func<T> build)
		{
			bool was = buildingPrefab;
			buildingPrefab = true;
			try { return build(); } finally { buildingPrefab = was; }
		}
		public static void RegisterPrefab(string resourcePath, Object prefab) { prefabs[resourcePath] = prefab; }
		internal static Object GetPrefab(string path) { return prefabs.TryGetValue(path, out var p) ? p : null; }

		internal static int SceneIndex(string name)
		{
			foreach (var s in scenes) if (s.Value.name == name) return s.Key;
			throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
		}
		internal static string SceneName(int index) { return scenes.TryGetValue(index, out var s) ? s.name : null; }

		/// <summary>Loads a scene now when called outside a frame, else at the end of the frame.</summary>
		public static void LoadScene(int index)
		{
			if (!scenes.ContainsKey(index)) throw new ArgumentException("Scene " + index + " is not registered.");
			if (inFrame) sceneToLoad = index;
			else RunInEngine(() => DoLoadScene(index));
		}

		static void DoLoadScene(int index)
		{
			foreach (var g in roots.ToArray())
				if (!g.keepOnLoad) DestroyNow(g);
			var survivors = roots.ToArray();
			loadedScene = index;
			levelLoadTime = time;
			deferMessages = true;
			try { scenes[index].build(); }
			finally { deferMessages = false; }
			foreach (var g in roots.ToArray())
				if (!survivors.Contains(g) && g.activeInHierarchy) Activate(g);
			foreach (var g in survivors)
				foreach (var mb in Subtree(g, false).SelectMany(o => o.GetComponents<MonoBehaviour>()).ToArray())
					if (live.Contains(mb)) Send(mb, "OnLevelWasLoaded", index);
		}

		// ---- the frame loop ----

		static bool inFrame;

		/// <summary>Runs one frame: Start, Update, Invoke, coroutines, LateUpdate, the hooks, task
		/// continuations, end of frame, Destroy.</summary>
		public static void Frame() { RunInEngine(FrameBody); }

		static void FrameBody()
		{
			WaitForWorkers();
			inFrame = true;
			try
			{
				frameCount++;
				// Time grows by exactly FrameTime per frame, so 30 frames always make one second,
				// however long they take on the real clock; in Unity Time.time follows the real
				// time between frames.
				time += FrameTime;
				RunStarts();
				foreach (var mb in behaviours.ToArray())
					if (HasMethod(mb, "Update") && live.Contains(mb)) Call(mb, "Update");
				RunInvokes();
				RunCoroutines(false);
				RunStarts();
				foreach (var mb in behaviours.ToArray())
					if (HasMethod(mb, "LateUpdate") && live.Contains(mb)) Call(mb, "LateUpdate");
				foreach (var hook in FrameHooks.ToArray()) Guard(hook);
				Action[] later;
				lock (laterQueue) { later = laterQueue.ToArray(); laterQueue.Clear(); }
				foreach (var action in later) Guard(action);
				scheduler.Drain();
				RunCoroutines(true);
				RunDestroyQueue();
				PlayerPrefs.Flush();
			}
			finally { inFrame = false; }
			if (sceneToLoad.HasValue)
			{
				int index = sceneToLoad.Value;
				sceneToLoad = null;
				RunInEngine(() => DoLoadScene(index));
			}
		}

		/// <summary>Saves what the phone keeps when the game ends: PlayerPrefs and the clock.</summary>
		public static void Shutdown()
		{
			PlayerPrefs.Save();
			Clock.Save();
		}

		/// <summary>Runs frames for that much game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 0; i < frames && !quitRequested; i++) Frame();
		}

		// ---- tasks: game code runs inside a task on the frame scheduler, so the continuations it
		// registers (ContinueWith) are queued there and run in the frame loop, on this thread ----

		sealed class FrameScheduler : TaskScheduler
		{
			readonly Queue<Task> queue = new Queue<Task>();
			protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return TryExecuteTask(task); }
			protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
			internal void Drain()
			{
				while (true)
				{
					Task next;
					lock (queue) { if (queue.Count == 0) return; next = queue.Dequeue(); }
					TryExecuteTask(next);
				}
			}
		}
		static readonly FrameScheduler scheduler = new FrameScheduler();
		static readonly List<Action> laterQueue = new List<Action>();

		/// <summary>Runs the action in the engine's context: continuations of tasks it starts run in the frame loop.</summary>
		public static void RunInEngine(Action action)
		{
			if (TaskScheduler.Current == scheduler) { action(); return; }
			var task = new Task(action);
			task.RunSynchronously(scheduler);
			if (task.IsFaulted) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
		}

		/// <summary>Runs the action in the next frame, after LateUpdate: where the stand-ins complete their tasks.</summary>
		public static void Later(Action action) { lock (laterQueue) laterQueue.Add(action); }

		// ---- threads that game code starts (a download thread) ----

		static int mainThread = Environment.CurrentManagedThreadId;
		static readonly List<System.Threading.Thread> workers = new List<System.Threading.Thread>();

		public static bool IsMainThread { get { return Environment.CurrentManagedThreadId == mainThread; } }

		/// <summary>A thread that game code starts (or a stand-in called from one) is registered here:
		/// each frame then begins once that thread has finished or sleeps, so runs repeat.</summary>
		public static void AddWorker() { AddWorker(System.Threading.Thread.CurrentThread); }

		static void AddWorker(System.Threading.Thread thread)
		{
			lock (workers) if (!workers.Contains(thread)) workers.Add(thread);
		}

		static bool threadsWatched;

		/// <summary>Threads started by game code running in the frame loop are workers from their start.</summary>
		static void WatchThreads()
		{
			if (threadsWatched) return;
			threadsWatched = true;
			new HarmonyLib.Harmony("engine-threads").Patch(typeof(System.Threading.Thread).GetMethod("Start", Type.EmptyTypes),
				postfix: new HarmonyLib.HarmonyMethod(typeof(Engine).GetMethod(nameof(ThreadStarted), BindingFlags.Static | BindingFlags.NonPublic)));
		}

		static void ThreadStarted(System.Threading.Thread __instance)
		{
			if (IsMainThread && TaskScheduler.Current == scheduler) AddWorker(__instance);
		}

		static void WaitForWorkers()
		{
			System.Threading.Thread[] list;
			lock (workers) { workers.RemoveAll(t => !t.IsAlive); list = workers.ToArray(); }
			var until = DateTime.UtcNow.AddSeconds(10);
			foreach (var t in list)
				while (t.IsAlive && (t.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0 && DateTime.UtcNow < until)
					System.Threading.Thread.Sleep(1);
		}

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				var list = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (var mb in list)
				{
					if (mb.destroyed) continue;
					if (!live.Contains(mb)) { deferredStart.Add(mb); continue; }
					var m = FindMethod(mb.GetType(), "Start");
					if (m == null) continue;
					if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					{
						IEnumerator e = null;
						Guard(() => e = (IEnumerator)m.Invoke(mb, null));
						if (e != null) StartCoroutine(mb, e, null);
					}
					else Call(mb, "Start");
				}
			}
		}
		static readonly HashSet<MonoBehaviour> deferredStart = new HashSet<MonoBehaviour>();

		// ---- messages ----

		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, bool[]> frameMethods = new Dictionary<Type, bool[]>();

		/// <summary>Whether the object's class has Update or LateUpdate, asked once per class.</summary>
		static bool HasMethod(MonoBehaviour mb, string name)
		{
			var type = mb.GetType();
			if (!frameMethods.TryGetValue(type, out var has))
				frameMethods[type] = has = new[] { FindMethod(type, "Update") != null, FindMethod(type, "LateUpdate") != null };
			return has[name == "Update" ? 0 : 1];
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methodCache.TryGetValue((type, name), out var cached)) return cached;
			MethodInfo found = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(AnyInstance).Where(m => m.Name == name && !m.IsGenericMethod)
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			methodCache[(type, name)] = found;
			return found;
		}

		/// <summary>Calls a message method if the object has one; exceptions are logged, as the engine does.</summary>
		internal static object Call(MonoBehaviour mb, string name, object arg = null)
		{
			var m = FindMethod(mb.GetType(), name);
			if (m == null) return null;
			var ps = m.GetParameters();
			object result = null;
			Guard(() => result = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? DefaultOf(ps[0].ParameterType) }));
			return result;
		}
		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		/// <summary>SendMessage: an IEnumerator result runs as a coroutine.</summary>
		internal static void Send(MonoBehaviour mb, string name, object arg)
		{
			if (Call(mb, name, arg) is IEnumerator e) StartCoroutine(mb, e, null);
		}

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			catch (Exception ex) { Debug.LogException(ex); }
		}

		/// <summary>Sends OnApplicationPause(paused) to every live behaviour, as the device does when the app goes to the background.</summary>
		public static void Pause(bool paused)
		{
			foreach (var mb in behaviours.ToArray()) if (live.Contains(mb)) Call(mb, "OnApplicationPause", paused);
		}

		internal static void Created(Component c)
		{
			if (c is MonoBehaviour mb && c.go.inScene) behaviours.Add(mb);
			if (!deferMessages && c.go.inScene && c.go.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.destroyed || !c.go.inScene) return;
			if (awoken.Add(c) && c is MonoBehaviour mb)
			{
				Call(mb, "Awake");
				pendingStart.Add(mb);
			}
			if (c is Behaviour b && b.enabledValue && !b.destroyed && b.go.activeInHierarchy && live.Add(b))
			{
				if (b is MonoBehaviour m)
				{
					if (deferredStart.Remove(m)) pendingStart.Add(m);
					Call(m, "OnEnable");
				}
				else b.OnEnableInternal();
			}
		}

		static void Sleep(Component c)
		{
			if (c is Behaviour b && live.Remove(b))
			{
				if (b is MonoBehaviour m) Call(m, "OnDisable");
				else b.OnDisableInternal();
			}
		}

		internal static void Activate(GameObject g)
		{
			if (deferMessages || !g.inScene) return;
			foreach (var o in Subtree(g, false).ToArray())
				foreach (var c in o.components.ToArray())
					if (o.activeInHierarchy) Wake(c);
		}

		internal static void Deactivate(GameObject g)
		{
			foreach (var o in Subtree(g, true).ToArray())
				foreach (var c in o.components.ToArray())
				{
					Sleep(c);
					if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
				}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (deferMessages || !b.go.inScene) return;
			if (b.enabledValue) Wake(b);
			else Sleep(b);
		}

		internal static void EnterScene(GameObject g)
		{
			foreach (var o in Subtree(g, true).ToArray())
			{
				o.inScene = true;
				foreach (var c in o.components) if (c is MonoBehaviour mb && !behaviours.Contains(mb)) behaviours.Add(mb);
			}
		}

		internal static void ChildrenChanged(Transform parent)
		{
			if (!parent.go.inScene) return;
			foreach (var mb in parent.go.GetComponents<MonoBehaviour>())
				if (live.Contains(mb)) Call(mb, "OnTransformChildrenChanged");
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed || obj.destroyQueued) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
			obj.destroyQueued = t <= 0;
			destroyQueue.Add((obj, time + t));
		}

		static void RunDestroyQueue()
		{
			var due = destroyQueue.Where(d => d.time <= time).ToList();
			destroyQueue.RemoveAll(d => d.time <= time);
			foreach (var d in due) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject g)
			{
				var tree = Subtree(g, true).ToList();
				foreach (var o in tree) foreach (var c in o.components.ToArray()) { Sleep(c); }
				foreach (var o in Enumerable.Reverse(tree))
					foreach (var c in o.components.ToArray()) Remove(c, true);
				foreach (var o in tree) o.destroyed = true;
				var p = g.transform.parentValue;
				if (!ReferenceEquals(p, null)) { p.children.Remove(g.transform); ChildrenChanged(p); }
				roots.Remove(g);
			}
			else if (obj is Component c)
			{
				if (c is Transform) return;
				Sleep(c);
				Remove(c, false);
				c.go.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Remove(Component c, bool withObject)
		{
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, x => true);
				invokes.RemoveAll(i => i.owner == mb);
				if (awoken.Contains(mb)) Call(mb, "OnDestroy");
				behaviours.Remove(mb);
				pendingStart.Remove(mb);
				deferredStart.Remove(mb);
			}
			awoken.Remove(c);
			c.destroyed = true;
		}

		internal static void KeepOnLoad(Object target)
		{
			var g = target as GameObject ?? (target as Component)?.gameObject;
			if (ReferenceEquals(g, null)) return;
			g.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- finding ----

		internal static IEnumerable<GameObject> Subtree(GameObject g, bool includeInactive)
		{
			if (!includeInactive && !g.activeInHierarchy) yield break;
			yield return g;
			foreach (var child in g.transform.children.ToArray())
			{
				if (child.destroyed || (!includeInactive && !child.go.activeSelfValue)) continue;
				foreach (var o in Subtree(child.go, includeInactive)) yield return o;
			}
		}

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (var r in roots.ToArray()) foreach (var o in Subtree(r, true)) yield return o;
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			foreach (var g in AllSceneObjects())
			{
				if (!includeInactive && !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static IEnumerable<Object> AllObjects(Type type)
		{
			foreach (var o in FindObjects(type, true)) yield return o;
			foreach (var p in prefabs.Values)
			{
				var g = p as GameObject ?? (p as Component)?.gameObject;
				if (ReferenceEquals(g, null)) { if (type.IsInstanceOfType(p)) yield return p; continue; }
				foreach (var o in Subtree(g, true))
					foreach (var c in o.components) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		/// <summary>The active object named so, or at the path A/B/C; the last one found wins, as it is drawn on top.</summary>
		public static GameObject Find(string path) { return FindAll(path).LastOrDefault(); }

		/// <summary>Every active object at that path, in hierarchy order.</summary>
		public static IEnumerable<GameObject> FindAll(string path)
		{
			var parts = path.TrimStart('/').Split('/');
			foreach (var g in AllSceneObjects())
			{
				if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
				var t = g.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--)
				{
					t = t.parentValue;
					ok = !ReferenceEquals(t, null) && t.go.name == parts[i];
				}
				if (ok && (!path.StartsWith("/") || ReferenceEquals(t.parentValue, null))) yield return g;
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			var co = new Coroutine(owner, routine, methodName);
			if (!owner.go.activeInHierarchy || owner.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines.Where(c => c.owner == owner && which(c)).ToArray()) { co.done = true; coroutines.Remove(co); }
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done || co.startedFrame == frameCount && co.wait == null) continue;
				if (co.wait is WaitForEndOfFrame != endOfFrame) continue;
				if (!Ready(co.wait)) continue;
				Step(co);
			}
		}

		static bool Ready(object wait)
		{
			switch (wait)
			{
				case null: return true;
				case WaitForSeconds w: return time >= w.until;
				// WaitForSecondsRealtime is checked against game time here, the same clock as
				// WaitForSeconds, unlike Unity, which counts it in unscaled real time. In this
				// loop both waits therefore last the same number of frames.
				case WaitForSecondsRealtime w: return time >= w.until;
				case CustomYieldInstruction c: return !c.keepWaiting;
				case Coroutine c: return c.done;
				case AsyncOperation a: return a.isDone;
				default: return true;
			}
		}

		static void Step(Coroutine co)
		{
			co.startedFrame = frameCount;
			co.wait = null;
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool moved = false;
				try { moved = top.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex is TargetInvocationException t ? t.InnerException : ex);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) w.until = time + w.seconds;
				// The realtime wait's deadline is likewise set from game time and not from the
				// real clock.
				if (y is WaitForSecondsRealtime wr) wr.until = time + wr.seconds;
				if (y is Coroutine c && c.done) continue;
				co.wait = y;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		class InvokeCall
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			if (FindMethod(owner.GetType(), method) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			invokes.Add(new InvokeCall { owner = owner, method = method, time = time + Mathf.Max(0f, delay), repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Any(i => i.owner == owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (var call in invokes.OrderBy(i => i.time).ToArray())
			{
				if (call.time > time || !invokes.Contains(call)) continue;
				if (call.repeat > 0) call.time += call.repeat;
				else invokes.Remove(call);
				if (call.owner.destroyed) { invokes.Remove(call); continue; }
				if (!call.owner.go.activeInHierarchy) continue;
				Send(call.owner, call.method, null);
			}
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation = null)
		{
			if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (ReferenceEquals(source, null)) return CloneAsset(original);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool was = deferMessages;
			deferMessages = true;
			GameObject copy;
			try
			{
				copy = CopyTree(source, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
					else if (pair.Key is Transform ft) CopyTransform(ft, (Transform)pair.Value);
				copy.name = source.name + "(Clone)";
				if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
				if (position.HasValue) copy.transform.position = position.Value;
				if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			}
			finally { deferMessages = was; }
			if (copy.activeInHierarchy) Activate(copy);
			return original is GameObject ? copy : (Object)map[original];
		}

		static Object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			foreach (var f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			var g = new GameObject(source.name);
			g.activeSelfValue = source.activeSelfValue;
			g.tag = source.tag;
			g.layer = source.layer;
			map[source] = g;
			map[source.transform] = g.transform;
			foreach (var c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				if (n is MonoBehaviour mb && g.inScene) behaviours.Add(mb);
				map[c] = n;
			}
			foreach (var child in source.transform.children)
			{
				if (child.destroyed) continue;
				var cg = CopyTree(child.go, map);
				cg.transform.parentValue = g.transform;
				roots.Remove(cg);
				g.transform.children.Add(cg.transform);
			}
			return g;
		}

		static void CopyTransform(Transform from, Transform to)
		{
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (from is RectTransform rf && to is RectTransform rt)
			{
				rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot;
				rt.sizeDelta = rf.sizeDelta; rt.offsetMin = rf.offsetMin; rt.offsetMax = rf.offsetMax;
			}
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		internal static FieldInfo[] AllFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var cached)) return cached;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetFields(AnyInstance));
			return fieldCache[type] = list.ToArray();
		}

		static readonly Type[] CoreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

		/// <summary>Copies what the engine serializes: public and [SerializeField] fields of serializable types.</summary>
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			foreach (var f in AllFields(from.GetType()))
			{
				if (CoreTypes.Contains(f.DeclaringType)) continue;
				if (f.IsInitOnly || !IsSerialized(f)) continue;
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
			}
			if (from is Behaviour bf) ((Behaviour)to).enabledValue = bf.enabledValue;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializable(f.FieldType);
		}

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			if (t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.Events") return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
		}

		/// <summary>A serialized class's object, as the engine makes it: with its parameterless
		/// constructor when it has one, else without running a constructor.</summary>
		internal static object NewSerialized(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		static object CopyValue(object value, Type type, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (value is Array arr)
			{
				var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var item in list) copy.Add(CopyValue(item, t.GetGenericArguments()[0], map));
				return copy;
			}
			if (value is Events.UnityEventBase ev) return ev.CloneFor(map);
			if (t.IsValueType && t.Namespace == "UnityEngine") return value;
			var obj = t.IsValueType ? value : NewSerialized(t);
			foreach (var f in AllFields(t))
				if (!f.IsInitOnly && IsSerialized(f)) f.SetValue(obj, CopyValue(f.GetValue(value), f.FieldType, map));
			return obj;
		}
	}
}
