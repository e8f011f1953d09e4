/*
 * Checks that a balance earned in the game survives a host restart through the saved prefs, and
 * that GameSettings rotates its mission queue and cycles mission prices in this process.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class GameSettingsTests
{
	/// <summary>
	/// Takes the number from the first quoted text after "CoinsText active"; with no match the
	/// result is an empty string.
	/// </summary>
	static string CoinsText(string output) => Regex.Match(output, @"CoinsText active[^""]*""(\d+)""").Groups[1].Value;

	[Fact]
	public void CoinsPickedUpInTheGameAreThereAfterARestart()
	{
		string data = Game.NewDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"ints\":{\"TutorialMissionIsCompleted\":1,\"CoinsAmount\":150}}");
		// Twenty seconds of driving forward should pick up coins; the restart on the same folder
		// must then show the same balance.
		string played = Game.Host(data, "click PlayButton", "wait 1", "touch 540 500", "drag 560 700", "wait 20", "release", "wait 3", "show CoinsText", "quit");
		string restarted = Game.Host(data, "click PlayButton", "wait 1", "show CoinsText", "quit");
		Assert.True(int.Parse(CoinsText(played)) > 150);
		Assert.Equal(CoinsText(played), CoinsText(restarted));
	}

	[Fact]
	public void MissionQueueRotatesFirstToLast()
	{
		Game.Start();
		var before = GameSettings.AllMissions.Select(m => m.MissionType).ToList();
		GameSettings.MoveMissionsSequenceForward();
		var after = GameSettings.AllMissions.Select(m => m.MissionType).ToList();
		// Rotating moves the first mission to the end and renumbers QueueIndex 0, 1, 2, so the
		// next mission is the new first one.
		Assert.Equal(before.Skip(1).Append(before[0]), after);
		Assert.Equal(new[] { 0, 1, 2 }, GameSettings.AllMissions.Select(m => m.QueueIndex));
		Assert.Equal(after[0], GameSettings.GetNextMission().MissionType);
	}

	[Fact]
	public void PricesCycleAndReset()
	{
		Game.Start();
		GameSettings.ResetPriceIenumerator();
		// Prices go 200, 400, then back to 200; after a reset the next price is 200 again.
		Assert.Equal(new[] { 200, 400, 200 }, new[] { GameSettings.GetMissionPrice(), GameSettings.GetMissionPrice(), GameSettings.GetMissionPrice() });
		GameSettings.ResetPriceIenumerator();
		Assert.Equal(200, GameSettings.GetMissionPrice());
	}
}
