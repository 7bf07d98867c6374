/*
 * Developer scene that lists stage names from persisted settings as buttons; each button loads
 * S10Main in development mode. The names and URL can be edited, saved or reverted, and Reload
 * rebuilds the list and refills the inputs after each change. A button also grants coins and sends
 * the coin log.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DevelopmentData : SavableSingleton<DevelopmentData> {
    public string url = "http://203.0.113.10/trrec_musics/";
    public string names = "test1\ntest2\ntest2_easy\ntest3";
}

public class S99Development : MonoBehaviour {
    public Button selectMusicButtonPrefab;
    public Transform listContent;
    public GameObject settingsPanel;
    public InputField urlInput;
    public InputField namesInput;
    public Text coin;

	void Start () {
        Reload();
        UpdateCoin();
	}

    public void ShowSettings() {
        settingsPanel.SetActive(true);
    }

    public void SaveSettings() {
        DevelopmentData.Instance.url = urlInput.text;
        DevelopmentData.Instance.names = namesInput.text;
        DevelopmentData.Instance.Save();
        settingsPanel.SetActive(false);
        Reload();
    }

    public void AddCoin() {
        int amount = 10;
        SaveDataManager.Instance.coin += amount;
        SaveDataManager.Instance.Save();
        // Records the grant as a development entry, then sends every queued entry.
        CoinLogManager.Instance.Reserve(CoinLogManager.Type.Development, amount, String.Empty);
        StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
        UpdateCoin();
    }

    public void CancelSettings() {
        DevelopmentData.Instance.Reset();
        settingsPanel.SetActive(false);
        Reload();
    }

    void Reload() {
        // Clears the previous buttons first, so repeated reloads don't stack duplicates.
        foreach (Button b in listContent.GetComponentsInChildren<Button>()) {
            Destroy(b.gameObject);
        }
        var splitNames = DevelopmentData.Instance.names.Split('\n');
        // Every line gets a button, blank ones included. The trimmed name is a fresh local on each
        // pass, so each listener keeps its own name.
        foreach (var name in splitNames) {
            string trimmedName = name.Trim();
            Button button = Instantiate(selectMusicButtonPrefab);
            button.transform.SetParent(listContent);
            button.transform.localScale = new Vector3(1, 1);
            button.transform.localPosition = Vector2.zero;
            button.transform.FindChild("Text").GetComponent<Text>().text = trimmedName;
            button.onClick.AddListener(() => {
                // The SelectedStageName setter resets isDevelopmentMode and backToSceneName, so
                // these two must be assigned after it or they are overwritten.
                StatusHolder.SelectedStageName = trimmedName;
                StatusHolder.isDevelopmentMode = true;
                StatusHolder.backToSceneName = "S99Development";
                Application.LoadLevel("S10Main");
            });
        }
        urlInput.text = DevelopmentData.Instance.url;
        namesInput.text = DevelopmentData.Instance.names;
    }

    void UpdateCoin() {
        coin.text = string.Empty + SaveDataManager.Instance.coin;
    }

    public void GoToTop() {
        Application.LoadLevel("S00Top");
    }


}
