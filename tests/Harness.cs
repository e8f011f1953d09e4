using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The game started once in this process, as the host starts it, on a data folder of its own.
public static class Game
{
	public static readonly string Data = NewDataFolder();
	static bool started;

	public static void Start()
	{
		if(!started)
			Program.Start(Data, RuntimePlatform.Android, false);
		started = true;
	}

	/// The Game scene loaded at normal time, with the tutorial done or not and the coins given (if any); the
	/// random state is set first, so that the city's coins and obstacles stand where they stood the last time.
	public static void LoadGameScene(bool tutorialDone = true, int? coins = null)
	{
		Start();
		UnityEngine.Random.InitState(1);
		Time.timeScale = 1;
		GameSettings.SetTutorialComplete(tutorialDone);
		if(coins != null)
			GameSettings.SetCoinsAmount(coins.Value);
		SceneManager.LoadScene("Game");
		Player.Frame();
	}

	/// Back to the main menu as the tests expect it: finger up, no ad on screen, normal time, the interstitials
	/// shown loaded again.
	public static void BackToMenu()
	{
		Player.SetTouch(false, Vector2.zero);
		for(int i = 0; i < 60; i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
		}
		SceneManager.LoadScene("MainMenu");
		Player.RunSeconds(1);
		AdSdk.StandInAds.CloseShown();
		Time.timeScale = 1;
		for(int i = 0; i < 300 && !OBTAVEL.ADS.AdsInterop.manager.GetStatus(OBTAVEL.ADS.AdType.Interstitial).All(a => a.IsReady()); i++)
			Player.Frame();
		Player.RunSeconds(1);
	}

	/// Frames until done holds; the test fails if it does not within the seconds given.
	public static void Until(Func<bool> done, float seconds = 10)
	{
		for(int i = 0; i < seconds * 30 && !done(); i++)
			Player.Frame();
		Assert.True(done());
	}

	/// The lines logged while the action runs.
	public static List<string> Logged(Action action)
	{
		var lines = new List<string>();
		Application.LogCallback log = (text, trace, type) => lines.Add(text);
		Application.logMessageReceived += log;
		try { action(); }
		finally { Application.logMessageReceived -= log; }
		return lines;
	}

	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// Runs the host as its own process with the commands given; returns what it printed.
	public static string Host(string data, params string[] commands)
	{
		string script = Path.Combine(data, "script.txt");
		File.WriteAllLines(script, commands);
		var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "host.dll")}\" --data \"{data}\" --script \"{script}\"")
			{ RedirectStandardOutput = true, RedirectStandardError = true };
		using(Process host = Process.Start(info))
		{
			var error = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(120000), "host did not end");
			return output + error.Result;
		}
	}
}
