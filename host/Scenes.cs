// What Unity's scene files would hold: for each scene the code loads, its objects and components, each object
// named after the field that holds it, wired as the inspector would wire them. Placeholder art: sprites with no
// image; silent clips. Scene-wide objects (Message, LoadingPanel, ...) are shared by every field that names them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Parts is the number of drum parts and matches the eleven names in Instruments. Steps is the
	/// number of step keys.
	/// </summary>
	const int Parts = 11, Steps = 16;

	// Game types that a scene holds more than once; any other game component is one per scene.
	static readonly Type[] manyPerScene = { typeof(ScoreCellManager), typeof(TRKey), typeof(InstSelectKey) };

	/// <summary>
	/// The root of the scene being built, set at the start of Build. Add, and Fill's search for a
	/// shared object, both work from it, so they are only meaningful while a scene is being built.
	/// </summary>
	static Transform root;

	/// <summary>Points the server at data/, the device's files at a fresh folder, and the engine at the
	/// scene builder.</summary>
	public static void Setup(string dataDirectory = null)
	{
		// With no directory given, the data folder is searched for upward from the executable.
		Parse.ParseClient.Initialize(dataDirectory ?? FindData());
		// A new folder under the temp directory on every Setup, so the device's files from an
		// earlier run are never seen. Nothing here deletes the folder.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		Runtime.SceneBuilder = Build;
	}

	public static string FindData()
	{
		// Walks up from the executable's folder and stops at the first ancestor that has
		// data/server, returning that ancestor's data folder. If none is found, falls back to
		// "data" under the current directory, whether or not it exists.
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (Directory.Exists(Path.Combine(dir.FullName, "data", "server"))) return Path.Combine(dir.FullName, "data");
		}
		return Path.GetFullPath("data");
	}

	/// <summary>Loads the first scene ("SocialLogin" is the social login panel on its own).</summary>
	public static void Start(string scene)
	{
		Runtime.LoadScene(scene);
	}

	public static void Build(string scene)
	{
		// Each scene gets its own root object named after the scene.
		root = new GameObject(scene).transform;
		// Runs before the scene's own objects, so that Fill finds Message and LoadingPanel under
		// the root and shares them instead of making copies.
		Common();
		switch (scene)
		{
			case "S00Top":
			// Both names build the same top screen.
			case "S00Splash": Top(); break;
			case "S01Menu": Menu(); break;
			case "S10Main": Stage(); break;
			case "S20TRLite": TRLite(); break;
			case "S99Development": Development(); break;
			case "SocialLogin": Fill(Add<SocialLoginPanel>("socialLoginPanel")); break;
			default: throw new ArgumentException("No scene called " + scene);
		}
		// Only the top screen, the social login and the stage start behind the loading panel.
		if (scene == "S01Menu" || scene == "S20TRLite" || scene == "S99Development")
		{
			// FindObjectOfType finds the LoadingPanel made in Common.
			UnityEngine.Object.FindObjectOfType<LoadingPanel>().showOnLoad = false;
		}
	}

	// Every scene has the sound effects and the shared dialogs.
	static void Common()
	{
		// The SEManager is created only when FindObjectOfType finds none, and it is not put under
		// the root. A later Build reuses an existing one rather than adding a second.
		if (UnityEngine.Object.FindObjectOfType<SEManager>() == null)
		{
			var se = new GameObject("SEManager").AddComponent<SEManager>();
			Fill(se);
		}
		Fill(Add<Message>("message"));
		Fill(Add<LoadingPanel>("loadingPanel"));
	}

	static void Top()
	{
		var bgm = Add<AudioSource>("BGM");
		bgm.loop = true;
		bgm.playOnAwake = true;
		var top = Add<S00Top>("top");
		var webView = Add<WebView>("webView");
		// Assigned before Fill, which only fills empty fields, so the web view keeps this looping
		// BGM source rather than getting a new child.
		webView.bgm = bgm;
		Fill(webView);
		webView.gameObject.SetActive(false);
		// Also set before Fill(top) so Fill leaves the grid alone.
		top.buttonGrid = Add<UIGrid>("buttonGrid");
		// The buttons wait out of sight until the boot puts them into the grid; TR Lite's is there from the start.
		var hidden = new GameObject("hiddenButtons").transform;
		hidden.SetParent(root);
		// The zero scale makes IsVisible false for every button under it, so Find cannot reach
		// them while they sit here.
		hidden.localScale = Vector3.zero;
		top.trLiteButton = Create<UIButton>("trLiteButton", top.buttonGrid.transform);
		foreach (var name in new[] { "newsButton", "menuButton", "developmentButton", "logoutButton" })
		{
			// Sets S00Top's public field of the same name by reflection, so these names must match
			// its fields.
			typeof(S00Top).GetField(name).SetValue(top, Create<UIButton>(name, hidden));
		}
		// Fill runs after the manual wiring and fills only what is still empty.
		Fill(top);
		top.logoutOverlayPanel.gameObject.SetActive(false);
		// Lays out the grid with only trLiteButton in it.
		top.buttonGrid.Reposition();
		bgm.Play();
	}

	static void Menu()
	{
		var bgm = Add<AudioSource>("BGM");
		bgm.loop = true;
		bgm.Play();
		Add<LeftBarButtons>("leftBarButtons");
		Fill(Add<RankingPanel>("rankingPanel"));
		var left = Add<LeftPanel>("leftPanel");
		Fill(left);
		// coinChargePanel was created and filled recursively by Fill(left), which is why its grid
		// already exists here.
		var coinGrid = left.coinChargePanel.grid;
		for (int i = 0; i < 4; i++)
		{
			// Four coin buttons get a sprite and a UIButton before Fill, so the filled fields find
			// those components already present.
			var button = Create<CoinChargeButton>("coinChargeButton" + (i + 1), coinGrid.transform);
			button.gameObject.AddComponent<UISprite>();
			button.gameObject.AddComponent<UIButton>();
			Fill(button);
		}
		var detail = Add<SongDetailPanel>("songDetailPanel");
		detail.gameStartButton = Create<UIButton>("gameStartButton", detail.transform);
		Fill(detail.gameStartButton.gameObject.AddComponent<GameStartButton>());
		Fill(detail);
		// Starts one screen width to the right, which keeps it off screen for IsVisible and Find
		// until the game moves it.
		detail.transform.localPosition = new Vector3(Screen.width, 0);
		Create<SongDetailPanelBackground>("background", detail.transform).songDetailPanel = detail;
		for (int i = 0; i < 10; i++) Fill(Create<RankingListCell>("rankingListCell" + (i + 1), detail.rankingPanel.grid.transform));

		var list = Add<SongList>("songList");
		list.transform.localPosition = new Vector3(100, 0);
		var cell = new GameObject("songListCell");
		Fill(cell.AddComponent<SongListCell>());
		// The cell is filled before it becomes the prefab, so every copy carries its labels, lock
		// icon and button.
		list.songListCellPrefab = Runtime.MakePrefab(cell);
		list.scrollView = Create<UIScrollView>("scrollView", list.transform);
		list.grid = Create<UIGrid>("grid", list.scrollView.transform);
		list.grid.arrangement = UIGrid.Arrangement.Vertical;
		// The grid stacks cells vertically, 60 units apart.
		list.grid.cellHeight = 60;
		Fill(list);

		// The viewport camera shows part of the song list (NGUI's UIViewport).
		new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 1f;
		// The corners below sit at ±0.5 world units, which, with the main camera's orthographic
		// size of 1, frames the middle of the view.
		var viewport = Add<Camera>("viewportCamera").gameObject.AddComponent<UIViewport>();
		viewport.topLeft = Create<Transform>("topLeft", viewport.transform);
		viewport.bottomRight = Create<Transform>("bottomRight", viewport.transform);
		viewport.topLeft.position = new Vector3(-0.5f, 0.5f);
		viewport.bottomRight.position = new Vector3(0.5f, -0.5f);
	}

	static void Stage()
	{
		var main = Add<S10Main>("main");
		new GameObject("00BGTop").transform.SetParent(root);
		main.insts = Instruments(main.transform);
		// Step and part keys point back at S10Main here; the TR Lite scene passes its own script
		// instead.
		main.trKeyManager = StepKeys(main, null);
		main.instSelectKeyManager = PartKeys(main, null);
		foreach (var field in new[] { "patternPreviewCellManager", "fillInPreviewCellManager", "playerSequencedCellManager" })
		{
			// ScoreCellManager is listed in manyPerScene, so Fill never shares one of these three.
			// Each is a separate child with its own prefabs, and each is assigned to S10Main by
			// field name before Fill(main), so Fill keeps it.
			var cells = Create<ScoreCellManager>(field, main.transform);
			cells.ScoreCellObj = ScoreCellPrefab();
			var popup = new GameObject("popUpScore");
			popup.AddComponent<UILabel>();
			popup.AddComponent<UISprite>();
			cells.PopUpScoreObj = Runtime.MakePrefab(popup);
			Fill(cells);
			typeof(S10Main).GetField(field).SetValue(main, cells);
		}
		main.itemPreviewCellManager = Create<ItemScoreCellManager>("itemPreviewCellManager", main.transform);
		var item = new GameObject("itemScoreCell");
		item.AddComponent<UISprite>();
		item.AddComponent<ItemScoreCell>();
		main.itemPreviewCellManager.ItemScoreCellObj = Runtime.MakePrefab(item);
		var icon = new GameObject("lifeEffectIcon");
		icon.AddComponent<UISprite>();
		main.lifeEffectIconPrefab = Runtime.MakePrefab(icon);
		main.tutorialManager = Create<TutorialManager>("tutorialManager", main.transform);
		// The disabled collider makes Touchable false, so the tutorial manager cannot be tapped or
		// found by name.
		main.tutorialManager.gameObject.AddComponent<BoxCollider2D>().enabled = false;
		Fill(main.tutorialManager);
		// gestureIcon was made by Fill(tutorialManager) as a sprite object. This puts
		// gestureIconSprite under it, in place of whatever Fill had assigned.
		main.tutorialManager.gestureIconSprite = Create<UISprite>("gestureIconSprite", main.tutorialManager.gestureIcon.transform);
		Fill(main);
		// Fill gave bgm a silent clip through Create; it is cleared here.
		main.bgm.clip = null;
		// Moves the best score bar under the container.
		main.stageClearPanel.bestScoreBar.transform.SetParent(main.stageClearPanel.container.transform);
		foreach (var go in new[] { main.stageClearPanel.gameObject, main.tutorialClearPanel, main.gameOverPanel,
			main.tutorialManager.gameObject, main.inputNoteAutomaticallyCharactor, main.disturbNoteCharactor,
			main.stageClearPanel.bestScoreUpIcon, main.stageClearPanel.rankUpIcon, main.stageClearPanel.rankDownIcon,
			main.stageClearPanel.shareButton.gameObject, main.stageClearPanel.retryButton.gameObject,
			main.stageClearPanel.closeButton.gameObject, main.tutorialManager.nextButton, main.tutorialManager.gestureIcon,
			main.tutorialManager.musicScoreAreaHigilighter, main.tutorialManager.controlAreaHigilighter,
			main.tutorialManager.selectPartHighlighter, main.tutorialManager.pushNoteHighlighter })
		{
			// Everything in this list starts inactive, so IsVisible ignores it and its children
			// until the game shows it.
			go.SetActive(false);
		}
		// Placeholder art for what the player watches: the tutorial's pieces and the end-of-stage panels.
		foreach (var go in new[] { main.tutorialClearPanel, main.gameOverPanel, main.lifeInfinityIcon, main.tutorialManager.nextButton,
			main.tutorialManager.gestureIcon, main.tutorialManager.musicScoreAreaHigilighter, main.tutorialManager.controlAreaHigilighter,
			main.tutorialManager.selectPartHighlighter, main.tutorialManager.pushNoteHighlighter })
		{
			// Each object's UISprite is named after the object, so Show prints, for example,
			// "[gameOverPanel]". GameObject fields filled by Fill always carry a UISprite, which
			// this relies on.
			go.GetComponent<UISprite>().spriteName = go.name;
		}
		var pause = Add<UIButton>("pauseButton");
		// The pause button is wired through NGUI's onClick, as the inspector would wire it.
		EventDelegate.Add(pause.onClick, main.OnClickPauseButton);
		Fill(Add<ScrollMessageManager>("scrollMessage"));
	}

	static void TRLite()
	{
		var lite = Add<S20TRLite>("trLite");
		lite.insts = Instruments(lite.transform);
		lite.trKeyManager = StepKeys(null, lite);
		lite.instSelectKeyManager = PartKeys(null, lite);
		var mixer = new AudioMixer { name = "mixer" };
		// One mixer group per part, all in the same mixer.
		lite.instFaders = Enumerable.Range(0, Parts).Select(i => new AudioMixerGroup { name = "fader" + i, audioMixer = mixer }).ToArray();
		Fill(lite);
		var play = Create<UIButton>("playButton", lite.transform).gameObject.AddComponent<TRLitePlayStartButton>();
		play.mainScript = lite;
		var bpm = Create<UISlider>("bpmSlider", lite.transform);
		// The starting value is set before the listener is added, so it does not call
		// OnChangeBpmSlider.
		bpm.value = 0.4f;
		EventDelegate.Add(bpm.onChange, () => lite.OnChangeBpmSlider(bpm));
		for (int i = 0; i < Parts; i++)
		{
			var slider = Create<UISlider>("fader" + i, lite.transform);
			slider.value = 0.7f;
			var fader = slider.gameObject.AddComponent<InstVolumeFader>();
			fader.num = i;
			// slider and fader are declared inside the loop, so each lambda reports its own fader.
			EventDelegate.Add(slider.onChange, () => lite.OnChangeInstVolumeFader(slider, fader));
		}
		var back = Create<UIButton>("backButton", lite.transform);
		EventDelegate.Add(back.onClick, lite.OnClickBackButton);
	}

	static void Development()
	{
		var dev = Add<S99Development>("development");
		var prefab = new GameObject("selectMusicButton");
		Create<Text>("Text", prefab.transform);
		dev.selectMusicButtonPrefab = Runtime.MakePrefab(prefab).AddComponent<Button>();
		dev.listContent = Create<Transform>("listContent", dev.transform);
		dev.settingsPanel = Create<Transform>("settingsPanel", dev.transform).gameObject;
		dev.urlInput = Create<InputField>("urlInput", dev.settingsPanel.transform);
		dev.namesInput = Create<InputField>("namesInput", dev.settingsPanel.transform);
		UButton("saveButton", dev.settingsPanel.transform, dev.SaveSettings);
		UButton("cancelButton", dev.settingsPanel.transform, dev.CancelSettings);
		// Inactive, so the settings inputs and the save and cancel buttons cannot be found until
		// ShowSettings activates them.
		dev.settingsPanel.SetActive(false);
		dev.coin = Create<Text>("coin", dev.transform);
		UButton("settingsButton", dev.transform, dev.ShowSettings);
		UButton("addCoinButton", dev.transform, dev.AddCoin);
		UButton("backButton", dev.transform, dev.GoToTop);
	}

	static void UButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
	{
		var button = Create<Button>(name, parent);
		// The caption equals the name, so Find matches the button by either one.
		Create<Text>("Text", button.transform).text = name;
		button.onClick.AddListener(action);
	}

	static DrumInstrument[] Instruments(Transform parent)
	{
		// One AudioSource per part, named after the part. Create gives each a silent clip.
		string[] names = { "BD", "SD", "LT", "MT", "HT", "RS", "HC", "CH", "OH", "CC", "RC" };
		return names.Select(n =>
		{
			var source = Create<AudioSource>(n, parent);
			return source.gameObject.AddComponent<DrumInstrument>();
		}).ToArray();
	}

	static TRKeyManager StepKeys(S10Main main, S20TRLite lite)
	{
		// Unity's bool conversion on main chooses the parent; exactly one of main and lite is
		// expected to be non-null.
		var manager = Create<TRKeyManager>("trKeyManager", (main ? main.transform : lite.transform));
		var effect = new GameObject("playEffect");
		effect.AddComponent<UISprite>();
		Runtime.MakePrefab(effect);
		manager.trKeys = Enumerable.Range(0, Steps).Select(i =>
		{
			var key = Create<UIButton>("trKey" + i, manager.transform).gameObject.AddComponent<TRKey>();
			// The keys are spaced 66 apart: key 0 is at x = -495 and key 15 at x = 495, both at y
			// = -280.
			key.transform.localPosition = new Vector3(-495 + 66 * i, -280);
			key.mainScript = main;
			key.drumMachineScript = lite;
			key.keyNum = i;
			key.btn = key.GetComponent<UIButton>();
			key.effectObj = effect;
			key.playEffectContainer = manager.gameObject;
			key.guide = Create<UISprite>("guide", key.transform);
			key.guide.gameObject.SetActive(false);
			return key;
		}).ToArray();
		return manager;
	}

	static InstSelectKeyManager PartKeys(S10Main main, S20TRLite lite)
	{
		var manager = Create<InstSelectKeyManager>("instSelectKeyManager", (main ? main.transform : lite.transform));
		manager.instKeys = Enumerable.Range(0, Parts).Select(i =>
		{
			var button = Create<UIButton>("instKey" + i, manager.transform);
			// The part keys form a column at x = -540, from y = -120 for part 0 up to y = 120 for
			// part 10.
			button.transform.localPosition = new Vector3(-540, -120 + 24 * i);
			var key = button.gameObject.AddComponent<InstSelectKey>();
			key.mainScript = main;
			key.drumMachineScript = lite;
			key.num = i;
			key.guide = Create<UISprite>("guide", key.transform);
			key.guide.gameObject.SetActive(false);
			// instKeys holds the UIButtons, not the InstSelectKey components added to them.
			return button;
		}).ToArray();
		return manager;
	}

	static GameObject ScoreCellPrefab()
	{
		var cell = new GameObject("scoreCell");
		cell.AddComponent<UISprite>();
		var scoreCell = cell.AddComponent<ScoreCell>();
		scoreCell.icon = Create<UISprite>("icon", cell.transform);
		scoreCell.icon.gameObject.SetActive(false);
		return Runtime.MakePrefab(cell);
	}

	/// <summary>An object under the scene's root with that component.</summary>
	static T Add<T>(string name) where T : Component
	{
		return Create<T>(name, root);
	}

	static T Create<T>(string name, Transform parent) where T : Component
	{
		return (T)Create(typeof(T), name, parent);
	}

	static Component Create(Type type, string name, Transform parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		// A request for Transform gets a bare object and no added component.
		if (type == typeof(Transform)) return go.transform;
		// Every UIButton gets a UISprite first, as NGUI buttons have.
		if (type == typeof(UIButton)) go.AddComponent<UISprite>();
		var c = go.AddComponent(type);
		// Each AudioSource gets a silent clip of 8000 samples on one channel at 8000 Hz, which is
		// one second long.
		if (c is AudioSource source) source.clip = AudioClip.Create(name, 8000, 1, 8000, false);
		return c;
	}

	// The stand-ins' components (NGUI, iTween, the web view) are in the global namespace too.
	static readonly Type[] standIns = { typeof(UIWidget), typeof(UIButton), typeof(UIInput), typeof(UIGrid), typeof(UIScrollView),
		typeof(UIProgressBar), typeof(iTween), typeof(WebViewObject) };

	static bool IsGameType(Type t)
	{
		return typeof(MonoBehaviour).IsAssignableFrom(t) && t.Namespace == null && !standIns.Any(s => s.IsAssignableFrom(t));
	}

	/// <summary>Gives every empty object field of a component what the inspector would: the scene's one
	/// object of a game type, or a new child object named after the field.</summary>
	static void Fill(Component c)
	{
		// Walks from the concrete type up to MonoBehaviour, reading each level's declared public
		// fields once. Fields that are not UnityEngine objects, such as numbers, strings and
		// arrays, are left as they are.
		for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				// Unity's bool conversion makes a destroyed object count as empty, so it is
				// refilled.
				if (f.GetValue(c) is UnityEngine.Object o && o) continue;
				if (f.FieldType == typeof(GameObject))
				{
					// An empty GameObject field becomes a child object with a UISprite.
					f.SetValue(c, Create<UISprite>(f.Name, c.transform).gameObject);
				}
				else if (typeof(Component).IsAssignableFrom(f.FieldType))
				{
					// Searches the whole scene under the root, inactive objects included, and
					// takes the first instance in hierarchy order.
					var shared = IsGameType(f.FieldType) && !manyPerScene.Contains(f.FieldType)
						? root.GetComponentsInChildren<Component>(true).FirstOrDefault(f.FieldType.IsInstanceOfType)
						: null;
					if (shared == null)
					{
						shared = Create(f.FieldType, f.Name, c.transform);
						// A new game component is filled in turn, so the fill goes as deep as the
						// game's field types do.
						if (IsGameType(f.FieldType)) Fill(shared);
					}
					f.SetValue(c, shared);
				}
			}
		}
	}
}
