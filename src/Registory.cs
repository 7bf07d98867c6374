public class Registory {
	public const string BUILD_CODE = "2016032401";
	/// <summary>
	/// Seconds; the log managers' SendAllCoroutine and the ranking query stop waiting after this.
	/// </summary>
	public const float PARSE_TIMEOUT = 60f;

	// ゲーム
	public const int MISSION3_REWARD_COIN = 3;
	public const int RECOVER_LIFE_PRICE = 5;
	public const int INCREASE_LIFE_MAX_PRICE = 10;
	public const int LIFE_MAX_LIMIT = 9;
}
