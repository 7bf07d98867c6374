using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the cloud checks of the save data for the scenes; callers yield the returned coroutines.
/// </summary>
public class SaveDataSynchronizer : UniqueNameMonoBehaviour<SaveDataSynchronizer> {

	public bool IsValid { get; private set; }

	public Coroutine Validate () {
		return StartCoroutine (ValidateCoroutine ());
	}

	public Coroutine Synchronize () {
		return StartCoroutine (SaveDataManager.Instance.SaveToCloudCoroutine ());
	}

	IEnumerator ValidateCoroutine () {
		var validate = SaveDataManager.Instance.ValidateCoroutine ();
		yield return StartCoroutine (validate);
		IsValid = (bool)validate.Current;
		if (!IsValid) {
			// The callers stop here; the top screen loads the cloud copy again.
			Debug.Log ("Save data is older than the cloud copy. Loading it again.");
			Application.LoadLevel ("S00Top");
		}
	}
}
