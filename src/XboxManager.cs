/*
 * Stubs both platform interfaces. It reports no signed-in user or user data and requests only the
 * switch-player button. It also holds presence names, an events manifest asset and an engagement
 * state, none of which the shown methods read.
 */
using System.IO;
using UnityEngine;

public class XboxManager : MonoBehaviour, IUserProfilePlatform, IUserDataPlatform
{
	//-------------------------------------------//


	const string PresencePlaying = "Playing";
	const string PresenceInMenu = "InMenu";

	
	//-------------------------------------------//


	public TextAsset eventsManifest;


	//-------------------------------------------//

	public enum State
	{
		WaitingForEngagement,
		UserEngaged
	}

	/// <summary>
	/// Starts at WaitingForEngagement, and no shown method changes it.
	/// </summary>
	State _state = State.WaitingForEngagement;

	public event System.Action OnSignInComplete;

	public bool IsUserSignedIn()
	{
		return false;
	}

	public void InitiateSignIn()
	{
	}

	public string GetUsername()
	{
		return null;
	}

	public string GetUserID()
	{
		return null;
	}

	public void ShowLeaderboards()
	{
	}

	public void ShowAchievements()
	{
	}

	public bool NeedsLeaderboardsButton()
	{
		return false;
	}

	public bool NeedsAchievementsButton()
	{
		return false;
	}

	public bool NeedsSwitchPlayerButton()
	{
		return true;
	}

	public bool IsUserDataAvailable()
	{
		return false;
	}

	public void ReadUserFile(string filename, Filer.ReadCallback callback)
	{
		// Reports failure at once, so readers fall back without waiting.
		callback(false, null);
	}

	/// <summary>
	/// Unlike ReadUserFile, this never calls its callback, so a caller waiting on the write will
	/// not be notified.
	/// </summary>
	public void WriteUserFile(string filename, MemoryStream memoryStream, Filer.WriteCallback callback)
	{
	}

	public bool IsWriteInProgress()
	{
		return false;
	}

	public void DeleteUserFile(string filename)
	{
	}
}
