/*
 * Opens the hidden information scene from the main menu by tapping its corner object, checking the
 * tap window and the password gate. Click fails the test with the object's name if a tap does not
 * land, and BackToMenu waits up to 300 frames for any load to finish and the menu to be active.
 */
using System;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// The hidden information window behind the main menu's corner: 8 taps within 8 s, then its password.
public class HiddenInformationTests
{
	static void Click(string name, int times = 1)
	{
		for(int i = 0; i < times; i++)
		{
			Assert.True(Player.Click(Program.Find(name)), name);
			Player.Frame();
		}
	}

	static string Scene() { return SceneManager.GetActiveScene().name; }

	static void BackToMenu(string button)
	{
		Click(button);
		// Frames go on while a load is running or another scene is still active.
		for(int i = 0; i < 300 && (SceneLoaderBase.IsLoadingLevel() || Scene() != "MainMenu"); i++)
			Player.Frame();
		Assert.Equal("MainMenu", Scene());
	}

	[Fact]
	public void EightTapsWithinEightSecondsAskForThePassword()
	{
		Game.Start();
		Click("HiddenInformation", 7);
		// After the eight-second window has passed the earlier taps no longer count, so seven more
		// leave the menu and only the eighth opens the window.
		Player.RunSeconds(8.1f);
		Assert.Equal("MainMenu", Scene());
		Click("HiddenInformation", 7);
		Assert.Equal("MainMenu", Scene());
		Click("HiddenInformation");
		Assert.Equal("HiddenInfo", Scene());
		Assert.NotNull(Program.Find("AccessWindow/Base/InputField"));
		BackToMenu("Cancel");
		// Cancel leaves the banner hidden that the access window hid; the other tests want it back.
		ManagerGoogle.small_banner_lifecycle.OverrideSettings(null, AdPosition.Undefined);
	}

	[Fact]
	public void OnlyThePasswordOpensTheWindow()
	{
		Game.Start();
		Click("HiddenInformation", 8);
		InputField password = Program.Find("AccessWindow/Base/InputField").GetComponent<InputField>();
		// The text is set between activating and deactivating the field, and a frame then runs so
		// the change is handled.
		Action<string> type = text => { password.ActivateInputField(); password.text = text; password.DeactivateInputField(); Player.Frame(); };
		// A wrong code with Enter leaves the info closed; the right one opens it within five
		// frames without Enter.
		type("1234");
		Click("Enter");
		Assert.Null(Program.Find("HiddenInfo/Base"));
		type("1606");
		Player.RunFrames(5);
		Assert.Null(Program.Find("AccessWindow"));
		string info = Program.Find("HiddenInfo/Base/View/Content/Text").GetComponent<Text>().text;
		Assert.Contains("Prototype v: <b>5.2.5</b>", info);
		Assert.Contains("Rating:", info);
		BackToMenu("Close");
	}
}
