/*
 * Signs the player in through a Soomla social profile (Facebook or Twitter), then into Parse as a
 * user named by the profile id, fetches that user, increments its loginCount and marks the device
 * as logged in. Progress is held in status: event handlers and coroutine callbacks set a Needs
 * value, Update starts the matching coroutine on the next frame, and that coroutine at once
 * switches to the Trying value so it starts only once. Profile events are bound in Start, unbound
 * when a login finishes or fails, and rebound after the failure message is dismissed.
 * LogoutCoroutine sets Logout, which ends running fetch and save loops, and undoes both logins.
 */
using UnityEngine;
using System.Reflection;
using System.Collections;
using Parse;

public class SocialLoginPanel : MonoBehaviour
{
    public enum LoginStatus
    {
        Standby,
        Ready,
        NeedsCreateUserToParse,
        TryingCreateUserToParse,
        NeedsLoginToParse,
        TryingLoginToParse,
        NeedsFetchParseUserData,
        TryingFetchParseUserData,
        TryingUpdateParseUserData,
        LoginFinished,
        Logout,
    }

    public UIButton facebookLoginButton;
    public UIButton twitterLoginButton;

    private LoginStatus status = LoginStatus.Standby;

    public Message message;
    public LoadingPanel loadingPanel;

    /// <summary>
    /// Set by OnSoomlaLoginFinished and reused for both the Parse login and the sign-up.
    /// </summary>
    private string username;
    private string password;

    public LoginStatus Status
    {
        get { return this.status; }
    }

    // Use this for initialization
    void Start()
    {
        BindProfileEvents();

        // The panel starts collapsed to zero scale and only appears through Show.
        this.transform.localScale = Vector3.zero;

        // A Parse user plus the saved isLogined flag skips social login entirely; the login
        // buttons are then never bound.
        if (ParseUser.CurrentUser != null && SystemDataManager.Instance.isLogined)
        {
            Debug.Log("Already logined");
            this.status = LoginStatus.LoginFinished;
        }
        else
        {
            Debug.Log("SoomlaProfile.Initialize Start");
            // When the profile was initialized earlier, the handler is called directly instead of
            // initializing again.
            if (!StatusHolder.isSoomlaProfileInitialized)
            {
                Soomla.Profile.SoomlaProfile.Initialize();
            }
            else
            {
                OnSoomlaProfileInitialized();
            }

            EventDelegate.Add(this.facebookLoginButton.onClick, OnFacebookLoginButtonClick);
            EventDelegate.Add(this.twitterLoginButton.onClick, OnTwitterLoginButtonClick);
        }
    }

    // Update is called once per frame
    void Update()
    {
        switch (this.status)
        {
            case LoginStatus.NeedsLoginToParse:
                StartCoroutine(LoginToParseCoroutine());
                break;
            case LoginStatus.NeedsCreateUserToParse:
                StartCoroutine(CreateUserToParseCoroutine());
                break;
            // The three log uploads start together with the fetch and only once per login, because
            // FetchParseUserDataCoroutine switches the status before this frame ends.
            case LoginStatus.NeedsFetchParseUserData:
                StartCoroutine(FetchParseUserDataCoroutine());
                StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
                StartCoroutine(ErrorLogManager.Instance.SendAllCoroutine());
                StartCoroutine(PlayLogManager.Instance.SendAllCoroutine());
                break;
        }
    }

    void OnDestroy()
    {
        UnbindProfileEvents();
    }

    public void Show()
    {
        // Scale is reset to zero and any running tween stopped, so the panel always grows from
        // nothing over 0.3 s.
        this.transform.localScale = Vector3.zero;
        iTween.Stop(this.gameObject);
        iTween.ScaleTo(this.gameObject, iTween.Hash(
            "x", 1.0f,
            "y", 1.0f,
            "time", 0.3f,
            "easetype", iTween.EaseType.linear
        ));
    }

    public void Hide()
    {
        iTween.Stop(this.gameObject);
        iTween.ScaleTo(this.gameObject, iTween.Hash(
            "x", 0.0f,
            "y", 0.0f,
            "time", 0.3f,
            "easetype", iTween.EaseType.linear
        ));
    }

