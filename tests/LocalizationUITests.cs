using Xunit;

public class LocalizationUITests
{
	[Fact]
	public void LanguageToggleSwitchesTheFlagAndKeyedTextsAndTheChoiceOutlivesARestart()
	{
		string data = Game.NewDataFolder();
		string output = Game.Host(data, "show PlayButtonLabel", "click LanguageButton", "wait 1", "show LanguagePanel", "click Russian",
			"click TestModeToggle", "show LanguageButton", "show PlayButtonLabel", "show ResetCoinsButtonLabel", "prefs", "quit");
		Assert.Contains("Text \"Play\"", output);
		Assert.Contains("LanguagePanel active\n  RectTransform anchoredPosition (0.00, -300.00)", output);
		string switched = output.Substring(output.IndexOf("LanguageButton active"));
		Assert.Contains("Image sprite Russian", switched);
		Assert.Contains("Text \"Играть\"", switched);
		Assert.Contains("Text \"Сбросить монеты\"", switched);
		Assert.Contains("OBTAVELLanguage = Russian", switched);

		output = Game.Host(data, "frames 1", "show LanguageButton", "show PlayButtonLabel", "show Russian", "quit");
		Assert.Contains("Image sprite Russian", output);
		Assert.Contains("Text \"Играть\"", output);
		Assert.Contains("Toggle isOn True", output);
	}
}
