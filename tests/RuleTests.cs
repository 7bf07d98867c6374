// The rules the jobs rest on, related cases grouped in one test each.
using System;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;
using T = ScoreCell.Types;

/// <summary>
/// These tests call game classes more directly than JobTests, covering parsed stage data, save
/// rules, ranking, log queues and in-stage scoring, often on a stage built inline.
/// </summary>
public class RuleTests : GameTest
{
	/// <summary>
	/// Builds stage JSON by concatenation with the title and a bpm of 120 fixed, the length in
	/// bars, the resetbars list, and JSON arrays for the base, fillIn, auto and item sections,
	/// which default to empty.
	/// </summary>
	static string Stage(int length, string resetBars, string bases, string fillIns = "[]", string autos = "[]", string items = "[]")
	{
		return "{\"songTitle\":\"Rules\",\"bpm\":120,\"length\":" + length + ",\"resetbars\":" + resetBars + ",\"base\":" + bases +
			",\"fillIn\":" + fillIns + ",\"auto\":" + autos + ",\"item\":" + items + "}";
	}

	/// <summary>
	/// Builds one section entry from a start bar, a length in bars and a pattern; the Pattern
	/// arguments read in threes as part, step and value, so (1,4,-1) marks a removal at [1,4].
	/// </summary>
	static string Range(int start, int length, string pattern) { return "{\"startBar\":" + start + ",\"length\":" + length + ",\"pattern\":" + pattern + "}"; }

	[Fact]
	public void StageData_BaseRanges_FillIn_Auto_Items_Merge()
	{
		var data = new StageData(Stage(8, "[5]",
			"[" + Range(1, 2, Pattern(0, 0, 1)) + "," + Range(4, 2, Pattern(1, 4, 1)) + "]",
			"[{\"previewStartBar\":4,\"previewLength\":1,\"answerStartBar\":5,\"answerLength\":1,\"pattern\":" + Pattern(1, 4, -1, 2, 8, 1) + "}]",
			"[" + Range(2, 1, Pattern(7, 2, 1)) + "]",
			"[{\"startBar\":1,\"length\":2,\"heartAppearanceRatio\":30,\"starAppearanceRatio\":20}]"));
		// The base ranges cover bars 1-2 and 4-5, so those bars need playing and report their
		// range start and length of 2; bars 0, 3 and 6 lie outside and report 0 for both.
		Assert.Equal(new[] { false, true, true, false, true, true, false }, Enumerable.Range(0, 7).Select(data.NeedsPlayInstrument));
		Assert.Equal(new[] { 0, 1, 1, 0, 4, 4, 0 }, Enumerable.Range(0, 7).Select(data.GetBaseStartBar));
		Assert.Equal(new[] { 0, 2, 2, 0, 2, 2, 0 }, Enumerable.Range(0, 7).Select(data.GetBaseLength));
		Assert.False(data.HasBasePatterns(3));
		Assert.Equal(T.Base, data.GetBasePatterns(2)[0, 0]);
		// A bar with no range still returns a grid, filled with Null.
		Assert.Equal(T.Null, data.GetBasePatterns(3)[0, 0]);

		// Only the preview bar 4 blinks; bar 5 is the answer bar, and bars 3 and 6 lie outside the
		// fill-in.
		Assert.Equal(new[] { false, false, true, false }, new[] { 3, 5, 4, 6 }.Select(data.NeedsBlinkFillIn));
		var preview = data.GetFillInPatterns(4);
		Assert.Equal(T.FillInPreviewRemove, preview[1, 4]);
		Assert.Equal(T.FillInPreview, preview[2, 8]);
		// The answer bar carries the answer types, while asking bar 4 for answers returns its base
		// instead: [1,4] is Base there because the 4-5 range uses Pattern(1,4,1).
		var answer = data.GetAnswerPatterns(5);
		Assert.Equal(T.FillInAnswerRemove, answer[1, 4]);
		Assert.Equal(T.FillInAnswer, answer[2, 8]);
		Assert.Equal(T.Base, data.GetAnswerPatterns(4)[1, 4]);
		Assert.Equal(T.Null, data.GetFillInPatterns(6)[2, 8]);

		// The auto range covers bar 2 only, so [7,2] is Base there and Null in bar 3.
		Assert.Equal(T.Base, data.GetAutoPatterns(2)[7, 2]);
		Assert.Equal(T.Null, data.GetAutoPatterns(3)[7, 2]);
		// The item range covers bars 1 and 2 with a heart ratio of 30 and a star ratio of 20; bar
		// 3, and the pandora ratio that is never set, both give 0.
		Assert.Equal(new[] { 30, 30, 0 }, new[] { 1, 2, 3 }.Select(data.GetHeartAppearanceRatio));
		Assert.Equal(20, data.GetStarAppearanceRatio(2));
		Assert.Equal(0, data.GetPandoraBoxAppearanceRatio(1));

		// MergePatterns overlays b on a: a non-Null cell in b wins, so [0,1] becomes SkullDamage,
		// a cell set only in a stays ([0,0] Base), and a cell set only in b comes through ([3,3]).
		var a = data.CreateEmptyPatterns();
		var b = data.CreateEmptyPatterns();
		a[0, 0] = T.Base; a[0, 1] = T.Base; b[0, 1] = T.SkullDamage; b[3, 3] = T.FillInAnswer;
		var merged = data.MergePatterns(a, b);
		Assert.Equal(new[] { T.Base, T.SkullDamage, T.FillInAnswer }, new[] { merged[0, 0], merged[0, 1], merged[3, 3] });
	}

