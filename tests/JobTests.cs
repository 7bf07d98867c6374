// One test per job of jobs.md, each starting where the player (or caller) starts.
using System;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a scene or a start helper, then alternates input commands with Runtime frame
/// steps and waits, and finally asserts on labels, singletons, PlayerPrefs and server rows.
/// </summary>
public class JobTests : GameTest
{
	/// <summary>
	/// Covers two server failures during boot, at the first request and again between the settings
	/// and the song list, each recovered by a retry, then registration and the top screen's
	/// buttons.
	/// </summary>
	[Fact]
	public void J01_Boot_RetriesWhenServerDown_ThenLoadsAndPlacesButtons()
	{
		// The flag is set before the scene starts, so the very first request fails and the connect
		// message appears at once.
		ParseClient.IsServerDown = true;
		Scenes.Start("S00Top");
		// One frame is enough for the build code label to be filled, before any server reply is
		// awaited.
		Runtime.Frame();
		Assert.Equal("Build Code : 2016032401", Label("buildCode"));
		WaitMessage("CANNOT CONNECT TO SERVER");
		// The server is back before OK is pressed, so the retry that the button triggers goes
		// through.
		ParseClient.IsServerDown = false;
		Commands.Click(Get<Message>().okButton.gameObject);
		// The settings come, then the server goes before the song list: the same message, and a retry.
		WaitFor(() => Logged("UpdateSettings finished"), "the settings");
		ParseClient.IsServerDown = true;
		WaitMessage("CANNOT CONNECT TO SERVER");
		ParseClient.IsServerDown = false;
		CloseMessage();
		// The test expects six songs and list version 1 once the second retry has fetched the
		// list.
		WaitFor(() => SongListManager.Instance.songs.Count == 6, "the song list");
		Assert.Equal(1, SettingsManager.Instance.songListVersion);

		// Boot only finishes after an account exists, which is why the wait for the initialize log
		// line comes after the registration click.
		Do("type usernameInput player01");
		Do("type passwordInput secret99");
		Click("registrationButton");
		WaitFor(() => Logged("Game initialize finished."), "boot");
		Assert.Equal("User ID : " + ParseUser.CurrentUser.ObjectId, Label("userId"));
		// The news page is shown during boot, yet isNewsHtmlUpdated stays false, and Reset is
		// expected to leave it false as well.
		Assert.True(Logged("[WebView] News"));
		Assert.False(SettingsManager.Instance.isNewsHtmlUpdated);
		SettingsManager.Instance.Reset();
		Assert.False(SettingsManager.Instance.isNewsHtmlUpdated);
		// For an ordinary player the menu, logout and news buttons sit in the grid while the
		// development button is kept out of it.
		var grid = Get<S00Top>().buttonGrid.transform;
		Assert.Equal(grid, Get<S00Top>().menuButton.transform.parent);
		Assert.Equal(grid, Get<S00Top>().logoutButton.transform.parent);
		Assert.Equal(grid, Get<S00Top>().newsButton.transform.parent);
		Assert.NotEqual(grid, Get<S00Top>().developmentButton.transform.parent);
		// A new account has stage02 opened and stage04 still locked, the same unlock rule that
		// RuleTests.SaveData_LifeRefill_Countdown_SongUnlocking checks with eight songs.
		Assert.True(SaveDataManager.Instance.songStates["stage02"].isOpened);
		Assert.False(SaveDataManager.Instance.songStates["stage04"].isOpened);
	}

	/// <summary>
	/// The three refusals come in order: username length, password length, then a name that is
	/// already taken; only the fourth attempt registers.
	/// </summary>
	[Fact]
	public void J02_Register_ChecksLengthsAndTakenNames_ThenCreatesAccount()
	{
		Scenes.Start("S00Top");
		Runtime.Run(1);
		// A three-letter username trips the length check, and the message text is matched with the
		// spelling the game shows.
		Do("type usernameInput abc");
		Do("type passwordInput secret99");
		Click("registrationButton");
		WaitMessage("USERNAME MORE THAN 6 CHARACTORS");
		CloseMessage();
		// After the message closes, the registration button must still be visible so the player
		// can try again.
		Assert.True(Visible("registrationButton"));
		Do("type usernameInput player01");
		Do("type passwordInput abc");
		Click("registrationButton");
		WaitMessage("PASSWORD MORE THAN 6 CHARACTORS");
		CloseMessage();
		// "developer" is an existing account, so signing up with it is expected to fail with the
		// taken-name message.
		Do("type usernameInput developer");
		Do("type passwordInput secret99");
		Click("registrationButton");
		WaitMessage("CANNOT USE THIS USERNAME");
		CloseMessage();
		// Only the username is retyped; the password field still holds secret99 from the earlier
		// step.
		Do("type usernameInput player01");
		Click("registrationButton");
		WaitBooted();
		// Single fails if the earlier attempts left more than one player01 row, so it also proves
		// the refused tries created no account.
		var user = Rows("_User").Single(u => u.Get<string>("username") == "player01");
		Assert.Equal(user.ObjectId, ParseUser.CurrentUser.ObjectId);
		// A fresh registration starts loginCount at 1 and sets isLogined.
		Assert.Equal(1, user.Get<int>("loginCount"));
		Assert.True(SystemDataManager.Instance.isLogined);
	}

