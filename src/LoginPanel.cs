/*
 * Runs the login and sign-up dialog for a Parse backend. Button handlers check the input and start
 * coroutines that call Parse's async user methods, then wait on them by checking a flag every 0.1
 * seconds. The status field is shared by these coroutines and the Parse callbacks, and callers
 * read it through Status. A successful sign-up leads into login, and login leads into fetching the
 * user and raising its loginCount. LogoutCoroutine sets status to Logout, and the fetch and save
 * loops check for this so that a logout during login stops them.
 */
using UnityEngine;
using System.Collections;

// ログイン情報入力パネル
public class LoginPanel : MonoBehaviour
{
	// ログイン情報入力パネルの状態
	public enum LoginStatus { Ready,
		TryingCreateUserToParse, // 新規Userを作成試行中
		TryingLoginToParse, // Userのログイン試行中
		TryingFetchParseUserData, // ParseからUser情報取得試行中
		TryingUpdateParseUserData, // ParseのUser情報を更新中
		LoginFinished,
		Logout
	}
	public UIButton registrationButton; // userRegistrationボタン
	public UIButton loginButton; // Loginボタン
	public UIButton privacyPolicyButton; // Privacy Policyボタン
	public UIInput usernameInput; // ユーザー名入力欄
	public UIInput passwordInput; // パスワード入力欄
	public Message message; // エラーメッセージを表示するダイアログオブジェクトへの参照
	public LoadingPanel loadingPanel; // ロード中であることを隠すオブジェクト
	public WebView webView; // privacy policyページを表示するためのWebViewオブジェクト
	/// <summary>
	/// The coroutines and the Parse task callbacks both write this field. The fetch and save loops
	/// end only when it leaves their Trying state.
	/// </summary>
	private LoginStatus status;

	public LoginStatus Status { get {return status;} }

	void Start ()
	{
		// Starts collapsed, so the panel stays invisible until Show animates it in. On an
		// automatic login it stays at zero scale.
		transform.localScale = Vector3.zero;
		EventDelegate.Add (registrationButton.onClick, OnRegistrationButtonClick);
		EventDelegate.Add (loginButton.onClick, OnLoginButtonClick);
		EventDelegate.Add (privacyPolicyButton.onClick, OnPrivacyPolicyButtonClick);

		// ユーザー情報がある場合はすぐに次の段階へすすむ
		if (Parse.ParseUser.CurrentUser != null && SystemDataManager.Instance.isLogined) {
			status = LoginStatus.LoginFinished;
		} else {
			Show ();
		}
	}
		
