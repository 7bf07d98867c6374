/*
 * Runs the stage clear panel. Show slides the panel up from below the screen. SetBestScore counts
 * the score up and then starts random rank numbers. SetRank replaces them with the real rank,
 * marks any rank change and enables sharing. Once isRankSetFinished is set, the random numbers
 * never resume.
 */
using System;
using System.Collections;
using UnityEngine;

public class StageClearPanel : MonoBehaviour
{
	public GameObject container;
	public UILabel stageNo;
	public UISprite mission1Icon;
	public UISprite mission2Icon;
	public UISprite mission3Icon;
	public UILabel songTitle;
	public UILabel bpm;
	public UILabel level;
	public UILabel bestScore;
	public GameObject bestScoreUpIcon;
	public UILabel rankTitle;
	public UILabel rank;
	public GameObject rankUpIcon;
	public GameObject rankDownIcon;
	public UIButton shareButton;
	public UIButton retryButton;
	public UIButton closeButton;
	public BestScoreBar bestScoreBar;

	void Start()
	{
		rankTitle.gameObject.SetActive(false);
		rank.gameObject.SetActive(false);
	}

	bool isRankRandomize;
	bool isRankSetFinished;
	void Update()
	{
		if (isRankRandomize && !isRankSetFinished)
		{
			rank.text = string.Format("{0}", UnityEngine.Random.Range(0, 100000));
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		// iTween calls OnShowComplete by name on this object when the 0.3 s slide ends, so
		// renaming that method silently drops the call.
		iTween.MoveFrom(gameObject, iTween.Hash(
			"y", -Screen.height,
			"islocal", true,
			"easetype", "linear",
			"time", 0.3f,
			"oncomplete", "OnShowComplete"
		));
	}

	void OnShowComplete()
	{
		StartCoroutine(RenderBugFixCoroutine());
	}

	IEnumerator RenderBugFixCoroutine()
	{
		container.SetActive(false);
		yield return null;
		container.SetActive(true);
	}

	public void SetBestScore(int score, int beforeBestScore)
	{
		StartCoroutine(SetBestScoreCoroutine(score, beforeBestScore));
	}

	IEnumerator SetBestScoreCoroutine(int score, int beforeScore)
	{
		int current = 0;
		while (current < score)
		{
			bestScore.text = string.Format("{0}", current);
			bestScoreBar.SetScore(current);
			yield return new WaitForSeconds(.01f);
			// Each step is max(score / 200, 1), so 1000 advances 5 per tick over about 200 ticks
			// of at least 0.01 s each. A score of 0 or less goes straight to the final text.
			current += Math.Max(score / 200, 1);
		}
		bestScore.text = string.Format("{0}", score);
		yield return new WaitForFixedUpdate();
		// Only a strictly higher score turns the label red and places the up icon 20 units past
		// the label's x plus its width.
		if (score > beforeScore)
		{
			bestScore.color = Color.red;
			bestScoreUpIcon.transform.localPosition = new Vector3(bestScore.transform.localPosition.x + bestScore.width + 20, bestScoreUpIcon.transform.localPosition.y);
			bestScoreUpIcon.SetActive(true);
		}
		isRankRandomize = true;
	}

	public void SetRank(int ranking, int beforeRanking)
	{
		StartCoroutine(SetRankCoroutine(ranking, beforeRanking));
	}

	IEnumerator SetRankCoroutine(int ranking, int beforeRanking)
	{
		isRankRandomize = false;
		// int.MaxValue shows as "--". A smaller number than before counts as a rank up and a
		// larger one as a rank down, while an equal rank shows no icon.
		rank.text = ranking != int.MaxValue ? string.Format("{0}", ranking) : "--";
		yield return new WaitForFixedUpdate();
		if (ranking < beforeRanking)
		{
			rank.color = Color.red;
			rankUpIcon.transform.localPosition = new Vector3(rank.transform.localPosition.x + rank.width + 20, rankUpIcon.transform.localPosition.y);
			rankUpIcon.SetActive(true);
		}
		else if (ranking > beforeRanking)
		{
			rank.color = Color.red;
			rankDownIcon.transform.localPosition = new Vector3(rank.transform.localPosition.x + rank.width + 20, rankDownIcon.transform.localPosition.y);
			rankDownIcon.SetActive(true);
		}
		isRankSetFinished = true;

		shareButton.gameObject.SetActive(true);
		EventDelegate.Add(shareButton.onClick, delegate
		{
			string message = Application.systemLanguage == SystemLanguage.Japanese ? SettingsManager.Instance.shareMessageJP : SettingsManager.Instance.shareMessageEN;
			// The template is chosen by system language, and {songTitle}, {score} and {rank} are
			// filled from the labels' current text. Share failures are only logged.
			string shareMessage = message.Replace("{songTitle}", songTitle.text).Replace("{score}", bestScore.text).Replace("{rank}", rank.text);
			try
			{
				SocialConnector.Share(shareMessage, string.Empty);
			}
			catch (Exception e)
			{
				Debug.Log(shareMessage + "\n" + e.ToString());
			}
		});
	}
}
