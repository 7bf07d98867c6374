/*
 * Drives the top screen's boot sequence from Update as a polled state machine. Settings are
 * downloaded first, then the song list, and once both are Finished and the login panel reports
 * LoginFinished, user save data is loaded and the menu buttons are moved into the grid. Each
 * download step goes Ready, Progress, Finished, and setting a step back to Ready makes a later
 * frame start it again; this is how retries and the extra developer pass work. Scene buttons start
 * an async load that holds activation until both downloads are Finished, and logout hands off to
 * the login panel and then the logout overlay.
 */
using UnityEngine;
using System.Collections;
using Parse;

public class S00Top : MonoBehaviour
{
    private enum State
    {
        Ready,
        Progress,
        Finished
    }

    public UILabel userId;
    public UILabel buildCode;
    public UIButton newsButton;
    public UIButton menuButton;
    public UIButton trLiteButton;
    public UIButton developmentButton;
    public UIButton logoutButton;
    public Message message;
    public LoadingPanel loadingPanel;
    public WebView webView;
    public LoginPanel loginPanel;
    public UIGrid buttonGrid;
    public LogoutOverlayPanel logoutOverlayPanel;

    /// <summary>
    /// Ready means the next Update starts the step, Progress means its coroutine is running, and
    /// Finished means it succeeded; the callbacks in UpdateSettings and UpdateSongList move these
    /// values.
    /// </summary>
    private State settingsUpdateState = State.Ready;
    private State songListUpdateState = State.Ready;
    /// <summary>
    /// Non-null once any scene load has started and never cleared, so later presses of the scene
    /// buttons do nothing.
    /// </summary>
    private IEnumerator loadLevelCoroutine;
    /// <summary>
    /// True from Start for a user who is already a developer, so only users who become developers
    /// during login get the second download pass.
    /// </summary>
    private bool isDevelopmentDataLoaded = false;
    private bool isGameInitializeFinished = false;

    // Use this for initialization
    void Start()
    {
        buildCode.text = string.Format("Build Code : {0}", Registory.BUILD_CODE);

        EventDelegate.Add(newsButton.onClick, OnNewsButtonClick);
        EventDelegate.Add(menuButton.onClick, OnMenuButtonClick);
        EventDelegate.Add(trLiteButton.onClick, OnTRLiteButtonClick);
        EventDelegate.Add(developmentButton.onClick, OnDevelopmentButtonClick);
        EventDelegate.Add(logoutButton.onClick, OnLogoutButtonClick);

        this.isDevelopmentDataLoaded = StatusHolder.IsDeveloper();
    }

