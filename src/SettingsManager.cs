/*
 * Fetches the settings row from Parse and downloads the four HTML pages it names. Only when all of
 * that succeeds are the pages written and the row's values copied into the fields, which Save then
 * stores. UpdateCoroutine runs as a Unity coroutine, polling the Parse task every 0.1 s and the
 * downloads every frame, and reports through onFinished before each exit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;

/// <summary>
/// The game's settings from the server (table Settings, or SettingsDevelopment for developers),
/// with the news and privacy policy pages downloaded next to them.
/// </summary>
public class SettingsManager : SavableSingleton<SettingsManager> {

	static string TABLE_NAME = "Settings";
	static string TABLE_NAME_DEVELOPMENT = "SettingsDevelopment";

	public enum UpdateResult {
		Success,
		NetworkNotReachable,
		ServerNotReachable,
		UnknownError,
	}

	public class PurchaseItem {
		public string name;
		public string priceText;
		public string itemId;
		public string productIdForAndroid;
		// Coins given for the item.
		public int amount;
	}

	public class CoinPointRate {
		/// <summary>
		/// The rate used until an update succeeds.
		/// </summary>
		public int scorePerPoint = 1000;

		public int GetPoint (SongListManager.Song song, int score) {
			// Integer division: a score of 2999 gives 2 points. The song is not used.
			return score / scorePerPoint;
		}
	}

	public int songListVersion = 0;
	public string songListTableName;
	public bool needToUpdateSongList = false;
	public bool newsButtonEnable = false;
	public bool isNewsHtmlUpdated = false;
	public string shareMessageJP = string.Empty;
	public string shareMessageEN = string.Empty;
	public List<PurchaseItem> purchaseItems = new List<PurchaseItem> ();
	public CoinPointRate coinPointRate = new CoinPointRate ();

	/// <param name="lang">"jp" or "en"</param>
	public string GetNewsHtmlFilePath (string lang) {
		return Path.Combine (Application.persistentDataPath, "news_" + lang + ".html");
	}

	/// <param name="lang">"jp" or "en"</param>
	public string GetPrivacyPolicyFilePath (string lang) {
		return Path.Combine (Application.persistentDataPath, "privacy_policy_" + lang + ".html");
	}

	/// <summary>
	/// Reads the settings and downloads the pages; nothing changes unless all of it arrives.
	/// </summary>
	public IEnumerator UpdateCoroutine (Action<UpdateResult> onFinished) {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			onFinished (UpdateResult.NetworkNotReachable);
			yield break;
		}

		bool isRequesting = true;
		UpdateResult result = UpdateResult.Success;
		ParseObject settings = null;
		// The continuation may run off the main thread. It only sets locals that the loop below
		// polls.
		new ParseQuery<ParseObject> (StatusHolder.IsDeveloper () ? TABLE_NAME_DEVELOPMENT : TABLE_NAME).FirstOrDefaultAsync ().ContinueWith (loadTask => {
			if (loadTask.IsFaulted) {
				Debug.Log ("Settings not read: " + loadTask.Exception.InnerException.Message);
				// A ConnectionFailed error among the inner exceptions means the server could not
				// be reached; any other fault is unknown.
				bool isConnectionFailed = loadTask.Exception.InnerExceptions.Any (ex => ex is ParseException && ((ParseException)ex).Code == ParseException.ErrorCode.ConnectionFailed);
				result = isConnectionFailed ? UpdateResult.ServerNotReachable : UpdateResult.UnknownError;
			} else {
				settings = loadTask.Result;
			}
			isRequesting = false;
		});
		while (isRequesting) {
			yield return new WaitForSeconds (0.1f);
		}
		// A query that finds no row counts as an unknown error.
		if (result == UpdateResult.Success && settings == null) {
			result = UpdateResult.UnknownError;
		}
		if (result != UpdateResult.Success) {
			onFinished (result);
			yield break;
		}

		var pages = new Dictionary<string, string> {
			{ "newsHtmlEN", GetNewsHtmlFilePath ("en") },
			{ "newsHtmlJP", GetNewsHtmlFilePath ("jp") },
			{ "privacyPolicyEN", GetPrivacyPolicyFilePath ("en") },
			{ "privacyPolicyJP", GetPrivacyPolicyFilePath ("jp") },
		};
		// All four downloads start at once, each from the URL of the file stored under its key.
		var downloads = pages.Keys.ToDictionary (key => key, key => new WWW (settings.Get<ParseFile> (key).Url.AbsoluteUri));
		while (downloads.Values.Any (www => !www.isDone)) {
			yield return null;
		}
		// If any download fails, nothing is written and no field changes.
		if (downloads.Values.Any (www => !string.IsNullOrEmpty (www.error))) {
			onFinished (UpdateResult.ServerNotReachable);
			yield break;
		}
		foreach (var page in pages) {
			var www = downloads [page.Key];
			// Stays set until the news is shown (WebView.Show clears it).
			if (page.Key.StartsWith ("newsHtml") && (!File.Exists (page.Value) || File.ReadAllText (page.Value) != www.text)) {
				isNewsHtmlUpdated = true;
			}
			File.WriteAllBytes (page.Value, www.bytes);
		}

		int newSongListVersion = settings.Get<int> ("songListVersion");
		string newSongListTableName = settings.Get<string> ("songListTableName");
		// Set when the version or the table name changes, and never cleared here.
		if (newSongListVersion != songListVersion || newSongListTableName != songListTableName) {
			needToUpdateSongList = true;
		}
		songListVersion = newSongListVersion;
		songListTableName = newSongListTableName;
		newsButtonEnable = settings.Get<bool> ("newsButtonEnable");
		shareMessageJP = settings.Get<string> ("shareMessageJP");
		shareMessageEN = settings.Get<string> ("shareMessageEN");
		// Each item arrives as a dictionary. Convert.ToInt32 takes the amount whatever numeric
		// type it comes in.
		purchaseItems = settings.Get<IList<object>> ("purchaseItems").Cast<IDictionary<string, object>> ().Select (item => new PurchaseItem {
			name = (string)item ["name"],
			priceText = (string)item ["priceText"],
			itemId = (string)item ["itemId"],
			productIdForAndroid = (string)item ["productIdForAndroid"],
			amount = Convert.ToInt32 (item ["amount"]),
		}).ToList ();
		coinPointRate = new CoinPointRate { scorePerPoint = settings.Get<int> ("coinPointRate") };
		Save ();

		onFinished (UpdateResult.Success);
	}
}
