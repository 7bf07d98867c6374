// Shared setup: a fresh engine, server and device per test, and the player's side (taps, typing, waits).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test base that rebuilds global game state before each test and restores the console and sound
/// hooks after it, then drives the game by stepping frames through Runtime. Every wait helper loops
/// Runtime.Frame until a condition holds, so nothing advances unless a test calls these helpers.
/// Player-level helpers such as Register, LoginAs, GoToMenu and StartSong chain Do, Click and
/// WaitFor in the order a player would tap. Runner is an empty MonoBehaviour that exists only to
/// host coroutines started by RunCoroutine.
/// </summary>
public class Runner : MonoBehaviour { }

/// <summary>
/// xUnit creates a new instance for every test and disposes it afterwards, and test parallelization
/// is switched off because all of this state is static.
/// </summary>
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// Both lists are filled by the hooks installed in the constructor, and every read and write
	/// locks on the list itself.
	/// </summary>
	protected readonly List<string> Log = new List<string>();
	protected readonly List<string> Sounds = new List<string>();
	/// <summary>
	/// The Debug.Output hook that was installed before this test, put back in Dispose.
	/// </summary>
	readonly Action<string> output;

	protected GameTest()
	{
		Runtime.Reset();
		PlayerPrefs.DeleteAll();
		SaveDataManager.Instance.Clear();
		SettingsManager.Instance.Clear();
		SongListManager.Instance.Clear();
		SystemDataManager.Instance.Clear();
		CoinLogManager.Instance.Clear();
		ErrorLogManager.Instance.Clear();
		PlayLogManager.Instance.Clear();
		DevelopmentData.Instance.Clear();
		StatusHolder.SelectedStageName = "training";
		ParseClient.IsServerDown = false;
		Soomla.Store.StoreInventory.IsPaidForTest = false;
		// A fixed seed makes Unity's random sequence repeat from run to run.
		UnityEngine.Random.InitState(1);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.systemLanguage = SystemLanguage.English;
		output = Debug.Output;
		// The hooks are installed before Scenes.Setup, so anything logged during setup also lands
		// in Log.
		Debug.Output = line => { lock (Log) Log.Add(line); };
		Runtime.OnSound = (source, at) => { lock (Sounds) Sounds.Add(source); };
		Scenes.Setup();
		Runtime.FrameSleepMilliseconds = 1;
	}

	public void Dispose()
	{
		Debug.Output = output;
		Runtime.OnSound = null;
		ParseClient.IsServerDown = false;
		Soomla.Store.StoreInventory.IsPaidForTest = false;
		Runtime.Reset();
	}

	// Waiting and reading

	protected static bool Until(Func<bool> condition, float maxSeconds = 30)
	{
		// Time here counts frames, not wall clock: each pass adds 1/60 s, so 30 seconds allows
		// about 1800 frames. The check after the loop still counts a condition that becomes true
		// on the final frame.
		for (float t = 0; t < maxSeconds; t += 1f / 60f)
		{
			if (condition()) return true;
			Runtime.Frame();
		}
		return condition();
	}

	protected static void WaitFor(Func<bool> condition, string what, float maxSeconds = 30)
	{
		Assert.True(Until(condition, maxSeconds), "Timed out waiting for " + what);
	}

	protected static bool Visible(string name)
	{
		// Commands.Find throws ArgumentException when nothing matches, and that becomes false. Any
		// other exception still propagates.
		try { Commands.Find(name); return true; } catch (ArgumentException) { return false; }
	}

	protected static void Click(string name)
	{
		// Waits up to 600 frames for the target, then advances one frame so the tap's handler
		// takes effect.
		WaitFor(() => Visible(name), name + " to be visible", 10);
		Commands.Click(Commands.Find(name));
		Runtime.Frame();
	}

	protected static void Do(string command)
	{
		Assert.True(Commands.Execute(command));
		Runtime.Frame();
	}

	protected static string Label(string name)
	{
		return Commands.Find(name).GetComponent<UILabel>().text;
	}

	protected static T Get<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected bool Logged(string text)
	{
		lock (Log) return Log.Any(l => l.Contains(text));
	}

	protected int Played(string source)
	{
		lock (Sounds) return Sounds.Count(s => s == source);
	}

	/// <summary>Waits until the message dialog says text and can be closed.</summary>
	protected static void WaitMessage(string text, float maxSeconds = 30)
	{
		// Passes only when the text matches and the OK button is both enabled and visible. When no
		// dialog exists, the failure text shows an empty string.
		WaitFor(() => { var m = Get<Message>(); return m != null && m.label.text == text && m.okButton.enabled && Commands.IsVisible(m.okButton.gameObject); },
			"message " + text + " (shown: " + Get<Message>()?.label.text + ")", maxSeconds);
	}

	protected static void CloseMessage()
	{
		Commands.Click(Get<Message>().okButton.gameObject);
		Runtime.Run(0.5f);
	}

	protected static T Field<T>(object o, string name)
	{
		// Reads a private instance field by name. If the name is wrong, GetField returns null and
		// the call throws.
		return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
	}

	protected static void RunCoroutine(IEnumerator routine, float maxSeconds = 30)
	{
		// Each call adds a new host object that is never destroyed.
		var runner = new GameObject("runner").AddComponent<Runner>();
		var done = false;
		runner.StartCoroutine(Wrap(runner, routine, () => done = true));
		WaitFor(() => done, "coroutine", maxSeconds);
	}

	static IEnumerator Wrap(Runner runner, IEnumerator routine, Action then)
	{
		// Waiting on the nested coroutine means done is set only after the routine has fully
		// finished.
		yield return runner.StartCoroutine(routine);
		then();
	}

	// The server

	protected static List<ParseObject> Rows(string table)
	{
		// Blocks on the query's Result.
		return new ParseQuery<ParseObject>(table).FindAsync().Result.ToList();
	}

	protected static string DataDir { get { return Scenes.FindData(); } }

	// Getting somewhere the way the player does

	/// <summary>Top screen, registration through the login panel, boot finished, news closed.</summary>
	protected void Register(string username = "player01", string password = "secret99")
	{
		Scenes.Start("S00Top");
		Runtime.Run(1);
		Do("type usernameInput " + username);
		Do("type passwordInput " + password);
		Click("registrationButton");
		WaitBooted();
	}

	protected void LoginAs(string username, string password)
	{
		Scenes.Start("S00Top");
		Runtime.Run(1);
		Do("type usernameInput " + username);
		Do("type passwordInput " + password);
		Click("loginButton");
		WaitBooted();
	}

	protected void WaitBooted()
	{
		WaitFor(() => Logged("Game initialize finished."), "the boot to finish");
		// The web view is closed only if it exists and is active.
		if (GameObject.Find("WebViewObject") != null && Get<WebView>() != null && Get<WebView>().gameObject.activeSelf) Do("webview close");
		Runtime.Run(0.5f);
	}

	protected void GoToMenu()
	{
		Click("menuButton");
		WaitFor(() => Runtime.LoadedScene == "S01Menu", "the menu");
		Runtime.Run(1);
	}

	/// <summary>From the menu, taps the song and starts it; waits until the stage runs.</summary>
	protected void StartSong(string cell)
	{
		Click(cell + "/button");
		Runtime.Run(1);
		Click("gameStartButton");
		WaitFor(() => Runtime.LoadedScene == "S10Main", "the stage");
		WaitRunning();
	}

	protected static void WaitRunning()
	{
		WaitFor(() => Get<S10Main>() != null && Field<bool>(Get<S10Main>(), "isRunning"), "the stage to run");
	}

	protected static void Tap(int part, params int[] steps)
	{
		Click("instKey" + part);
		// Each tap waits for its key on its own, in the order given.
		foreach (var s in steps) Click("trKey" + s);
	}

	/// <summary>Lives left, the last refill secondsAgo on the game's clock.</summary>
	protected static void SetLife(int life, double secondsAgo = 0)
	{
		SaveDataManager.Instance.life = life;
		// With realtimeSinceStartup at 100 and secondsAgo at 30, this stores gameStartTime plus 70
		// seconds, which is 30 seconds before now on the game's clock.
		SaveDataManager.Instance.lifeLastIncreased = StatusHolder.gameStartTime.AddSeconds(Time.realtimeSinceStartup - secondsAgo);
	}

	/// <summary>A song of the list playing the given stage JSON.</summary>
	protected static SongListManager.Song AddSong(string stageName, string json, bool lifeInfinity = false, string bgmName = "")
	{
		var song = new SongListManager.Song { songNo = 9, songTitle = stageName, bpm = 120, level = "EASY", stageName = stageName,
			json = json, isLifeInfinity = lifeInfinity, bgmName = bgmName, mission1Score = 1, mission2Score = 2, mission3Score = 3 };
		SongListManager.Instance.songs.Add(song);
		return song;
	}

	protected static string StageJson(string name)
	{
		return File.ReadAllText(Path.Combine(DataDir, "server", "files", "stages", name + ".json"));
	}

	/// <summary>11 rows of 16: the listed cells (row, step, value) set, the rest 0.</summary>
	protected static string Pattern(params int[] cells)
	{
		var rows = new int[11, 16];
		// Reads the arguments in triples, and a trailing pair or single value is ignored. For
		// example, Pattern(2,5,1) puts 1 at index 5 of the third row and leaves every other cell
		// at 0.
		for (int i = 0; i + 2 < cells.Length; i += 3) rows[cells[i], cells[i + 1]] = cells[i + 2];
		return "[" + string.Join(",", Enumerable.Range(0, 11).Select(r => "[" + string.Join(",", Enumerable.Range(0, 16).Select(c => rows[r, c])) + "]")) + "]";
	}
}
