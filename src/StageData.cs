/*
 * Parses a stage description from JSON and answers per-bar questions about it: whether an
 * instrument plays, which 11x16 patterns apply for base, auto and fill-in sections, and item
 * ratios. Each lookup scans its array for the first section whose half-open range [start, start +
 * length) holds the bar and memoizes the answer. The constructor warms every cache for bars 0 to
 * length - 1. Patterns come out as ScoreCell.Types grids in the shape ScoreCellManager.SetCells
 * takes, and MergePatterns overlays fill-in patterns on base ones.
 */
using System;
using System.Collections.Generic;

public class StageData
{
	public string songTitle;
	public int bpm;
	public int length;
	public int[] resetBars;

	JSONObject data;
	/// <summary>
	/// Each cache holds one answer per bar and is filled by the getter of the same name. None is
	/// ever cleared, so results stay fixed for the object's life.
	/// </summary>
	Dictionary<int, bool> needsPlayInstrumentCache = new Dictionary<int, bool>();
	Dictionary<int, int> baseStartBarCache = new Dictionary<int, int>();
	Dictionary<int, int> baseLengthCache = new Dictionary<int, int>();
	Dictionary<int, bool> needsBlinkFillInCache = new Dictionary<int, bool>();
	Dictionary<int, ScoreCell.Types[,]> answerPatternsCache = new Dictionary<int, ScoreCell.Types[,]>();
	Dictionary<int, ScoreCell.Types[,]> basePatternsCache = new Dictionary<int, ScoreCell.Types[,]>();
	Dictionary<int, ScoreCell.Types[,]> autoPatternsCache = new Dictionary<int, ScoreCell.Types[,]>();
	Dictionary<int, ScoreCell.Types[,]> fillInPatternsCache = new Dictionary<int, ScoreCell.Types[,]>();
	Dictionary<int, int> heartAppearanceRatioCache = new Dictionary<int, int>();
	Dictionary<int, int> starAppearanceRatioCache = new Dictionary<int, int>();
	Dictionary<int, int> pandoraBoxAppearanceRatioCache = new Dictionary<int, int>();
	Dictionary<int, int> pandoraBoxGoodEffectRatioCache = new Dictionary<int, int>();

	public StageData(string json)
	{
		LoadStage(json);
	}

	void LoadStage(string json)
	{
		// Any exception is passed to ErrorLogManager and swallowed, so the object still
		// constructs. Fields and caches after the failing step stay unset, and lookups then
		// compute them on demand.
		try
		{
			data = new JSONObject(json);
			songTitle = data.GetField("songTitle").str;
			bpm = (int)data.GetField("bpm").n;
			length = (int)data.GetField("length").n;
			resetBars = new int[data.GetField("resetbars").list.Count];
			for (int i = 0; i < resetBars.Length; i++)
			{
				resetBars[i] = (int)data.GetField("resetbars").list[i].n;
			}

			// Bars outside 0 to length - 1 are not prefetched, but they are cached on their first
			// call just the same.
			for (int i = 0; i < length; i++)
			{
				// キャッシュに登録しておく
				NeedsPlayInstrument(i);
				GetBaseStartBar(i);
				GetBaseLength(i);
				NeedsBlinkFillIn(i);
				GetAnswerPatterns(i);
				GetBasePatterns(i);
				GetAutoPatterns(i);
				GetFillInPatterns(i);
				GetHeartAppearanceRatio(i);
				GetStarAppearanceRatio(i);
				GetPandoraBoxAppearanceRatio(i);
				GetPandoraBoxGoodEffectRatio(i);
			}
		}
		catch (Exception ex)
		{
			ErrorLogManager.Instance.Reserve(ex.ToString());
		}
	}

	public bool NeedsPlayInstrument(int bar)
	{
		// キャッシュを参照
		if (needsPlayInstrumentCache.ContainsKey(bar))
		{
			return needsPlayInstrumentCache[bar];
		}
		// "base" is read without a null check, unlike "fillIn", "auto" and "item", so every stage
		// needs it.
		JSONObject bases = data.GetField("base");
		foreach (JSONObject baseEntry in bases.list)
		{
			int startBar = (int)baseEntry.GetField("startBar").n;
			int length = (int)baseEntry.GetField("length").n;
			// A base entry with startBar 4 and length 8 covers bars 4 to 11, so bar 12 falls
			// through to false unless a later entry covers it.
			if (bar >= startBar && bar < startBar + length)
			{
				// キャッシュに結果を登録
				needsPlayInstrumentCache.Add(bar, true);
				return true;
			}
		}
		// キャッシュに結果を登録
		needsPlayInstrumentCache.Add(bar, false);
		return false;
	}

	public bool HasBasePatterns(int bar)
	{
		return GetBaseLength(bar) > 0;
	}

	public int GetBaseStartBar(int bar)
	{
		if (baseStartBarCache.ContainsKey(bar))
		{
			return baseStartBarCache[bar];
		}
		JSONObject bases = data.GetField("base");
		foreach (JSONObject baseEntry in bases.list)
		{
			int startBar = (int)baseEntry.GetField("startBar").n;
			int length = (int)baseEntry.GetField("length").n;
			if (bar >= startBar && bar < startBar + length)
			{
				// キャッシュに結果を登録
				baseStartBarCache.Add(bar, startBar);
				return startBar;
			}
		}
		// キャッシュに結果を登録
		baseStartBarCache.Add(bar, 0);
		return 0;
	}

