/*
 * Runs the host on fresh data folders and reads its printed output to check the language toggle
 * and the graphics quality steps. A second run on the same folder confirms that the language
 * choice was saved.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LocalizationUITests
{
	[Fact]
	public void LanguageToggleSwitchesTheFlagAndKeyedTextsAndTheChoiceOutlivesARestart()
	{
		string data = Game.NewDataFolder();
		// After a one-second wait the language panel is open; picking Russian changes the flag
		// sprite and the keyed labels and saves the language in prefs.
		string output = Game.Host(data, "show PlayButtonLabel", "click LanguageButton", "wait 1", "show LanguagePanel", "click Russian",
			"click TestModeToggle", "show LanguageButton", "show PlayButtonLabel", "show ResetCoinsButtonLabel", "prefs", "quit");
		Assert.Contains("Text \"Play\"", output);
		Assert.Contains("LanguagePanel active\n  RectTransform anchoredPosition (0.00, -300.00)", output);
		// Only output after the switch is searched, so the earlier English label cannot satisfy
		// these checks.
		string switched = output.Substring(output.IndexOf("LanguageButton active"));
		Assert.Contains("Image sprite Russian", switched);
		Assert.Contains("Text \"Играть\"", switched);
		Assert.Contains("Text \"Сбросить монеты\"", switched);
		Assert.Contains("OBTAVELLanguage = Russian", switched);

		// A second run on the same folder starts in Russian: the flag, the label and the toggle
		// are on.
		output = Game.Host(data, "frames 1", "show LanguageButton", "show PlayButtonLabel", "show Russian", "quit");
		Assert.Contains("Image sprite Russian", output);
		Assert.Contains("Text \"Играть\"", output);
		Assert.Contains("Toggle isOn True", output);
	}

	[Fact]
	public void QualityStepsStopAtBothEndsAreSavedAndTheLevelIsAppliedWhenTheSettingsClose()
	{
		string data = Game.NewDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"ints\":{\"TutorialMissionIsCompleted\":1}}");
		// From Medium, three increases stop at High and three decreases stop at Low; closing
		// through the blocker applies the level, so reopening shows Low.
		string output = Game.Host(data, "click PlayButton", "wait 3", "click PauseButton", "click SettingsButton", "wait 1", "show LevelName",
			"click IncreaseLevel", "click IncreaseLevel", "click IncreaseLevel", "show LevelName",
			"click DecreaseLevel", "click DecreaseLevel", "click DecreaseLevel", "show LevelName", "prefs",
			"click SettingsBlocker", "wait 1", "show SettingsPannel", "click SettingsButton", "wait 1", "show LevelName");
		// Reopened, the menu shows the engine's level: the one applied when it closed.
		Assert.Equal(new[] { "Medium", "High", "Low", "Low" }, Regex.Matches(output, @"LevelName active[^""]*""(\w+)""").Select(m => m.Groups[1].Value));
		// Low is saved as level 0.
		Assert.Contains("QualitySettingsLevel = 0", output);
		Assert.Contains("SettingsPannel inactive", output);
	}
}
