using System.Linq;
using UnityEngine;
using Xunit;

public class GameSettingsTests
{
	[Fact]
	public void CoinsAreSaved()
	{
		Game.Start();
		GameSettings.SetCoinsAmount(350);
		Assert.Equal(350, GameSettings.GetCoinsAmount());
		Assert.Equal(350, PlayerPrefs.GetInt("CoinsAmount"));
	}

	[Fact]
	public void MissionQueueRotatesFirstToLast()
	{
		Game.Start();
		var before = GameSettings.AllMissions.Select(m => m.MissionType).ToList();
		GameSettings.MoveMissionsSequenceForward();
		var after = GameSettings.AllMissions.Select(m => m.MissionType).ToList();
		Assert.Equal(before.Skip(1).Append(before[0]), after);
		Assert.Equal(new[] { 0, 1, 2 }, GameSettings.AllMissions.Select(m => m.QueueIndex));
		Assert.Equal(after[0], GameSettings.GetNextMission().MissionType);
	}

	[Fact]
	public void PricesCycleAndReset()
	{
		Game.Start();
		GameSettings.ResetPriceIenumerator();
		Assert.Equal(new[] { 200, 400, 200 }, new[] { GameSettings.GetMissionPrice(), GameSettings.GetMissionPrice(), GameSettings.GetMissionPrice() });
		GameSettings.ResetPriceIenumerator();
		Assert.Equal(200, GameSettings.GetMissionPrice());
	}

	[Fact]
	public void GameSaveRoundTripsCoinsThroughItsFile()
	{
		Game.Start();
		GameSave save = new GameSave();
		save.coins = 120;
		GameSave.Save(save);
		Assert.Equal(120, GameSave.Load().coins);
		save.coins = -5;
		GameSave.Save(save);
		Assert.Equal(0, GameSave.Load().coins);
		System.IO.File.WriteAllText(Application.persistentDataPath + "/Save.dat", "not json");
		Assert.Equal(0, GameSave.Load().coins);
	}
}