	public int GetBaseLength(int bar)
	{
		if (baseLengthCache.ContainsKey(bar))
		{
			return baseLengthCache[bar];
		}
		JSONObject bases = data.GetField("base");
		foreach (JSONObject baseEntry in bases.list)
		{
			int startBar = (int)baseEntry.GetField("startBar").n;
			int length = (int)baseEntry.GetField("length").n;
			if (bar >= startBar && bar < startBar + length)
			{
				// キャッシュに結果を登録
				baseLengthCache.Add(bar, length);
				return length;
			}
		}
		// キャッシュに結果を登録
		baseLengthCache.Add(bar, 0);
		return 0;
	}

	public bool NeedsBlinkFillIn(int bar)
	{
		if (needsBlinkFillInCache.ContainsKey(bar))
		{
			return needsBlinkFillInCache[bar];
		}
		JSONObject fillIns = data.GetField("fillIn");
		if (fillIns != null)
		{
			foreach (JSONObject fillIn in fillIns.list)
			{
				int previewStartBar = (int)fillIn.GetField("previewStartBar").n;
				int answerStartBar = (int)fillIn.GetField("answerStartBar").n;
				// The result is true from the preview start up to, but not including, the answer
				// start: previewStartBar 8 and answerStartBar 12 give bars 8 to 11.
				if (bar >= previewStartBar && bar < answerStartBar)
				{
					// キャッシュに結果を登録
					needsBlinkFillInCache.Add(bar, true);
					return true;
				}
			}
		}
		// キャッシュに結果を登録
		needsBlinkFillInCache.Add(bar, false);
		return false;
	}

	public ScoreCell.Types[,] GetAnswerPatterns(int bar)
	{
		// Cached arrays are returned by reference, so a caller that edits one changes every later
		// result for that bar.
		if (answerPatternsCache.ContainsKey(bar))
		{
			return answerPatternsCache[bar];
		}
		// Fill-in answer cells override base cells wherever they are not Null.
		ScoreCell.Types[,] patterns = MergePatterns(GetBasePatterns(bar), GetFillInAnswerPatterns(bar));
		answerPatternsCache.Add(bar, patterns);
		return patterns;
	}

	public ScoreCell.Types[,] GetBasePatterns(int bar)
	{
		if (basePatternsCache.ContainsKey(bar))
		{
			return basePatternsCache[bar];
		}
		JSONObject bases = data.GetField("base");
		foreach (JSONObject baseEntry in bases.list)
		{
			int startBar = (int)baseEntry.GetField("startBar").n;
			int length = (int)baseEntry.GetField("length").n;
			if (bar >= startBar && bar < startBar + length)
			{
				ScoreCell.Types[,] patterns = GetPatterns(baseEntry.GetField("pattern"), ScoreCell.Types.Base);
				basePatternsCache.Add(bar, patterns);
				return patterns;
			}
		}
		// キャッシュに結果を登録
		basePatternsCache.Add(bar, CreateEmptyPatterns());
		return CreateEmptyPatterns();
	}

	public ScoreCell.Types[,] GetAutoPatterns(int bar)
	{
		if (autoPatternsCache.ContainsKey(bar))
		{
			return autoPatternsCache[bar];
		}
		JSONObject autos = data.GetField("auto");
		if (autos != null)
		{
			foreach (JSONObject autoEntry in autos.list)
			{
				int startBar = (int)autoEntry.GetField("startBar").n;
				int length = (int)autoEntry.GetField("length").n;
				if (bar >= startBar && bar < startBar + length)
				{
					ScoreCell.Types[,] patterns = GetPatterns(autoEntry.GetField("pattern"), ScoreCell.Types.Base);
					autoPatternsCache.Add(bar, patterns);
					return patterns;
				}
			}
		}
		// キャッシュに結果を登録
		autoPatternsCache.Add(bar, CreateEmptyPatterns());
		return CreateEmptyPatterns();
	}

	public ScoreCell.Types[,] GetFillInPatterns(int bar)
	{
		if (fillInPatternsCache.ContainsKey(bar))
		{
			return fillInPatternsCache[bar];
		}
		// Answer cells win over preview cells when one bar falls in both ranges.
		ScoreCell.Types[,] patterns = MergePatterns(GetFillInPreviewPatterns(bar), GetFillInAnswerPatterns(bar));
		fillInPatternsCache.Add(bar, patterns);
		return patterns;
	}

