/*
 * Stubs both platform interfaces. It reports no signed-in user and no user data, returns null for
 * name and ID, and requests only the switch-player button. Sign-in, file and UI methods do
 * nothing.
 */
using System.IO;
using UnityEngine;

public class XboxLiveManager : MonoBehaviour, IUserDataPlatform, IUserProfilePlatform 
{
	public bool IsUserDataAvailable()
	{
		return false;
	}
	
	/// <summary>
	/// The callback is never invoked, so code that waits on it will not continue.
	/// </summary>
	public void ReadUserFile(string filename, Filer.ReadCallback callback)
	{

	}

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

	public void ShowAchievements()
	{

	}

	public void ShowLeaderboards()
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
	public void LogLine(string line)
	{
		
	}
}