    // Update is called once per frame
    void Update()
    {
        if (loadingPanel.IsShowing())
        {
            // Creeps the bar forward 0.0001 per frame while the panel is up, e.g. 0.006 per second
            // at 60 frames, so it keeps moving between the fixed 0, 0.5 and 1 steps.
            loadingPanel.SetProgress(loadingPanel.progressBar.value + 0.0001f);
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (this.settingsUpdateState == State.Ready)
        {
            loadingPanel.SetProgress(0.0f);
            UpdateSettings();
        }

        // The final step needs both downloads Finished plus a finished login, and
        // isGameInitializeFinished keeps it from running again on every later frame.
        if (this.settingsUpdateState == State.Finished && this.songListUpdateState == State.Ready)
        {
            loadingPanel.SetProgress(0.5f);
            UpdateSongList();
        }
        else if (!this.isGameInitializeFinished && this.settingsUpdateState == State.Finished && this.songListUpdateState == State.Finished
            && loginPanel.Status == LoginPanel.LoginStatus.LoginFinished)
        {
            Debug.Log("Download data and login finished.");

            // Resetting both states to Ready makes the following frames download settings and the
            // song list again, once, for a user who was not a developer at Start.
            if (StatusHolder.IsDeveloper() && !this.isDevelopmentDataLoaded)
            {
                Debug.Log("Try to download development data.");

                this.settingsUpdateState = State.Ready;
                this.songListUpdateState = State.Ready;
                this.isDevelopmentDataLoaded = true;
            }
            else
            {
                loadingPanel.SetProgress(1.0f);

                Debug.Log("Loading user data.");
                SaveDataManager.Instance.LoadFromCloud();
                SaveDataManager.Instance.UpdateSongState();
                if (StatusHolder.IsDeveloper())
                {
                    SaveDataManager.Instance.lastSongListScrollViewOffsetY = -256.0f;
                }

                // Display userId label from loaded ParseUser object
                userId.text = string.Format("User ID : {0}", ParseUser.CurrentUser.ObjectId);

                // Add buttons to visible area of the grid from game objects.
                if (StatusHolder.IsDeveloper())
                {
                    // Buttons join the grid only here, after initialization; the developer and
                    // news buttons join only when their conditions hold, and Reposition lays out
                    // whatever children the grid then has.
                    developmentButton.transform.SetParent(buttonGrid.transform);
                }
                menuButton.transform.SetParent(buttonGrid.transform);
                logoutButton.transform.SetParent(buttonGrid.transform);
                if (SettingsManager.Instance.newsButtonEnable)
                {
                    newsButton.transform.SetParent(buttonGrid.transform);
                }

                buttonGrid.Reposition();

                this.loadingPanel.FadeOut();

                // WebView.Show clears isNewsHtmlUpdated, so an updated news page opens
                // automatically only once.
                if (SettingsManager.Instance.isNewsHtmlUpdated && SettingsManager.Instance.newsButtonEnable)
                {
                    this.webView.Show();
                }

                Debug.Log("Game initialize finished.");
                this.isGameInitializeFinished = true;
            }
        }
    }

    // Functions for BootScene

    private void UpdateSettings()
    {
        // The guard keeps one settings download running at a time even if this is called twice.
        if (this.settingsUpdateState != State.Ready)
        {
            return;
        }

        Debug.Log("UpdateSettings");

        this.settingsUpdateState = State.Progress;

        StartCoroutine(SettingsManager.Instance.UpdateCoroutine((SettingsManager.UpdateResult res) =>
        {
            switch (res)
            {
                case SettingsManager.UpdateResult.Success:
                    this.settingsUpdateState = State.Finished;
                    Debug.Log("UpdateSettings finished. songListVersion:" + SettingsManager.Instance.songListVersion + " songListTableName:" + SettingsManager.Instance.songListTableName);
                    break;

                // On either network error the loading panel is hidden and a message shown;
                // dismissing it fades the panel back in and sets the state to Ready, so Update
                // retries the download.
                case SettingsManager.UpdateResult.NetworkNotReachable:
                    this.loadingPanel.FadeOut();
                    this.message.Show(
                        "NEED TO CONNECT NETWORK",
                        () =>
                        {
                            this.loadingPanel.FadeIn();
                            this.settingsUpdateState = State.Ready;
                        }
                    );
                    break;

                case SettingsManager.UpdateResult.ServerNotReachable:
                    this.loadingPanel.FadeOut();
                    this.message.Show(
                        "CANNOT CONNECT TO SERVER",
                        () =>
                        {
                            this.loadingPanel.FadeIn();
                            this.settingsUpdateState = State.Ready;
                        }
                    );
                    break;

                case SettingsManager.UpdateResult.UnknownError:
                    // try again
                    Application.LoadLevel("S00Splash");
                    break;
            }
        }));
    }

    private void UpdateSongList()
    {
        if (this.songListUpdateState != State.Ready)
        {
            return;
        }

        Debug.Log("UpdateSongList");

        this.songListUpdateState = State.Progress;

        StartCoroutine(SongListManager.Instance.UpdateIfNeededCoroutine((bool res) =>
        {
            if (res)
            {
                SettingsManager.Instance.needToUpdateSongList = false;
                SettingsManager.Instance.Save();
                this.songListUpdateState = State.Finished;
            }
            // エラー処理はUpdateSettings()に任せる
            else
            {
                // Resetting both states reruns the settings download as well, and the song list
                // step follows once that succeeds again.
                this.settingsUpdateState = State.Ready;
                this.songListUpdateState = State.Ready;
            }
        }));
    }

    // Funcitons for Button

    private void OnNewsButtonClick()
    {
        SEManager.Instance.next.Play();

        webView.Show();
    }

    private void OnMenuButtonClick()
    {
        SEManager.Instance.next.Play();

        // Only the first press counts; an empty song list sends the player back to the splash
        // scene instead of into the menu.
        if (this.loadLevelCoroutine == null)
        {
            // Go to the next scene if and only if settings and song list version check is finished.
            if (SongListManager.Instance.songs.Count > 0)
            {
                this.loadLevelCoroutine = LoadLevelAsync("S01Menu");
                StartCoroutine(this.loadLevelCoroutine);
            }
            else
            {
                // try again
                Application.LoadLevel("S00Splash");
            }
        }
    }

    private void OnTRLiteButtonClick()
    {
        SEManager.Instance.next.Play();

        // Go to the next scene if and only if settings and song list version check is finished.
        if (this.loadLevelCoroutine == null)
        {
            this.loadLevelCoroutine = LoadLevelAsync("S20TRLite");
            StartCoroutine(this.loadLevelCoroutine);
        }
    }

    private void OnDevelopmentButtonClick()
    {
        SEManager.Instance.next.Play();

        // Go to the next scene if and only if settings and song list version check is finished.
        if (this.loadLevelCoroutine == null)
        {
            this.loadLevelCoroutine = LoadLevelAsync("S99Development");
            StartCoroutine(this.loadLevelCoroutine);
        }
    }

    private void OnLogoutButtonClick()
    {
        SEManager.Instance.next.Play();

        // The loading panel covers the screen while the login panel logs out; only after that is
        // the overlay activated, which fades and quits.
        this.loadingPanel.FadeIn();

        StartCoroutine(LogoutCoroutine());
    }


    private IEnumerator LogoutCoroutine()
    {
        yield return StartCoroutine(this.loginPanel.LogoutCoroutine());
        this.logoutOverlayPanel.gameObject.SetActive(true);
    }

    // Functions for Scene controll

    private IEnumerator LoadLevelAsync(string scene)
    {
        // The scene starts loading at once, but with allowSceneActivation false it is not switched
        // to until both downloads are Finished, checked every 0.1 s, plus 0.3 s more.
        AsyncOperation async = Application.LoadLevelAsync(scene);
        async.allowSceneActivation = false;

        // wait 0.3 seconds after finished download.
        while (this.settingsUpdateState != State.Finished || this.songListUpdateState != State.Finished) { yield return new WaitForSeconds(0.1f); }
        yield return new WaitForSeconds(0.3f);

        async.allowSceneActivation = true;
    }
}