	[Fact]
	public void J03_Login_FailsOnWrongPassword_ThenLogsIn_AndReturnSkipsPanel()
	{
		Scenes.Start("S00Top");
		Runtime.Run(1);
		// A known username with a wrong password must fail with LOGIN FAILED.
		Do("type usernameInput developer");
		Do("type passwordInput wrongpass");
		Click("loginButton");
		WaitMessage("LOGIN FAILED");
		CloseMessage();
		// Only the password is retyped; the username field keeps developer.
		Do("type passwordInput developer");
		Click("loginButton");
		WaitBooted();
		Assert.Equal("developer", ParseUser.CurrentUser.Get<string>("username"));
		// The developer account is the one that sees developmentButton, unlike the player
		// registered in J01.
		Assert.True(Visible("developmentButton"));

		// Restarting S00Top while a user is still logged in is expected to hide the login button
		// and bring up the menu button with no input.
		Scenes.Start("S00Top");
		Runtime.Run(1);
		Assert.False(Visible("loginButton"));
		WaitFor(() => Visible("menuButton"), "the menu button");
		Assert.Equal("User ID : " + ParseUser.CurrentUser.ObjectId, Label("userId"));
	}

	[Fact]
	public void J04_SocialLogin_SignsUpThenLogsIn_FailsWhenSignInFails_LogoutClears()
	{
		// The social login is steered through two environment variables: SOOMLA_PROFILE_ID picks
		// the profile id, and SOOMLA_LOGIN_FAIL set to 1 makes the first sign-in fail; the old
		// values are kept for the finally block.
		var id = Environment.GetEnvironmentVariable("SOOMLA_PROFILE_ID");
		var fail = Environment.GetEnvironmentVariable("SOOMLA_LOGIN_FAIL");
		try
		{
			Environment.SetEnvironmentVariable("SOOMLA_PROFILE_ID", "fb-tester-1");
			Environment.SetEnvironmentVariable("SOOMLA_LOGIN_FAIL", "1");
			Scenes.Start("SocialLogin");
			Runtime.Run(1);
			Click("facebookLoginButton");
			WaitMessage("LOGIN FAILED");
			CloseMessage();

			// Setting the variable to null removes it, so the next click is expected to sign in.
			Environment.SetEnvironmentVariable("SOOMLA_LOGIN_FAIL", null);
			Click("facebookLoginButton");
			var panel = Get<SocialLoginPanel>();
			// The wait needs both the panel reaching LoginFinished and the game's isLogined flag.
			WaitFor(() => panel.Status == SocialLoginPanel.LoginStatus.LoginFinished && SystemDataManager.Instance.isLogined, "social login");
			Assert.NotNull(ParseUser.CurrentUser);
			Assert.True(SystemDataManager.Instance.isLogined);
			// The user count after the first sign-in is kept so the second sign-in can be shown to
			// add no account.
			var users = Rows("_User").Count;

			// The account exists now: a second sign-in logs into it.
			ParseUser.LogOutAsync().Wait();
			// Clear resets the game's login flag, so the second run starts like a fresh launch.
			SystemDataManager.Instance.Clear();
			Scenes.Start("SocialLogin");
			Runtime.Run(1);
			Click("facebookLoginButton");
			WaitFor(() => Get<SocialLoginPanel>().Status == SocialLoginPanel.LoginStatus.LoginFinished && SystemDataManager.Instance.isLogined, "second social login");
			Assert.Equal(users, Rows("_User").Count);

			// LogoutCoroutine is run to completion; afterwards the stored social profile, the
			// Parse user and isLogined are all expected to be cleared.
			RunCoroutine(Get<SocialLoginPanel>().LogoutCoroutine());
			Assert.Null(Soomla.Profile.SoomlaProfile.GetStoredUserProfile(Soomla.Profile.Provider.FACEBOOK));
			Assert.Null(ParseUser.CurrentUser);
			Assert.False(SystemDataManager.Instance.isLogined);

			// The id's account does not take this login: sign-up fails too, and so does the sign-in.
			new ParseUser { ["username"] = "fb-tester-2", ["password"] = "another" }.SignUpAsync().Wait();
			// Signing up logs that account in, so it is logged out before the social flow starts.
			ParseUser.LogOutAsync().Wait();
			Environment.SetEnvironmentVariable("SOOMLA_PROFILE_ID", "fb-tester-2");
			Scenes.Start("SocialLogin");
			Runtime.Run(1);
			Click("facebookLoginButton");
			WaitMessage("LOGIN FAILED");
			CloseMessage();
		}
		finally
		{
			// Restoring in finally runs even when an assertion fails partway; passing a saved null
			// removes a variable that was not set before the test.
			Environment.SetEnvironmentVariable("SOOMLA_PROFILE_ID", id);
			Environment.SetEnvironmentVariable("SOOMLA_LOGIN_FAIL", fail);
		}
	}

