/*
 * Declares two persistence modes pinned at 0 and 1, and two platform contracts. The first reads,
 * writes and deletes user files through Filer callbacks and reports whether user data is
 * available. The second handles sign-in, user identity and the achievement and leaderboard
 * screens.
 */
using System;
using System.IO;

[Serializable]
public enum PersistMode {
	CreateObject = 0,
	RestoreExisting = 1
}

public interface IUserDataPlatform {

	bool IsUserDataAvailable();
	void ReadUserFile(String filename, Filer.ReadCallback callback);
	void WriteUserFile(String filename, MemoryStream memoryStream, Filer.WriteCallback callback);
	void DeleteUserFile(String filename);
}

public interface IUserProfilePlatform {

	event Action OnSignInComplete;

	bool IsUserSignedIn();
	void InitiateSignIn();
	string GetUsername();
	string GetUserID();
	void ShowAchievements();
	void ShowLeaderboards();
	bool NeedsAchievementsButton();
	bool NeedsLeaderboardsButton();
	bool NeedsSwitchPlayerButton();
}