	[Fact]
	public void SaveData_LifeRefill_Countdown_SongUnlocking()
	{
		var save = SaveDataManager.Instance;
		Runtime.Run(1);
		save.lifeMax = 5;
		// With lifeMax 5, life 1 and 1500 s since the last increase, UpdateLife adds a life per
		// 600 s: two lives reach 3 and 300 s carry over, so lifeLastIncreased moves to 300 s ago
		// and the countdown reads 05:00.
		SetLife(1, 1500);
		save.UpdateLife();
		Assert.Equal(3, save.life);
		// Now is computed as game start plus realtimeSinceStartup to compare with
		// lifeLastIncreased; the windows of about a second allow for frame timing.
		var now = StatusHolder.gameStartTime.AddSeconds(Time.realtimeSinceStartup);
		Assert.InRange((now - save.lifeLastIncreased).TotalSeconds, 299, 301);
		Assert.Contains(save.GetLifeIncreaseTimeToNext(), new[] { "04:59", "05:00", "05:01" });
		// 4 plus 3000/600 = 9 is capped at lifeMax 5, and a full life shows an empty countdown.
		SetLife(4, 3000);
		save.UpdateLife();
		Assert.Equal(5, save.life);
		Assert.Equal(string.Empty, save.GetLifeIncreaseTimeToNext());
		// 1300 = 2*600 + 100, so life is 3 and 500 s remain to the next life, 08:20, with no
		// UpdateLife call in between.
		SetLife(1, 1300);
		Assert.Contains(save.GetLifeIncreaseTimeToNext(), new[] { "08:19", "08:20", "08:21" });
		Assert.Equal(3, save.life);
		// Dropping from the maximum through Life (5 to 4) resets lifeLastIncreased to now, and
		// assigning 99 is capped at lifeMax 5.
		save.lifeLastIncreased = now.AddDays(-1);
		save.life = 5;
		save.Life = 4;
		Assert.Equal(now, save.lifeLastIncreased);
		save.Life = 99;
		Assert.Equal(5, save.life);

		var songs = SongListManager.Instance.songs;
		// Eight songs numbered 1 to 8: at first s1-s3 are opened, clearing s2 opens up to s6, and
		// clearing s6 opens s7 and s8.
		for (int no = 1; no <= 8; no++) songs.Add(new SongListManager.Song { songNo = no, stageName = "s" + no });
		save.UpdateSongState();
		Assert.Equal(new[] { true, true, true, false, false, false, false, false }, songs.Select(s => save.GetSongState(s.stageName).isOpened));
		save.GetSongState("s2").isCleared = true;
		save.UpdateSongState();
		Assert.Equal(new[] { true, true, true, true, true, true, false, false }, songs.Select(s => save.GetSongState(s.stageName).isOpened));
		save.GetSongState("s6").isCleared = true;
		save.UpdateSongState();
		Assert.True(save.GetSongState("s7").isOpened && save.GetSongState("s8").isOpened);
	}