	[Fact]
	public void J05_PrivacyPolicy_OpensLocalPageForLanguage_AndCloses()
	{
		Scenes.Start("S00Top");
		// Waiting for the song list ensures the boot downloads are done before the button is
		// pressed.
		WaitFor(() => SongListManager.Instance.songs.Count > 0, "downloads");
		Runtime.Run(1);
		Click("privacyPolicyButton");
		// The policy is opened as a local file URL chosen by language, and English ends in
		// en.html.
		Assert.True(Log.Any(l => l.StartsWith("[WebView] file://") && l.EndsWith("en.html")));
		// Both ways of closing are covered: the webview close command here and the close button
		// further down.
		Do("webview close");
		Assert.False(Get<S00Top>().webView.gameObject.activeSelf);

		// With systemLanguage set to Japanese, the next open is expected to load jp.html.
		Application.systemLanguage = SystemLanguage.Japanese;
		Click("privacyPolicyButton");
		Assert.True(Log.Any(l => l.StartsWith("[WebView] file://") && l.EndsWith("jp.html")));
		Click("webView/closeButton");
		Assert.False(Get<S00Top>().webView.gameObject.activeSelf);
	}

	[Fact]
	public void J06_News_OpensDownloadedPage_CloseResumesBgm()
	{
		Register();
		// BGM plays on the top screen; opening the news pauses it, and each way of closing must
		// resume it.
		var bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
		Assert.True(bgm.isPlaying);
		// The log is cleared first so the news URL found below comes from this click and not from
		// the one logged at boot.
		Log.Clear();
		Click("newsButton");
		Assert.True(Get<S00Top>().webView.gameObject.activeSelf);
		Assert.False(bgm.isPlaying);
		Assert.True(Log.Any(l => l.StartsWith("[WebView] file://") && l.EndsWith("news_en.html")));
		Do("webview close");
		Assert.False(Get<S00Top>().webView.gameObject.activeSelf);
		Assert.True(bgm.isPlaying);
		Click("newsButton");
		Click("webView/closeButton");
		Assert.False(Get<S00Top>().webView.gameObject.activeSelf);
		Assert.True(bgm.isPlaying);
	}

	[Fact]
	public void J07_Logout_ClearsLoginAndSave_ShowsOverlay_Quits()
	{
		Register();
		// A saved coin count of 7 shows that logout wipes the stored save: afterwards the
		// PlayerPrefs key is gone and coin reads 0.
		SaveDataManager.Instance.coin = 7;
		SaveDataManager.Instance.Save();
		Click("logoutButton");
		WaitFor(() => Get<S00Top>().logoutOverlayPanel.gameObject.activeSelf, "the logout overlay");
		Assert.Null(ParseUser.CurrentUser);
		Assert.False(SystemDataManager.Instance.isLogined);
		Assert.False(PlayerPrefs.HasKey("SaveDataManager"));
		Assert.Equal(0, SaveDataManager.Instance.coin);
		// The quit is not immediate: just after the overlay appears QuitRequested is still false,
		// and it is expected within 10 seconds.
		Assert.False(Runtime.QuitRequested);
		WaitFor(() => Runtime.QuitRequested, "the game to quit", 10);
	}

	[Fact]
	public void J08_TRLiteButton_WaitsForDownloads_MenuButtonLoadsMenu()
	{
		Scenes.Start("S00Top");
		// The button is clicked one frame after start, before the downloads finish; the scene
		// change is expected only once songs exist, which the next assertion checks.
		Runtime.Frame();
		Click("trLiteButton");
		WaitFor(() => Runtime.LoadedScene == "S20TRLite", "TR Lite");
		Assert.True(SongListManager.Instance.songs.Count > 0);

		// A second part in the same test: once an account is registered, the menu button leads to
		// S01Menu.
		Register();
		GoToMenu();
		Assert.Equal("S01Menu", Runtime.LoadedScene);
	}

	[Fact]
	public void J09_LeftPanel_ShowsCoinsLivesCountdown_TopButtonReturns()
	{
		Register();
		var save = SaveDataManager.Instance;
		save.coin = 12;
		// The rules test implies 600 s per life (1500 s gives two lives with 300 s left), so 700 s
		// gives one life, 1 to 2, and sits 100 s into the next: 500 s remain, shown as 08:20.
		SetLife(1, 700);
		GoToMenu();
		Assert.Equal("12", Label("leftPanel/coin"));
		Assert.Equal("2", Label("leftPanel/life"));
		var countdown = Get<LeftPanel>().nextLifeIncreaseTime.text;
		Assert.Matches(@"^0[89]:\d\d$", countdown);
		// The countdown is turned into seconds as mm*60+ss, so 08:20 is 500; the range allows for
		// a few seconds of frames passing.
		Assert.InRange(int.Parse(countdown.Substring(0, 2)) * 60 + int.Parse(countdown.Substring(3)), 490, 500);
		Click("topButton");
		WaitFor(() => Runtime.LoadedScene == "S00Top", "the top screen");
	}

