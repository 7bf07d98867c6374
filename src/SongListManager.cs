using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;

/// <summary>
/// The song list from the table the settings name, each song with its stage JSON, and what is
/// known locally of each song's BGM file.
/// </summary>
public class SongListManager : SavableSingleton<SongListManager> {

	public class Song {
		public int songNo;
		public string songTitle;
		public int bpm;
		public string level;
		public string stageName;
		// The stage JSON text.
		public string json;
		public bool isTutorial;
		public bool isLifeInfinity;
		// Empty when the song has no BGM.
		public string bgmName = string.Empty;
		public int bgmVersion;
		public int mission1Score;
		public int mission2Score;
		public int mission3Score;

		public bool IsMission1Complete (int score) {
			return score >= mission1Score;
		}

		public bool IsMission2Complete (int score) {
			return score >= mission2Score;
		}

		public bool IsMission3Complete (int score) {
			return score >= mission3Score;
		}
	}

	/// <summary>
	/// Where the song's BGM asset bundle was last found, and for which version.
	/// </summary>
	public class BGMState {
		public string bgmAssetBundleUrl;
		public int bgmVersion;
	}

	public List<Song> songs = new List<Song> ();
	public Dictionary<string, BGMState> bgmStates = new Dictionary<string, BGMState> ();

	/// <summary>
	/// In development mode the song is made for the stage name (no BGM, no tutorial, finite life,
	/// no missions to reward); else the listed one, made too when createIfNotFound.
	/// </summary>
	public Song GetSong (string stageName, bool createIfNotFound, bool isDevelopmentMode) {
		Song song = isDevelopmentMode ? null : songs.FirstOrDefault (x => x.stageName == stageName);
		if (song == null && (isDevelopmentMode || createIfNotFound)) {
			song = new Song {
				songTitle = stageName,
				level = string.Empty,
				stageName = stageName,
				json = string.Empty,
				mission1Score = int.MaxValue,
				mission2Score = int.MaxValue,
				mission3Score = int.MaxValue,
			};
		}
		return song;
	}

	public BGMState GetBGMState (string stageName) {
		if (!bgmStates.ContainsKey (stageName)) {
			bgmStates [stageName] = new BGMState ();
		}
		return bgmStates [stageName];
	}

	/// <summary>
	/// Reads the list again when the settings say it changed or no song is held; false on failure.
	/// </summary>
	public IEnumerator UpdateIfNeededCoroutine (Action<bool> onFinished) {
		if (!SettingsManager.Instance.needToUpdateSongList && songs.Count > 0) {
			onFinished (true);
			yield break;
		}

		bool isRequesting = true;
		IEnumerable<ParseObject> rows = null;
		new ParseQuery<ParseObject> (SettingsManager.Instance.songListTableName).FindAsync ().ContinueWith (loadTask => {
			if (loadTask.IsFaulted) {
				Debug.Log ("Song list not read: " + loadTask.Exception.InnerException.Message);
			} else {
				rows = loadTask.Result;
			}
			isRequesting = false;
		});
		while (isRequesting) {
			yield return new WaitForSeconds (0.1f);
		}
		if (rows == null) {
			onFinished (false);
			yield break;
		}

		var newSongs = new List<Song> ();
		foreach (var row in rows.OrderBy (x => x.Get<int> ("songNo"))) {
			var www = new WWW (row.Get<ParseFile> ("jsonFile").Url.AbsoluteUri);
			while (!www.isDone) {
				yield return null;
			}
			if (!string.IsNullOrEmpty (www.error)) {
				Debug.Log ("Cannot download the stage of " + row.Get<string> ("stageName") + ": " + www.error);
				onFinished (false);
				yield break;
			}
			newSongs.Add (new Song {
				songNo = row.Get<int> ("songNo"),
				songTitle = row.Get<string> ("songTitle"),
				bpm = row.Get<int> ("bpm"),
				level = row.Get<string> ("level"),
				stageName = row.Get<string> ("stageName"),
				json = www.text,
				isTutorial = row.Get<bool> ("isTutorial"),
				isLifeInfinity = row.Get<bool> ("isLifeInfinity"),
				bgmName = row.ContainsKey ("bgmName") ? row.Get<string> ("bgmName") : string.Empty,
				bgmVersion = row.ContainsKey ("bgmVersion") ? row.Get<int> ("bgmVersion") : 0,
				mission1Score = row.Get<int> ("mission1Score"),
				mission2Score = row.Get<int> ("mission2Score"),
				mission3Score = row.Get<int> ("mission3Score"),
			});
		}
		songs = newSongs;
		Save ();

		onFinished (true);
	}
}
