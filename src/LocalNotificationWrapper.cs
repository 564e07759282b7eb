/*
 * Schedules and cancels local notifications through the UTNotifications manager, each with the
 * same title and extra string, and turns notifications on when the wrapper is constructed. Delays
 * are in seconds, and ids let a later cancel target a single notification.
 */
using UnityEngine;
using Utils;

public class LocalNotificationWrapper:Singleton<LocalNotificationWrapper>
{
	
	//local notification ids
	private const int COME_BACK_ID_START = 100;
	/// <summary>
	/// Comeback notifications use ids 100 to 102, so 200 stays clear of them.
	/// </summary>
	private const int FLEET_ARENA_ID = 200;
	 
	public LocalNotificationWrapper()
	{
		if(!UTNotifications.Manager.Instance.NotificationsEnabled()) {
			UTNotifications.Manager.Instance.SetNotificationsEnabled(true);
		}
	}
	
	public void CreateLocalNotification(int timeToNotificationInSeconds, string message, int id)
	{
		UTNotifications.Manager.Instance.ScheduleNotification(timeToNotificationInSeconds, "Starside Arena", message,id, null, "starside");
	}
	
	public void ClearNotifications()
	{
		UTNotifications.Manager.Instance.CancelAllNotifications();
	}
	
	public void ClearNotification(int id)
	{
		UTNotifications.Manager.Instance.CancelNotification (id);
	}
	
	public void CreateComebackNotifications()
	{
		// Seconds per day, so the three reminders land at 2, 7 and 14 days.
		int day = 86400;
		
		int twoDays = day * 2;
		int week = day * 7;
		int fourteenDays = day * 14;
		
		UTNotifications.Manager.Instance.ScheduleNotification(twoDays, "Starside Arena", BehaviourSingleton<Localizer>.Instance.Convert("%COMEBACK_NOTIFICATION_1%"),COME_BACK_ID_START, null, "starside");
		UTNotifications.Manager.Instance.ScheduleNotification(week, "Starside Arena", BehaviourSingleton<Localizer>.Instance.Convert("%COMEBACK_NOTIFICATION_2%"),COME_BACK_ID_START+1, null, "starside");
		UTNotifications.Manager.Instance.ScheduleNotification(fourteenDays, "Starside Arena", BehaviourSingleton<Localizer>.Instance.Convert("%COMEBACK_NOTIFICATION_3%"),COME_BACK_ID_START+2, null, "starside");
	}
	
	public void CreateFFANotification()
	{
		// Only from level 5 with more than 30 seconds left; the timer is truncated to whole
		// seconds for the delay.
		if(PlayerData.playerLevel >= 5 && PlayerData.FFATimer > 30) {
			UTNotifications.Manager.Instance.ScheduleNotification((int)PlayerData.FFATimer, "Starside Arena", BehaviourSingleton<Localizer>.Instance.Convert("%FFA_READY_NOTIFICATION%"),FLEET_ARENA_ID, null, "starside");
		}
	}
	
}
