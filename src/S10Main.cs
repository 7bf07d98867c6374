using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Parse;

public class S10Main : MonoBehaviour
{
	private float bpm = 120f;

	public DrumInstrument[] insts;

	public TRKeyManager trKeyManager;
	public UIProgressBar muteIndicatorProgressBar;
	public UISprite muteIndicatorProgressBarFG;
	public UIProgressBar timeLeftProgressBar;
	public UISprite timeLeftProgressBarFG;

	public AudioSource bgm;

	public InstSelectKeyManager instSelectKeyManager;
	public SelectedInstHighlightManager selectedInstHighlightManager;
	public SongRunningPositionManager songRunningPositionManager;
	public ScoreCellManager patternPreviewCellManager;
	public ScoreCellManager fillInPreviewCellManager;
	public ScoreCellManager playerSequencedCellManager;
	public ItemScoreCellManager itemPreviewCellManager;
	public UILabel barLabel;
	public UILabel scoreLabel;
	public UILabel comboLabel;
	public GameObject lifeInfinityIcon;
	public UILabel lifeLabel;

	public GameObject clickTRNoteKeyEffectObj;

	public RapidSequenceCutIn rapidSequenceCutIn;

	public StageClearPanel stageClearPanel;
	public GameObject tutorialClearPanel;

	public GameObject gameOverPanel;
	public LoadingPanel loadingPanel;

	public GameObject bgLife;

	public UnityEngine.Color popUpHitColor = Color.white;
	public UnityEngine.Color popUpMissColor = Color.white;
	public UnityEngine.Color popUpWrongColor = Color.white;

	public GameObject inputNoteAutomaticallyCharactor;
	public GameObject disturbNoteCharactor;
	public TutorialManager tutorialManager;

	public GameObject effectPanel;
	public GameObject lifeEffectIconPrefab;

	public Message message;

	public PausePanel pausePanel;

	public AlertPanel alertPanel;

	public CoinPointPanel coinPointPanel;

	private int subbeatPos = 0,
		displaySubbeatPos = 0,
		curBar = 1,
		displayCurBar = 1,
		songLength = int.MaxValue;

	private double nextNoteOnTime = 0,
		displayNextNoteOnTime = 0,
		diffToNextNoteOnTime = 0;

	private bool isRunning = false;
	private bool isPausing = false;

	private List<Vector2> previousSucceededFillInPattern = new List<Vector2>();

	private int[,] noteSlot;
	private ScoreCell.Types[,] curAnswerPattern,
		curAutoPattern;

	private int curInst = 0;

	private double bufferTime = 0;
	private StageData stageData;

	private bool isPatternRunning = false;

	//  Game Status
	private int score = 0,
            comboCount = 0;

    private int ComboCount
    {
        get { return comboCount; }
        set {
            comboCount = value;
            comboLabel.text = String.Format("{0:000}", value);
            comboMax = Math.Max(comboCount, comboMax);
        }
    }

	private int Life
    {
        get { return life; }
        set {
            if (life > value)
            {
                SEManager.Instance.patternFail.Play();
                iTween.ShakePosition(GameObject.Find("00BGTop"), iTween.Hash("x", 0.1f, "y", 0.1f, "time", 0.3f));
            }
            if (!song.isLifeInfinity)
            {
                life = Math.Min(Math.Max(value, 0), SaveDataManager.Instance.lifeMax);
                UpdateLifeLabel();
                if (life <= 0)
                {
            		GameOver();
            	}
                SaveDataManager.Instance.Life = life;
            }
        }
    }

	private float timeWithoutBGM = 0;
	private bool isFinishStage = false;

	//  Log
    private int lifeDefault = 0;
    private int heartItemAppearedCount = 0;
    private int heartItemGotCount = 0;
    private int starItemAppearedCount = 0;
    private int starItemGotCount = 0;
    private int boxItemAppearedCount = 0;
    private int boxItemGotCount = 0;
    private int fillInSuccessCount = 0;
    private int skullDecreaseScoreGotCount = 0;
    private int skullDamageGotCount = 0;
    private int freePlayCount = 0;
    private int comboMax = 0;
    private int life = 0;

	//  Tutorial
	private bool isBasePatternComplete = false;
	private int guideModeRemainingTime = 0;
	private int inputNoteAutomaticallyCount = 0;
	private int disturbNoteCount = 0;

	private enum InstName
	{
		BD,
		SD,
		LT,
		MT,
		HT,
		RS,
		HC,
		CH,
		OH,
		CC,
		RC,
	};

	private SongListManager.Song song;

	private bool needResetEffect = false;

