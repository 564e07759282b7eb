/*
 * Reports Achievements' time-from-start value divided by 60, as a double.
 */
using UnityEngine;
using System;

public class TimeCounter : Singleton<TimeCounter>
{
	private DateTime m_startDate;
	private const string FMT = "O";

	public double timeFromStart
	{
		get
		{
			return  Achievements.Instance.TimeFromStart() / 60d;
		}
	}
}
