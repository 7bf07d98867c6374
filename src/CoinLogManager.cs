using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Parse;

/// <summary>
/// 支払いログのシングルトンクラス
/// </summary>
public class CoinLogManager : SavableSingleton<CoinLogManager> {
	/// <summary>
	/// The name of the LOG TABLE.
	/// </summary>
	static string LOG_TABLE_NAME = "CoinLog";
	static string LOG_TABLE_NAME_DEVELOPMENT = "CoinLogDevelopment";
	/// <summary>
	/// The name of the LOG FIELD PLAYER GUID.
	/// </summary>
	static string LOG_FIELD_PLAYER_GUID = "playerGuid";
	/// <summary>
	/// The name of the LOG FIELD TYPE.
	/// </summary>
	static string LOG_FIELD_TYPE = "type";
	/// <summary>
	/// The name of the LOG FIELD AMOUNT.
	/// </summary>
	static string LOG_FIELD_AMOUNT = "amount";
	/// <summary>
	/// The name of the LOG FIELD BALANCE.
	/// </summary>
	static string LOG_FIELD_BALANCE = "balance";
	/// <summary>
	/// The name of the LOG FIELD REMARKS.
	/// </summary>
	static string LOG_FIELD_REMARKS = "remarks";
	/// <summary>
	/// The name of the LOG FIELD OCCURRED AT.
	/// </summary>
	static string LOG_FIELD_OCCURRED_AT = "occurredAt";

	public List<CoinLog> reservedLogs = new List<CoinLog>();

	public string GetTableName() {
		// Developer players write to a separate table so their records stay apart from real ones.
		return StatusHolder.IsDeveloper() ? LOG_TABLE_NAME_DEVELOPMENT : LOG_TABLE_NAME;
	}

	public void Reserve(CoinLogManager.Type type, int amount, string remarks = "") {
		CoinLog log = new CoinLog();
		// Needs a logged-in ParseUser; a null CurrentUser throws here.
		log.playerGuid = ParseUser.CurrentUser.ObjectId;
		log.type = type.ToString();
		log.remarks = remarks;
		log.amount = amount;
		// Records whatever coin holds at call time, so the caller's ordering against the coin
		// change decides which balance is logged.
		log.balance = SaveDataManager.Instance.coin;
		log.occurredAt = DateTime.UtcNow;
		lock (this) reservedLogs.Add(log);
	}

	public IEnumerator SendAllCoroutine() {
		int count = reservedLogs.Count;
		float timeout = Registory.PARSE_TIMEOUT;
		// At most the five oldest records per call. Example: 12 reserved sends indexes 0 to 4 and
		// waits until 7 remain.
		int limit = System.Math.Min(reservedLogs.Count, 5);
		// GetRange returns a copy, so callbacks removing records do not disturb this loop.
		lock (this) foreach (var log in reservedLogs.GetRange(0, limit)) {
			Send(log);
		}
		// Waits at most PARSE_TIMEOUT seconds, in 0.1 second steps.
		while (timeout > 0 && reservedLogs.Count > count - limit) {
			yield return new WaitForSeconds(0.1f);
			timeout -= 0.1f;
		}
		// Persists the shortened list so records already stored are not sent again after restart.
		Save();
	}

	private void Send(CoinLog log) {
		log.ToParseObject().SaveAsync().ContinueWith(saveTask => {
			// Only a successful save removes the record; a failed one stays in reservedLogs for a
			// later call.
			if (saveTask.IsCompleted && !saveTask.IsFaulted) {
				lock (this) reservedLogs.Remove(log);
			}
		});
	}

	public class CoinLog {
		public string playerGuid;
		public string type;
		public int amount;
		public int balance;
		public string remarks;
		public DateTime occurredAt;

		public ParseObject ToParseObject() {
			ParseObject log = new ParseObject(CoinLogManager.Instance.GetTableName());
			log[LOG_FIELD_PLAYER_GUID] = playerGuid;
			log[LOG_FIELD_TYPE] = type;
			log[LOG_FIELD_AMOUNT] = amount;
			log[LOG_FIELD_BALANCE] = balance;
			log[LOG_FIELD_REMARKS] = remarks;
			log[LOG_FIELD_OCCURRED_AT] = occurredAt;
			return log;
		}
	}

	public enum Type {
		Charge,
		Mission3Reward,
		UnlockSong,
		RecoverLife,
		IncreaseLifeMax,
		Development,
		CoinPointReward,
	}
}