	[Fact]
	public void PlayLog_SharedRanks_MyRanking()
	{
		// Stage r gets scores plus a failed 95 and a zero-score row, and another stage gets 99;
		// only the five passing, non-zero r scores are expected in the ranking.
		foreach (var (score, result, stage) in new[] { (90, true, "r"), (80, true, "r"), (80, true, "r"), (70, true, "r"), (60, true, "r"), (95, false, "r"), (0, true, "r"), (99, true, "other") })
		{
			new ParseObject("PlayLog") { ["stage"] = stage, ["playerName"] = "p" + score, ["score"] = score, ["result"] = result }.SaveAsync().Wait();
		}
		System.Collections.Generic.List<PlayLogManager.RankingData> ranking = null;
		RunCoroutine(PlayLogManager.Instance.GetRankingCoroutine("r", (ok, data) => { Assert.True(ok); ranking = data; }));
		Assert.Equal(new[] { 90, 80, 80, 70, 60 }, ranking.Select(r => r.score));
		// Ties share a rank and the next rank skips: 90 is 1, both 80s are 2, 70 is 4 and 60 is 5.
		Assert.Equal(new[] { 1, 2, 2, 4, 5 }, ranking.Select(r => r.ranking));
		Assert.Equal("p90", ranking[0].playerName);

		// A best of 80 ties at rank 2 and 100 beats all at rank 1; with the server down, the old
		// ranking of 1 is kept even though the best drops to 0.
		SaveDataManager.Instance.GetSongState("r").bestScore = 80;
		RunCoroutine(PlayLogManager.Instance.UpdateMyRankingCoroutine("r"));
		Assert.Equal(2, SaveDataManager.Instance.GetSongState("r").lastRanking);
		SaveDataManager.Instance.GetSongState("r").bestScore = 100;
		RunCoroutine(PlayLogManager.Instance.UpdateMyRankingCoroutine("r"));
		Assert.Equal(1, SaveDataManager.Instance.GetSongState("r").lastRanking);
		ParseClient.IsServerDown = true;
		SaveDataManager.Instance.GetSongState("r").bestScore = 0;
		RunCoroutine(PlayLogManager.Instance.UpdateMyRankingCoroutine("r"));
		Assert.Equal(1, SaveDataManager.Instance.GetSongState("r").lastRanking);
	}

	[Fact]
	public void LogQueues_FivePerCall_OldestCoins_NewestErrorsAndPlays_FailuresKept()
	{
		// Logged in as developer, rows go to the Development tables.
		ParseUser.LogInAsync("developer", "developer").Wait();
		for (int i = 0; i < 7; i++) CoinLogManager.Instance.Reserve(CoinLogManager.Type.Development, i);
		for (int i = 0; i < 7; i++) ErrorLogManager.Instance.Reserve("e" + i);
		for (int i = 0; i < 7; i++) PlayLogManager.Instance.Reserve(new PlayLogManager.PlayLog { stage = "q", score = i });
		RunCoroutine(CoinLogManager.Instance.SendAllCoroutine());
		var result = (ok: false, sent: 0);
		RunCoroutine(ErrorLogManager.Instance.SendAllCoroutine((ok, sent) => result = (ok, sent)));
		RunCoroutine(PlayLogManager.Instance.SendAllCoroutine());
		// Coin logs send the oldest five (0-4) and keep 5 and 6, while error and play logs send
		// the newest five (e2-e6 and 2-6) and keep the two oldest.
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Rows("CoinLogDevelopment").Select(r => r.Get<int>("amount")).OrderBy(x => x));
		Assert.Equal(new[] { 5, 6 }, CoinLogManager.Instance.reservedLogs.Select(l => l.amount));
		Assert.Equal(new[] { "e2", "e3", "e4", "e5", "e6" }, Rows("ErrorLog").Select(r => r.Get<string>("message")).OrderBy(x => x));
		Assert.Equal(new[] { "e0", "e1" }, ErrorLogManager.Instance.reservedLogs.Select(l => l.message));
		Assert.Equal((true, 5), result);
		Assert.Equal(new[] { 2, 3, 4, 5, 6 }, Rows("PlayLogDevelopment").Select(r => r.Get<int>("score")).OrderBy(x => x));
		Assert.Equal(new[] { 0, 1 }, PlayLogManager.Instance.reservedLogs.Select(l => l.score));