	[Fact]
	public void J10_LifeCharge_RecoversAndRaisesMax_LogsCoins()
	{
		Register();
		SaveDataManager.Instance.coin = 20;
		// Recovering costs 5 coins and fills life to the maximum, 20 to 15 coins and life 1 to 3;
		// raising the maximum costs 10, 15 to 5, taking lifeMax and life from 3 to 4; the third
		// try needs 10 with only 5 left.
		SetLife(1);
		GoToMenu();
		Click("chargeLifeButton");
		Runtime.Run(1);
		Click("recoverLifeButton");
		WaitMessage("LIFE RECOVERED");
		Assert.Equal(3, SaveDataManager.Instance.life);
		Assert.Equal(15, SaveDataManager.Instance.coin);
		CloseMessage();
		Click("chargeLifeButton");
		Runtime.Run(1);
		Click("increaseLifeMaxButton");
		WaitMessage("LIFE MAX INCREASED");
		Assert.Equal(4, SaveDataManager.Instance.lifeMax);
		Assert.Equal(4, SaveDataManager.Instance.life);
		Assert.Equal(5, SaveDataManager.Instance.coin);
		CloseMessage();
		Click("chargeLifeButton");
		Runtime.Run(1);
		Click("increaseLifeMaxButton");
		WaitMessage("NEED MORE COIN");

		// The raise left 5 coins and the recovery 15, so ordering by balance lists IncreaseLifeMax
		// first, with amounts -10 then -5.
		var logs = Rows("CoinLog").OrderBy(r => r.Get<int>("balance")).ToList();
		Assert.Equal(new[] { "IncreaseLifeMax", "RecoverLife" }, logs.Select(l => l.Get<string>("type")));
		Assert.Equal(new[] { -10, -5 }, logs.Select(l => l.Get<int>("amount")));
		// The cloud copy of the save must already hold the final 5 coins, and no coin log may be
		// left waiting in the queue.
		Assert.Contains("\"coin\":5", ParseUser.CurrentUser.Get<string>("saveData"));
		Assert.Empty(CoinLogManager.Instance.reservedLogs);
	}

	[Fact]
	public void J11_CoinCharge_ListsItems_UnpaidAddsNothing_PaidAddsAndLogs_ErrorsShown()
	{
		Register();
		GoToMenu();
		Click("chargeCoinButton");
		Runtime.Run(1);
		var buttons = Get<CoinChargePanel>().grid.GetComponentsInChildren<CoinChargeButton>();
		// Only the first three buttons in grid order are checked, for title and price.
		Assert.Equal(new[] { "10 COINS", "50 COINS", "120 COINS" }, buttons.Take(3).Select(b => b.title.text));
		Assert.Equal(new[] { "$0.99", "$3.99", "$7.99" }, buttons.Take(3).Select(b => b.price.text));
		// Without a payment the click changes nothing, so coin stays 0.
		Click("coinChargeButton1");
		Runtime.Run(1);
		Assert.Equal(0, SaveDataManager.Instance.coin);

		// IsPaidForTest lets the same purchase go through: +10 coins, one Charge row, and a cloud
		// save holding the new total.
		Soomla.Store.StoreInventory.IsPaidForTest = true;
		Click("coinChargeButton1");
		WaitMessage("10 COINS CHARGED");
		Assert.Equal(10, SaveDataManager.Instance.coin);
		WaitFor(() => Rows("CoinLog").Count == 1, "the coin log");
		Assert.Equal("Charge", Rows("CoinLog")[0].Get<string>("type"));
		WaitFor(() => ParseUser.CurrentUser.Get<string>("saveData").Contains("\"coin\":10"), "synchronised save");
		CloseMessage();

		Click("chargeCoinButton");
		Runtime.Run(1);
		// Raising the store's unexpected-error event with code 5 while the panel is open must show
		// the code on a second line of the message.
		Soomla.Store.StoreEvents.OnUnexpectedStoreError(5);
		WaitMessage("CHARGE FAILED\nERROR CODE:5");
	}

	[Fact]
	public void J12_SongList_LockedSongs_Detail_Closing_GameStart()
	{
		Register();
		// At life 0 a real stage refuses to start with NO LIFE, while song01, the training stage,
		// still starts.
		SetLife(0);
		GoToMenu();
		// Six cells: song04 is locked, with its button disabled and its lock icon shown, and
		// song02 is open, as boot left them.
		Assert.Equal(6, Get<SongList>().grid.GetComponentsInChildren<SongListCell>().Length);
		Assert.False(Commands.Find("song04/button").GetComponent<UIButton>().enabled);
		Assert.True(Commands.Find("song04/lockIcon").activeInHierarchy);
		Assert.True(Commands.Find("song02/button").GetComponent<UIButton>().enabled);

		Click("song02/button");
		Runtime.Run(1);
		Assert.Equal("02", Label("songDetailPanel/stageNo"));
		Assert.Equal("Basic Beat", Label("songDetailPanel/songTitle"));
		Assert.Equal("120", Label("songDetailPanel/bpm"));
		Assert.Equal("0", Label("songDetailPanel/bestScore"));
		// The detail panel is closed three ways, each checked by the start button vanishing: a tap
		// on the blank area, a 300-unit sideways swipe of the background, and the stage select
		// button.
		Click("blankArea");
		Runtime.Run(1);
		Assert.False(Visible("gameStartButton"));
		Click("song02/button");
		Runtime.Run(1);
		Do("swipe background 300 0");
		Runtime.Run(1);
		Assert.False(Visible("gameStartButton"));
		Click("song02/button");
		Runtime.Run(1);
		Click("stageSelectButton");
		Runtime.Run(1);
		Assert.False(Visible("gameStartButton"));

		Click("song02/button");
		Runtime.Run(1);
		Click("gameStartButton");
		WaitMessage("NO LIFE");
		CloseMessage();
		Click("blankArea");
		Runtime.Run(1);
		Click("song01/button");
		Runtime.Run(1);
		Click("gameStartButton");
		// song01 starts the stage named training.
		WaitFor(() => Runtime.LoadedScene == "S10Main", "the training stage");
		Assert.Equal("training", StatusHolder.SelectedStageName);
	}

