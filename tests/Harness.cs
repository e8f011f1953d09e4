using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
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
