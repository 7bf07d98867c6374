using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Parse;

/// <summary>
/// エラーログのシングルトンクラス
/// </summary>
public class ErrorLogManager : SavableSingleton<ErrorLogManager> {
	/// <summary>
	/// The name of the LOG TABLE.
	/// </summary>
	static string LOG_TABLE_NAME = "ErrorLog";
	/// <summary>
	/// The name of the LOG FIELD PLAYER GUID.
	/// </summary>
	static string LOG_FIELD_PLAYER_GUID = "playerGuid";
	/// <summary>
	/// The name of the LOG FIELD MESSAGE.
	/// </summary>
	static string LOG_FIELD_MESSAGE = "message";
	/// <summary>
	/// The name of the LOG FIELD OCCURRED AT.
	/// </summary>
	static string LOG_FIELD_OCCURRED_AT = "occurredAt";

	public List<ErrorLog> reservedLogs = new List<ErrorLog>();

	public void Reserve(string message) {
		ErrorLog log = new ErrorLog();

		log.message = message;
		// Needs a logged-in ParseUser; a null CurrentUser throws here.
		log.playerGuid = ParseUser.CurrentUser.ObjectId;
		log.occurredAt = DateTime.UtcNow;
		lock (this) reservedLogs.Add(log);
	}

	public IEnumerator SendAllCoroutine(Action<bool, int> onFinishedAction = null) {
		int count = reservedLogs.Count;
		float timeout = Registory.PARSE_TIMEOUT;
		int limit = System.Math.Min(reservedLogs.Count, 5);
		// Takes the newest five, the end of the list. Example: 8 reserved sends indexes 3 to 7.
		lock (this) foreach (var log in reservedLogs.GetRange(reservedLogs.Count - limit, limit)) {
			Send(log);
		}
		// Waits at most PARSE_TIMEOUT seconds, in 0.1 second steps.
		while (timeout > 0 && reservedLogs.Count > count - limit) {
			yield return new WaitForSeconds(0.1f);
			timeout -= 0.1f;
		}
		// Runs even after a timeout, so records not yet stored are kept for a later call.
		Save();
		if (onFinishedAction != null) {
			// True only when every sent record was removed. Example: count 8, limit 5, 3 left
			// gives 8 - 3 == 5. The second argument is the number sent.
			onFinishedAction(count - reservedLogs.Count == limit, limit);
		}
	}

	private void Send(ErrorLog log) {
		log.ToParseObject().SaveAsync().ContinueWith(saveTask => {
			if (saveTask.IsCompleted && !saveTask.IsFaulted) {
				lock (this) reservedLogs.Remove(log);
			}
		});
	}

	public class ErrorLog {
		public string playerGuid;
		public string message;
		public DateTime occurredAt;

		public ParseObject ToParseObject() {
			ParseObject log = new ParseObject(LOG_TABLE_NAME);
			log[LOG_FIELD_MESSAGE] = message;
			log[LOG_FIELD_PLAYER_GUID] = playerGuid;
			log[LOG_FIELD_OCCURRED_AT] = occurredAt;
			return log;
		}
	}
}
