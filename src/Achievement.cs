/*
 * Describes one achievement as a ScriptableObject asset, with platform IDs and two lists of stat
 * tests. CheckRequirements passes only when all prerequisites have passed at some point and every
 * requirement holds for the current stats.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Achievement", menuName = "AchievementManager/Achievement")]
public class Achievement : ScriptableObject
{
	public string steamID;

	public string xboxID;

	public string androidID;

	public string xboxLiveID;
	
	public string appleID;

	public List<AchievementRequirement> requirements;
	
	public List<AchievementRequirement> prerequisites;
	
	/// <summary>
	/// Latches: once all prerequisites pass it stays true even if stats drop later, and only
	/// ResetCompletion clears it.
	/// </summary>
	private bool _prereqComplete;

	public bool completed { get; set; }

	public void ResetCompletion()
	{
		_prereqComplete = false;
		completed = false;
	}

	public bool CheckRequirements(Stats stats)
	{
		// An empty prerequisites list passes at once, because CheckAll returns true on an empty
		// loop.
		if(CheckAll(prerequisites, stats))
		{
			_prereqComplete = true;
		}
		
		if(!_prereqComplete)
		{
			return false;
		}
		
		// With no requirements the achievement can never complete, even when its prerequisites
		// have passed.
		if(requirements.Count == 0)
		{
			return false;
		}

		return CheckAll(requirements, stats);
	}

	private bool CheckAll(List<AchievementRequirement> reqs, Stats stats)
	{
		for (int i = 0; i < reqs.Count; i++)
		{
			AchievementRequirement r = reqs[i];
			// 0f is passed to GetStat as its fallback value.
			float val = stats.GetStat(r.stat, 0f);
			if (!DoComparison(val, r.comparison, r.val))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Equal is exact float equality, and an unmatched operator returns false. For example, Greater
	/// with a = 5 and b = 5 gives false.
	/// </summary>
	private bool DoComparison(float a, StatComparison op, float b)
	{
		if (op == StatComparison.Greater && a > b) return true;
		if (op == StatComparison.LessThan && a < b) return true;
		if (op == StatComparison.Equal && a == b) return true;
		if (op == StatComparison.GreaterOrEqual && a >= b) return true;
		if (op == StatComparison.LessThanOrEqual && a <= b) return true;
		if (op == StatComparison.NotEqual && a != b) return true;
		return false;
	}
}