	[Fact]
	public void J13_Ranking_SharedRanks_NoData_MyRanking()
	{
		Register();
		GoToMenu();
		var panel = Get<RankingPanel>();
		// Show is called directly with the stage02 song instead of through a song cell.
		panel.Show(SongListManager.Instance.songs.First(s => s.stageName == "stage02"));
		// The wait ends once the single 7000 cell exists, the last of the expected scores.
		WaitFor(() => panel.grid.GetComponentsInChildren<RankingListCell>().Count(c => c.score != null && c.score.text == "7000") == 1, "the ranking");
		// Only active cells with a score text are kept, so inactive or blank cells in the grid are
		// skipped.
		var cells = panel.grid.GetComponentsInChildren<RankingListCell>().Where(c => c.gameObject.activeSelf && !string.IsNullOrEmpty(c.score.text)).ToList();
		// Tied scores share a rank: 9000 is first, both 8000s are second with the rank-2 icon, and
		// 7000 is fourth, read from its rank text.
		Assert.Equal(new[] { "9000", "8000", "8000", "7000" }, cells.Select(c => c.score.text));
		Assert.Equal(new[] { "ui_icon_rank1", "ui_icon_rank2", "ui_icon_rank2" }, cells.Take(3).Select(c => c.rankIcon.spriteName));
		Assert.Equal("4", cells[3].rank.text);

		// stage05 has no ranking rows and must show NO DATA; with the server down, the same call
		// shows the network message instead.
		panel.Show(SongListManager.Instance.songs.First(s => s.stageName == "stage05"));
		WaitMessage("NO DATA");
		CloseMessage();
		ParseClient.IsServerDown = true;
		panel.Show(SongListManager.Instance.songs.First(s => s.stageName == "stage02"));
		WaitMessage("NEED TO CONNECT NETWORK");
		ParseClient.IsServerDown = false;

		// A best score of 8500 falls between 9000 and 8000, so my ranking is 2.
		SaveDataManager.Instance.GetSongState("stage02").bestScore = 8500;
		RunCoroutine(PlayLogManager.Instance.UpdateMyRankingCoroutine("stage02"));
		Assert.Equal(2, SaveDataManager.Instance.GetSongState("stage02").lastRanking);
	}

	[Fact]
	public void J14_PlayStage_PhraseBonus_ClearPanel_PlayLog_Close()
	{
		Register();
		GoToMenu();
		// The taps enter the first phrase's notes, which completes it and shows the cut-in; the
		// rest is entered only after the bar label reaches 003.
		StartSong("song02");
		Tap(0, 0, 8);
		Tap(1, 4, 12);
		Assert.StartsWith("Phrase Complete!!", Get<RapidSequenceCutIn>().scoreLabel.text);
		WaitFor(() => Label("barLabel").StartsWith("003"), "the second phrase");
		Tap(0, 10);
		// Up to 60 seconds is allowed for the stage to play out.
		WaitFor(() => Get<S10Main>().stageClearPanel.gameObject.activeSelf, "stage clear", 60);
		Assert.True(Played("BD") > 4 && Played("SD") > 4);
		// The coin point panel is dismissed first, and only then is the clear panel's close button
		// awaited.
		Click("coinPointPanel/closeButton");
		WaitFor(() => Commands.IsVisible(Get<S10Main>().stageClearPanel.closeButton.gameObject), "the close button");
		var state = SaveDataManager.Instance.GetSongState("stage02");
		Assert.True(state.isCleared);
		Assert.True(state.bestScore > 0);
		// The score label shows the best score padded to nine digits, so 1200 would read
		// 000001200.
		Assert.Equal(string.Format("{0:000000000}", state.bestScore), Label("scoreLabel"));
		// Exactly one PlayLog row must exist for this player, with result true and score equal to
		// the saved best score.
		var log = Rows("PlayLog").Single(r => r.Get<string>("playerGuid") == ParseUser.CurrentUser.ObjectId);
		Assert.True(log.Get<bool>("result"));
		Assert.Equal(state.bestScore, log.Get<int>("score"));
		Assert.Contains("\"isCleared\":true", ParseUser.CurrentUser.Get<string>("saveData"));
		Commands.Click(Get<S10Main>().stageClearPanel.closeButton.gameObject);
		WaitFor(() => Runtime.LoadedScene == "S01Menu", "the menu");
	}

	[Fact]
	public void J15_SongWithBgm_LoadsAndPlaysBgm()
	{
		Register();
		GoToMenu();
		StartSong("song03");
		var bgm = Get<S10Main>().bgm;
		// The clip is already set when the stage starts, and after two seconds it must be playing
		// with its time moving.
		Assert.NotNull(bgm.clip);
		Runtime.Run(2);
		Assert.True(bgm.isPlaying);
		Assert.True(bgm.time > 0);
		Assert.NotNull(SongListManager.Instance.GetBGMState("stage03").bgmAssetBundleUrl);
	}

