/*
 * Serializable pair of maximum level and minimum rating, listed in rankedLevelLimits.
 */
using System;

[Serializable]
public class LimitationData
{
	public int maxLevel;

	public int minRating;
}
