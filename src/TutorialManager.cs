/*
 * Drives a tutorial as a linear sequence of steps. NextStep runs the previous step's cleanup
 * action, advances step by one and starts NextStepCoroutine. That coroutine shows the step's
 * highlighter, next button and static gesture icon, then stores the cleanup for the next advance.
 * While it runs, nextStepCoroutine is non-null and plain NextStep calls are ignored. Advances come
 * from releases on this object's collider or from direct calls. Update steers the gesture icon
 * toward any key that reports it needs a tap.
 */
using UnityEngine;
using System.Collections;
using System;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Declaration order is the tutorial order: steps advance by incrementing, and Start moves from
    /// Ready to Initialize.
    /// </summary>
    public enum Steps {
        Ready = 0,
        Initialize = 1,

        HighlightMusicScore,
        HighlightControlArea,

        NeedsLoadMusicScore,

        HighlightPartKeys,
        TryToSelectPart,
        HighlightTRKeys,
        TryToInputNote,
        WaitToNextPhrase,

        HighlightPartKeys2,
        TryToSelectPart2,
        HighlightTRKeys2,
        TryToInputNote2,
        FreePlay,
    }
    public S10Main mainScript;

    // ハイライトする要素たち
    public GameObject musicScoreAreaHigilighter;
    public GameObject controlAreaHigilighter;
    public GameObject selectPartHighlighter;
    public GameObject pushNoteHighlighter;

    // ボタンやアイコンたち
    public GameObject nextButton;
    public GameObject gestureIcon;
    public UISprite gestureIconSprite;

    /// <summary>
    /// Non-null while a step coroutine runs; it blocks NextStep unless isForce is true.
    /// </summary>
    private IEnumerator nextStepCoroutine;

    public bool isGestureIconActive = true;

    private Steps step = Steps.Ready;
    public Steps Step {
        get {
            return step;
        }
    }

    /// <summary>
    /// Runs once at the next advance and is then cleared. Each highlight step uses it to hide its
    /// highlighter.
    /// </summary>
    public Action preNextStepAction = null;

    /// <summary>
    /// When true, UpdateGestureIcon leaves the icon where a step placed it.
    /// </summary>
    private bool isGestureIconShowingInStaticPosition = false;

    // Use this for initialization
    void Start() {
        NextStep();
    }

    // Update is called once per frame
    void Update() {
        // When isGestureIconActive is false, the icon is hidden every frame.
        if (this.isGestureIconActive) {
            UpdateGestureIcon();
        } else {
            HideGestureIcon();
        }
    }

    #region
    /// <summary>
    /// Advances on release. The sound plays even when NextStep ignores the call because a step is
    /// still running.
    /// </summary>
    void OnPress(bool isDown) {
        if (!isDown) {
            SEManager.Instance.next.Play();
            NextStep();
        }
    }

    // シナリオを先に進める
    // @param isForce 次処理のコルーチンが回っていても、強制的に進める場合は、trueを指定してください。
    public void NextStep(bool isForce = false) {
        // 次処理のコルーチンが回っていなければ...
        if (nextStepCoroutine == null || isForce) {

            // 前処理
            if (preNextStepAction != null) {
                preNextStepAction();
                preNextStepAction = null;
            }

            // 次処理
            step++;
            nextStepCoroutine = NextStepCoroutine();
            StartCoroutine(nextStepCoroutine);
        }
    }

    IEnumerator NextStepCoroutine()
    {
        // ジェスチャーパートの初期位置
        Vector3 gestureIconStaticPosition = new Vector3(520, -158);

        HideGestureIcon();
        nextButton.SetActive(false);

        switch (step) {
            case Steps.Initialize:
                GetCollider().enabled = true;
                // Starts an endless ping-pong scale on the icon sprite.
                iTween.ScaleFrom(gestureIconSprite.gameObject, iTween.Hash("x", 0.95F, "y", 0.95F, "looptype", "pingpong", "time", 0.25F));
                yield return new WaitForSeconds(0.5F);
                // Without isForce this call would be ignored, because this coroutine is still
                // stored as running. It ends here, so it does not clear the next step's coroutine.
                NextStep(true);
                yield break;

            case Steps.HighlightMusicScore:
                yield return new WaitForSeconds(1F);
                yield return ShowHighlighter(musicScoreAreaHigilighter);
                ShowNextButton();
                ShowGestureIcon(gestureIconStaticPosition, true);
                preNextStepAction = () => {
                    HideHighlighter(musicScoreAreaHigilighter);
                };
                // After the switch the coroutine clears nextStepCoroutine, so taps stay ignored
                // until the waits and scale-in finish.
                break;

            case Steps.HighlightControlArea:
                yield return new WaitForSeconds(1F);
                yield return ShowHighlighter(controlAreaHigilighter);
                ShowNextButton();
                ShowGestureIcon(gestureIconStaticPosition, true);
                preNextStepAction = () => {
                    HideHighlighter(controlAreaHigilighter);
                    // With the collider off, taps no longer advance. The following steps, whose
                    // cases do nothing, advance only through direct NextStep calls.
                    GetCollider().enabled = false;
                };
                break;

            case Steps.NeedsLoadMusicScore:
                break;

            case Steps.HighlightPartKeys:
            case Steps.HighlightPartKeys2:
                yield return new WaitForSeconds(1F);
                GetCollider().enabled = true;
                yield return ShowHighlighter(selectPartHighlighter);
                ShowNextButton();
                ShowGestureIcon(gestureIconStaticPosition, true);
                preNextStepAction = () => {
                    HideHighlighter(selectPartHighlighter);
                    GetCollider().enabled = false;
                };
                break;

            case Steps.TryToSelectPart:
            case Steps.TryToSelectPart2:
                break;

            case Steps.HighlightTRKeys:
            case Steps.HighlightTRKeys2:
                // Unlike the other highlight steps, this one has no initial one-second wait.
                GetCollider().enabled = true;
                yield return ShowHighlighter(pushNoteHighlighter);
                ShowNextButton();
                ShowGestureIcon(gestureIconStaticPosition, true);
                preNextStepAction = () => {
                    HideHighlighter(pushNoteHighlighter);
                    GetCollider().enabled = false;
                };
                break;

            case Steps.TryToInputNote:
                break;

            case Steps.WaitToNextPhrase:
                break;

            case Steps.TryToInputNote2:
                break;
                
            case Steps.FreePlay:
                break;
        }
        nextStepCoroutine = null;
    }

    BoxCollider2D GetCollider() {
        return GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// 特定の要素を強調表示する
    /// </summary>
    Coroutine ShowHighlighter(GameObject highlighter) {
        return StartCoroutine(ShowHighlighterCoroutine(highlighter));
    }

    IEnumerator ShowHighlighterCoroutine(GameObject highlighter) {
        highlighter.SetActive(true);
        highlighter.transform.localScale = Vector3.one;
        iTween.ScaleFrom(highlighter, iTween.Hash("x", 0f, "time", 0.3F, "easetype", iTween.EaseType.linear));
        yield return new WaitForSeconds(0.5F);
    }

    /// <summary>
    /// 特定の要素の強調表示をやめる
    /// </summary>
    Coroutine HideHighlighter(GameObject highlighter) {
        return StartCoroutine(HideHighlighterCoroutine(highlighter));
    }

    /// <summary>
    /// Shrinks x to 0 over 0.3 s and deactivates after 0.5 s. Because preNextStepAction starts it,
    /// it overlaps the next step.
    /// </summary>
    IEnumerator HideHighlighterCoroutine(GameObject highlighter) {
        iTween.ScaleTo(highlighter, iTween.Hash("x", 0f, "time", 0.3F, "easetype", iTween.EaseType.linear));
        yield return new WaitForSeconds(0.5F);
        highlighter.SetActive(false);
    }

    void ShowNextButton() {
        nextButton.SetActive(true);
        nextButton.transform.localScale = Vector3.one;
        iTween.ScaleFrom(nextButton, iTween.Hash("x", 0f, "y", 0f, "time", 0.2F, "easetype", iTween.EaseType.linear));
    }

    /// <summary>
    /// ジェスチャードラッグのアイコンを、正しい場所へ誘導する
    /// </summary>
    void UpdateGestureIcon() {
        if (isGestureIconShowingInStaticPosition) { return; }

        foreach (TRKey k in mainScript.trKeyManager.trKeys) {
            if (k.NeedToTap) {
                Vector3 pos = k.transform.localPosition + new Vector3(22, -280);
                ShowGestureIcon(pos);
                return;
            }
        }

        foreach (UIButton b in mainScript.instSelectKeyManager.instKeys) {
            if (b.GetComponent<InstSelectKey>().NeedToTap) {
                Vector3 pos = b.transform.localPosition + new Vector3(14, -168);
                ShowGestureIcon(pos);
                return;
            }
        }

        return;
    }

    /// <summary>
    /// A static placement sets isGestureIconActive and stops the icon's tweens. A hidden icon is
    /// placed and scaled up from zero. A visible one glides to the spot, but when not static only
    /// if no tween is running; Update calls this every frame and would otherwise restart the move
    /// each time.
    /// </summary>
    void ShowGestureIcon(Vector3 position, bool isGestureIconShowingInStaticPosition = false) {
        gestureIcon.transform.localScale = Vector3.one;
        this.isGestureIconShowingInStaticPosition = isGestureIconShowingInStaticPosition;

        if (isGestureIconShowingInStaticPosition) {
            isGestureIconActive = true;
            iTween.Stop(gestureIcon);
        }

        if (!gestureIcon.activeSelf) {
            gestureIcon.SetActive(true);
            gestureIcon.transform.localPosition = position;
            gestureIcon.transform.localScale = Vector3.one;
            iTween.ScaleFrom(gestureIcon, iTween.Hash(
                "x", 0F,
                "y", 0F,
                "islocal", true,
                "time", 0.3F
            ));
        }
        else if (iTween.Count(gestureIcon) == 0 || isGestureIconShowingInStaticPosition) {
            iTween.MoveTo(gestureIcon, iTween.Hash(
                "position", position,
                "islocal", true,
                "time", 0.3F
                ));

        }
    }

    /// <summary>
    /// Clears the static flag so Update can steer the icon again.
    /// </summary>
    void HideGestureIcon() {
        gestureIcon.SetActive(false);
        this.isGestureIconShowingInStaticPosition = false;
    }
    #endregion
}
