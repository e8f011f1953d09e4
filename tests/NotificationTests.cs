using System;
using System.Linq;
using JavaStandIns;
using OBTAVEL;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	/// <summary>
	/// Scheduled times are Unix milliseconds, so expected local times are converted the same way;
	/// DateTimeOffset takes the machine's offset for that moment.
	/// </summary>
	static long At(DateTime local) { return new DateTimeOffset(local).ToUnixTimeMilliseconds(); }

	static NotificationPlugin.Notification[] Scheduled(string title)
	{
		return NotificationPlugin.Load().scheduled.Where(n => n.title == title).ToArray();
	}

	[Fact]
	public void MainMenuSchedulesTheDailyReminderAtTenAfterTheNextMidnight()
	{
		Game.Start();
		Player.RunSeconds(3.5f);
		var reminder = Assert.Single(Scheduled("Time to drive!"));
		// Midnight today plus one day plus ten hours is tomorrow at 10:00 local time.
		Assert.Equal(At(DateTime.Today.AddDays(1).AddHours(10)), reminder.time);
		// One day repeat, 86 400 000 ms.
		Assert.Equal((long)TimeSpan.FromDays(1).TotalMilliseconds, reminder.repeat);
		Assert.True(PlayerPrefs.HasKey("DailyNotificationScheduled"));
	}

	[Fact]
	public void RepeatingOnlyOncePerInstallOnceItsTextIsFoundAndRebuildsKeepTheirMinutes()
	{
		Game.Start();
		var builder = new GameObject("TestNotification").AddComponent<NotificationBuilder>();
		builder.awakeBuild = false;
		builder.prefsIndicatorName = "TestNotificationOnce";
		builder.info = new NativeNotifications.Builder("", "").RepeatDays(1);
		builder.localizedText = new NotificationBuilder.LocalizedNotify[0];
		builder.Build();
		// With no text for the main language nothing is scheduled and no marker is written, so the
		// next build still counts as the first.
		Assert.False(PlayerPrefs.HasKey("TestNotificationOnce"));

		builder.localizedText = new[] { new NotificationBuilder.LocalizedNotify { lang = Languages.GetMainLanguage(), title = "Once", message = "m" } };
		builder.Build();
		Assert.Single(Scheduled("Once"));
		NativeNotifications.CancelByTitle("Once");
		Assert.Empty(Scheduled("Once"));
		// The marker written at the build above blocks a new schedule even though the notification
		// was cancelled.
		builder.Build();
		Assert.Empty(Scheduled("Once"));

		builder.info = new NativeNotifications.Builder("", "");
		builder.prefsIndicatorName = "";
		builder.localizedText[0].title = "Every launch";
		builder.Build();
		builder.Build();
		// Two builds without repeat or marker leave a single entry, still at the next midnight.
		Assert.Equal(At(DateTime.Today.AddDays(1)), Assert.Single(Scheduled("Every launch")).time);
		UnityEngine.Object.Destroy(builder.gameObject);
	}
}