	[Fact]
	public void J15_BgmErrors_NotFound_EmptyFile_InvalidData()
	{
		Register();
		// Three broken songs: one with no BGMList row, one whose row has no file, and one whose
		// file is plain text rather than a zip; each must show its own message and return to the
		// menu.
		var bad = System.IO.Path.Combine(Application.persistentDataPath, "bad.zip");
		System.IO.File.WriteAllText(bad, "not a zip");
		new ParseObject("BGMList") { ["bgmName"] = "emptyBgm" }.SaveAsync().Wait();
		new ParseObject("BGMList") { ["bgmName"] = "badBgm", ["forAndroid"] = new ParseFile(new Uri(bad)) }.SaveAsync().Wait();
		var json = StageJson("stage02");
		foreach (var c in new[] { ("missingBgm", "SONG NOT FOUND"), ("emptyBgm", "SONG FILE IS EMPTY"), ("badBgm", "INVALID SONG DATA") })
		{
			// Each song reuses stage02's stage JSON and names the BGM case under test.
			AddSong("song_" + c.Item1, json, false, c.Item1);
			// The stage is chosen directly and S10Main started, skipping the menu.
			StatusHolder.SelectedStageName = "song_" + c.Item1;
			Scenes.Start("S10Main");
			WaitMessage(c.Item2);
			CloseMessage();
			WaitFor(() => Runtime.LoadedScene == "S01Menu", "back to the menu");
		}
	}

	[Fact]
	public void J16_Pause_StopsMusicAndTime_ResumeContinues()
	{
		Register();
		GoToMenu();
		StartSong("song03");
		Runtime.Run(1);
		var main = Get<S10Main>();
		Click("pauseButton");
		// Half a second after pausing, the bar label and BGM time are captured; two more seconds
		// must leave both unchanged with timeScale 0.
		Runtime.Run(0.5f);
		var bar = main.barLabel.text;
		var at = main.bgm.time;
		Assert.False(main.bgm.isPlaying);
		Assert.Equal(0f, Time.timeScale);
		Runtime.Run(2);
		Assert.Equal(bar, main.barLabel.text);
		Assert.Equal(at, main.bgm.time);
		Click("resumeButton");
		Runtime.Run(1);
		Assert.True(main.bgm.isPlaying);
		Assert.Equal(1f, Time.timeScale);
		// After one second of playing again the BGM time should have advanced by about a second,
		// so the range runs from at+0.5 to at+1.5.
		Assert.InRange(main.bgm.time, at + 0.5f, at + 1.5f);
		Assert.NotEqual(bar, main.barLabel.text);
	}

	[Fact]
	public void J17_Tutorial_GuidesThroughSteps_ToClearPanel()
	{
		Register();
		GoToMenu();
		StartSong("song01");
		var main = Get<S10Main>();
		var tutorial = main.tutorialManager;
		Assert.True(tutorial.gameObject.activeSelf);
		// Every step seen is recorded, both for the failure message and for the superset check at
		// the end.
		var seen = new System.Collections.Generic.HashSet<TutorialManager.Steps>();
		bool bd = false, sd = false;
		// The loop runs for at most 6000 frames and ends early once the clear panel shows.
		for (int i = 0; i < 6000 && !main.tutorialClearPanel.activeSelf; i++)
		{
			seen.Add(tutorial.Step);
			// A visible next button means the step waits for a tap on the tutorial; otherwise the
			// loop answers the step by picking part 0 and entering four steps, then part 1 and two
			// steps; bd and sd stop later frames of the same step from clicking the keys again.
			if (tutorial.nextButton.activeSelf && Commands.IsVisible(tutorial.nextButton)) { Commands.Click(tutorial.gameObject); Runtime.Run(0.3f); }
			else if (tutorial.Step == TutorialManager.Steps.TryToSelectPart) { Click("instKey0"); }
			else if (tutorial.Step == TutorialManager.Steps.TryToInputNote && !bd) { bd = true; foreach (var k in new[] { 0, 4, 8, 12 }) Click("trKey" + k); }
			else if (tutorial.Step == TutorialManager.Steps.TryToSelectPart2) { Click("instKey1"); }
			else if (tutorial.Step == TutorialManager.Steps.TryToInputNote2 && !sd) { sd = true; foreach (var k in new[] { 4, 12 }) Click("trKey" + k); }
			Runtime.Frame();
		}
		// The message lists the steps seen, so a failure shows where the tutorial stopped.
		Assert.True(main.tutorialClearPanel.activeSelf, "steps seen: " + string.Join(",", seen));
		Assert.True(seen.Count > 0, "steps seen: " + string.Join(",", seen));
		// Every listed step must have been seen; other steps may appear as well.
		Assert.Superset(new System.Collections.Generic.HashSet<TutorialManager.Steps> { TutorialManager.Steps.HighlightMusicScore,
			TutorialManager.Steps.TryToSelectPart, TutorialManager.Steps.TryToInputNote, TutorialManager.Steps.WaitToNextPhrase,
			TutorialManager.Steps.TryToSelectPart2, TutorialManager.Steps.TryToInputNote2, TutorialManager.Steps.FreePlay }, seen);
	}

