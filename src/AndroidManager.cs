/*
 * Connects the game to Google Play Games for sign-in, leaderboards, achievements and cloud saved
 * games. Start builds a configuration with saved games enabled, activates the platform, registers
 * this object with Filer and Engagement, then starts sign-in. Reading, writing and deleting a save
 * each open the named game through OpenSavedGame first and carry on in nested callbacks, passing
 * the outcome to the caller's callback. While the component is enabled, stat changes and
 * achievement unlocks are sent as scores and progress, but only when a user is signed in.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System.Globalization;
using System.IO;

public class AndroidManager : MonoBehaviour, IUserDataPlatform, IUserProfilePlatform 
{
	/// <summary>
	/// Raised after every Authenticate attempt, whether it succeeded or failed, so listeners should
	/// check IsUserSignedIn themselves.
	/// </summary>
	public event System.Action OnSignInComplete;
	static System.Action<bool> s_authCallback;

	public bool IsUserSignedIn()
	{
		return (Social.localUser != null && Social.localUser.authenticated);
	}

	public void InitiateSignIn()
	{
		Social.localUser.Authenticate((bool success) =>
			{
				Debug.LogFormat("AndroidManager: Sign In {0} ({1})", (success ? "Success" : "Failed"), Social.localUser);
				if(OnSignInComplete != null) OnSignInComplete();
			});
	}

	public string GetUsername()
	{
		if (IsUserSignedIn()) return Social.localUser.userName;
		return null;
	}

	public string GetUserID()
	{
		if (IsUserSignedIn()) return Social.localUser.id;
		return null;
	}

	public void ShowLeaderboards()
	{
		Social.ShowLeaderboardUI();
	}

	public void ShowAchievements()
	{
		Social.ShowAchievementsUI();
	}

	public bool NeedsAchievementsButton()
	{
		return IsUserSignedIn();
	}

	public bool NeedsLeaderboardsButton()
	{
		return IsUserSignedIn();
	}

	public bool NeedsSwitchPlayerButton()
	{
		return false;
	}

	// User Data --------------------------

	public bool IsUserDataAvailable()
	{
		try
		{
			// The value is discarded; reading the property only probes the platform, and any
			// exception falls through to return false.
			ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;	// Will throw is platform not available
			return (IsUserSignedIn());
		}
		catch(System.Exception)
		{
			
		}
		return (false);
	}

	public void ReadUserFile(string filename, Filer.ReadCallback callback)
	{
		OpenSavedGame(filename, (SavedGameRequestStatus openStatus, ISavedGameMetadata metadata) =>
			{
				ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
				// Failures at both the open and the read stage pass Stream.Null, so the callback
				// gets a non-null stream in every case.
				if(openStatus != SavedGameRequestStatus.Success) 
				{
					callback(false, Stream.Null);
					return;
				}
				// Handle reading or writing of saved game.
				savedGame.ReadBinaryData(metadata, (SavedGameRequestStatus readStatus, byte[] bytes) =>
					{
						if(readStatus != SavedGameRequestStatus.Success) 
						{
							callback(false, Stream.Null);
							return;
						}
						// The stream wraps the downloaded bytes and starts at position zero.
						callback(true, new MemoryStream(bytes));
					});
			});
	}

	public void WriteUserFile(string filename, MemoryStream memoryStream, Filer.WriteCallback callback)
	{
		OpenSavedGame(filename, (SavedGameRequestStatus openStatus, ISavedGameMetadata metadata) =>
			{
				if(openStatus != SavedGameRequestStatus.Success) 
				{
					callback(false);
					return;
				}

				ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

				SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
				// Played time is set to one hour per in-game day, so Day 5 gives 5 hours.
				// OpenSavedGame resolves conflicts by longest playtime, so the save with the later
				// day wins.
				builder = builder.WithUpdatedPlayedTime(
					new System.TimeSpan(Managers.stats.GetInt(Stat.Day), 0, 0));
				builder = builder.WithUpdatedDescription(
					"Saved game at " + System.DateTime.Now.ToString(CultureInfo.CurrentCulture));
				
				// The texture is destroyed right after PNG encoding. When no screenshot is taken,
				// the cover image is left unchanged.
				Texture2D savedImage = GetScreenshot();
				if(savedImage != null)
				{
					byte[] pngData = savedImage.EncodeToPNG();
					Destroy(savedImage);
					builder = builder.WithUpdatedPngCoverImage(pngData);
				}
				
				SavedGameMetadataUpdate updatedMetadata = builder.Build();
				
				// ToArray copies the whole buffer, whatever the stream's current Position.
				savedGame.CommitUpdate(metadata, updatedMetadata, memoryStream.ToArray(), (SavedGameRequestStatus writeStatus, ISavedGameMetadata gameMetadata) =>
					{
						callback(writeStatus == SavedGameRequestStatus.Success);
					});
			});
	}

	public void DeleteUserFile(string filename)
	{
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

		// An open failure ends the delete silently, with no callback to report it.
		OpenSavedGame(filename, (SavedGameRequestStatus openStatus, ISavedGameMetadata metadata) =>
			{
				if(openStatus != SavedGameRequestStatus.Success) 
				{
					return;
				}
				savedGame.Delete(metadata);
			});
	}




	// For Google -----------------------------
	void Start () 
	{
		// Play Games must be configured, initialised and activated before Filer and Engagement are
		// registered and sign-in begins.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
				.Build();

		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

		PlayGamesPlatform.InitializeInstance(config);

		PlayGamesPlatform.Activate();

		// Registration happens before sign-in finishes, so IsUserDataAvailable returns false until
		// authentication succeeds.
		Filer.RegisterUserDataPlatform(this);
		Engagement.instance.RegisterUserProfilePlatform(this);
		Engagement.instance.StartEngagement();

		InitiateSignIn();
	}


	void OnEnable()
	{
		// These are static events, so the handlers are removed again in OnDisable to stop a
		// disabled or destroyed object from receiving calls.
		AchievementManager.OnAchievementUnlocked += HandleOnAchievementUnlocked;

		Stats.OnStatChanged += HandleOnStatChanged;
	}


	void OnDisable()
	{
		AchievementManager.OnAchievementUnlocked -= HandleOnAchievementUnlocked;

		Stats.OnStatChanged -= HandleOnStatChanged;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus == true)
		{
			Game.ShowMenuIfInGame();
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if(hasFocus == false)
		{
			Game.ShowMenuIfInGame();
		}
	}

	void HandleOnStatChanged(Stat stat)
	{
		// Stats that change while no user is signed in are dropped, not queued. Stats not listed
		// below are ignored.
		if(IsUserSignedIn())
		{
			if(stat == Stat.FastestEscapeLandOne)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_FASTEST_LAND_ONE", null);
			}
			else if(stat == Stat.FastestEscapeLandTwo)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_FASTEST_LAND_TWO", null);
			}
			else if(stat == Stat.FastestEscapeLandThree)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_FASTEST_LAND_THREE", null);
			}
			else if(stat == Stat.FastestEscapeLandFour)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_FASTEST_LAND_FOUR", null);
			}
			else if(stat == Stat.FastestEscapeLandFive)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_FASTEST_LAND_FIVE", null);
			}
			else if(stat == Stat.BestScore)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_BEST_SCORE", null);
			}
			else if(stat == Stat.BiggestStash)
			{
				Social.ReportScore(Managers.stats.GetInt(stat), "LEADERBOARD_ID_BIGGEST_STASH", null);
			}
		}
	}

	void HandleOnAchievementUnlocked(Achievement achievement)
	{
		if(IsUserSignedIn())
		{
			// An unlock is reported as 100 percent progress against the achievement's Android ID,
			// and the result is ignored.
			Social.ReportProgress(achievement.androidID, 100.0f, (bool success) =>
				{

				});
		}
	}

	Texture2D GetScreenshot()
	{
		int width = 1024;
		int height = 700;
		
		// The 1024 by 700 capture is centred on the screen. A 1920 by 1080 screen gives a centre
		// of 960, 540, so the rectangle starts at 448, 190.
		int x = Screen.width / 2;
		int y = Screen.height / 2;
		
		// Create a new 2D texture
		Texture2D screenShot = new Texture2D(width, height);
		// Save the screen pixels to the texture
		screenShot.ReadPixels(new Rect(x - width/2, y - height/2, width, height), 0, 0);
		return screenShot;
	}

	void OpenSavedGame(string filename, System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
	{
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		// Reads from the cache or the network. When versions conflict, the one with the longest
		// played time is kept.
		savedGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, callback);
	}
}
