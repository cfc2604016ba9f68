/*
 * A single stat test: the value of stat is compared to val.
 */
using System;

[Serializable]
public class AchievementRequirement
{
	public Stat stat;

	public StatComparison comparison;

	public float val;
}