		// With the server down, one more coin and one more play log are queued, so each holds 3
		// while the error queue stays at 2; Runtime.Run(80) gives the failing uploads time to
		// finish.
		ParseClient.IsServerDown = true;
		CoinLogManager.Instance.Reserve(CoinLogManager.Type.Development, 7);
		PlayLogManager.Instance.Reserve(new PlayLogManager.PlayLog { stage = "q", score = 7 });
		var runner = new GameObject("failing").AddComponent<Runner>();
		runner.StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
		runner.StartCoroutine(PlayLogManager.Instance.SendAllCoroutine());
		runner.StartCoroutine(ErrorLogManager.Instance.SendAllCoroutine((ok, sent) => result = (ok, sent)));
		Runtime.Run(80);
		Assert.Equal((false, 2), result);
		Assert.Equal(2, ErrorLogManager.Instance.reservedLogs.Count);
		// Failed uploads end the wait too, and what is still queued is stored.
		foreach (var queue in new[] { "ErrorLogManager", "CoinLogManager", "PlayLogManager" })
			Assert.Equal(queue == "ErrorLogManager" ? 2 : 3, LitJson.JsonMapper.ToObject(PlayerPrefs.GetString(queue))["reservedLogs"].Count);
	}

	[Fact]
	public void LoginPanel_LengthChecks_ServerErrors()
	{
		Scenes.Start("S00Top");
		Runtime.Run(1);
		// Six characters is the minimum for both fields: five are refused and six accepted.
		Do("type usernameInput abcde");
		Do("type passwordInput abcdef");
		Click("registrationButton");
		WaitMessage("USERNAME MORE THAN 6 CHARACTORS");
		CloseMessage();
		Do("type usernameInput abcdef");
		Do("type passwordInput abcde");
		Click("registrationButton");
		WaitMessage("PASSWORD MORE THAN 6 CHARACTORS");
		CloseMessage();
		// With the server down, registration shows CONNECTION FAILED while login shows LOGIN
		// FAILED.
		ParseClient.IsServerDown = true;
		Do("type passwordInput abcdef");
		Click("registrationButton");
		WaitMessage("CONNECTION FAILED");
		CloseMessage();
		Click("loginButton");
		WaitMessage("LOGIN FAILED");
		CloseMessage();
		ParseClient.IsServerDown = false;
		Click("registrationButton");
		WaitBooted();
		Assert.Equal("abcdef", ParseUser.CurrentUser.Get<string>("username"));
	}

	/// <summary>
	/// Starts S10Main on an inline stage as developer: the song list is cleared so "rules" is the
	/// only song, life is set, and the helper returns once WaitRunning passes.
	/// </summary>
	void PlayRules(string json, int life = 3)
	{
		ParseUser.LogInAsync("developer", "developer").Wait();
		SongListManager.Instance.songs.Clear();
		AddSong("rules", json);
		StatusHolder.SelectedStageName = "rules";
		SetLife(life);
		Scenes.Start("S10Main");
		WaitRunning();
	}

	/// <summary>
	/// Score, step and bar are read from the running S10Main: the score label parsed as an int, and
	/// the private displaySubbeatPos and displayCurBar fields.
	/// </summary>
	static int Score() { return int.Parse(Get<S10Main>().scoreLabel.text); }
	static int Pos() { return Field<int>(Get<S10Main>(), "displaySubbeatPos"); }
	static int Bar() { return Field<int>(Get<S10Main>(), "displayCurBar"); }
	/// <summary>
	/// Waits until play reaches the given bar and step or later, so bar 3 step 12 is also met by
	/// any point in bar 4.
	/// </summary>
	static void WaitStep(int bar, int step) { WaitFor(() => Bar() > bar || (Bar() == bar && Pos() >= step), "bar " + bar + " step " + step); }

	[Fact]
	public void S10Main_Scoring_Base_FillIn_Combo_Skulls_PhraseBonus_Clear()
	{
		// Five bars with a base note on part 0 step 0 in every bar, and a fill-in previewed in bar
		// 2 and answered in bar 3 on part 1, steps 2, 4, 6, 8 and 10.
		PlayRules(Stage(5, "[]", "[" + Range(1, 5, Pattern(0, 0, 1)) + "]",
			"[{\"previewStartBar\":2,\"previewLength\":1,\"answerStartBar\":3,\"answerLength\":1,\"pattern\":" + Pattern(1, 2, 1, 1, 4, 1, 1, 6, 1, 1, 8, 1, 1, 10, 1) + "}]"));
		Click("instKey0");
		var pos = Pos();
		// Entering the base note completes the phrase at once; the bonus is 100 per remaining step
		// of the 80 (5 bars of 16), so a tap at step 5 gives (80-5)*100 = 7500.
		Click("trKey0");
		var bonus = (80 - pos) * 100;
		Assert.Equal(bonus, Score());
		Assert.Equal(string.Format("Phrase Complete!! Score Bonus: {0}step x 100 = {1}pts.", 80 - pos, bonus), Get<RapidSequenceCutIn>().scoreLabel.text);
		// By bar 2 step 1 the base note at step 0 has played, adding 100.
		WaitStep(2, 1);
		Assert.Equal(bonus + 100, Score());
		Click("instKey1");
		// The five answer notes are entered before bar 3 is reached.
		foreach (var k in new[] { 2, 4, 6, 8, 10 }) Click("trKey" + k);
		WaitStep(3, 12);
		// Combo: 1 from the base tap, then 2..6: the fifth and sixth get 10 %.
		Assert.Equal(bonus + 200 + 1000 * 3 + 1100 * 2, Score());
		Assert.Equal("006", Get<S10Main>().comboLabel.text);
		WaitStep(4, 12);
		// The bar's base hit comes with the combo's 10 % too.
		Assert.Equal(bonus + 200 + 110 + 5200 - 4 * 5000, Score());
		// One life is lost here, 3 to 2, both in the label and in the save.
		Assert.Equal("2", Get<S10Main>().lifeLabel.text);
		Assert.Equal(2, SaveDataManager.Instance.life);
		// The clear panel shows once the bar counter passes the last bar, reaching 6 for a length
		// of 5.
		WaitFor(() => Get<S10Main>().stageClearPanel.gameObject.activeSelf, "the clear panel");
		Assert.Equal(6, Bar());
		Assert.False(Get<S10Main>().gameOverPanel.activeSelf);
		Assert.True(SaveDataManager.Instance.GetSongState("rules").isCleared);
	}

	[Fact]
	public void S10Main_UnfinishedPhraseCostsLife_GameOver()
	{
		// Three one-bar base ranges in bars 1-3 that the test never plays, starting from 2 lives.
		var bases = "[" + Range(1, 1, Pattern(0, 0, 1)) + "," + Range(2, 1, Pattern(0, 4, 1)) + "," + Range(3, 1, Pattern(0, 8, 1)) + "]";
		PlayRules(Stage(4, "[]", bases), 2);
		// By bar 2 step 2 the unfinished first phrase has cost a life, 2 to 1; the later phrases
		// bring it to 0 and game over, which is logged with result false before returning to the
		// menu without the clear flag.
		WaitStep(2, 2);
		Assert.Equal("1", Get<S10Main>().lifeLabel.text);
		Assert.False(Get<S10Main>().gameOverPanel.activeSelf);
		WaitFor(() => Get<S10Main>().gameOverPanel.activeSelf, "the game over panel");
		Assert.Equal(0, SaveDataManager.Instance.life);
		WaitFor(() => Rows("PlayLogDevelopment").Any(), "the play log");
		Assert.False(Rows("PlayLogDevelopment")[0].Get<bool>("result"));
		WaitFor(() => Runtime.LoadedScene == "S01Menu", "back to the menu");
		Assert.False(SaveDataManager.Instance.GetSongState("rules").isCleared);
	}

	[Fact]
	public void TRKeyManager_Colours()
	{
		Scenes.Start("S20TRLite");
		Runtime.Run(1);
		var manager = Get<TRKeyManager>();
		// Substring(9) drops the leading "TR-16key-", so only the colour name is compared.
		string Look(int i) => manager.trKeys[i].GetComponent<UIButton>().normalSprite;
		// slots is indexed [part, step]; only part 2 has notes, at steps 3 and 5.
		var slots = new int[11, 16];
		slots[2, 3] = 1; slots[2, 5] = 1;
		manager.curInst = -1;
		manager.UpdateColor(slots, 5, true);
		Assert.Equal(new[] { "red", "orange", "yellow", "white", "blank", "orange" }, new[] { 0, 4, 8, 12, 5, 7 }.Select(i => Look(i).Substring(9)));
		manager.UpdateColor(slots, 5, false);
		Assert.Equal("TR-16key-orange", Look(5));
		// With part 2 selected its notes show red, except that the key named by the second
		// argument shows green when the flag is true, even with no note there, as step 0 does
		// below.
		manager.curInst = 2;
		manager.UpdateColor(slots, 5, true);
		Assert.Equal(new[] { "red", "green", "blank" }, new[] { 3, 5, 0 }.Select(i => Look(i).Substring(9)));
		manager.UpdateColor(slots, 0, true);
		Assert.Equal(new[] { "green", "red", "red", "blank" }, new[] { 0, 3, 5, 1 }.Select(i => Look(i).Substring(9)));
		manager.UpdateColor(slots, 0, false);
		Assert.Equal(new[] { "blank", "red", "red" }, new[] { 0, 3, 5 }.Select(i => Look(i).Substring(9)));
	}

	[Fact]
	public void ScoreCellManager_SetCells_IntArray_Popup_Positions()
	{
		// An eight-bar stage with an empty base, used only to get S10Main running with its cell
		// managers.
		PlayRules(Stage(8, "[]", "[" + Range(1, 8, Pattern()) + "]"));
		var cells = Get<S10Main>().fillInPreviewCellManager;
		var pattern = new T[11, 16];
		pattern[1, 2] = T.FillInAnswer;
		pattern[3, 4] = T.SkullDamage;
		// SetCells activates a cell for each non-Null entry and deactivates it again once the
		// entry is set back to Null.
		cells.SetCells(pattern);
		Assert.True(cells.IsActiveCell(1, 2) && cells.IsActiveCell(3, 4));
		Assert.False(cells.IsActiveCell(0, 0));
		Assert.Equal(T.SkullDamage, cells.GetCell(3, 4).GetComponent<ScoreCell>().Type);
		pattern[1, 2] = T.Null;
		cells.SetCells(pattern);
		Assert.False(cells.IsActiveCell(1, 2));
		// Out-of-range rows or columns give null or false instead of throwing; rows run 0-10 and
		// columns 0-15.
		Assert.Null(cells.GetCell(-1, 0));
		Assert.Null(cells.GetCell(11, 0));
		Assert.False(cells.IsActiveCell(0, 16));
		var ints = new int[11, 16];
		ints[5, 6] = 1;
		// SetCellsByIntArray maps 1 to Base and replaces the whole grid, so the earlier
		// SkullDamage at [3,4] is gone.
		cells.SetCellsByIntArray(ints);
		Assert.Equal(T.Base, cells.GetCell(5, 6).GetComponent<ScoreCell>().Type);
		Assert.False(cells.IsActiveCell(3, 4));
		var p = cells.GetCellLocalPosition(2, 2);
		Assert.Equal((cells.bottomLeft.x + 165, cells.bottomLeft.y + 60), (p.x, p.y));
		// CellAlpha reaches the base colour alpha of the cells already active.
		cells.CellAlpha = 0.3f;
		Assert.Equal(0.3f, cells.GetCell(5, 6).GetComponent<ScoreCell>().baseColor.a);
		// The popup label shows at once and is hidden again within 0.3 seconds.
		cells.PopupScore(2, 2, "1000", Color.white);
		var popup = cells.GetComponentsInChildren<UILabel>().Single(l => l.text == "1000").gameObject;
		Assert.True(popup.activeSelf);
		Runtime.Run(0.3f);
		Assert.False(popup.activeSelf);
	}

	[Fact]
	public void TutorialManager_TapsAdvanceOnlyWhenStepIsDone()
	{
		ParseUser.LogInAsync("developer", "developer").Wait();
		Scenes.Start("S00Top");
		WaitFor(() => SongListManager.Instance.songs.Count > 0, "the song list");
		StatusHolder.SelectedStageName = "training";
		Scenes.Start("S10Main");
		var tutorial = Get<S10Main>().tutorialManager;
		WaitFor(() => tutorial.Step == TutorialManager.Steps.HighlightMusicScore, "the first highlight");
		// A tap before the next button appears does nothing; once the button shows, a tap moves on
		// to the following step.
		Assert.False(tutorial.nextButton.activeSelf);
		Commands.Click(tutorial.gameObject);
		Assert.Equal(TutorialManager.Steps.HighlightMusicScore, tutorial.Step);
		WaitFor(() => tutorial.nextButton.activeSelf, "the next button");
		Assert.True(tutorial.musicScoreAreaHigilighter.activeSelf);
		Assert.True(tutorial.gestureIcon.activeSelf);
		Commands.Click(tutorial.gameObject);
		Assert.Equal(TutorialManager.Steps.HighlightControlArea, tutorial.Step);
		WaitFor(() => tutorial.nextButton.activeSelf, "the next button");
		Assert.False(tutorial.musicScoreAreaHigilighter.activeSelf);
		Commands.Click(tutorial.gameObject);
		WaitFor(() => tutorial.Step == TutorialManager.Steps.HighlightPartKeys, "the part keys");
		WaitFor(() => tutorial.nextButton.activeSelf, "the next button");
		Commands.Click(tutorial.gameObject);
		Assert.Equal(TutorialManager.Steps.TryToSelectPart, tutorial.Step);
		// In TryToSelectPart the tutorial's collider is off and two seconds of waiting do not move
		// on; only selecting part 0 does.
		Assert.False(tutorial.GetComponent<BoxCollider2D>().enabled);
		Runtime.Run(2);
		Assert.Equal(TutorialManager.Steps.TryToSelectPart, tutorial.Step);
		Click("instKey0");
		WaitFor(() => tutorial.Step == TutorialManager.Steps.HighlightTRKeys, "the step keys");
	}

	[Fact]
	public void S20TRLite_BpmAndFaderMapping()
	{
		Scenes.Start("S20TRLite");
		Runtime.Run(1);
		var lite = Get<S20TRLite>();
		// BPM is 40 + 200 times the slider value, shown as three digits: 0.25 gives 90 and 0.4
		// gives 120.
		foreach (var (value, label) in new[] { (0f, "040"), (0.25f, "090"), (0.4f, "120"), (1f, "240") })
		{
			Do("slide bpmSlider " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal(label, lite.bpmLabel.text);
		}
		var mixer = lite.instFaders[3].audioMixer;
		// Each case is a fader value, the expected dB and the displayed value: 0.66 to 0.74 snap
		// to 0.7 at 0 dB, 1 gives +10.2, 0.5 gives -6.8, 0.01 gives -23.46, and 0 drops to -80.
		foreach (var (value, db, shown) in new[] { (0.66f, 0f, 0.7f), (0.74f, 0f, 0.7f), (1f, 10.2f, 1f), (0.5f, -6.8f, 0.5f), (0.01f, -23.46f, 0.01f), (0f, -80f, 0f) })
		{
			Do("slide fader3 " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// Fader 3 drives the MTVolume parameter.
			Assert.True(mixer.GetFloat("MTVolume", out var got));
			Assert.Equal(db, got, 3);
			Assert.Equal(shown, Commands.Find("fader3").GetComponent<UISlider>().value, 3);
		}
	}

	[Fact]
	public void LifeChargePanel_PricesAndCap()
	{
		Register();
		SaveDataManager.Instance.coin = 100;
		SaveDataManager.Instance.lifeMax = 8;
		// Full life at lifeMax 8 disables recovery; one raise to 9 costs 10 coins, 100 to 90,
		// after which the button shows MAXIMUM with no price, so 9 is the cap.
		SetLife(8);
		GoToMenu();
		var panel = Get<LifeChargePanel>();
		Click("chargeLifeButton");
		Runtime.Run(1);
		Assert.Equal("5 COINS", panel.recoverLifeButtonPrice.text);
		Assert.Equal("INCREASE\nMAX\n8 to 9", panel.increaseLifeMaxButtonLabel.text);
		Assert.Equal("10 COINS", panel.increaseLifeMaxButtonPrice.text);
		Assert.False(panel.recoverLifeButton.enabled);
		Assert.True(panel.recoverLifeInactiveLayer.gameObject.activeSelf);
		Click("increaseLifeMaxButton");
		WaitMessage("LIFE MAX INCREASED");
		Assert.Equal(9, SaveDataManager.Instance.lifeMax);
		Assert.Equal(90, SaveDataManager.Instance.coin);
		CloseMessage();
		Click("chargeLifeButton");
		Runtime.Run(1);
		Assert.Equal("MAXIMUM", panel.increaseLifeMaxButtonLabel.text);
		Assert.Equal("--", panel.increaseLifeMaxButtonPrice.text);
		Assert.False(panel.increaseLifeMaxButton.enabled);
		Assert.True(panel.increaseLifeMaxInactiveLayer.gameObject.activeSelf);
		// With 4 coins and life 2, recovery turns enabled after one frame, and clicking it with
		// fewer than the 5 coins it costs leaves life at 2.
		SaveDataManager.Instance.coin = 4;
		SetLife(2);
		Runtime.Frame();
		Assert.True(panel.recoverLifeButton.enabled);
		Click("recoverLifeButton");
		WaitMessage("NEED MORE COIN");
		Assert.Equal(2, SaveDataManager.Instance.life);
	}
}
