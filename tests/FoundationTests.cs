/*
 * Tests audio in the running game: a one-shot FX sound, and its group, report playing until the
 * clip's length has passed, and a mute saved to PlayerPrefs is still applied when a second host
 * starts from a copy of those prefs.
 */
using System.IO;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;
using Xunit;

public class FoundationTests
{
	[Fact]
	public void FxSoundPlaysForItsClipLengthThenStops()
	{
		Game.Start();
		PlayingSound sound = AudioController.PlaySound("coin2", StreamGroup.FX, 1, false);
		float length = sound.Length();
		Assert.True(sound.IsPlaying());
		Assert.True(AudioController.GetGroup(StreamGroup.FX).IsSoundPlaying("coin2"));
		Player.RunSeconds(length / 2);
		Assert.True(sound.IsPlaying());
		Player.RunSeconds(length / 2 + 0.1f);
		Assert.False(sound.IsPlaying());
		Assert.False(AudioController.GetGroup(StreamGroup.FX).IsSoundPlaying("coin2"));
	}

	[Fact]
	public void MutedGroupStaysMutedAfterRestart()
	{
		Game.Start();
		GameSettings.EnableSounds(false);
		Player.Frame();
		string data = Game.NewDataFolder();
		// The copy is taken before sounds are enabled again, so the new folder keeps the muted
		// setting while this game is set back.
		File.Copy(Path.Combine(Game.Data, "PlayerPrefs.json"), Path.Combine(data, "PlayerPrefs.json"));
		GameSettings.EnableSounds(true);
		string output = Game.Host(data, "wait 15", "quit");
		Assert.Contains("plays on [VOICE] AudioSources (muted)", output);
		Assert.DoesNotContain("plays on [VOICE] AudioSources\n", output.Replace("\r", ""));
	}
}
