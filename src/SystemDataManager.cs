/// <summary>
/// Device-side state that outlives a session.
/// </summary>
public class SystemDataManager : SavableSingleton<SystemDataManager> {
	// Kept after login so the top screen skips the login panel next time.
	public bool isLogined = false;
}
