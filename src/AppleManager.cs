/*
 * Connects the game's sign-in, achievement and save-file interfaces to Unity's Social API and an
 * iCloud singleton. Sign-in goes through Social.localUser, and OnSignInComplete is raised when
 * authentication finishes. User ID and name stay null until the local user is authenticated.
 * Writes and deletes send bytes to iCloud, while reads here always report failure.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;


//-------------------------------------------//


public class AppleManager : MonoBehaviour, IUserProfilePlatform, IUserDataPlatform
{
	//-------------------------------------------//


	const string LeaderboardFastestEscapeFromLandOne = "FastestEscapeFromLandOne";
	const string LeaderboardFastestEscapeFromLandTwo = "FastestEscapeFromLandTwo";
	const string LeaderboardFastestEscapeFromLandThree = "FastestEscapeFromLandThree";
	const string LeaderboardFastestEscapeFromLandFour = "FastestEscapeFromLandFour";
	const string LeaderboardFastestEscapeFromLandFive = "FastestEscapeFromLandFive";
	const string LeaderboardMostDaysSurvived = "MostDaysSurvived";

		//-------------------------------------------//
	public event System.Action OnSignInComplete;

	//-------------------------------------------//


	public bool IsUserSignedIn()
	{
		// Social.localUser is checked for null first so a missing local user counts as signed out.
		return Social.localUser != null && Social.localUser.authenticated;
	}

	public string GetUserID()
	{
		return IsUserSignedIn() ? Social.localUser.id : null;
	}

	public string GetUsername()
	{
		return IsUserSignedIn() ? Social.localUser.userName : null;
	}

	public void InitiateSignIn()
	{
		// The success flag is ignored, so the event fires on failure as well; listeners should
		// call IsUserSignedIn to find out the result.
		Social.localUser.Authenticate((success) => {
			if (OnSignInComplete != null) {
				OnSignInComplete();
			}

		});
	}

	//-------------------------------------------//


	public bool NeedsAchievementsButton()
	{
		return true;
	}

	public bool NeedsLeaderboardsButton()
	{
		return false;
	}

	public bool NeedsSwitchPlayerButton()
	{
		return false;
	}

	public void ShowAchievements()
	{
		Social.ShowAchievementsUI();
	}

	public void ShowLeaderboards()
	{
		Social.ShowLeaderboardUI();
	}

	//-------------------------------------------//


	public bool IsUserDataAvailable()
	{
		return true;
	}

	public void ReadUserFile(string filename, Filer.ReadCallback callback)
	{
		// Reports failure with null data for every filename, even though IsUserDataAvailable
		// returns true.
		callback(false, null);
	}

	public void WriteUserFile(string filename, MemoryStream memoryStream, Filer.WriteCallback callback)
	{
		// ToArray copies the whole stream whatever its Position, and the callback reports success
		// without any result from setData.
		SA.Common.Pattern.Singleton<iCloudManager>.Instance.setData(filename, memoryStream.ToArray());
		callback(true);
	}

	public void DeleteUserFile(string filename)
	{
		// A zero-length array is stored under the filename to stand for deletion.
		SA.Common.Pattern.Singleton<iCloudManager>.Instance.setData(filename, new byte[0]);
	}

	//-------------------------------------------//
}
