/*
 * Holds the player's saved progress, coins, lives and per-song states, and moves it to and from
 * the current Parse user. Lives come back one per LIFE_INCREASE_SECONDS, measured from
 * lifeLastIncreased on a clock made of the game start time plus real time since startup. Which
 * songs are open is worked out from cleared flags in groups of three.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;
using System.Linq;
using LitJson;

public class SaveDataManager : SavableSingleton<SaveDataManager> {

	static int LIFE_INCREASE_SECONDS = 600;

	public int coin = 0;
	public int coinPoint = 0;
	public int lifeMax = 3;
	public int life = 3;
	public DateTime lifeLastIncreased = DateTime.MinValue;
	public Dictionary<string, SongState> songStates = new Dictionary<string, SongState>{};
	public float lastSongListScrollViewOffsetY = -256.0f;


	public class SongState {
		public int bestScore;
		public int lastRanking = int.MaxValue;
		public bool isCleared;
		public bool isOpened;
		public bool isPurchased;
		public bool isMission1Complete;
		public bool isMission2Complete;
		public bool isMission3Complete;
	}

	public int Life {
		get {
			return life;
		}
		set {
			// When life was full before this change, the timer was idle, so it restarts from now.
			if (life >= lifeMax) {
				lifeLastIncreased = Now;
			}
			life = Math.Min (Math.Max (value, 0), lifeMax);

			Save ();
		}
	}

	DateTime Now {
		get {
			return StatusHolder.gameStartTime.AddSeconds (Time.realtimeSinceStartup);
		}
	}

	public void UpdateLife () {				
		DateTime dateTimeNow = Now;		
		
		if ((dateTimeNow - lifeLastIncreased).TotalSeconds >= LIFE_INCREASE_SECONDS) {
			// Adds one life per whole interval and keeps the leftover: with life 1 of 3 and 1500
			// seconds elapsed, the player gains 2 lives and lifeLastIncreased moves to 300 seconds
			// ago.
			life = Math.Max (0, Math.Min (life + (int)(dateTimeNow - lifeLastIncreased).TotalSeconds / LIFE_INCREASE_SECONDS, lifeMax));
			lifeLastIncreased = dateTimeNow.AddSeconds (-(int)(dateTimeNow - lifeLastIncreased).TotalSeconds % LIFE_INCREASE_SECONDS);
		} else if (lifeMax <= life) {
			lifeLastIncreased = dateTimeNow;
		}
	}


	public string GetLifeIncreaseTimeToNext () {		
		if (life >= lifeMax) {
			return string.Empty;
		}

		DateTime dateTimeNow = Now;
		Debug.Log (dateTimeNow.ToString() );
		int countDown = LIFE_INCREASE_SECONDS - (int)(dateTimeNow - lifeLastIncreased).TotalSeconds;
		// A negative countdown means whole intervals are pending; UpdateLife credits them and
		// leaves either less than one interval or a full count, so the recursive call ends.
		if (countDown < 0) {
			UpdateLife ();
			return GetLifeIncreaseTimeToNext ();
		} else if (countDown > LIFE_INCREASE_SECONDS) {
			// A countdown above 600 means lifeLastIncreased is ahead of the clock, so it is moved
			// back to exactly one interval ago.
			lifeLastIncreased = dateTimeNow.AddSeconds (-LIFE_INCREASE_SECONDS);
			Save ();
		}

		return string.Format ("{0:00}:{1:00}", countDown / 60, countDown % 60);
	}

	// バリデーションのみ。クラウドにある最新のデータが欲しい場合は一度ログアウトしてからロードする。
	public IEnumerator ValidateCoroutine () {
		bool isFinished = false;
		bool result = false;

		if (ParseUser.CurrentUser == null) {			
			yield return result;
			yield break;
		}
		// Failed fetches are retried with no limit; the outcome is the last value yielded, true
		// only if a successful fetch left UpdatedAt unchanged.
		while (!isFinished) {
			Debug.Log ("ValidateCoroutine Start");
			bool isRequesting = true;
			var previousUpdateAt = ParseUser.CurrentUser.UpdatedAt;
			ParseUser.CurrentUser.FetchAsync ().ContinueWith (loadTask => {
				if (loadTask.IsCompleted && !loadTask.IsFaulted) {
					isFinished = true;
					if (previousUpdateAt == ParseUser.CurrentUser.UpdatedAt) {
						result = true;
					}					
				} else {
					Debug.Log (loadTask.Exception.ToString ());
				}
				isRequesting = false;
			});

			while (isRequesting) {
				yield return new WaitForSeconds (0.1f);
			}

			if (!isFinished) {
				// 失敗したのでリトライする
				Debug.Log ("ValidateCoroutine Retrying");
			} else {
				Debug.Log ("ValidateCoroutine Finished");
			}
		}

		yield return result;
	}

	public IEnumerator SaveToCloudCoroutine () {
		bool isFinished = false;

		while (!isFinished) {
			Debug.Log ("SaveToCloudCoroutine Start");
			bool isRequesting = true;
			int saveCount = 0;
			// Each attempt reads saveCount and writes it back one higher before saving;
			// CurrentUser is used without a null check, so a logged-in user is required.
			ParseUser.CurrentUser.TryGetValue ("saveCount", out saveCount);
			ParseUser.CurrentUser ["saveCount"] = saveCount + 1;
			ParseUser.CurrentUser ["saveData"] = JsonMapper.ToJson (this);
			ParseUser.CurrentUser ["version"] = Registory.BUILD_CODE;
			ParseUser.CurrentUser.SaveAsync().ContinueWith (loadTask => {				
				if (loadTask.IsCompleted && !loadTask.IsFaulted) {
					isFinished = true;
				}
				isRequesting = false;
			});

			while (isRequesting) {
				yield return new WaitForSeconds (0.1f);
			}

			if (!isFinished) {
				// 失敗したのでリトライする
				Debug.Log ("SaveToCloudCoroutine Retrying");
			} else {
				Debug.Log ("SaveToCloudCoroutine Finished");
			}
		}
	}

	public bool LoadFromCloud () {
		if (ParseUser.CurrentUser == null) {
			return false;
		}

		if (ParseUser.CurrentUser.ContainsKey ("saveData")) {
			// Assigns a newly deserialized object to instance rather than filling this one, so
			// references to this object keep the old values.
			instance = JsonMapper.ToObject<SaveDataManager> (ParseUser.CurrentUser.Get<string> ("saveData"));
		} else {			
			Clear ();
		}

		return true;
	}

	public SongState GetSongState (string stageName, bool isDevelopmentMode = false) {
		if (isDevelopmentMode) {
			return new SongState ();
		}

		if (!songStates.ContainsKey (stageName)) {
			// The state is stored on first request and the same object is returned afterwards, so
			// callers can change it in place.
			songStates [stageName] = new SongState ();
		}
		return songStates [stageName];
	}

	public void UpdateSongState () {
		foreach (SongListManager.Song song in SongListManager.Instance.songs.OrderBy(x => x.songNo)) {
			SongState songState = GetSongState (song.stageName);
			if (song.songNo < 4) {
				songState.isOpened = true;
			} else {
				// First song of the previous group of three: song 5 gives ((4 / 3) - 1) * 3 + 1 =
				// 1, so songs 1 to 3 are checked, and song 7 gives 4.
				int baseSongNo = ((song.songNo - 1) / 3 - 1) * 3 + 1;
				for (int i = 0; i <= 2; i++) {
					SongListManager.Song baseSong = SongListManager.Instance.songs.FirstOrDefault (x => x.songNo == baseSongNo + i);
					// A missing song number closes the song unless an earlier song in the group
					// was already found cleared.
					if (baseSong == null) {
						songState.isOpened = false;
						break;
					} else if (GetSongState (baseSong.stageName).isCleared) {
						songState.isOpened = true;
						break;
					} else if (i == 2) {
						songState.isOpened = false;
					}
				}
			}
		}
	}

}
