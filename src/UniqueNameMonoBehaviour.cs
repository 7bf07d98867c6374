using UnityEngine;

/// <summary>
/// One object per type that lives across scenes: the first one awake stays, later copies (each
/// scene brings its own) destroy themselves.
/// </summary>
public class UniqueNameMonoBehaviour<T> : MonoBehaviour where T : UniqueNameMonoBehaviour<T> {

	static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<T> ();
			}
			if (instance == null) {
				instance = new GameObject (typeof(T).Name).AddComponent<T> ();
			}
			return instance;
		}
	}

	protected void Awake () {
		if (instance == null) {
			instance = (T)this;
		}
		if (instance != this) {
			Destroy (gameObject);
			return;
		}
		DontDestroyOnLoad (gameObject);
	}
}
