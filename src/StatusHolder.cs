/*
 * Static fields that carry the selected stage, development flags and login state between scene
 * loads.
 */
using UnityEngine;
using System;

// シーン間でやり取りするデータを管理する
public static class StatusHolder {
    /// <summary>
    /// Set when the class is initialized.
    /// </summary>
    public static DateTime gameStartTime = DateTime.UtcNow;

    // 現在ロードしているステージ/楽曲の名前 (管理者が使う場合に使用する、ローカルファイル固有の名前)
    private static string selectedStage = "training";

    public static string SelectedStageName {
        get { return selectedStage; }

        // 棚ボタでキー変更に参加したプレイヤーが無限ループしないよう、isDevelopmentModeをfalse, backToSceneNameを上書きする
        set {
            isDevelopmentMode = false;
            backToSceneName = "S01Menu";
            selectedStage = value;
        }
    }

    // 開発モード（管理者ページから遷移してきたかどうか）
    public static bool isDevelopmentMode = false;

    // isDevelopmentModeがtrueのとき、この値を見て戻り先を決める
    public static string backToSceneName = "S01Menu";

    // ソーシャルログインを行ったかどうか
    public static bool isSoomlaProfileInitialized = false;

    /// <summary>
    /// Reads the current Parse user's isDeveloper field. Returns false when nobody is signed in or
    /// the value can't be read as a bool.
    /// </summary>
    public static bool IsDeveloper() {
        var isDeveloper = false;

        if (Parse.ParseUser.CurrentUser != null) {
            Parse.ParseUser.CurrentUser.TryGetValue<bool>("isDeveloper", out isDeveloper);
        }

        return isDeveloper;
    }
}