	void Awake()
	{
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 300;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			//  iPhoneではサンプルレートを44.1に固定する。48kとかだと波形生成処理でサンプリングレートがおかしくなってバグる
			var configuration = AudioSettings.GetConfiguration();
			configuration.sampleRate = 44100;
			AudioSettings.Reset(configuration);
		}
		lifeDefault = SaveDataManager.Instance.Life;
	}

	private IEnumerator Start()
	{
		yield return SaveDataSynchronizer.Instance.Validate();

		if (!SaveDataSynchronizer.Instance.IsValid)	yield break;

		//  song情報の読み込み
		song = SongListManager.Instance.GetSong(StatusHolder.SelectedStageName, false, StatusHolder.isDevelopmentMode);

		if (song.isTutorial)
		{
			//  チュートリアル時は一時停止
			isPausing = true;

			//  チュートリアル時は基本パターンをオフ
			patternPreviewCellManager.gameObject.SetActive(false);
		}

		//  ライフ初期値の読込
		lifeDefault = SaveDataManager.Instance.Life;

		//  ライフ無限設定のときは無限ライフアイコンをオンにして、ライフ表示をオフ
		if (song.isLifeInfinity)
		{
			lifeInfinityIcon.SetActive(true);
			lifeLabel.gameObject.SetActive(false);
		}
		else
		{
			lifeInfinityIcon.SetActive(false);
			lifeLabel.gameObject.SetActive(true);
		}

		Life = SaveDataManager.Instance.Life;

		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		//  ブルブルするので一瞬遅らせる
		yield return new WaitForEndOfFrame();

		score = 0;
		UpdateScoreLabel();
		UpdateLifeLabel();
		barLabel.text = "001.01";
		comboLabel.text = "000";
		OnClickInstSelectKey(-1);

		//  譜面のロード
		yield return StartCoroutine(LoadStageData(StatusHolder.SelectedStageName));

		//  譜面のロードに失敗したら処理終了
		if (stageData == null)
		{
			loadingPanel.FadeOut();
			yield break;
		}

		//	1sample分の時間
		bufferTime = 60.0d / bpm / 8.0d;

		noteSlot = new int[ 11, 16 ];

		//  DrumInstrument init
		UpdateTRKeyState(0);

		yield return new WaitForSeconds(1);
		loadingPanel.FadeOut();

		yield return new WaitForSeconds(1);

		//  BGMが存在しないときはタイマー起動
		//  BGM OFFSET reset
		nextNoteOnTime = GetSequenceTime();
		displayNextNoteOnTime = nextNoteOnTime;

		//	発音命令は１バーあたりの1小節の2倍の数を１秒前から命令し、表示は１小節に左右されない１/４小節毎
		diffToNextNoteOnTime = 60.0d / bpm / 4 ;

		isRunning = true;

		StartCoroutine(ProcessAudio());
	}

	private void Update()
	{
    if (song != null) {
      if (song.bgmName == null || song.bgmName == String.Empty) {
        if (!isPausing && Time.deltaTime < 0.3f) timeWithoutBGM += Time.deltaTime;
      }
    }
		if (song != null && song.isTutorial)	UpdateWhenTutorial();
		if (!isPausing && isRunning)	ProcessDisplay();
	}

	private IEnumerator LoadAssetBundle()
	{
		ParseObject obj = null;

		var isRequesting = true;
		var result = false;

		var state = SongListManager.Instance.GetBGMState(song.stageName);
		var assetBundleUrl = state.bgmAssetBundleUrl;

		//  手元に情報がないときはParseから情報を取ってくる
		if (assetBundleUrl == null || assetBundleUrl.Length == 0 || state.bgmVersion < song.bgmVersion)
		{
			//  Parseからbgmファイルの情報を取得
			var query = new ParseQuery<ParseObject>("BGMList").WhereEqualTo("bgmName", song.bgmName);
			query.FirstOrDefaultAsync().ContinueWith((Task<ParseObject> loadTask) =>
			{
				if (loadTask.IsCompleted && !loadTask.IsFaulted)
				{
					//  通信正常終了
					result = true;
					obj = loadTask.Result;
				}
				isRequesting = false;
			});
			while (isRequesting) yield return new WaitForSeconds(0.1f);

			//  Parseに接続できたが、目当てのWavがないとき処理終了
			if (obj == null)
			{
				if (result)
				{
					ScrollMessageManager.message = "[ERROR] Song not found.";
					message.Show("SONG NOT FOUND", () => Application.LoadLevel(StatusHolder.backToSceneName));
				}
				else
				{
					ScrollMessageManager.message = "[ERROR] Connect failed.";
					message.Show("NEED TO CONNECT NETWORK", () => Application.LoadLevel(StatusHolder.backToSceneName));
				}
				yield break;
			}

			var fileKey = "forAndroid";
#if UNITY_IOS
			fileKey = "forApple";
#endif
#pragma warning disable 0219
#if UNITY_STANDALONE_OSX
			fileKey = "forOSX";
#endif
#pragma warning restore 0219
Debug.Log(fileKey);

			if (!obj.ContainsKey(fileKey))
			{
				ScrollMessageManager.message = "[ERROR] Song file is empty.";
				message.Show("SONG FILE IS EMPTY",
					() => {
						state.bgmAssetBundleUrl = null;
						state.bgmVersion = 0;
						SaveDataManager.Instance.Save();
						Application.LoadLevel(StatusHolder.backToSceneName);
					});
				yield break;
			}
			var file = obj.Get<ParseFile>(fileKey);
			state.bgmAssetBundleUrl = file.Url.AbsoluteUri;
			state.bgmVersion = song.bgmVersion;
			SaveDataManager.Instance.Save();
			assetBundleUrl = file.Url.AbsoluteUri;
		}

		ScrollMessageManager.message = "Loading song.";

		//  wwwによるWavのリクエスト開始
		var www = WWW.LoadFromCacheOrDownload(assetBundleUrl, 1);
		//  ロードが終わるまで待機
		while (!www.isDone)
		{
			loadingPanel.SetProgress(www.progress);
			yield return null;
		}

		//  ロードしたassetをAudioClip型に変換
		AssetBundle bundle = www.assetBundle;

		//  AssetBundleルートフォルダにbgmname.wavがない場合クラッシュするので
		//  try-catchで囲む
		AssetBundleRequest audioClipRequest = null;
		try
		{
			audioClipRequest = bundle.LoadAssetAsync(song.bgmName + ".wav", typeof(AudioClip));
		}
		catch (NullReferenceException e)
		{
			Debug.Log(e.StackTrace);
			ScrollMessageManager.message = "[ERROR] Invalid song data.";

			//  キャッシュを消す
			WWW.LoadFromCacheOrDownload(assetBundleUrl, 1, (uint)int.MaxValue);

			state.bgmAssetBundleUrl = null;
			state.bgmVersion = 0;
			SaveDataManager.Instance.Save();

			loadingPanel.FadeOut();

			message.Show("INVALID SONG DATA", () => Application.LoadLevel(StatusHolder.backToSceneName));

			if (bundle != null) bundle.Unload(false);
			www.Dispose();
			yield break;
		}

		yield return audioClipRequest;

		try
		{
			bgm.clip = audioClipRequest.asset as AudioClip;
			if (bgm.clip == null) throw new NullReferenceException("No " + song.bgmName + ".wav in the song data.");
		}
		catch (NullReferenceException e)
		{
			Debug.Log(e.StackTrace);
			ScrollMessageManager.message = "[ERROR] Corrupted song data.";

			//  キャッシュを消す
			WWW.LoadFromCacheOrDownload(assetBundleUrl, 1, (uint)int.MaxValue);

			state.bgmAssetBundleUrl = null;
			state.bgmVersion = 0;
			SaveDataManager.Instance.Save();

			loadingPanel.FadeOut();

			message.Show("CORRUPTED SONG DATA", () => Application.LoadLevel(StatusHolder.backToSceneName));
		}

		bundle.Unload(false);
		www.Dispose();
	}

	private IEnumerator LoadStageData(string stageName)
	{
		var audioName = stageName.Split('_')[0];

		//  開発モードならローカルファイルから譜面データを読み込む
		if (StatusHolder.isDevelopmentMode)
		{
			ScrollMessageManager.message = "Downloading song for development." + stageName;

			//  スペースの前までを取り出してロード URLにスペースが入ってるとバグるため
			var wavUrl = DevelopmentData.Instance.url + audioName + ".wav?" + Guid.NewGuid().ToString();
			var wavRequest = new WWW(wavUrl);

			var jsonUrl = DevelopmentData.Instance.url + stageName + ".txt?" + Guid.NewGuid().ToString();
			var jsonRequest = new WWW(jsonUrl);

			while (!wavRequest.isDone || !jsonRequest.isDone)
			{
				loadingPanel.SetProgress(wavRequest.progress);
				yield return new WaitForSeconds(0.1f);
			}

			if (jsonRequest.error != null && jsonRequest.error.Length > 0)
			{
				ScrollMessageManager.message = "[ERROR] Cannot load " + jsonUrl + ". " + jsonRequest.error;
				yield break;
			}

			//  Note: NullReferenceException、IndexOutOfRangeExceptionが出る
			try
			{
				var wav = new Wav(wavRequest.bytes);
				var clip = AudioClip.Create(stageName, wav.SampleCount, wav.ChannelCount, wav.Frequency, false);
				clip.SetData(wav.Data, 0);

				var json = jsonRequest.text;
				stageData = new StageData(json);

				bgm.clip = clip;
			} catch (Exception exception) {
				Debug.Log(exception.StackTrace);
				ScrollMessageManager.message = "[ERROR] Cannot load " + wavUrl;
				yield break;
			}
		}
		//  開発モードでなければSongListManagerにダウンロードしたJsonを使用する
		else
		{
			stageData = new StageData(song.json);

			if (song.bgmName.Length > 0)
			{
                ScrollMessageManager.message = "Downloading song.";
				//  AssetBundleからBGMを読み込む
				yield return StartCoroutine(LoadAssetBundle());
			}
		}

		if (stageData == null)	yield break;

		bgm.volume = 1.0f;
		bpm = stageData.bpm;
		songLength = stageData.length;

		curAnswerPattern = stageData.GetAnswerPatterns(curBar);
		curAutoPattern = stageData.GetAutoPatterns(curBar);
		ScrollMessageManager.message = stageData.songTitle;

		tutorialManager.gameObject.SetActive(song.isTutorial);
	}

	private void StageClear()
	{
		isFinishStage = true;

		isPausing = true;
		Time.timeScale = 1.0f;
		if (song.isTutorial)
		{
			tutorialClearPanel.SetActive(true);
			iTween.MoveFrom
			(
				 tutorialClearPanel,
				 iTween.Hash
				 (
					 "y", - Screen.height,
					 "islocal", true,
					 "easetype", "linear",
					 "time", 0.3f
				 )
			);
		}
		else
		{
			stageClearPanel.Show();
		}

		StartCoroutine(FinishGame(true));
	}

	private void UpdateWhenTutorial()
	{
		switch (tutorialManager.Step)
		{
		case TutorialManager.Steps.NeedsLoadMusicScore:
			guideModeRemainingTime = int.MaxValue;
			patternPreviewCellManager.gameObject.SetActive(true);
			isPausing = false;

			tutorialManager.isGestureIconActive = false;
			tutorialManager.NextStep(false);
			break;
		case TutorialManager.Steps.TryToSelectPart:
		case TutorialManager.Steps.TryToSelectPart2:
			tutorialManager.isGestureIconActive = true;
			for (int i = 0; i < 11; i++)
			{
				if (NeedToActivateInstSelectKeyGuide(i))	return;
			}
			tutorialManager.isGestureIconActive = false;
			tutorialManager.NextStep(false);
			break;
		case TutorialManager.Steps.TryToInputNote:
		case TutorialManager.Steps.TryToInputNote2:
			tutorialManager.isGestureIconActive = true;
			if (!isBasePatternComplete || displaySubbeatPos != 1)	return;
			tutorialManager.isGestureIconActive = false;
			tutorialManager.NextStep(false);
			break;
		case TutorialManager.Steps.WaitToNextPhrase:
			tutorialManager.isGestureIconActive = false;
			if (!isBasePatternComplete && displaySubbeatPos == 1)
			{
				tutorialManager.NextStep(false);
			}
			break;
		case TutorialManager.Steps.FreePlay:
			tutorialManager.isGestureIconActive = !isBasePatternComplete;
			break;
		}
	}

	private void GameOver()
	{
		isFinishStage = true;

		if (gameOverPanel.activeSelf)	return;
		gameOverPanel.SetActive(true);
		isPausing = true;
		Time.timeScale = 1.0f;

		iTween.MoveFrom
		(
			 gameOverPanel,
			 iTween.Hash
			 (
				 "y", Screen.height,
				 "islocal", true,
				 "easetype", "easeOutBounce",
				 "time", 1f
			 )
		);

		StartCoroutine(FinishGame(false));
	}

	private IEnumerator ProcessAudio()
	{
		while (isRunning)
		{
			if (isPausing)
			{
				yield return null;
				continue;
			}

			//  現在の演奏時間の方が指定時間を超えているとき 処理
			double time = GetSequenceTime();
			if (time + bufferTime >= nextNoteOnTime)
			{
				//  + playScheduleTimeで楽器の与えられた発音予定時間をbufferTime分遅延させる
				double playScheduleTime = AudioSettings.dspTime + nextNoteOnTime - time;

				//  楽譜の開始タイミングを反映するため
				if (bgm.clip != null && !bgm.isPlaying && subbeatPos == 0)	bgm.PlayScheduled(playScheduleTime);

				if (subbeatPos == 0)	SetNoteCells();

				//  演奏スケジュールを取得して演奏命令を出す。
				if (stageData.NeedsPlayInstrument(curBar))
				{
					for (int num = 0; num < insts.Length; num ++)
					{
						var inst = insts[num];

						if (noteSlot[num, subbeatPos] == 1 ||
							curAutoPattern[num, subbeatPos] != ScoreCell.Types.Null)
						{
							inst.PlayScheduled(playScheduleTime);

							if (num == (int)InstName.CH)
                            {
								insts[(int)InstName.OH].SetForceStop(playScheduleTime - 0.01);
                            }

							else if (num == (int)InstName.OH)
                            {
								insts[(int)InstName.CH].SetForceStop(playScheduleTime - 0.01);
                            }
						}
					}
				}

				//  アレンジ部でない記述譜面のときは、同じ小節を繰り返す
				if (++subbeatPos > 15)
                {
					subbeatPos = 0;

					if (isBasePatternComplete || !song.isTutorial)
                    {
						++curBar;
                    }
					else if (song.isTutorial && bgm.time > 270)
                    {
						bgm.time = 0;
						nextNoteOnTime = GetSequenceTime();
						displayNextNoteOnTime = nextNoteOnTime;
                    }
				}

				nextNoteOnTime += diffToNextNoteOnTime;
			}
			yield return new WaitForSeconds(0.001f);
		}
	}

	private void ProcessDisplay()
	{
		//  発声時間と表示時間をずらすため。
		double time = GetSequenceTime();

		if (time >= displayNextNoteOnTime)
		{
			if (stageData.NeedsPlayInstrument(displayCurBar))
			{
				isPatternRunning = true;
				CalculateScore(displaySubbeatPos);
			}
			else
			{
				isPatternRunning = false;
			}

			if (displaySubbeatPos == 0)
			{
				//  DrumInstrumentKeyリセット
				trKeyManager.RefleshAll();
				instSelectKeyManager.RefleshAll();
			}

			UpdateTRKeyState(displaySubbeatPos);

			//  Display Position
			songRunningPositionManager.Move(displaySubbeatPos);
			barLabel.text = String.Format("{0:000}.{1:00}", displayCurBar, displaySubbeatPos + 1);

			displaySubbeatPos++;

			if (guideModeRemainingTime > 0) guideModeRemainingTime--;

			//  1つの枠が終わったら枠数を1つ進める
			if (displaySubbeatPos > 15)
			{
				displaySubbeatPos = 0;

				if (isBasePatternComplete || !song.isTutorial)
                {
					++displayCurBar;
                }

				//  猶予時間として1bar遅らせて入力をリセットする
				for (int i = 0; i < stageData.resetBars.Length; i++)
				{
					if (displayCurBar == stageData.resetBars[i])
					{
						noteSlot = new int[ 11, 16 ];
						previousSucceededFillInPattern.Clear();
						OnClickInstSelectKey(-1);
						needResetEffect = true;
						break;
					}
				}
			}

			displayNextNoteOnTime += diffToNextNoteOnTime;
		}

		if (displayCurBar > songLength || (bgm.clip != null && bgm.clip.length < displayNextNoteOnTime) || (displayCurBar == songLength && bgm.clip != null && bgm.time == 0))
		{
			isRunning = false;
			bgm.SetScheduledEndTime(nextNoteOnTime);
			StageClear();
		}
	}

	private void SetNoteCells()
	{
		if (!stageData.HasBasePatterns(displayCurBar) ||
			stageData.GetBaseStartBar(displayCurBar) == displayCurBar)
		{
			patternPreviewCellManager.CellAlpha = 1.0f;
			if (!song.isTutorial && stageData.GetBaseStartBar(displayCurBar - 1) > 0 && !isBasePatternComplete)
			{
				Life--;
			}
			isBasePatternComplete = false;

			CheckPhraseComplete();
		}

		var curFillInPattern = isBasePatternComplete ? stageData.GetFillInPatterns(displayCurBar) : stageData.CreateEmptyPatterns();

		//  直前本当は正解だったフィルインを外す
		if (previousSucceededFillInPattern.Count > 0)
		{
			foreach(var pos in previousSucceededFillInPattern)
			{
				if (curFillInPattern[(int)pos.x, (int)pos.y] == ScoreCell.Types.Null)
				{
					curFillInPattern[(int)pos.x, (int)pos.y] = ScoreCell.Types.SkullDecreaseScore;
				}
			}

			Vector2 lastFillInSkullPos = previousSucceededFillInPattern.Last();
			curFillInPattern[(int)lastFillInSkullPos.x, (int)lastFillInSkullPos.y] = ScoreCell.Types.SkullDamage;
		}

		//  ちょっと苦しいバージョンアップデートデータへの対応
		var curBasePattern = stageData.GetBasePatterns(displayCurBar);
		var hasBasePatterns = stageData.HasBasePatterns(displayCurBar);
		if (needResetEffect)
		{
			patternPreviewCellManager.SetCells(curBasePattern, true);
			fillInPreviewCellManager.SetCells(curFillInPattern, true);
			needResetEffect = false;
		}
		else
		{
			patternPreviewCellManager.SetCells(curBasePattern, false);
			fillInPreviewCellManager.SetCells(curFillInPattern, false);
		}

		curAnswerPattern = stageData.MergePatterns(curBasePattern, curFillInPattern);

		curAutoPattern = stageData.GetAutoPatterns(displayCurBar);

		previousSucceededFillInPattern.Clear();

		//  直前小節のコンボ情報を反映
		itemPreviewCellManager.UpdateCells();
		//  アイテム演出
		if (UnityEngine.Random.Range(0, 100) < stageData.GetHeartAppearanceRatio(displayCurBar) && hasBasePatterns)
		{
			PutItem(ItemScoreCellManager.ItemType.Heart, curBasePattern);
			heartItemAppearedCount++;
		}
		if (UnityEngine.Random.Range(0, 100) < stageData.GetStarAppearanceRatio(displayCurBar) && hasBasePatterns && !isBasePatternComplete)
		{
			PutItem(ItemScoreCellManager.ItemType.Star, curBasePattern);
			starItemAppearedCount++;
		}
		if (UnityEngine.Random.Range(0, 100) < stageData.GetPandoraBoxAppearanceRatio(displayCurBar) && hasBasePatterns && !isBasePatternComplete)
		{
			PutItem(ItemScoreCellManager.ItemType.PandoraBox, curBasePattern, stageData.GetPandoraBoxGoodEffectRatio(displayCurBar));
			boxItemAppearedCount++;
		}
	}

	//  prevPatの空いている位置を探してアイテムを置く
	private void PutItem(ItemScoreCellManager.ItemType itemType, ScoreCell.Types[,] prevPat, int pandoraBoxGoodEffectRatio = 0)
	{
		int pos_x = 0, pos_y = 0;
		for (int tryCount = 0; tryCount < 10; tryCount++)
		{
			pos_x = UnityEngine.Random.Range(0, 11);
			pos_y = UnityEngine.Random.Range(0, 16);
			if (prevPat[pos_x, pos_y] == ScoreCell.Types.Null && itemPreviewCellManager.GetCell(pos_x, pos_y) == null)
			{ break; }
		}
		itemPreviewCellManager.SetCell(pos_x, pos_y, itemType, pandoraBoxGoodEffectRatio);
		return;
	}

	private void CalculateScore(int pos)
	{
		for(int drum = 0; drum < 11; drum ++)
		{
			int appendScore = 0;
			switch(curAnswerPattern[drum, pos])
			{
			case ScoreCell.Types.Base:
				//  自キーに関わらず楽器は順次鳴るのでanswerに応じて加点
				if (isBasePatternComplete || noteSlot[drum, pos] > 0)
				{
					appendScore = 100;
				}
				break;
			case ScoreCell.Types.FillInAnswer:
				if (noteSlot[drum, pos] > 0)
				{
					ComboCount++;
					appendScore = 1000;
					fillInSuccessCount++;
					previousSucceededFillInPattern.Add(new Vector2(drum, pos));
				}
				else
				{
					ComboCount = 0;
				}
				break;
			case ScoreCell.Types.FillInAnswerRemove:
				if (noteSlot[drum, pos] == 0)
				{
					ComboCount++;
					appendScore = 1000;
					fillInSuccessCount++;
					previousSucceededFillInPattern.Add(new Vector2(drum, pos));
				}
				else
				{
					ComboCount = 0;
				}
				break;
			case ScoreCell.Types.SkullDecreaseScore:
				fillInPreviewCellManager.RemoveCell(drum, pos);
				ComboCount = 0;
				appendScore = -5000;
				skullDecreaseScoreGotCount ++;
				break;
			case ScoreCell.Types.SkullDamage:
				fillInPreviewCellManager.RemoveCell(drum, pos);
				ComboCount = 0;
				Life --;
				skullDamageGotCount ++;
				break;
			}

			if (0 < appendScore) {
				//  コンボボーナス（ちょっとお試し）
				appendScore = Mathf.RoundToInt(appendScore * (1f + Mathf.Floor(comboCount / 5f) * 0.1f));
				playerSequencedCellManager.PopupScore(drum, pos, "" + appendScore, popUpHitColor);
			} else if (0 > appendScore) {
				playerSequencedCellManager.PopupScore(drum, pos, "" + appendScore, popUpMissColor);
			}
			score += appendScore;
		}

		UpdateScoreLabel();
	}

	private void UpdateScoreLabel()
	{
		scoreLabel.text = String.Format("{0:000000000}", score);
	}

	private void UpdateLifeLabel()
	{
		lifeLabel.text = String.Format("{0}", life);
	}

	private IEnumerator FinishGame(bool result)
	{
		var songState = SaveDataManager.Instance.GetSongState(StatusHolder.SelectedStageName,
		                                                                         StatusHolder.isDevelopmentMode);
		var beforeBestScore = songState.bestScore;
		var beforeRanking = songState.lastRanking;

		songState.bestScore = Math.Max(songState.bestScore, score);
		songState.isCleared = songState.isCleared ? true : result;

		//  トレモのときはハイスコアの表示をしない
		if (result && !song.isTutorial)
		{
			stageClearPanel.bestScoreBar.Initialize(song);
			stageClearPanel.stageNo.text = String.Format("{0:00}", song.songNo);
			stageClearPanel.mission1Icon.spriteName = songState.isMission1Complete ? "ui_icon_mission1_on" : "ui_icon_mission1_off";
			stageClearPanel.mission2Icon.spriteName = songState.isMission2Complete ? "ui_icon_mission2_on" : "ui_icon_mission2_off";
			stageClearPanel.mission3Icon.spriteName = songState.isMission3Complete ? "ui_icon_mission3_on" : "ui_icon_mission3_off";
			stageClearPanel.songTitle.text = stageData.songTitle;
			stageClearPanel.bpm.text = String.Format("{0}", stageData.bpm);
			stageClearPanel.level.text = String.Format("{0}", song.level);
			stageClearPanel.SetBestScore(songState.bestScore, beforeBestScore);
		}

		yield return new WaitForSeconds(1);

		var async = Application.LoadLevelAsync(StatusHolder.backToSceneName);
		async.allowSceneActivation = false;

		//  ミッション報酬のコイン処理もここで実行
		if (result && !song.isTutorial)
		{
			if (!songState.isMission1Complete && song.IsMission1Complete(score))
			{
				songState.isMission1Complete = true;
				stageClearPanel.mission1Icon.spriteName = "ui_icon_mission1_on";
				iTween.ScaleFrom(
					stageClearPanel.mission1Icon.gameObject,
					iTween.Hash(
						"x", 10f,
						"y", 10f,
						"isLocal", true,
						"time", 0.5f));
			}

			if (!songState.isMission2Complete && song.IsMission2Complete(score))
			{
				songState.isMission2Complete = true;
				stageClearPanel.mission2Icon.spriteName = "ui_icon_mission2_on";
				iTween.ScaleFrom(
					stageClearPanel.mission2Icon.gameObject,
					iTween.Hash(
						"x", 10f,
						"y", 10f,
						"isLocal", true,
						"time", 0.5f));
			}

			var needToWaitMessageClose = false;
			if (!songState.isMission3Complete && song.IsMission3Complete(score))
			{
				songState.isMission3Complete = true;
				stageClearPanel.mission3Icon.spriteName = "ui_icon_mission3_on";
				iTween.ScaleFrom(
					stageClearPanel.mission3Icon.gameObject,
					iTween.Hash(
						"x", 10f,
						"y", 10f,
						"isLocal", true,
						"time", 0.5f));


				SaveDataManager.Instance.coin += Registory.MISSION3_REWARD_COIN;
				SaveDataManager.Instance.Save();

				CoinLogManager.Instance.Reserve(
					CoinLogManager.Type.Mission3Reward, Registory.MISSION3_REWARD_COIN, song.stageName);
				StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());

				needToWaitMessageClose = true;
				SEManager.Instance.getCoin.Play();
				message.Show(String.Format("GET {0} COIN", Registory.MISSION3_REWARD_COIN), () => needToWaitMessageClose = false);
			}

			while (needToWaitMessageClose)
			{
				yield return new WaitForSeconds(0.1f);
			}

			yield return StartCoroutine(coinPointPanel.ShowCoroutine(SettingsManager.Instance.coinPointRate.GetPoint(song, score)));
		}

		EventDelegate.Add
		(
			stageClearPanel.retryButton.onClick,
			() =>  Application.LoadLevel("S10Main")
		);

		EventDelegate.Add
		(
			stageClearPanel.closeButton.onClick,
			() =>  async.allowSceneActivation = true
		);

		SaveDataManager.Instance.Save();

		//  ログを溜める
		var log = new PlayLogManager.PlayLog();
		log.stage = StatusHolder.SelectedStageName;
		log.playerGuid = ParseUser.CurrentUser.ObjectId;
		log.playerName = "PLAYER";
		log.score = score;
		log.lifeDefault = lifeDefault;
		log.life = Life;
		log.result = result;
		log.heartAppeared = heartItemAppearedCount;
		log.heartGot = heartItemGotCount;
		log.starAppeared = starItemAppearedCount;
		log.starGot = starItemGotCount;
		log.boxAppeared = boxItemAppearedCount;
		log.boxGot = boxItemGotCount;
		log.fillIn = fillInSuccessCount;
		log.skullDecreaseScore = skullDecreaseScoreGotCount;
		log.skullDamage = skullDamageGotCount;
		log.freePlayCount = freePlayCount;
		log.comboMax = comboMax;
		log.stageFinishedAt = DateTime.UtcNow;

		PlayLogManager.Instance.Reserve(log);

		//  溜めたログをサーバーに送信する
		yield return StartCoroutine(PlayLogManager.Instance.SendAllCoroutine());

		if (result && !song.isTutorial)
		{
			stageClearPanel.SetRank(int.MaxValue, int.MaxValue);

			yield return SaveDataSynchronizer.Instance.Validate();
			if (SaveDataSynchronizer.Instance.IsValid)
			{
				SaveDataManager.Instance.UpdateSongState();
				yield return SaveDataSynchronizer.Instance.Synchronize();

				stageClearPanel.retryButton.gameObject.SetActive(true);
				stageClearPanel.closeButton.gameObject.SetActive(true);
				iTween.ScaleFrom(
					stageClearPanel.retryButton.gameObject,
					iTween.Hash(
						"x", 0f,
						"y", 0f,
						"time", 0.3f,
						"ignoretimescale", true));
				iTween.ScaleFrom(
					stageClearPanel.closeButton.gameObject,
					iTween.Hash(
						"x", 0f,
						"y", 0f,
						"time", 0.3f,
						"ignoretimescale", true));
			}
		}
		else
		{
			yield return SaveDataSynchronizer.Instance.Validate();
			if (SaveDataSynchronizer.Instance.IsValid)
			{
				yield return SaveDataSynchronizer.Instance.Synchronize();
				async.allowSceneActivation = true;
			}
		}
	}

	public void OnClickPauseButton()
	{
		//  終了演出中は演出を優先
		if(isFinishStage)	return;

		var previousIsPausing = isPausing;
		var previousBgmIsPlaying = false;
		isPausing = true;
		if (bgm != null)
		{
			previousBgmIsPlaying = bgm.isPlaying;
			bgm.Pause();
		}

		Time.timeScale = 0.0f;

		pausePanel.Show(() => {
			if (previousBgmIsPlaying) {
				bgm.Play();
			}
			Time.timeScale = 1.0f;
			isPausing = previousIsPausing;
        });
	}

	public void OnTRKeyClick(int keyNum, int dragStartkeyNum = -1)
	{
		if(curInst >= 0)
		{
			ItemScoreCell item = itemPreviewCellManager.GetCell(curInst, keyNum);
			if (item != null) {
				switch (item.type)
				{
					case ItemScoreCellManager.ItemType.Heart:
						SEManager.Instance.itemGood.Play();

						GameObject icon = NGUITools.AddChild(effectPanel, lifeEffectIconPrefab);
						icon.transform.position = item.transform.position;

						iTween.MoveTo
						(
							icon,
							iTween.Hash
							(
								"position", lifeLabel.transform.position,
								"time", 0.3f,
								"easetype", iTween.EaseType.linear,
								"oncomplete", "OnLifeItemEffectIconMoveFinished",
								"oncompletetarget", this.gameObject,
								"oncompleteparams", icon
							)
						);

						heartItemGotCount ++;
						break;
					case ItemScoreCellManager.ItemType.Star:
						SEManager.Instance.itemGood.Play();
						guideModeRemainingTime = 16 * 8;
						starItemGotCount ++;

						//  DrumInstrumentKeyリセット
						trKeyManager.RefleshAll();
						instSelectKeyManager.RefleshAll();

						break;
					case ItemScoreCellManager.ItemType.PandoraBox:
						ExecutePandoraBoxEffect(item);
						boxItemGotCount ++;
						break;
				}

				itemPreviewCellManager.RemoveCellWithAnimation(curInst, keyNum);
				//  注：アイテム消去時にTRKeyManager.UpdateColorが読まれないようにする
				return;
			}

			var flag = noteSlot[curInst, keyNum];

			flag = (dragStartkeyNum != -1) ? noteSlot[curInst, dragStartkeyNum] : (flag == 0 ? 1 : 0);

			noteSlot[curInst, keyNum] = flag;

			if (!isBasePatternComplete)
			{
				switch (curAnswerPattern[curInst, keyNum])
				{
				case ScoreCell.Types.Null:
					if (flag == 1)
					{
						ComboCount = 0;
						SEManager.Instance.trKeyNG.Play();
					}
					else
					{
						SEManager.Instance.trKeyOK.Play();
					}
					break;
				case ScoreCell.Types.Base:
					if (flag == 1)
					{
						ComboCount++;
						SEManager.Instance.trKeyOK.Play();
					}
					else
					{
						ComboCount = 0;
						SEManager.Instance.trKeyNG.Play();
					}
					break;
				}
			}
			else
			{
				switch (curAnswerPattern[curInst, keyNum])
				{
				case ScoreCell.Types.FillInPreview:
				case ScoreCell.Types.FillInAnswer:
					if (flag == 1)
					{
						SEManager.Instance.trKeyOK.Play();
					}
					else
					{
						SEManager.Instance.trKeyNG.Play();
					}
					break;
				case ScoreCell.Types.FillInPreviewRemove:
				case ScoreCell.Types.FillInAnswerRemove:
					if (flag == 0)
					{
						SEManager.Instance.trKeyOK.Play();
					}
					else
					{
						SEManager.Instance.trKeyNG.Play();
					}
					break;
				case ScoreCell.Types.SkullDecreaseScore:
				case ScoreCell.Types.SkullDamage:
					curAnswerPattern[curInst, keyNum] = ScoreCell.Types.Null;
					GameObject fillInCell = fillInPreviewCellManager.GetCell(curInst, keyNum);

					if (fillInCell != null)
					{
						SEManager.Instance.trKeyOK.Play();
						iTween.ScaleTo(
							fillInCell.gameObject,
							iTween.Hash(
								"x", 0.0f,
								"y", 0.0f,
								"islocal", true,
								"time", 0.5f,
								"easetype", iTween.EaseType.linear
							)
						);
					}
					break;
				default:
					SEManager.Instance.trKeyOK.Play();
					break;
				}
			}
			trKeyManager.curInst = curInst;
			trKeyManager.OnClickTRKey(keyNum, curInst);
			UpdateTRKeyState(displaySubbeatPos);

			if (isBasePatternComplete)
			{
				freePlayCount ++;
			}
			else
			{
                CheckPhraseComplete();
            }
		}
	}

	private void OnLifeItemEffectIconMoveFinished(GameObject icon)
	{
		NGUITools.Destroy(icon);
		bgLife.transform.localScale = Vector3.one;
		iTween.ScaleFrom(
			bgLife,
			iTween.Hash(
				"x", 5f,
				"y", 5f,
				"islocal", true,
				"time", 0.5f,
				"easetype", "linear"));
		Life ++;
	}

	private void CheckPhraseComplete()
	{
		//  フレーズ全体部分と入力が一緒か確認
		var patterns = stageData.GetBasePatterns(displayCurBar).Cast<int>();
		var slots = noteSlot.Cast<int>();
		if (!isBasePatternComplete && patterns.SequenceEqual(slots))
		{
			//  入力パターンが合っていたら本来のフレーズを薄く表示する
			patternPreviewCellManager.CellAlpha = 0.3f;
			isBasePatternComplete = true;

			if (patterns.Sum() != 0)
			{
				var startBar = stageData.GetBaseStartBar(displayCurBar);
				var baseLength = stageData.GetBaseLength(displayCurBar) * 16;
				var remainingTime = baseLength - (displayCurBar - startBar) * 16 - displaySubbeatPos;
				var addScore = remainingTime * 100;
				score += addScore;
				UpdateScoreLabel();

				var rapidText = String.Format("Phrase Complete!! Score Bonus: {0}step x 100 = {1}pts.", remainingTime, addScore);
				rapidSequenceCutIn.Show(rapidText);
			}
		}
	}

	public void OnTRKeySwipe(int keyNum, int dragStartKeyNum)
	{
		if(curInst >= 0)
		{
			int flag = noteSlot[curInst, dragStartKeyNum];
			noteSlot[curInst, keyNum] = flag;
			trKeyManager.curInst = curInst;
			trKeyManager.OnClickTRKey(keyNum, curInst);
			UpdateTRKeyState(displaySubbeatPos);
		}
	}

	//  DrumSelect抑制キーが押されたときにイベント伝達される
	public void OnClickInstSelectKey(int instNum, bool isDragOver = false)
	{
		if (!isDragOver && curInst == instNum) {
			instNum = -1;
        }

		int prevInst = curInst;
		curInst = instNum;

		//  ○枠の位置更新
		selectedInstHighlightManager.Move(curInst);
		//  選択中の枠を明示
		instSelectKeyManager.SelectInstKey(prevInst, instNum);

		//  対象楽器を更新
		trKeyManager.curInst = curInst;

		//  TRKeyMnaagerのKeyColorを更新
		trKeyManager.UpdateColor(noteSlot, displaySubbeatPos, isPatternRunning);
		trKeyManager.RefleshAll();
	}

	//  KeyやDuruimが押されたときに伝播するイベント
	private void UpdateTRKeyState(int pos)
	{
		trKeyManager.UpdateColor(noteSlot, pos, isPatternRunning);

		var startBar = stageData.GetBaseStartBar(displayCurBar);
		var baseLength = stageData.GetBaseLength(displayCurBar) * 16;
		var remainingTime = baseLength - (displayCurBar - startBar) * 16 - displaySubbeatPos;
		var remainingRate = (float)remainingTime / baseLength;

		//  ゲージの更新
		muteIndicatorProgressBarFG.color = new Color(
			   1.0f - remainingRate,
			   remainingRate * 0.5f,
			   remainingRate,
			   0.3f);
		muteIndicatorProgressBar.value = remainingRate;
		timeLeftProgressBarFG.color = new Color(
			   1.0f - remainingRate,
			   remainingRate * 0.5f,
			   remainingRate,
			   1.0f);
		timeLeftProgressBar.value = remainingRate;

		if (!isBasePatternComplete && 0 < remainingRate && remainingRate < 0.2f)
		{
			alertPanel.Show();
		}
		else
		{
			alertPanel.Hide();
		}

		playerSequencedCellManager.SetCellsByIntArray(noteSlot);
	}

	private bool CompareScoreCell(int[,] score1, int[,] score2)
	{
		if(score1.Rank != 2 || score2.Rank != 2)	return false;
		for(int i = 0; i < score1.Rank; i++)
		{
			if(score1.GetLength(i) != score2.GetLength(i))	return false;
		}
		int len1 = score1.GetLength(0);
		int len2 = score1.GetLength(1);
		for(int i = 0; i < len1; i++)
		{
			for(int j = 0; j < len2; j++)
			{
				if(score1[i, j] != score2[i, j])	return false;
			}
		}
		return true;
	}

	public double GetSequenceTime()
	{
		return bgm.clip != null ? bgm.time : timeWithoutBGM;
	}

	//  DrumInstrumentIndicatorの表示を決定する
	public bool NeedToActivateInstSelectKeyGuide(int instNum)
	{
		if (!isBasePatternComplete && guideModeRemainingTime > 0 && instNum != curInst)
		{
			for (int i = 0; i < 16; i++)
			{
				if (!IsCorrectNote(instNum, i))	return true;
			}
		}
		return false;
	}

	//  DrumInstrumentKeyの表示を決定する
	public bool NeedToActivateTRKeyGuide(int keyNum)
	{
		return !isBasePatternComplete && guideModeRemainingTime > 0 && !IsCorrectNote(curInst, keyNum);
	}

	//  TRKeyManager〜Guideのかすためのもの DrumInstrumentKeyが正解の入力かを判定する
	private bool IsCorrectNote(int instNum, int keyNum)
	{
		if(instNum == -1)	return true;

		var answer = patternPreviewCellManager.IsActiveCell(instNum, keyNum);
		var slot = (noteSlot[instNum, keyNum] == 1);
		return (answer == slot);
	}

	private void ExecutePandoraBoxEffect(ItemScoreCell itemCell)
	{
		bool goodEffect = UnityEngine.Random.Range(0, 100) < itemCell.pandoraBoxGoodEffectRatio;
		if (goodEffect) 		SEManager.Instance.itemGood.Play();
		else 					SEManager.Instance.itemBad.Play();

		if (goodEffect) {
			inputNoteAutomaticallyCount += 999;
			disturbNoteCount = 0;

			if (!inputNoteAutomaticallyCharactor.activeSelf)
			{
				inputNoteAutomaticallyCharactor.SetActive(true);
				inputNoteAutomaticallyCharactor.transform.localPosition = itemCell.transform.localPosition;
				iTween.ScaleFrom
				(
					inputNoteAutomaticallyCharactor,
					iTween.Hash
					(
						"x", 0f,
						"y", 0f,
						"islocal", true,
						"time", 0.5f,
						"easetype", "easeOutElastic",
						"oncomplete", "InputNoteAutomaticallyIfNeeded",
						"oncompletetarget", this.gameObject
					)
				);
			}
		}
		else {
			inputNoteAutomaticallyCount = 0;
			disturbNoteCount += UnityEngine.Random.Range(1,3);

			if (!disturbNoteCharactor.activeSelf)
			{
				disturbNoteCharactor.SetActive(true);
				disturbNoteCharactor.transform.position = itemCell.transform.position;
				iTween.ScaleFrom
				(
					disturbNoteCharactor,
					iTween.Hash
					(
						"x", 0f,
						"y", 0f,
						"islocal", true,
						"time", 0.5f,
						"easetype", "easeOutElastic",
						"oncomplete", "DisturbNoteIfNeeded",
						"oncompletetarget", this.gameObject
					)
				);
			}
		}
	}

	private void InputNoteAutomaticallyIfNeeded()
	{
		if (inputNoteAutomaticallyCount > 0)
		{
			inputNoteAutomaticallyCount--;

			for (int x = 0; x < 11; x++)
			{
				for (int y = 0; y < 16; y++)
				{
					if (!IsCorrectNote(x, y))
					{
						Vector3 position = patternPreviewCellManager.GetCellLocalPosition(x, y);
						inputNoteAutomaticallyCharactor.transform.localScale = new Vector3(position.x < inputNoteAutomaticallyCharactor.transform.localPosition.x ? 1 : -1, 1);
						iTween.MoveTo
						(
							inputNoteAutomaticallyCharactor,
							iTween.Hash
							(
								"position", position,
								"islocal", true,
								"time", 0.2f,
								"oncomplete", "OnInputNoteAutomaticallyCharactorMoved",
								"oncompletetarget", this.gameObject,
								"oncompleteparams", new Vector2(x, y)
							)
						);
						return;
					}
				}
			}
		}

		inputNoteAutomaticallyCount = 0;
		inputNoteAutomaticallyCharactor.SetActive(false);

		CheckPhraseComplete();
	}

	private void OnInputNoteAutomaticallyCharactorMoved(Vector2 pos)
	{
		noteSlot[(int)pos.x, (int)pos.y] = patternPreviewCellManager.IsActiveCell((int)pos.x, (int)pos.y) ? 1 : 0;
		InputNoteAutomaticallyIfNeeded();
	}

	private void DisturbNoteIfNeeded()
	{
		if (disturbNoteCount > 0)
		{
			disturbNoteCount--;

			for (int x = 0; x < 11; x++)
			{
				for (int y = 0; y < 16; y++)
				{
					if (noteSlot[x, y] == 1 && IsCorrectNote(x, y))
					{
						MoveDisturbNoteCharactor(x, y);
						return;
					}
				}
			}

			var pos_x = UnityEngine.Random.Range(0, 11);
			var pos_y = UnityEngine.Random.Range(0, 16);
			MoveDisturbNoteCharactor(pos_x, pos_y);
		}
		else
		{
			disturbNoteCount = 0;
			disturbNoteCharactor.SetActive(false);
		}
	}

	private void MoveDisturbNoteCharactor(int row, int col)
	{
		Vector3 position = patternPreviewCellManager.GetCellLocalPosition(row, col);
		disturbNoteCharactor.transform.localScale = new Vector3(position.x < disturbNoteCharactor.transform.localPosition.x ? 1 : -1, 1);
		iTween.MoveTo
		(
			disturbNoteCharactor,
			iTween.Hash
			(
				"position", position,
				"islocal", true,
				"time", 1f,
				"oncomplete", "OnDisturbNoteCharactorMoved",
				"oncompletetarget", this.gameObject,
				"oncompleteparams", new Vector2(row, col)
			)
		);
	}

	private void OnDisturbNoteCharactorMoved(Vector2 pos)
	{
		if (noteSlot[(int)pos.x, (int)pos.y] == 0)
		{
			noteSlot[(int)pos.x, (int)pos.y] = 1;
		}
		else
		{
			SEManager.Instance.trKeyNG.Play();

			Vector2 difference = Vector2.zero;
			switch (UnityEngine.Random.Range(0, 2))
			{
				case 0: difference = new Vector2( 0, -1); break;
				case 1: difference = new Vector2( 0,  1); break;
				default: break;
			}

			Vector2 migratePos = pos + difference;
			noteSlot[(int)pos.x, (int)pos.y] = 0;

			if (0 <= migratePos.x && migratePos.x < 11 && 0 <= migratePos.y && migratePos.y < 16)
			{
				noteSlot[(int)migratePos.x, (int)migratePos.y] = 1;
			}
		}

		DisturbNoteIfNeeded();
	}
}
