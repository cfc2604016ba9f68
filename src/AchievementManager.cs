/*
 * Keeps achievements in step with stats. Each stat-change event checks every uncompleted
 * achievement and unlocks those whose requirements pass. An unlock can show a fading on-screen
 * message and raise OnAchievementUnlocked. Init clears completion and the prerequisite latch.
 * ResetAchievements clears only the completion flags.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AchievementManager : Manager
{
	public static Action<Achievement> OnAchievementUnlocked;
	
	public Achievement[] achievements;

	public Text logText;

	public bool registerAchievements;

	public bool logOnScreen;

	private Tweener _tweener;

	public override void Init()
	{
		foreach (Achievement a in achievements)
		{
			a.ResetCompletion();
		}
	}

	public override void OnLevelLoaded()
	{
		// The Canvas is expected on logText's parent, and that canvas is shown or hidden by
		// logOnScreen.
		logText.transform.parent.GetComponent<Canvas>().gameObject.SetActive(logOnScreen);
	}

	void OnEnable()
	{
		Stats.OnStatChanged += HandleOnStatChanged;
	}

	void OnDisable()
	{
		Stats.OnStatChanged -= HandleOnStatChanged;
	}

	void HandleOnStatChanged (Stat stat)
	{
		CheckAchievements();
	}

	public void SetAchievementsCompleted(Predicate<Achievement> isCompleted)
	{
		for (int i = 0; i < achievements.Length; i++)
		{
			Achievement a = achievements[i];
			// Every achievement is overwritten, so those the predicate rejects become uncompleted.
			a.completed = isCompleted(a);
		}
	}

	private void CheckAchievements()
	{
		for (int i = 0; i < achievements.Length; i++)
		{
			Achievement a = achievements[i];
			// Completed achievements are skipped, so each one unlocks at most once until reset.
			if(!a.completed && a.CheckRequirements(Managers.stats))
			{
				UnlockAchievement(a);
			}
		}
	}

	private void UnlockAchievement(Achievement achievement)
	{
		achievement.completed = true;
		if (logOnScreen)
		{
			var str = string.Format("Unlocked \"{0}\"", achievement.name);
			logText.color = Color.white;
			logText.text = str;
			Debug.Log(str);
			// Text stays 15 s, then fades over 2 s; an older fade is dropped.
			if (_tweener != null)
			{
				_tweener.Kill();
			}
			_tweener = logText.DOFade(0f, 2f).SetDelay(15f).OnComplete(() =>
			{
				_tweener = null;
			});
		}
		// Subscribers are notified only when registerAchievements is set.
		if (registerAchievements && OnAchievementUnlocked != null)
		{
			OnAchievementUnlocked(achievement);
		}
	}

	/// <summary>
	/// Prerequisite latches are kept here, unlike Init, which clears them through ResetCompletion.
	/// </summary>
	public void ResetAchievements()
	{
		for (int i = 0; i < achievements.Length; i++)
		{
			Achievement a = achievements[i];
			a.completed = false;
		}
	}

	void OnDestroy()
	{
		if (_tweener != null)
		{
			_tweener.Kill();
			_tweener = null;
		}
	}
}
