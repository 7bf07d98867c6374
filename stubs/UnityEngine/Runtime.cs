// Stand-in for the engine's player loop: what Unity does between frames. The console host (host/) and the
// tests drive it: LoadScene builds a scene through SceneBuilder, Frame runs one frame on a simulated clock
// (Awake, Start, Update, coroutines, LateUpdate, end of frame, destruction, scene changes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Runtime
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
		static string pendingScene;
		static bool buildingScene;
		internal static int holdAwake;

		/// <summary>Builds the objects of a scene by name; set by the host.</summary>
		public static Action<string> SceneBuilder;
		/// <summary>Called with (source name, dsp time) for every sound played or scheduled.</summary>
		public static Action<string, double> OnSound;
		public static bool PrintSounds;
		public static bool QuitRequested;
		public static string LoadedScene = string.Empty;
		/// <summary>Real milliseconds each frame leaves to server callbacks on other threads.</summary>
		public static int FrameSleepMilliseconds = 1;

		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToArray(); } }

		/// <summary>Ends every object, scene-surviving ones too, and restarts the clock.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray()) DestroyNow(go);
			objects.Clear();
			coroutines.Clear();
			sceneLoads.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			QuitRequested = false;
			LoadedScene = string.Empty;
			Time.Reset();
			Input.keysUp.Clear();
		}

		/// <summary>Replaces the scene now: ends its objects (not DontDestroyOnLoad ones), builds the new one,
		/// then wakes the new objects, as a scene load does.</summary>
		public static void LoadScene(string name)
		{
			foreach (var go in objects.ToArray())
			{
				if (go.transform.parent == null && !go.transform.root.gameObject.dontDestroyOnLoad) DestroyNow(go);
			}
			foreach (var op in sceneLoads) op.isDone = true;
			sceneLoads.Clear();
			LoadedScene = name;
			buildingScene = true;
			try { SceneBuilder?.Invoke(name); }
			finally { buildingScene = false; }
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) Activated(go);
		}

		/// <summary>Takes an object out of the scene so that it only serves as a template to clone
		/// (Instantiate, NGUITools.AddChild), as a prefab asset does.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.isPrefab = true;
			foreach (var t in go.GetComponentsInChildren<Transform>(true)) objects.Remove(t.gameObject);
			return go;
		}

		internal static void RequestLoad(string name) { pendingScene = name; }
		internal static AsyncOperation RequestLoadAsync(string name)
		{
			// Progress starts at 0.9 and isDone turns true only when the scene loads, at the end
			// of the next Frame if allowSceneActivation is true; in Unity progress rises while the
			// load runs over several frames.
			var op = new AsyncOperation { sceneName = name, progress = 0.9f };
			sceneLoads.Add(op);
			return op;
		}

		/// <summary>Runs frames for the given simulated seconds.</summary>
		public static void Run(float seconds, float deltaTime = 1f / 60f)
		{
			for (float t = 0; t < seconds && !QuitRequested; t += deltaTime) Frame(deltaTime);
		}

		public static void Frame(float deltaTime = 1f / 60f)
		{
			if (FrameSleepMilliseconds > 0) System.Threading.Thread.Sleep(FrameSleepMilliseconds);
			Time.Advance(deltaTime);

			var behaviours = LiveBehaviours();
			foreach (var b in behaviours)
			{
				if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
				{
					b.started = true;
					var result = CallMessage(b, "Start", null);
					if (result is IEnumerator e) StartCoroutine(b, e);
				}
			}
			// The loop sends only Awake, Start, Update, LateUpdate and OnDestroy; FixedUpdate,
			// OnEnable, OnDisable and OnApplicationQuit are never sent, unlike in Unity.
			foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) CallMessage(b, "Update", null);
			RunCoroutines(false);
			foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) CallMessage(b, "LateUpdate", null);
			RunCoroutines(true);
			Input.keysUp.Clear();

			foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
			destroyQueue.Clear();

			var activated = sceneLoads.FirstOrDefault(op => op.allowSceneActivation);
			if (pendingScene != null || activated != null)
			{
				var name = pendingScene ?? activated.sceneName;
				pendingScene = null;
				LoadScene(name);
			}
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray())
			{
				if (go.destroyed) continue;
				foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m) list.Add(m);
			}
			return list;
		}

		/// <summary>Wakes the components of an object that has just become active (not while a scene is
		/// being built: the scene wakes as a whole afterwards).</summary>
		internal static void Activated(GameObject go)
		{
			if (buildingScene || holdAwake > 0 || !go.activeInHierarchy || go.transform.root.gameObject.isPrefab) return;
			foreach (var c in go.components.ToArray())
			{
				if (c is MonoBehaviour m && !m.awoken && !m.destroyed)
				{
					m.awoken = true;
					CallMessage(m, "Awake", null);
				}
			}
			foreach (var child in go.transform.children.ToArray()) Activated(child.gameObject);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) DestroyNow(c);
				go.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour m && m.awoken) CallMessage(m, "OnDestroy", null);
				c.destroyed = true;
				if (!(c is Transform)) c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name)
		{
			lock (methodCache)
			{
				if (!methodCache.TryGetValue((type, name), out var found))
				{
					var list = new List<MethodInfo>();
					for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					{
						list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !list.Any(l => l.GetBaseDefinition() == m.GetBaseDefinition())));
					}
					methodCache[(type, name)] = found = list.ToArray();
				}
				return found;
			}
		}

		static object CallMessage(Component c, string name, object arg)
		{
			var m = Methods(c.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return null;
			try { return m.Invoke(c, null); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
		}

		/// <summary>Calls a message (SendMessage) on one component; true when it had the method.</summary>
		internal static bool Invoke(Component c, string name, object arg)
		{
			var methods = Methods(c.GetType(), name);
			var m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
				?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return false;
			try
			{
				var result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (result is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			return true;
		}

		internal static void Sound(string source, double at)
		{
			if (PrintSounds) Debug.Log(string.Format("[sound] {0} at {1:0.000}", source, at));
			OnSound?.Invoke(source, at);
		}

		internal static string PathOf(GameObject go)
		{
			return go.transform.parent == null ? "/" + go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var c in coroutines) if (c.owner == owner) c.done = true;
		}

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception ex) { Debug.LogException(ex); more = false; }
			if (!more) { c.done = true; c.waitingOn = null; return; }
			var current = c.routine.Current;
			if (current is IEnumerator nested) current = StartCoroutine(c.owner, nested);
			c.waitingOn = current;
			c.readyFrame = Time.frameCount + 1;
			if (current is WaitForSeconds w) c.readyTime = Time.time + w.seconds;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			var w = c.waitingOn;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= c.readyTime;
			if (w is Coroutine inner) return inner.done;
			if (w is AsyncOperation op) return op.isDone;
			// WaitForFixedUpdate also lands here and resumes the next frame like a null yield,
			// since no fixed step runs; Unity resumes it after FixedUpdate.
			return Time.frameCount >= c.readyFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (Ready(c, endOfFrame)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitingOn;
		internal int readyFrame;
		internal float readyTime;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
