// The player's side of the host: each typed command becomes the tap, drag, swipe, typing or key press that the
// touch screen would give, sent to the scene's objects as NGUI and uGUI would send it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Commands
{
	/// <summary>
	/// Printed by "help" and named in several error messages. Nothing checks it against the switch
	/// in Execute, so a new command has to be added to both.
	/// </summary>
	public const string Help =
@"Commands:
  click NAME             tap an object (its name, or a path like loginPanel/loginButton)
  drag FROM OVER         press FROM and drag over OVER (step keys, part keys)
  swipe NAME DX DY       swipe on an object by (DX, DY)
  type NAME TEXT         type TEXT into an input (\n for a new line)
  slide NAME VALUE       set a slider to VALUE (0 to 1)
  escape                 press the back/escape key
  webview MESSAGE        the page in the web view sends MESSAGE (e.g. close)
  wait SECONDS           let the game run for SECONDS
  show                   the scene's name and its visible labels, inputs and buttons
  sound on|off           print every sound played, with its time
  quit                   end the game";

	/// <summary>Runs one command line; false when the host should stop.</summary>
	public static bool Execute(string line)
	{
		// Runs of spaces collapse and quotes have no meaning. That is why "type" and "webview"
		// rejoin the remaining words with single spaces: "type nameInput  a   b" types "a b".
		var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// A blank line does nothing and keeps the host running.
		if (words.Length == 0) return true;
		try
		{
			// Only the command word ignores case. Object names and the "on" of sound are compared
			// exactly as typed.
			switch (words[0].ToLowerInvariant())
			{
				case "help": Debug.Log(Help); break;
				case "quit": return false;
				case "wait": Runtime.Run(Number(words, 1)); break;
				case "show": Show(); break;
				case "escape": Input.SimulateKeyUp(KeyCode.Escape); break;
				// Any word other than "on", or no word at all, turns sound printing off.
				case "sound": Runtime.PrintSounds = words.Length > 1 && words[1] == "on"; break;
				case "click": Click(Find(words, 1)); break;
				case "drag": UICamera.DragOver(Find(words, 1), Find(words, 2)); break;
				case "swipe": UICamera.Swipe(Find(words, 1), new Vector2(Number(words, 2), Number(words, 3))); break;
				// The two typed characters backslash and n become a real newline. Show turns
				// newlines back into that pair for display.
				case "type": Type(Find(words, 1), string.Join(" ", words.Skip(2)).Replace("\\n", "\n")); break;
				case "slide": Slide(Find(words, 1), Number(words, 2)); break;
				case "webview": WebView(string.Join(" ", words.Skip(1))); break;
				default: Debug.Log("Unknown command: " + words[0] + " (type 'help')"); break;
			}
		}
		catch (ArgumentException ex)
		{
			// Only ArgumentException is reported and survived: a missing word, a name that matches
			// nothing or more than one object, or no web view. Any other exception, such as one
			// from a missing component, propagates to the caller.
			Debug.Log(ex.Message);
		}
		return true;
	}

	static float Number(string[] words, int index)
	{
		// Numbers are parsed with the invariant culture, so "0.5" reads the same whatever the
		// machine's locale. A missing word and an unparseable one give the same message.
		if (words.Length <= index || !float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
		{
			throw new ArgumentException("A number is missing (type 'help').");
		}
		return value;
	}

	public static void Click(GameObject go)
	{
		// A uGUI Button has its onClick invoked directly. Any other object is tapped through
		// UICamera as an NGUI object.
		var button = go.GetComponent<UnityEngine.UI.Button>();
		if (button != null) button.onClick.Invoke();
		else UICamera.Click(go);
	}

	public static void Type(GameObject go, string text)
	{
		var input = go.GetComponent<UIInput>();
		// An NGUI UIInput is used when present. Otherwise the object is expected to carry a uGUI
		// InputField.
		if (input != null) input.value = text;
		else go.GetComponent<UnityEngine.UI.InputField>().text = text;
	}

	public static void Slide(GameObject go, float value)
	{
		go.GetComponent<UISlider>().value = value;
	}

	static void WebView(string message)
	{
		// The web view is looked up by this fixed object name, and GameObject.Find only returns
		// active objects.
		var page = GameObject.Find("WebViewObject");
		if (page == null) throw new ArgumentException("No web view is open.");
		// Delivers the message as if the page's script had sent it.
		page.GetComponent<WebViewObject>().CallFromJS(message);
	}

	static GameObject Find(string[] words, int index)
	{
		if (words.Length <= index) throw new ArgumentException("A name is missing (type 'help').");
		return Find(words[index]);
	}

	/// <summary>The visible object with that name, or whose path ends with that path.</summary>
	public static GameObject Find(string name)
	{
		// An object matches on its exact name, on a path suffix that starts after a slash, or on a
		// uGUI button's caption. For example, "loginPanel/loginButton" matches
		// "S00Top/loginPanel/loginButton", but "Button" does not match "loginButton". Hidden or
		// untouchable objects are filtered out first, so they never make a name ambiguous.
		var found = Runtime.Objects.Where(go => IsVisible(go) && Touchable(go) && (go.name == name || Path(go).EndsWith("/" + name) || Caption(go) == name)).ToList();
		if (found.Count == 0) throw new ArgumentException("Nothing visible is called " + name + " (type 'show').");
		// Lists full paths so a longer suffix can be typed to pick one.
		if (found.Count > 1) throw new ArgumentException(name + " is ambiguous: " + string.Join(", ", found.Select(Path)));
		return found[0];
	}

	// A uGUI button is known by the text it shows.
	static string Caption(GameObject go)
	{
		// Gives null for anything without a uGUI Button, so such objects are never matched by
		// caption. The first Text on the object or below it is used.
		return go.GetComponent<UnityEngine.UI.Button>() != null ? go.GetComponentInChildren<UnityEngine.UI.Text>()?.text : null;
	}

	// A disabled collider lets a tap fall through, as the touch screen would.
	static bool Touchable(GameObject go)
	{
		var collider = go.GetComponent<Collider2D>();
		// Only a Collider2D on the object itself is checked; colliders on parents are ignored. An
		// object with no collider counts as touchable.
		return collider == null || collider.enabled;
	}

	/// <summary>Active, not scaled to nothing, and on the screen (panels slide off it to hide).</summary>
	public static bool IsVisible(GameObject go)
	{
		if (!go.activeInHierarchy) return false;
		for (var t = go.transform; t != null; t = t.parent)
		{
			// A zero x or y scale on the object or on any ancestor hides it; z is ignored.
			// AlertPanel and the scene's hidden button holder hide things this way.
			if (t.localScale.x == 0 || t.localScale.y == 0) return false;
		}
		var p = go.transform.position;
		// Compares world position against the screen's pixel size, with a strict less-than. A
		// panel placed at x = Screen.width, as the song detail panel is at first, counts as off
		// screen.
		return Math.Abs(p.x) < Screen.width && Math.Abs(p.y) < Screen.height;
	}

	public static string Path(GameObject go)
	{
		// Recursive from the scene root down, for example "S01Menu/songList/grid".
		return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
	}

	static void Show()
	{
		Debug.Log("scene " + Runtime.LoadedScene);
		// Only visibility filters this list, so objects whose colliders are disabled still show
		// their labels and inputs. Buttons are filtered separately below.
		foreach (var go in Runtime.Objects.Where(IsVisible))
		{
			var label = go.GetComponent<UILabel>();
			if (label != null && !string.IsNullOrEmpty(label.text)) Debug.Log("  label  " + Path(go) + ": " + label.text.Replace("\n", "\\n"));
			var text = go.GetComponent<UnityEngine.UI.Text>();
			// A Text is skipped when its own object or one of its children has a uGUI Button; that
			// button's line prints the caption instead.
			if (text != null && go.GetComponentInChildren<UnityEngine.UI.Button>() == null) Debug.Log("  text   " + Path(go) + ": " + text.text.Replace("\n", "\\n"));
			var input = go.GetComponent<UIInput>();
			if (input != null) Debug.Log("  input  " + Path(go) + ": " + input.value);
			var field = go.GetComponent<UnityEngine.UI.InputField>();
			if (field != null) Debug.Log("  input  " + Path(go) + ": " + field.text.Replace("\n", "\\n"));
			var button = go.GetComponent<UIButton>();
			var sprite = go.GetComponent<UISprite>();
			// The sprite name in brackets is the only "look" the placeholder art has.
			var look = sprite != null && !string.IsNullOrEmpty(sprite.spriteName) ? " [" + sprite.spriteName + "]" : "";
			// An NGUI button whose collider is disabled is left out entirely. A button whose
			// UIButton component is disabled is listed with "(disabled)".
			if (button != null && Touchable(go)) Debug.Log("  button " + Path(go) + look + (button.enabled ? "" : " (disabled)"));
			else if (button == null && label == null && look.Length > 0) Debug.Log("  sprite " + Path(go) + look);
			var uButton = go.GetComponent<UnityEngine.UI.Button>();
			if (uButton != null) Debug.Log("  button " + Path(go) + ": " + go.GetComponentInChildren<UnityEngine.UI.Text>()?.text);
			var slider = go.GetComponent<UISlider>();
			if (slider != null) Debug.Log("  slider " + Path(go) + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
		}
	}
}
