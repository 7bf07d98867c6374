// Stand-in for the engine's small services (Time, Application, Screen, Input, PlayerPrefs, Debug, Mathf,
// Random, vectors, colours, Camera, QualitySettings, BoxCollider2D), written from how the game's scripts call
// them. Time runs on the simulated clock that Runtime.Frame advances; PlayerPrefs live in memory for the run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Reads the simulated clock that Advance moves, so it grows only as frames run; in Unity
		/// it is the real time elapsed since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)clock; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		internal static double clock;

		internal static void Advance(float dt)
		{
			frameCount++;
			clock += dt;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
			clock = 0;
			timeScale = 1f;
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
	public enum SystemLanguage { English, Japanese, Unknown }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>
		/// Fixed at Android unless set, whatever machine runs the code, where Unity reports the
		/// platform actually running; code that branches on it takes the Android path.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>From the machine's locale (LANG "ja..." is Japanese), as Unity takes it from the device.</summary>
		public static SystemLanguage systemLanguage = (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
		/// <summary>
		/// Fixed as reachable over a local network unless set, where Unity reports the device's
		/// real connection.
		/// </summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		static string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-persistent");
		/// <summary>A folder that exists, as on a device.</summary>
		public static string persistentDataPath
		{
			get { System.IO.Directory.CreateDirectory(dataPath); return dataPath; }
			set { dataPath = value; }
		}
		public static int targetFrameRate = -1;

		[Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(string name) { Runtime.RequestLoad(name); }
		[Obsolete("Use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAsync(string name) { return Runtime.RequestLoadAsync(name); }

		/// <summary>
		/// Only logs and raises Runtime.QuitRequested, which ends the loop in Runtime.Run; Unity
		/// closes the player instead.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Runtime.QuitRequested = true;
		}

		/// <summary>
		/// Only logs the address, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1136 by 640 unless set, where Unity reports the real screen's size.
		/// </summary>
		public static int width = 1136;
		public static int height = 640;
	}



	public enum KeyCode { None, Escape }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		/// <summary>The host's escape command: the key is released in the next frame.</summary>
		public static void SimulateKeyUp(KeyCode key) { keysUp.Add(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		static T Get<T>(string key, T defaultValue)
		{
			lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		}
		static void Set(string key, object value) { lock (values) values[key] = value; }

		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { lock (values) return values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (values) values.Remove(key); }
		public static void DeleteAll() { lock (values) values.Clear(); }
		/// <summary>
		/// Does nothing: values stay in memory and are lost when the process ends, where Unity
		/// writes them to disk.
		/// </summary>
		public static void Save() { }
	}

	public static class Debug
	{
		static readonly object gate = new object();
		/// <summary>Receives every line logged; the default writes it to standard output.</summary>
		public static Action<string> Output = line => { lock (gate) Console.WriteLine(line); };

		public static void Log(object message) { Output(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { Output("[error] " + message); }
		public static void LogException(Exception exception) { Output("[exception] " + exception); }
	}

	public static class Mathf
	{
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Clamp01(float value) { return Math.Min(Math.Max(value, 0f), 1f); }
		public static float MoveTowards(float current, float target, float maxDelta)
		{
			return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static void InitState(int seed) { random = new System.Random(seed); }
		/// <summary>An int from min (inclusive) to max (exclusive).</summary>
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		/// <summary>
		/// NextDouble is always below 1, so max itself is never returned; Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}

	[Serializable]
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 up { get { return new Vector2(0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		/// <summary>
		/// Exact float comparison here and in Vector3; Unity's vector equality also counts nearly
		/// equal vectors as equal.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		/// <summary>Unsigned angle in degrees between two vectors.</summary>
		public static float Angle(Vector2 from, Vector2 to)
		{
			var d = from.magnitude * to.magnitude;
			if (d == 0) return 0;
			return (float)(Math.Acos(Math.Max(-1, Math.Min(1, (from.x * to.x + from.y * to.y) / d))) * 180 / Math.PI);
		}
		public override bool Equals(object o) { return o is Vector2 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2; }
		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
	}

	[Serializable]
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
		public override bool Equals(object o) { return o is Vector3 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	[Serializable]
	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color clear { get { return new Color(0, 0, 0, 0); } }
		public static Color red { get { return new Color(1, 0, 0, 1); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color c && c == this; }
		public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
		public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
		public override bool Equals(object o) { return o is Rect r && r == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ width.GetHashCode() >> 2 ^ height.GetHashCode(); }
		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	/// <summary>An orthographic camera: world units map to screen pixels around its position.</summary>
	public class Camera : Behaviour
	{
		[SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);
		[SerializeField] float m_OrthographicSize = 1f;

		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }

		public static Camera main
		{
			get
			{
				foreach (var go in Runtime.Objects)
				{
					var cam = go.GetComponent<Camera>();
					// Picks the camera by the object name "Main Camera"; Unity picks by the
					// MainCamera tag, whatever the name.
					if (cam != null && go.activeInHierarchy && go.name == "Main Camera") return cam;
				}
				return null;
			}
		}

		/// <summary>Half the screen height is orthographicSize world units; the camera's position is the
		/// screen's centre.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float unit = Screen.height / (2f * orthographicSize);
			var p = position - transform.position;
			return new Vector3(Screen.width / 2f + p.x * unit, Screen.height / 2f + p.y * unit, p.z);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public class Collider2D : Behaviour { }
	public class BoxCollider2D : Collider2D { }
}
