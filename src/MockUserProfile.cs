using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mock implementation of the user profile platform.
/// 
/// Usage:
/// <list>
///   <item>
///     <term>Sign In</term>
///     <description>Controlled via boolean autoSignIn to simulate a sign in shortly
/// after start, or via Login(username).</description>
///   </item>
///   <item>
///     <term>Sign Out</term>
///     <description>Via Logout() that can be hooked to a custom button.</description>
///   </item>
///   <item>
///     <term>Achievements</term>
///     <description>NeedsAchievementsButton is true while a user is signed in.</description>
///   </item>
///   <item>
///     <term>Leaderboards</term>
///     <description>NeedsLeaderboardsButton is always true.</description>
///   </item>
///   <item>
///     <term>Username and id</term>
///     <description>Controlled via the username passed to Login.</description>
///   </item>
/// </list>
/// </summary>
public class MockUserProfile : MonoBehaviour, IUserProfilePlatform
{
    public bool autoSignIn = false;

    private string _username;

    /// <summary>
    /// Raised by Login, including the automatic sign-in.
    /// </summary>
    public event Action OnSignInComplete;

    // Start is called before the first frame update
    void Start()
    {
        Engagement.instance.RegisterUserProfilePlatform(this);
        // The two flags are passed as given; Logout calls this with false as the first argument.
        Engagement.instance.StartEngagement(true, true);

        if (autoSignIn) StartCoroutine(WaitAndSimulateSignIn());
    }

    public void Login(string username)
    {
        Engagement.instance.HideEngagementText();
        _username = username;
        if (OnSignInComplete != null) OnSignInComplete();
    }

    public void Logout()
    {
        // The name is cleared, so IsUserSignedIn returns false afterward; engagement restarts.
        _username = null;
        Engagement.instance.StartEngagement(false, true);
    }

    // IUserProfilePlatform
    public bool IsUserSignedIn()
    {
        // Signed in as soon as any non-null name was passed to Login.
        return _username != null;
    }
    public string GetUsername()
    {
        return _username;
    }
    public string GetUserID()
    {
        // The username doubles as the user ID, so two users with the same name share an ID.
        return GetUsername();
    }

    public void ShowLeaderboards()
    {
        // The log text says profile even though this is the leaderboard call.
        Debug.LogFormat("Showing user profile...");
    }

    public void ShowAchievements()
    {
        Debug.LogFormat("Showing user achievements...");
    }

    public bool NeedsLeaderboardsButton()
    {
        return true;
    }

    public bool NeedsAchievementsButton()
    {
        return IsUserSignedIn();
    }

    public bool NeedsSwitchPlayerButton()
    {
        return false;
    }

    public void InitiateSignIn()
    {
        Debug.LogFormat(this, "Sign in requested. Use the Inspector (Engagement > MockUserProfile)");
    }

    // helper functions

    private IEnumerator WaitAndSimulateSignIn()
    {
        // Delay simulates a platform sign-in arriving after startup.
        yield return new WaitForSeconds(2.0f);
        Login("User A");
    }
}