	ScoreCell.Types[,] GetFillInPreviewPatterns(int bar)
	{
		JSONObject fillIns = data.GetField("fillIn");
		if (fillIns != null)
		{
			foreach (JSONObject fillIn in fillIns.list)
			{
				int previewStartBar = (int)fillIn.GetField("previewStartBar").n;
				// Stopping at the first entry that starts after the bar relies on fillIn entries
				// being ordered by start. Entries listed after a later-starting one are never
				// reached.
				if (previewStartBar > bar) break;
				int previewLength = (int)fillIn.GetField("previewLength").n;
				if (bar >= previewStartBar && bar < previewStartBar + previewLength)
				{
					return GetPatterns(fillIn.GetField("pattern"), ScoreCell.Types.FillInPreview, ScoreCell.Types.FillInPreviewRemove);
				}
			}
		}
		return CreateEmptyPatterns();
	}

	ScoreCell.Types[,] GetFillInAnswerPatterns(int bar)
	{
		JSONObject fillIns = data.GetField("fillIn");
		if (fillIns != null)
		{
			foreach (JSONObject fillIn in fillIns.list)
			{
				int answerStartBar = (int)fillIn.GetField("answerStartBar").n;
				if (answerStartBar > bar) break;
				int answerLength = (int)fillIn.GetField("answerLength").n;
				if (bar >= answerStartBar && bar < answerStartBar + answerLength)
				{
					return GetPatterns(fillIn.GetField("pattern"), ScoreCell.Types.FillInAnswer, ScoreCell.Types.FillInAnswerRemove);
				}
			}
		}
		return CreateEmptyPatterns();
	}

	ScoreCell.Types[,] GetPatterns(JSONObject patternObj, ScoreCell.Types type, ScoreCell.Types typeWhenMinus = ScoreCell.Types.Null)
	{
		ScoreCell.Types[,] patterns = CreateEmptyPatterns();
		for (int i = 0; i < 11; i++)
		{
			// The pattern must hold at least 11 rows of 16 numbers.
			JSONObject line = patternObj.list[i];
			for (int j = 0; j < 16; j++)
			{
				int index = (int)line[j].n;
				// With FillInAnswer, a row of 1, 0, -1 gives FillInAnswer, Null,
				// FillInAnswerRemove. Base and auto patterns pass no typeWhenMinus, so their
				// negatives become Null.
				patterns[i, j] = index > 0 ? type : index < 0 ? typeWhenMinus : ScoreCell.Types.Null;
			}
		}
		return patterns;
	}

	public ScoreCell.Types[,] MergePatterns(ScoreCell.Types[,] patterns, ScoreCell.Types[,] overwritePatterns)
	{
		ScoreCell.Types[,] allPatterns = new ScoreCell.Types[11, 16];
		for (int i = 0; i < 11; i++)
		{
			for (int j = 0; j < 16; j++)
			{
				// A Base cell under an answer cell of FillInAnswerRemove becomes
				// FillInAnswerRemove, and under Null it stays Base.
				allPatterns[i, j] = overwritePatterns[i, j] != ScoreCell.Types.Null ? overwritePatterns[i, j] : patterns[i, j];
			}
		}
		return allPatterns;
	}

	public ScoreCell.Types[,] CreateEmptyPatterns()
	{
		// Every element starts at the enum's zero value, Null.
		return new ScoreCell.Types[11, 16];
	}

	public int GetHeartAppearanceRatio(int bar)
	{
		if (heartAppearanceRatioCache.ContainsKey(bar))
		{
			return heartAppearanceRatioCache[bar];
		}
		int ratio = GetItemRatio(bar, "heartAppearanceRatio");
		heartAppearanceRatioCache.Add(bar, ratio);
		return ratio;
	}

	public int GetStarAppearanceRatio(int bar)
	{
		if (starAppearanceRatioCache.ContainsKey(bar))
		{
			return starAppearanceRatioCache[bar];
		}
		int ratio = GetItemRatio(bar, "starAppearanceRatio");
		starAppearanceRatioCache.Add(bar, ratio);
		return ratio;
	}

	public int GetPandoraBoxAppearanceRatio(int bar)
	{
		if (pandoraBoxAppearanceRatioCache.ContainsKey(bar))
		{
			return pandoraBoxAppearanceRatioCache[bar];
		}
		int ratio = GetItemRatio(bar, "pandoraBoxAppearanceRatio");
		pandoraBoxAppearanceRatioCache.Add(bar, ratio);
		return ratio;
	}

	public int GetPandoraBoxGoodEffectRatio(int bar)
	{
		if (pandoraBoxGoodEffectRatioCache.ContainsKey(bar))
		{
			return pandoraBoxGoodEffectRatioCache[bar];
		}
		int ratio = GetItemRatio(bar, "pandoraBoxGoodEffectRatio");
		pandoraBoxGoodEffectRatioCache.Add(bar, ratio);
		return ratio;
	}

	int GetItemRatio(int bar, string fieldName)
	{
		JSONObject items = data.GetField("item");
		// Without an "item" array every ratio is 0.
		if (items == null) return 0;
		foreach (JSONObject item in items.list)
		{
			int startBar = (int)item.GetField("startBar").n;
			int length = (int)item.GetField("length").n;
			if (bar >= startBar && bar < startBar + length)
			{
				// The first item section covering the bar decides, so a missing field there yields
				// 0 even if a later section has it.
				return item.HasField(fieldName) ? (int)item.GetField(fieldName).n : 0;
			}
		}
		return 0;
	}
}