	[Fact]
	public void J18_Share_SharesMessageWithTitleScoreRank()
	{
		Register();
		GoToMenu();
		StartSong("song02");
		Tap(0, 0, 8);
		Tap(1, 4, 12);
		WaitFor(() => Label("barLabel").StartsWith("003"), "the second phrase");
		Tap(0, 10);
		WaitFor(() => Get<S10Main>().stageClearPanel.gameObject.activeSelf, "stage clear", 60);
		Click("coinPointPanel/closeButton");
		// The share button is captured early, but it is clicked only once the close button is
		// visible, that is, after the clear animation.
		var share = Get<S10Main>().stageClearPanel.shareButton.gameObject;
		WaitFor(() => Commands.IsVisible(Get<S10Main>().stageClearPanel.closeButton.gameObject), "the end of the clear");
		Commands.Click(share);
		var panel = Get<S10Main>().stageClearPanel;
		// The expected text is built from the clear panel's own best score and rank labels, so it
		// matches whatever those labels show.
		var expected = "[Share] I played \"Basic Beat\" on the drum machine! Score " + panel.bestScore.text + ", rank " + panel.rank.text + "!";
		Assert.Contains(expected, Log);
	}

	[Fact]
	public void J19_TRLite_PartsSteps_PlayStop_Bpm_Faders_Back()
	{
		Scenes.Start("S20TRLite");
		Runtime.Run(1);
		// The step keys' normal sprites show what each step holds for the selected part.
		var keys = Get<TRKeyManager>().trKeys;
		Click("instKey0");
		Click("trKey0");
		// Dragging from trKey4 to trKey5 marks both steps, while step 6 stays blank.
		Do("drag trKey4 trKey5");
		Assert.Equal("TR-16key-red", keys[0].GetComponent<UIButton>().normalSprite);
		Assert.Equal("TR-16key-red", keys[5].GetComponent<UIButton>().normalSprite);
		Assert.Equal("TR-16key-blank", keys[6].GetComponent<UIButton>().normalSprite);
		Click("instKey7");
		Click("trKey2");
		Click("instKey8");
		Click("trKey10");
		Click("instKey8");
		Assert.Equal("TR-16key-orange", keys[4].GetComponent<UIButton>().normalSprite);

		var play = Commands.Find("playButton").GetComponent<UIButton>();
		var looks = new System.Collections.Generic.HashSet<string>();
		for (int i = 0; i < 40; i++) { Runtime.Frame(); looks.Add(play.normalSprite); }
		Assert.Equal(new[] { "StartButton", "StopButton" }, looks.OrderBy(x => x));
		Click("playButton");
		looks.Clear();
		for (int i = 0; i < 120; i++) { Runtime.Frame(); looks.Add(play.normalSprite); }
		Assert.Equal(new[] { "StartButton" }, looks);
		// The counts come from the notes entered above, BD on steps 0, 4 and 5, part 7 on step 2
		// and part 8 on step 10, so over the frames run so far BD sounds several times and CH and
		// OH once or twice each.
		Assert.InRange(Played("BD"), 3, 7);
		Assert.InRange(Played("CH"), 1, 2);
		Assert.InRange(Played("OH"), 1, 2);
		Click("playButton");
		// After this click BD must not sound again over two seconds, so the click stops playback.
		var played = Played("BD");
		Runtime.Run(2);
		Assert.Equal(played, Played("BD"));

		// The BPM slider maps 0..1 linearly onto 40..240, shown as three digits: 0.5 gives 40 +
		// 200*0.5 = 140.
		Do("slide bpmSlider 0.5");
		Assert.Equal("140", Get<S20TRLite>().bpmLabel.text);
		Do("slide bpmSlider 1");
		Assert.Equal("240", Get<S20TRLite>().bpmLabel.text);
		Do("slide bpmSlider 0");
		Assert.Equal("040", Get<S20TRLite>().bpmLabel.text);
		var mixer = Get<S20TRLite>().instFaders[0].audioMixer;
		// Fader 0 drives BDVolume; 0.72 lands on 0 dB, because the rules test shows values near
		// 0.7 snapping there, and 0 gives -80 dB.
		Do("slide fader0 0.72");
		Assert.True(mixer.GetFloat("BDVolume", out var db));
		Assert.Equal(0f, db, 3);
		Do("slide fader0 0");
		mixer.GetFloat("BDVolume", out db);
		Assert.Equal(-80f, db);

		// Both escape and the back button must have returned to S00Top after at most one frame.
		Do("escape");
		Runtime.Frame();
		Assert.Equal("S00Top", Runtime.LoadedScene);
		Click("trLiteButton");
		WaitFor(() => Runtime.LoadedScene == "S20TRLite", "TR Lite again");
		Runtime.Run(1);
		Click("backButton");
		Assert.Equal("S00Top", Runtime.LoadedScene);
	}

	[Fact]
	public void J20_Development_Settings_PlaysNamedSong_AddCoin_Back()
	{
		// Only the developer account reaches the development page.
		LoginAs("developer", "developer");
		Click("developmentButton");
		WaitFor(() => Runtime.LoadedScene == "S99Development", "the development page");
		Runtime.Run(0.5f);
		// The URL points at the test data's development folder as a local file URL with a trailing
		// slash.
		var url = "file://" + System.IO.Path.Combine(DataDir, "development") + "/";
		Click("settingsButton");
		Do("type urlInput " + url);
		Do("type namesInput test1");
		// Save stores the URL both in DevelopmentData and in PlayerPrefs; Cancel after typing
		// another URL must leave it unchanged.
		Click("saveButton");
		Assert.Equal(url, DevelopmentData.Instance.url);
		Assert.Contains("\"url\":", PlayerPrefs.GetString("DevelopmentData"));
		Click("settingsButton");
		Do("type urlInput http://127.0.0.1:1/nothing/");
		Click("cancelButton");
		Assert.Equal(url, DevelopmentData.Instance.url);
		Runtime.Frame();
		// After one frame the list holds one button per name typed, here only test1.
		var buttons = Get<S99Development>().listContent.GetComponentsInChildren<UnityEngine.UI.Button>();
		Assert.Equal(new[] { "test1" }, buttons.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));