    public IEnumerator LogoutCoroutine()
    {
        // Setting Logout first makes the fetch and save loops stop and their callbacks leave
        // status alone.
        this.status = LoginStatus.Logout;
        SystemDataManager.Instance.isLogined = false;
        SystemDataManager.Instance.Save();

        // ローカルキャッシュをクリア
        if (Soomla.Profile.SoomlaProfile.IsLoggedIn(Soomla.Profile.Provider.FACEBOOK))
        {
            // Removing the stored profile keeps OnSoomlaProfileInitialized from reusing it on a
            // later start.
            Soomla.Profile.SoomlaProfile.Logout(Soomla.Profile.Provider.FACEBOOK);
            var profile = Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.FACEBOOK);
            if (profile != null) Soomla.Profile.SoomlaProfile.RemoveUserProfile(profile);
        }
        if (Soomla.Profile.SoomlaProfile.IsLoggedIn(Soomla.Profile.Provider.TWITTER))
        {
            Soomla.Profile.SoomlaProfile.Logout(Soomla.Profile.Provider.TWITTER);
            var profile = Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.TWITTER);
            if (profile != null) Soomla.Profile.SoomlaProfile.RemoveUserProfile(profile);
        }
        // Parse logout is repeated until CurrentUser is null; each request is awaited by polling
        // isRequesting every 0.1 s, and errors are only logged.
        while (ParseUser.CurrentUser != null)
        {
            bool isRequesting = true;
            ParseUser.LogOutAsync().ContinueWith(loadTask =>
            {
                if (loadTask.Exception != null) Debug.Log(loadTask.Exception.ToString());
                isRequesting = false;
            });
            while (isRequesting) yield return new WaitForSeconds(0.1f);
        }

        // Save data is cleared only after both logouts have finished.
        SaveDataManager.Instance.Clear();
    }

    // Functions for Button

    private void OnFacebookLoginButtonClick()
    {
        // The panel hides at once; the outcome arrives later through the bound profile events.
        Hide();

        Soomla.Profile.SoomlaProfile.Login(Soomla.Profile.Provider.FACEBOOK, "");
    }

    private void OnTwitterLoginButtonClick()
    {
        Hide();

        Soomla.Profile.SoomlaProfile.Login(Soomla.Profile.Provider.TWITTER, "");
    }

    // SoomlaProfile events

    private void BindProfileEvents()
    {
        Soomla.Profile.ProfileEvents.OnSoomlaProfileInitialized += OnSoomlaProfileInitialized;
        Soomla.Profile.ProfileEvents.OnLoginFinished += OnSoomlaLoginFinished;
        Soomla.Profile.ProfileEvents.OnLoginFailed += OnSoomlaLoginFailed;
        Soomla.Profile.ProfileEvents.OnLoginCancelled += OnSoomlaLoginCancelled;
    }

    private void UnbindProfileEvents()
    {
        Soomla.Profile.ProfileEvents.OnSoomlaProfileInitialized -= OnSoomlaProfileInitialized;
        Soomla.Profile.ProfileEvents.OnLoginFinished -= OnSoomlaLoginFinished;
        Soomla.Profile.ProfileEvents.OnLoginFailed -= OnSoomlaLoginFailed;
        Soomla.Profile.ProfileEvents.OnLoginCancelled -= OnSoomlaLoginCancelled;
    }

    private void OnSoomlaProfileInitialized()
    {
        Debug.Log(MethodBase.GetCurrentMethod().Name);

        StatusHolder.isSoomlaProfileInitialized = true;

        // Not logined yet
        if ((!Soomla.Profile.SoomlaProfile.IsLoggedIn(Soomla.Profile.Provider.FACEBOOK) && !Soomla.Profile.SoomlaProfile.IsLoggedIn(Soomla.Profile.Provider.TWITTER))
            || !SystemDataManager.Instance.isLogined)
        {
            // The panel is shown when no provider is logged in, or when the local isLogined flag
            // is false even though one is.
            Show();
        }
        else if (Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.FACEBOOK) != null)
        {
            // A stored profile is reused as if a login had just finished, Facebook first, then
            // Twitter.
            OnSoomlaLoginFinished(Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.FACEBOOK), false, "");
        }
        else if (Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.TWITTER) != null)
        {
            OnSoomlaLoginFinished(Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.TWITTER), false, "");
        }
        else
        {
            // Being logged in with no stored profile for either provider counts as a failure: both
            // logins are undone and the error is shown.
            loadingPanel.FadeOut();
            StartCoroutine(LogoutAndErrorCoroutine());
        }
    }

    private void OnSoomlaLoginFinished(Soomla.Profile.UserProfile profile, bool autoLogin, string payload)
    {
        Debug.Log(MethodBase.GetCurrentMethod().Name);

        // Unbinding here means later profile events are ignored until LogoutAndErrorCoroutine
        // rebinds them after a failure.
        UnbindProfileEvents();
        Soomla.Profile.SoomlaProfile.StoreUserProfile(profile);

        username = profile.ProfileId;
        password = System.Convert.ToString(username.GetHashCode());

        // Update picks this up on the next frame and starts LoginToParseCoroutine.
        this.status = LoginStatus.NeedsLoginToParse;
    }

    private void OnSoomlaLoginFailed(Soomla.Profile.Provider provider, string errorMessage, bool autoLogin, string payload)
    {
        Debug.Log(MethodBase.GetCurrentMethod().Name);
        Debug.Log(provider);
        Debug.Log(errorMessage);
        Debug.Log(payload);

        // Events stay unbound until the failure message is dismissed.
        UnbindProfileEvents();
        loadingPanel.FadeOut();
        StartCoroutine(LogoutAndErrorCoroutine());
    }

    private void OnSoomlaLoginCancelled(Soomla.Profile.Provider provider, bool autoLogin, string payload)
    {
        Debug.Log(MethodBase.GetCurrentMethod().Name);
        Debug.Log(provider);
        Debug.Log(payload);

        // Cancelling keeps the events bound and simply offers the buttons again.
        Show();
    }

    // Functions for Error handling

    private IEnumerator LogoutAndErrorCoroutine()
    {
        // The message waits for the logout to finish; its callback rebinds the events that a
        // finished or failed login removed, then shows the panel and the loading panel again.
        yield return StartCoroutine(LogoutCoroutine());

        message.Show(
            "LOGIN FAILED",
            () =>
            {
                BindProfileEvents();
                Show();
                loadingPanel.FadeIn();
            }
        );
    }

    // Functions for login & fetch user data

    private IEnumerator LoginToParseCoroutine()
    {
        Debug.Log("LoginToParseCoroutine");
        this.status = LoginStatus.TryingLoginToParse;

        // The callback always moves status out of TryingLoginToParse, so the body runs once:
        // success goes on to fetching, any failure to creating the user.
        while (this.status == LoginStatus.TryingLoginToParse)
        {
            bool isRequesting = true;
            ParseUser.LogInAsync(username, password).ContinueWith(loadTask =>
            {
                if (loadTask.IsCompleted && !loadTask.IsFaulted)
                {
                    this.status = LoginStatus.NeedsFetchParseUserData;
                }
                else
                {
                    this.status = LoginStatus.NeedsCreateUserToParse;
                }
                isRequesting = false;
            });
            while (isRequesting) yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator CreateUserToParseCoroutine()
    {
        Debug.Log(MethodBase.GetCurrentMethod().Name);
        this.status = LoginStatus.TryingCreateUserToParse;

        // Any failed login leads here; a successful sign-up with the same credentials sets
        // NeedsLoginToParse, so the Parse login runs again.
        ParseUser user = new ParseUser();
        user["username"] = username;
        user["password"] = password;

        while (this.status == LoginStatus.TryingCreateUserToParse)
        {
            bool isRequesting = true;
            user.SignUpAsync().ContinueWith(loadTask =>
            {
                if (loadTask.IsCompleted && !loadTask.IsFaulted)
                {
                    this.status = LoginStatus.NeedsLoginToParse;
                }
                else
                {
                    // Neither login nor sign-up: the error below, as a failed sign-in
                    this.status = LoginStatus.Standby;
                }
                isRequesting = false;
            });
            while (isRequesting) yield return new WaitForSeconds(0.1f);
        }

        if (this.status == LoginStatus.Standby)
        {
            loadingPanel.FadeOut();
            StartCoroutine(LogoutAndErrorCoroutine());
        }
    }

    private IEnumerator FetchParseUserDataCoroutine()
    {
        Debug.Log("FetchParseUserDataCoroutine");
        this.status = LoginStatus.TryingFetchParseUserData;

        // The fetch repeats after each failure with no limit; it stops on success or when a logout
        // changes the status, which the callback's status check leaves untouched.
        while (this.status == LoginStatus.TryingFetchParseUserData)
        {
            bool isRequesting = true;
            ParseUser.CurrentUser.FetchAsync().ContinueWith(loadTask =>
            {
                if (loadTask.IsCompleted && !loadTask.IsFaulted && this.status == LoginStatus.TryingFetchParseUserData)
                {
                    this.status = LoginStatus.TryingUpdateParseUserData;
                }
                isRequesting = false;
            });
            while (isRequesting) yield return new WaitForSeconds(0.1f);
        }

        // Increment loginCount.
        int loginCount = 0;
        // loginCount is read once, after the fetch; a missing key leaves 0, so the first save
        // writes 1, and a stored 4 becomes 5. Retries write the same value again rather than
        // counting up.
        if (this.status == LoginStatus.TryingUpdateParseUserData) ParseUser.CurrentUser.TryGetValue("loginCount", out loginCount);
        while (this.status == LoginStatus.TryingUpdateParseUserData)
        {
            bool isRequesting = true;
            ParseUser.CurrentUser["loginCount"] = loginCount + 1;
            // The save is likewise retried until it succeeds or a logout intervenes; success is
            // the only path to LoginFinished.
            ParseUser.CurrentUser.SaveAsync().ContinueWith(loadTask =>
            {
                if (loadTask.IsCompleted && !loadTask.IsFaulted && this.status == LoginStatus.TryingUpdateParseUserData)
                {
                    this.status = LoginStatus.LoginFinished;
                }
                isRequesting = false;
            });
            while (isRequesting) yield return new WaitForSeconds(0.1f);
        }
        // A logout during the fetch or save ends the coroutine here; otherwise gameStartTime
        // becomes the server's updatedAt minus the seconds since startup, e.g. 30 s after startup
        // it lands 30 s before that timestamp.
        if (this.status == LoginStatus.Logout) yield break;

        // Get correct playing time
        StatusHolder.gameStartTime = ParseUser.CurrentUser.UpdatedAt.Value.AddSeconds(-Time.realtimeSinceStartup);
        Debug.Log("User updatedAt:" + ParseUser.CurrentUser.UpdatedAt);

        if (this.status != LoginStatus.Logout)
        {
            // logout中にログイン終了するとステータスが戻ってしまう
            SystemDataManager.Instance.isLogined = true;
            SystemDataManager.Instance.Save();
        }
    }
}
