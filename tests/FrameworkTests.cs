/*
 * Tests the audio and utility layer inside a started game: music that replaces itself and refuses
 * duplicates, release on scene change, fades, group volume, language switching and delayed calls
 * under a zero time scale. Tests that change volume, language or time scale set them back at the
 * end for the tests after them.
 */
using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	[Fact]
	public void MusicPlaysAloneAndRefusedDuplicatesGiveThePlayingSound()
	{
		Game.Start();
		PlayingSound first = AudioControllerBase.PlayMusic("Loop 11 song", 1, true);
		// Asking again for the track already playing returns that same sound; a different track
		// then stops it.
		Assert.True(AudioControllerBase.PlayMusic("Loop 11 song", 1, true) == first);
		PlayingSound second = AudioControllerBase.PlayMusic("Loop 22 song", 1, true);
		Assert.False(first.IsPlaying());
		Assert.True(second.IsPlaying());
		PlayingSound cue = AudioController.Play("mission_avaliable").AllowDuplicate(false).Start();
		Assert.True(AudioController.Play("mission_avaliable").AllowDuplicate(false).Start() == cue);
		Assert.Single(AudioController.GetGroup(StreamGroup.FX).GetAllPlaying(), s => s.Clip().name == "mission_avaliable");
		// The two stops together report 2: the one cue and the one music track.
		Assert.Equal(2, AudioControllerBase.StopSound("mission_avaliable") + AudioControllerBase.StopSound("Loop 22 song"));
		Assert.False(AudioController.GetGroup(StreamGroup.MUSIC).IsSoundPlayingAny());
	}

	[Fact]
	public void SceneChangeReleaseStopsEffectsAndKeepsMusic()
	{
		Game.Start();
		PlayingSound music = AudioControllerBase.PlayMusic("Loop 19 song", 1, true);
		PlayingSound siren = AudioController.PlaySound("siren", StreamGroup.FX, 1, true);
		AudioControllerBase.ReleaseOnChangeScene();
		Assert.False(AudioControllerBase.IsValidPlay());
		Assert.False(siren.IsPlaying());
		Assert.True(music.IsPlaying());
		AudioControllerBase.ReleaseOnChangeScene(true);
		Assert.True(AudioControllerBase.IsValidPlay());
	}

	[Fact]
	public void AFadeOutAtPitchTwoPastTheMiddleLowersTheVolume()
	{
		Game.Start();
		PlayingSound sound = AudioController.PlaySound("coin2", StreamGroup.FX, 1, false).Pitch(2);
		AudioSource source = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying && s.clip.name == "coin2");
		Player.RunSeconds(sound.Length() * 0.6f);
		float volume = source.volume;
		sound.Stop(5);
		Player.Frame();
		Assert.True(source.volume < volume);
	}

	[Fact]
	public void AVolumeSetAtOnceEndsTheGroupFade()
	{
		Game.Start();
		AudioStreamContainer music = AudioController.GetGroup(StreamGroup.MUSIC);
		float volume = music.Volume;
		music.SetVolume(0, 2);
		Player.RunSeconds(0.5f);
		// Setting Volume mid-fade must end the 2-second fade to 0, or its last 1.5 seconds would
		// pull the volume back down.
		music.Volume = 0.8f;
		Player.RunSeconds(2);
		Assert.Equal(0.8f, music.Volume);
		music.Volume = volume;
	}

	[Fact]
	public void LanguageChoiceIsAnnouncedAndAMissingKeyFallsBack()
	{
		Game.Start();
		Languages.GetLanguage();
		var loaded = new List<Languages.Language>();
		LocalizationManager.OnLanguageLoaded += loaded.Add;
		Languages.SetLanguage(Languages.Language.German);
		Player.Frame();
		LocalizationManager.OnLanguageLoaded -= loaded.Add;
		Assert.Equal(new[] { Languages.Language.German }, loaded);
		Assert.Equal("fallback", LocalizationManager.GetString("no_such_key", "fallback"));
		Languages.SetLanguage(Languages.Language.en);
	}

	[Fact]
	public void DelayedCallsWaitInGameTimeUnlessUnscaled()
	{
		Game.Start();
		var calls = new List<string>();
		// At timeScale 0 game time stands still, so during the 1-second run only the unscaled
		// 0.5-second call fires.
		Time.timeScale = 0;
		try
		{
			DelayedCallHandler.Invoke(this, () => calls.Add("scaled"), 0.5f);
			DelayedCallHandler.Invoke(this, () => calls.Add("unscaled"), 0.5f, true);
			Player.RunSeconds(1);
			Assert.Equal(new[] { "unscaled" }, calls);
		}
		finally
		{
			Time.timeScale = 1;
		}
		// Back at timeScale 1, another second lets the scaled call's 0.5 seconds pass, so it runs
		// second.
		Player.RunSeconds(1);
		Assert.Equal(new[] { "unscaled", "scaled" }, calls);
	}
}