	// ダイアログを表示する
	public void Show() {
		registrationButton.enabled = true;
		loginButton.enabled = true;
		privacyPolicyButton.enabled = true;
		transform.localScale = Vector3.zero;
		// Stopping any running tween first keeps an unfinished Hide or Show from fighting this
		// one.
		iTween.Stop (gameObject);
		iTween.ScaleTo (gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
	}

	// ダイアログを非表示にする
	public void Hide() {
		registrationButton.enabled = false;
		loginButton.enabled = false;
		privacyPolicyButton.enabled = false;
		iTween.Stop (gameObject);
		iTween.ScaleTo (gameObject, iTween.Hash("x", 0.0f, "y", 0.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
	}

	/// <summary>
	/// Sets Logout before waiting on anything, so a login fetch that is still looping sees it and
	/// stops. Calls LogOutAsync again until CurrentUser is null, and only then clears the saved
	/// game data.
	/// </summary>
	public IEnumerator LogoutCoroutine() {
		status = LoginStatus.Logout;
		SystemDataManager.Instance.isLogined = false;
		SystemDataManager.Instance.Save();
		while (Parse.ParseUser.CurrentUser != null) {
			bool isRequesting = true;
			Parse.ParseUser.LogOutAsync().ContinueWith (loadTask => {
				if(loadTask.Exception != null) {
					Debug.Log (loadTask.Exception.ToString());
				}
				isRequesting = false;
				return;
			});
			while (isRequesting) {yield return new WaitForSeconds(0.1f);}
		}

		SaveDataManager.Instance.Clear ();
	}

	// ユーザー登録ボタンを押した時の振る舞い
	private void OnRegistrationButtonClick() {
		// Checks the username before the password, so only one message shows. A 5-character name
		// is rejected and a 6-character one passes. The message callback brings back the panel and
		// the loading overlay.
		if (usernameInput.value.Length < 6) {
			loadingPanel.FadeOut ();
			Hide ();
			message.Show ("USERNAME MORE THAN 6 CHARACTORS", ()=>{Show(); loadingPanel.FadeIn();});
			return;
		} else if (passwordInput.value.Length < 6) {
			loadingPanel.FadeOut ();
			Hide ();
			message.Show ("PASSWORD MORE THAN 6 CHARACTORS", ()=>{Show(); loadingPanel.FadeIn();});
			return;
		}
		Hide ();
		StartCoroutine (RegistrationCoroutine ());
	}
	private IEnumerator RegistrationCoroutine() {
		var coroutine = CreateUserToParseCoroutine (usernameInput.value, passwordInput.value);
		yield return StartCoroutine (coroutine);
		// Current holds the last value the inner coroutine yielded, which is its error string. An
		// empty string means the sign-up succeeded.
		var errorMessage = (string)coroutine.Current;
		if (errorMessage.Length > 0) {
			loadingPanel.FadeOut ();
			message.Show (errorMessage, ()=>{Show(); loadingPanel.FadeIn();});
		} else {
			// After sign-up, the login reads the same input fields.
			yield return StartCoroutine (LoginCoroutine ());
		}
	}
	private void OnLoginButtonClick() {
		Hide ();
		StartCoroutine (LoginCoroutine ());
	}
	private IEnumerator LoginCoroutine() {
		var coroutine = LoginToParseCoroutine (usernameInput.value, passwordInput.value);
		yield return StartCoroutine (coroutine);
		// The inner coroutine's final yield is a bool, so Current is true only when LogInAsync
		// completed without a fault.
		var result = (bool)coroutine.Current;
		if (!result) {
			loadingPanel.FadeOut ();
			message.Show ("LOGIN FAILED", ()=>{Show(); loadingPanel.FadeIn();});
			yield break;
		}
		yield return StartCoroutine (FetchParseUserDataCoroutine ());
		// A logout during the fetch keeps Logout in place instead of overwriting it.
		if (status != LoginStatus.Logout) status = LoginStatus.LoginFinished;
	}
	private void OnPrivacyPolicyButtonClick() {
		// A Japanese system language picks the jp file, and any other language picks en.
		webView.Show ("file://" + SettingsManager.Instance.GetPrivacyPolicyFilePath (Application.systemLanguage == SystemLanguage.Japanese ? "jp" : "en"));
	}

	// Parseにログインする
	private IEnumerator LoginToParseCoroutine(string username, string password) {
		Debug.Log("LoginToParseCoroutine");
		status = LoginStatus.TryingLoginToParse;
		bool result = false;
		bool isRequesting = true;
		Parse.ParseUser.LogInAsync (username, password).ContinueWith (loadTask => {
			if (loadTask.IsCompleted && !loadTask.IsFaulted) {
				result = true;
			} else {
				Debug.Log ("LoginToParseCoroutine failed " + loadTask.Exception.ToString());
				result = false;
			}
			isRequesting = false;
			return;
		});
		// The callback only sets flags. This loop waits for it, checking every 0.1 seconds.
		while (isRequesting) {yield return new WaitForSeconds(0.1f);}
		status = LoginStatus.Ready;
		// Yielded last so the caller can read it from Current.
		yield return result;
	}

	// Parseに新規ユーザーを作成する
	private IEnumerator CreateUserToParseCoroutine(string username, string password) {
		Debug.Log("CreateUserToParseCoroutine");
		status = LoginStatus.TryingCreateUserToParse;
		var user = new Parse.ParseUser ();
		user ["username"] = username;
		user ["password"] = password;

		string errorMessage = string.Empty;

		bool needToRetry = false;
		bool isRequesting = true;
		do {
			isRequesting = true;
			needToRetry = false;
			// Each round repeats the sign-up with the same user object. Only RequestLimitExceeded
			// asks for another round, and the retries have no limit and no delay beyond the
			// polling.
			user.SignUpAsync ().ContinueWith (loadTask => {
				if (loadTask.IsCompleted && !loadTask.IsFaulted) {
					errorMessage = string.Empty;
					needToRetry = false;
				} else {
					Debug.Log (loadTask.Exception.ToString());
					errorMessage = "REGISTRATION FAILED";
					// Only the first ParseException among the inner exceptions decides the
					// message, because the break after the switch leaves the foreach. Other error
					// codes keep REGISTRATION FAILED.
					foreach(var ex in loadTask.Exception.InnerExceptions) {
						if(ex as Parse.ParseException != null) {
							switch(((Parse.ParseException)ex).Code) {
							case Parse.ParseException.ErrorCode.RequestLimitExceeded:
								needToRetry = true;
								break;
							case Parse.ParseException.ErrorCode.UsernameTaken :
								errorMessage = "CANNOT USE THIS USERNAME";
								break;
							case Parse.ParseException.ErrorCode.ConnectionFailed :
								errorMessage = "CONNECTION FAILED";
								break;
							}
							break;
						}
					}
				}
				isRequesting = false;
				return;
			});
			while (isRequesting) {yield return new WaitForSeconds(0.1f);}
		} while (needToRetry);
		status = LoginStatus.Ready;
		yield return errorMessage;
	}


	// Parseから最新のユーザーデータを取得する
	private IEnumerator FetchParseUserDataCoroutine() {
		Debug.Log("FetchParseUserDataCoroutine");
		// まずParseからユーザー情報を最新の状態に更新する
		status = LoginStatus.TryingFetchParseUserData;
		// Loops until a fetch succeeds; a failed fetch leaves the status unchanged, so it retries
		// every round with no limit. The status set inside the callback, or a logout, ends the loop;
		// the callbacks leave a logout's status as it is.
		while (status == LoginStatus.TryingFetchParseUserData) {
			bool isRequesting = true;
			Parse.ParseUser.CurrentUser.FetchAsync().ContinueWith (loadTask => {
				// The status check keeps a late success from replacing Logout.
				if (loadTask.IsCompleted && !loadTask.IsFaulted && status == LoginStatus.TryingFetchParseUserData) {
					status = LoginStatus.TryingUpdateParseUserData;
				}
				isRequesting = false;
				return;
			});
			while (isRequesting) {yield return new WaitForSeconds(0.1f);}
		}

		// ログイン回数を更新
		int loginCount = 0;
		// Read once before the save loop, so every retry saves the same value. For example, a
		// stored 4 is saved as 5 no matter how many rounds the save takes.
		if (status == LoginStatus.TryingUpdateParseUserData) Parse.ParseUser.CurrentUser.TryGetValue<int>("loginCount", out loginCount);
		while (status == LoginStatus.TryingUpdateParseUserData) {
			bool isRequesting = true;
			Parse.ParseUser.CurrentUser["loginCount"] = loginCount + 1;
			Parse.ParseUser.CurrentUser.SaveAsync ().ContinueWith (loadTask => {
				if (loadTask.IsCompleted && !loadTask.IsFaulted && status == LoginStatus.TryingUpdateParseUserData) {					
					status = LoginStatus.LoginFinished;
				}
				isRequesting = false;
				return;
			});
			while (isRequesting) {yield return new WaitForSeconds(0.1f);}
		}
		if (status == LoginStatus.Logout) yield break;
		// Subtracts the seconds since the app started from the server's update time, which gives
		// the app's start time on the server clock. For example, after 100 s of play the result is
		// 100 s before UpdatedAt.
		StatusHolder.gameStartTime = Parse.ParseUser.CurrentUser.UpdatedAt.Value.AddSeconds (-Time.realtimeSinceStartup);
		Debug.Log ("User updatedAt:" + Parse.ParseUser.CurrentUser.UpdatedAt);
		// If LogoutCoroutine ran while the loops were waiting, the status is Logout: it ended above
		// and the logged-in flag is not restored.
		if (status != LoginStatus.Logout) {
			SystemDataManager.Instance.isLogined = true;
			SystemDataManager.Instance.Save ();
		}
	}

}
