using UnityEngine;
using LitJson;

/// <summary>
/// A singleton kept locally through PlayerPrefs, one key per type, as JSON of its public fields and
/// properties.
/// </summary>
public class SavableSingleton<T> where T : SavableSingleton<T>, new() {

	protected static T instance;

	static string Key {
		get {
			return typeof(T).Name;
		}
	}

	public static T Instance {
		get {
			if (instance == null) {
				instance = Load ();
			}
			return instance;
		}
	}

	static T Load () {
		return PlayerPrefs.HasKey (Key) ? JsonMapper.ToObject<T> (PlayerPrefs.GetString (Key)) : new T ();
	}

	/// <summary>
	/// Writes the JSON holding this object's lock: upload callbacks on other threads take it too
	/// before changing the lists being written.
	/// </summary>
	public void Save () {
		lock (this) {
			PlayerPrefs.SetString (Key, JsonMapper.ToJson (this));
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// Drops the stored copy and starts again from the defaults.
	/// </summary>
	public void Clear () {
		PlayerPrefs.DeleteKey (Key);
		PlayerPrefs.Save ();
		instance = new T ();
	}

	/// <summary>
	/// Drops the unsaved changes and takes the stored copy back.
	/// </summary>
	public void Reset () {
		instance = Load ();
	}
}