		var coin = SaveDataManager.Instance.coin;
		// The button adds 10 coins, updates the coin label, and writes a Development row to
		// CoinLogDevelopment, the table that rows from the developer account go to.
		Click("addCoinButton");
		Assert.Equal(coin + 10, SaveDataManager.Instance.coin);
		Assert.Equal((coin + 10).ToString(), Get<S99Development>().coin.text);
		WaitFor(() => Rows("CoinLogDevelopment").Any(r => r.Get<string>("type") == "Development" && r.Get<int>("amount") == 10), "the coin log");

		// Clicking the test1 button starts S10Main in development mode with the BGM named test1.
		Commands.Click(buttons[0].gameObject);
		WaitFor(() => Runtime.LoadedScene == "S10Main", "the stage");
		WaitRunning();
		Assert.True(StatusHolder.isDevelopmentMode);
		Assert.Equal("test1", Get<S10Main>().bgm.clip.name);
		Runtime.Run(2);
		Assert.True(Get<S10Main>().bgm.isPlaying);

		// Loading the development page directly lets its back button be checked.
		Runtime.LoadScene("S99Development");
		Runtime.Run(0.5f);
		Click("backButton");
		Assert.Equal("S00Top", Runtime.LoadedScene);
	}

	[Fact]
	public void J21_Logs_QueueAndSendFive_SaveDataLocalAndCloud()
	{
		Register();
		// Seven coin logs and six each of error and play logs are queued; one SendAll call sends
		// at most five of each, leaving 2 coin logs and 1 error log stored in PlayerPrefs.
		for (int i = 0; i < 7; i++) CoinLogManager.Instance.Reserve(CoinLogManager.Type.Development, i);
		for (int i = 0; i < 6; i++) ErrorLogManager.Instance.Reserve("error" + i);
		for (int i = 0; i < 6; i++) PlayLogManager.Instance.Reserve(new PlayLogManager.PlayLog { stage = "j21", score = i });
		RunCoroutine(CoinLogManager.Instance.SendAllCoroutine());
		RunCoroutine(ErrorLogManager.Instance.SendAllCoroutine());
		RunCoroutine(PlayLogManager.Instance.SendAllCoroutine());
		Assert.Equal(5, Rows("CoinLog").Count);
		Assert.Equal(5, Rows("ErrorLog").Count);
		// Play rows are filtered by stage j21 so that only this test's rows are counted.
		Assert.Equal(5, Rows("PlayLog").Count(r => r.Get<string>("stage") == "j21"));
		Assert.Equal(2, LitJson.JsonMapper.ToObject(PlayerPrefs.GetString("CoinLogManager"))["reservedLogs"].Count);
		Assert.Single(LitJson.JsonMapper.ToObject(PlayerPrefs.GetString("ErrorLogManager"))["reservedLogs"]);

		// The save makes a round trip: coin 42 goes to the cloud, Clear sets it to 0, and
		// LoadFromCloud brings 42 back.
		SaveDataManager.Instance.coin = 42;
		SaveDataManager.Instance.Save();
		RunCoroutine(SaveDataManager.Instance.SaveToCloudCoroutine());
		SaveDataManager.Instance.Clear();
		Assert.Equal(0, SaveDataManager.Instance.coin);
		SaveDataManager.Instance.LoadFromCloud();
		Assert.Equal(42, SaveDataManager.Instance.coin);
		SaveDataManager.Instance.Save();
		// Nulling the private static instance field makes the next Instance access build a new
		// object, which must read 42 from the local save.
		typeof(SavableSingleton<SaveDataManager>).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Assert.Equal(42, SaveDataManager.Instance.coin);

		// The result is read from the enumerator's Current after RunCoroutine has run it, so the
		// last value yielded is taken as the validation result.
		var valid = SaveDataManager.Instance.ValidateCoroutine();
		RunCoroutine(valid);
		Assert.True((bool)valid.Current);
	}

	[Fact]
	public void J22_UIViewport_FollowsCornerTransforms()
	{
		Register();
		GoToMenu();
		var viewport = Get<UIViewport>();
		var camera = viewport.GetComponent<Camera>();
		var main = Camera.main;
		// The camera rect is in viewport units: x and width come from the corners' screen x over
		// the screen width, y from the bottom-right's screen y, and height from the vertical gap;
		// on a 1000x500 screen with corners at (100,400) and (600,100) it is (0.1, 0.2, 0.5, 0.6).
		var tl = main.WorldToScreenPoint(viewport.topLeft.position);
		var br = main.WorldToScreenPoint(viewport.bottomRight.position);
		Assert.Equal(new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height), camera.rect);
		// Moving the bottom-right corner and stepping a frame must update the rect, and the
		// orthographic size follows it as fullSize times the new height.
		viewport.bottomRight.position = new Vector3(0.25f, 0f);
		Runtime.Frame();
		br = main.WorldToScreenPoint(viewport.bottomRight.position);
		var rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
		Assert.Equal(rect, camera.rect);
		Assert.Equal(viewport.fullSize * rect.height, camera.orthographicSize);
	}
}
