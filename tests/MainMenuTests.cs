/*
 * Tests the main menu in two ways. Through the host's output it checks the chat phrases, the
 * drifting clouds, the reset buttons, the keys and Play. In this process it checks the quality
 * slider, whose default follows system memory when no level is saved.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Platformer.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MenuChatsDriftsResetsAndPlays()
	{
		string output = Game.Host(Game.NewDataFolder(), "show Cloud1", "wait 30", "show Cloud1", "click TestModeToggle",
			"show ResetCoinsButton", "click ResetCoinsButton", "click ResetTutorialButton", "prefs", "key M", "show Sphere 0",
			"key R", "wait 2", "click PlayButton", "wait 20", "scene", "quit");
		// The menu music starts only after the menu has loaded.
		Assert.True(output.IndexOf("MainMenuLoaded") < output.IndexOf("Audio: Loop 19 song plays"));
		// Only output before the reset button is shown counts as chat: three to five phrases, each
		// one of hp-41 to hp-44.
		string chat = output.Substring(0, output.IndexOf("ResetCoinsButton active"));
		string[] phrases = Regex.Matches(chat, @"says (\S+)").Select(m => m.Groups[1].Value).ToArray();
		Assert.InRange(phrases.Length, 3, 5);
		Assert.All(phrases, p => Assert.Contains(p, new[] { "hp-41", "hp-42", "hp-43", "hp-44" }));
		var clouds = Regex.Matches(output, @"Cloud1 active\s+RectTransform anchoredPosition (\S+ \S+)");
		// Thirty seconds apart, the cloud's anchored position differs.
		Assert.NotEqual(clouds[0].Groups[1].Value, clouds[1].Groups[1].Value);
		Assert.Contains("CoinsAmount = 0", output);
		Assert.Contains("TutorialMissionIsCompleted = 0", output);
		Assert.Contains("PoliceMissionIsCompleted = 1", output);
		Assert.Contains("TaxiMissionIsCompleted = 1", output);
		Assert.Contains("FireFightMissionIsCompleted = 1", output);
		Assert.Contains("SpherePool/Sphere 0 active", output);
		// The menu is logged as loaded twice before Play moves to the Game scene.
		Assert.Equal(2, Regex.Matches(output, "MainMenuLoaded").Count);
		string played = output.Substring(output.IndexOf("PlayButtonClicked"));
		// Once Play is clicked no more chat is logged.
		Assert.DoesNotContain("says", played);
		Assert.Contains("scene Game", played);
	}

	[Fact]
	public void QualitySliderShowsSavedLevelElseMemoryLevelAndSavesMoves()
	{
		Game.Start();
		int memory = SystemInfo.systemMemorySize;
		try
		{
			PlayerPrefs.DeleteKey(Constants.GraphicsQuality);
			// With no saved level, 2048 MB gives level 0, 4096 gives 1 and 4097 gives 2; that
			// default is applied but not saved.
			SystemInfo.systemMemorySize = 2048;
			Assert.Equal(0, ReloadMenu().value);
			SystemInfo.systemMemorySize = 4096;
			Assert.Equal(1, ReloadMenu().value);
			SystemInfo.systemMemorySize = 4097;
			Assert.Equal(2, ReloadMenu().value);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.False(PlayerPrefs.HasKey(Constants.GraphicsQuality));
			// A saved level wins over the memory default, and moving the slider saves and applies
			// the new level.
			PlayerPrefs.SetInt(Constants.GraphicsQuality, 0);
			Slider slider = ReloadMenu();
			Assert.Equal(0, slider.value);
			slider.value = 1;
			Assert.Equal(1, PlayerPrefs.GetInt(Constants.GraphicsQuality));
			Assert.Equal(1, QualitySettings.GetQualityLevel());
		}
		finally
		{
			// Puts the real memory size back for later tests.
			SystemInfo.systemMemorySize = memory;
		}
	}

	static Slider ReloadMenu()
	{
		// One frame after loading lets the slider take its value.
		SceneManager.LoadScene("MainMenu");
		Player.Frame();
		return Object.FindObjectOfType<UISettingsSlider>().GetComponent<Slider>();
	}
}
