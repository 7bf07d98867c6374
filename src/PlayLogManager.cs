/*
 * Queues finished-stage play records, uploads them to a Parse table and queries that table for
 * weekly rankings. Reserve appends to reservedLogs, and each successful upload callback removes
 * its record, both under a lock on this manager. The coroutines start Parse tasks and then check
 * every 0.1 seconds for the flags or list changes that the task continuations make.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Parse;
using System.Threading;


public class PlayLogManager : SavableSingleton<PlayLogManager> {

	/// <summary>
	/// When false, the cap is lifted and every reserved record is sent in one pass.
	/// </summary>
	const bool LOCAL_LOG = true;

	/// <summary>
	/// Pending uploads, newest last; a record leaves the list only through a successful upload
	/// callback.
	/// </summary>
	public List<PlayLog> reservedLogs = new List<PlayLog> { };

	static string LOG_TABLE_NAME = "PlayLog";
	static string LOG_TABLE_NAME_DEVELOPMENT = "PlayLogDevelopment";
	static string LOG_FIELD_STAGE = "stage";
	static string LOG_FIELD_PLAYER_GUID = "playerGuid";
	static string LOG_FIELD_PLAYER_NAME = "playerName";
	static string LOG_FIELD_SCORE = "score";
	static string LOG_FIELD_LIFE_DEFAULT = "lifeDefault";
	static string LOG_FIELD_LIFE_FINISHED = "lifeFinished";
	static string LOG_FIELD_RESULT = "result";
	static string LOG_FIELD_HEART_APPEARED = "heartAppeared";
	static string LOG_FIELD_HEART_GOT = "heartGot";
	static string LOG_FIELD_STAR_APPEARED = "starAppeared";
	static string LOG_FIELD_STAR_GOT = "starGot";
	static string LOG_FIELD_BOX_APPEARED = "boxAppeared";
	static string LOG_FIELD_BOX_GOT = "boxGot";
	static string LOG_FIELD_FILL_IN = "fillIn";
	static string LOG_FIELD_SKULL_DECREASE_SCORE = "skullDecreaseScore";
	static string LOG_FIELD_SKULL_DAMAGE = "skullDamage";
	static string LOG_FIELD_FREE_PLAY_COUNT = "freePlayCount";
	static string LOG_FIELD_COMBO_MAX = "comboMax";
	static string LOG_FIELD_STAGE_FINISHED_AT = "stageFinishedAt";
	static string LOG_FIELD_CREATED_AT = "createdAt";


	/// <summary>
	/// Developer players use a separate table for both writing and ranking queries, which keeps
	/// their plays out of the public rankings.
	/// </summary>
	public string GetTableName () {
		return StatusHolder.IsDeveloper () ? LOG_TABLE_NAME_DEVELOPMENT : LOG_TABLE_NAME;
	}

	public void Reserve (PlayLog playLog) {
		lock (this) reservedLogs.Add (playLog);
	}


	public class PlayLog {
		public string stage;
		public string playerGuid;
		public string playerName;
		public int score;
		public int lifeDefault;
		public int life;
		public bool result;
		public int heartAppeared;
		public int heartGot;
		public int starAppeared;
		public int starGot;
		public int boxAppeared;
		public int boxGot;
		public int fillIn;
		public int skullDecreaseScore;
		public int skullDamage;
		public int freePlayCount;
		public int comboMax;
		public DateTime stageFinishedAt;


		public ParseObject ToParseObject () {
			// Builds a new unsaved row on each call; the life field is stored under the
			// lifeFinished column.
			ParseObject log = new ParseObject (PlayLogManager.Instance.GetTableName ());

			log [LOG_FIELD_STAGE] = stage;
			log [LOG_FIELD_PLAYER_GUID] = playerGuid;
			log [LOG_FIELD_PLAYER_NAME] = playerName;
			log [LOG_FIELD_SCORE] = score;
			log [LOG_FIELD_LIFE_DEFAULT] = lifeDefault;
			log [LOG_FIELD_LIFE_FINISHED] = life;
			log [LOG_FIELD_RESULT] = result;
			log [LOG_FIELD_HEART_APPEARED] = heartAppeared;
			log [LOG_FIELD_HEART_GOT] = heartGot;
			log [LOG_FIELD_STAR_APPEARED] = starAppeared;
			log [LOG_FIELD_STAR_GOT] = starGot;
			log [LOG_FIELD_BOX_APPEARED] = boxAppeared;
			log [LOG_FIELD_BOX_GOT] = boxGot;
			log [LOG_FIELD_FILL_IN] = fillIn;
			log [LOG_FIELD_SKULL_DECREASE_SCORE] = skullDecreaseScore;
			log [LOG_FIELD_SKULL_DAMAGE] = skullDamage;
			log [LOG_FIELD_FREE_PLAY_COUNT] = freePlayCount;
			log [LOG_FIELD_COMBO_MAX] = comboMax;
			log [LOG_FIELD_STAGE_FINISHED_AT] = stageFinishedAt;

			return log;
		}
	}

	public IEnumerator SendAllCoroutine () {
		int count = reservedLogs.Count;
		float timeout = Registory.PARSE_TIMEOUT;
		// Sends only the newest five records per pass: with 8 reserved, limit is 5, so indices 3
		// to 7 go out and the older 3 wait for a later pass.
		int limit = Math.Min (reservedLogs.Count, (LOCAL_LOG ? 5 : int.MaxValue));
		lock (this) foreach (PlayLog log in reservedLogs.GetRange(reservedLogs.Count - limit, limit)) {			
			Send (log);
		}

		// Waits until every sent log has been removed by its save callback, at most PARSE_TIMEOUT
		// seconds: a log whose upload fails is never removed.
		while (timeout > 0 && reservedLogs.Count > count - limit) {
			yield return new WaitForSeconds (0.1f);
			timeout -= 0.1f;
		}

		// Save runs after the wait whether or not every upload succeeded.
		Save ();
	}

	private void Send (PlayLog log) {				
		// The continuation removes this exact record by reference, so records reserved meanwhile
		// are unaffected.
		log.ToParseObject ().SaveAsync ().ContinueWith( saveTask => {
			if (saveTask.IsCompleted && !saveTask.IsFaulted) {				
				// Removal takes the lock that a local save holds so the list is not changed during
				// a local save.
				lock (this) reservedLogs.Remove (log);				
			}
		});
	}

	public IEnumerator GetRankingCoroutine (string stage, System.Action<bool, List<RankingData>> onFinishedAction) {		
		List<RankingData> rankings = new List<RankingData>{};
		bool isRequesting = true;
		float timeout = Registory.PARSE_TIMEOUT;

		// Counts only cleared plays with a nonzero score from the last seven days, best first,
		// with at most 200 rows.
		var query = new ParseQuery<ParseObject> (GetTableName ())
			.WhereGreaterThanOrEqualTo (LOG_FIELD_CREATED_AT, System.DateTime.UtcNow.AddDays (-7))
			.WhereEqualTo (LOG_FIELD_STAGE, stage)
			.WhereEqualTo (LOG_FIELD_RESULT, true)
			.WhereNotEqualTo (LOG_FIELD_SCORE, 0)
			.OrderByDescending(LOG_FIELD_SCORE)
			.Limit(200);
	
		bool result = false;

		query.FindAsync().ContinueWith(loadTask => {
			if (loadTask.IsCompleted && !loadTask.IsFaulted) {
				
				// No returned row has score 0, so the first row never matches previousScore and
				// always gets rank 1.
				int previousScore = 0;
				int drawingRanking = 1;
				foreach (ParseObject log in loadTask.Result) {
					RankingData ranking = new RankingData ();
					rankings.Add (ranking);
					ranking.playerName = log.Get<string> (LOG_FIELD_PLAYER_NAME);
					ranking.score = log.Get<int> (LOG_FIELD_SCORE);
					// Tied scores share the rank of the first of them, and the next score takes
					// its list position: 900, 800, 800, 700 give ranks 1, 2, 2, 4.
					ranking.ranking = (ranking.score == previousScore ? drawingRanking : rankings.Count);
					previousScore = ranking.score;
					drawingRanking = ranking.ranking;
				}

				result = true;								
			}

			isRequesting = false;
		});

		// After PARSE_TIMEOUT seconds the wait ends, and the callback gets false unless the query
		// had already succeeded.
		while (isRequesting && timeout > 0.0f) {
			yield return new WaitForSeconds (0.1f);
			timeout -= 0.1f;
		}

		onFinishedAction.Invoke (result, rankings);
	}


	public class RankingData {
		public string playerName;
		public int score;
		public int ranking;
	}

	public IEnumerator UpdateMyRankingCoroutine (string stage) {
		// GetSongState hands back the stored object, so the lastRanking set below lands in the
		// saved song state.
		SaveDataManager.SongState songState = SaveDataManager.Instance.GetSongState (stage);

		bool isRequesting = true;
		
		var query = new ParseQuery<ParseObject> (GetTableName ())
			.WhereGreaterThanOrEqualTo (LOG_FIELD_CREATED_AT, System.DateTime.UtcNow.AddDays (-7))
			.WhereGreaterThan (LOG_FIELD_SCORE, songState.bestScore)
			.WhereEqualTo (LOG_FIELD_STAGE, stage)
			.WhereEqualTo (LOG_FIELD_RESULT, true);

		// Rank is one more than the number of cleared plays this week that beat the stored best
		// score, as the ranking lists them; on failure lastRanking keeps its old value.
		query.CountAsync().ContinueWith( loadTask => {
			if (loadTask.IsCompleted && !loadTask.IsFaulted) {				
				songState.lastRanking = loadTask.Result + 1;				
			}

			isRequesting = false;
		});

		// This wait has no timeout; it ends only when the count call completes or fails.
		while (isRequesting) {
			yield return new WaitForSeconds (0.1f);
		}
			
		SaveDataManager.Instance.Save ();
	}
}
