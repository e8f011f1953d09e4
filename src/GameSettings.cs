/*
 * Keeps game-wide state in static fields: coins, tutorial and mission completion flags read from
 * PlayerPrefs, an ordered mission queue and a cycling list of mission prices. The static
 * constructor loads coins and tutorial progress, builds the Police, Taxi and FireFight missions
 * with their saved flags, shuffles them if all are done, and numbers their queue positions.
 * Setters write PlayerPrefs and save at once. The obsolete members forward audio, vibration and
 * language calls to the OBTAVEL library; the ones marked as errors do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Game;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameSettings
{
	public static readonly int RevardedPrice = 100;

	private static bool actual;

	private static int coinsAmount = 0;
	private static bool tutorialComplete;

	private static bool taxiMissionComplete;
	private static bool policeMissionComplete;
	private static bool fireMissionComplete;

	private static List<Mission> _allMissions;
	public static List<Mission> AllMissions
	{
		get { return _allMissions; }
	}

	/// <summary>
	/// Stored through the IEnumerator&lt;int&gt; interface, the list enumerator is boxed once, so
	/// its position persists between GetMissionPrice calls.
	/// </summary>
	private static System.Collections.Generic.IEnumerator<int> _pricesIenumerator;
	private static readonly List<int> _prices = new List<int>() { 200, 400 };

	static GameSettings()
	{
		_pricesIenumerator = _prices.GetEnumerator();

		LoadCoinsAmount();
		LoadTutorialProgress();
		InitializeMissionsSequence();

		// The order is shuffled only when every mission is already completed; otherwise it stays
		// Police, Taxi, FireFight.
		if( AreAllMissionsCompleted() )
		{
			ShuffleMissionsSequence();
		}

		SaveMissionsQueueIndexes();
	}

	[RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad )]
	public static void UpdateSettings()
	{
		if(!actual)
		{
			actual = true;
		}
	}

	[Obsolete( "Better use AudioController.GetGroup( StreamGroup.MUSIC ).OnGroupVolumeChanged instead" )]
	public static event Action<float> OnMusicVolumeChanged
	{
		// Subscriptions go straight to the music group's event, so removing a handler needs the
		// same delegate instance that was added.
		add => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.MUSIC ).OnGroupVolumeChanged += value; 
		remove => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.MUSIC ).OnGroupVolumeChanged -= value; 
	}
	[Obsolete( "Better use AudioController.GetGroup( StreamGroup.FX ).OnGroupVolumeChanged instead" )]
	public static event Action<float> OnSoundsVolumeChanged
	{
		add => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.FX ).OnGroupVolumeChanged += value;
		remove => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.FX ).OnGroupVolumeChanged -= value;
	}
	/// <summary>
	/// Obsolete with error set to true, any use fails to compile, and the empty accessors register
	/// nothing.
	/// </summary>
	[Obsolete( "Better use  AudioController.GetGroup( StreamGroup.FX ).OnGroupMuted instead", true )]
	public static event Action<bool> OnSoundsEnabled
	{
		add { }
		remove { }
	}
	[Obsolete( "Better use Vibration.OnVibroEnabled instead" )]
	public static event Action<bool> OnVibroEnabled
	{
		add => OBTAVEL.Vibration.OnVibroEnabled += value;
		remove => OBTAVEL.Vibration.OnVibroEnabled -= value;
	}
	[Obsolete( "Better use AudioController.GetGroup( StreamGroup.MUSIC ).OnGroupMuted instead", true )]
	public static event Action<bool> OnMusicEnabled
	{
		add { }
		remove { }
	}


	[Obsolete( "Better use Vibration.IsEnabled() instead")]
	public static bool IsVibroEnabled() => OBTAVEL.Vibration.IsEnabled();
	[Obsolete( "Better use Vibration.SetEnabled() instead" )]
	public static void EnableVibro( bool param ) => OBTAVEL.Vibration.SetEnabled( param );
	[Obsolete( "Better use !StreamGroup.MUSIC.Container().IsMuted() instead" )]
	public static bool IsMusicEnabled() => IsSoundsEnabled();
	[Obsolete( "Better use StreamGroup.FX.Container().SetMuted(bool) instead" )]
	public static void EnableMusic( bool param ) => EnableSounds( param );
	[Obsolete( "Better use !StreamGroup.FX.Container().IsMuted() instead" )]
	public static bool IsSoundsEnabled() => !OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.FX ).IsMuted() ;
	[Obsolete( "Better use StreamGroup.FX.Container().SetMuted(bool) instead" )]
	public static void EnableSounds( bool param ) => OBTAVEL.Audio.AudioControllerBase.MuteAllStreams( !param, save: true );
	[Obsolete( "Better use StreamGroup.MUSIC.Container().Volume instead" )]
	public static float GetMusicVol() => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.MUSIC ).Volume;
	[Obsolete( "Better use AudioController.GetGroup(StreamGroup.MUSIC).SetVolume() instead" )]
	public static void SetMusicVol( float param ) => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.MUSIC ).SetVolume( param );
	[Obsolete( "Better use AudioController.GetGroup(StreamGroup.FX).Volume instead" )]
	public static float GetSoundsVol() => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.FX ).Volume;
	[Obsolete( "Better use AudioController.GetGroup(StreamGroup.FX).SetVolume instead" )]
	public static void SetSoundsVol( float param ) => OBTAVEL.AudioHandlerExtensions.Container( OBTAVEL.StreamGroup.FX ).SetVolume( param );
	[Obsolete( "Better use Languages.GetLanguage() instead" )]
	public static int GetCurrentLang() => (int)OBTAVEL.LocalizationManager.GetLanguage();
	[Obsolete( "Logic moved to Languages.SetLanguage", true )]
	public static void SetCurrentLang( Languages.Language lang ) {}

	public static void SaveSettings()
	{
		PlayerPrefs.Save();
	}

	private static void LoadCoinsAmount()
	{
		// A missing key reads as 0 coins.
		coinsAmount = PlayerPrefs.GetInt( Constants.CoinsAmount, 0 );
	}

	public static int GetCoinsAmount()
	{
		return coinsAmount;
	}

	public static void SetCoinsAmount( int newCoinsAmount )
	{
		coinsAmount = newCoinsAmount;
		// Each change is written to PlayerPrefs and saved to disk immediately.
		PlayerPrefs.SetInt( Constants.CoinsAmount, coinsAmount );
		SaveSettings();
	}

	private static void LoadTutorialProgress()
	{
		// The key is the mission type's name plus a shared suffix; 0 means not done and any other
		// value counts as done.
		string pref = MissionType.Tutorial.ToString() + Constants.MissionIsCompleted;
		int i = PlayerPrefs.GetInt( pref, 0 );
		tutorialComplete = i == 0 ? false : true;
	}

	public static bool IsTutorialComplete()
	{
		return tutorialComplete;
	}

	public static void SetTutorialComplete( bool isTutorialComplete )
	{
		tutorialComplete = isTutorialComplete;
		PlayerPrefs.SetInt( MissionType.Tutorial.ToString() + Constants.MissionIsCompleted, isTutorialComplete ? 1 : 0 );
		SaveSettings();
	}

	public static void SetMissionCompleted( MissionType typeOfMission )
	{
		// An unknown mission type marks nothing, but prefs are still saved.
		Mission mission = _allMissions.FirstOrDefault( m => m.MissionType == typeOfMission );
		if( mission != null)
		{
			mission.IsCompleted = true;
			string pref = mission.MissionType.ToString() + Constants.MissionIsCompleted;
			PlayerPrefs.SetInt( pref, 1 );

			AreAllMissionsCompleted();
		}
		SaveSettings();
	}

	public static bool IsMissionOfTypeCompleted( MissionType typeOfMission )
	{
		Mission mission = _allMissions.FirstOrDefault( m => m.MissionType == typeOfMission );
		if( mission != null )
		{
			return mission.IsCompleted;
		}
		return false;
	}

	/// <summary>
	/// Completion flags are restored from PlayerPrefs using the same key scheme as
	/// SetMissionCompleted.
	/// </summary>
	private static void InitializeMissionsSequence()
	{
		_allMissions = new List<Mission>(){
			new Mission(MissionType.Police),
			new Mission(MissionType.Taxi),
			new Mission(MissionType.FireFight)
		};

		for(int i = 0; i < _allMissions.Count; i++)
		{
			Mission m = _allMissions[ i ];
			string pref = m.MissionType.ToString() + Constants.MissionIsCompleted;
			int j = PlayerPrefs.GetInt( pref, 0 );
			m.IsCompleted = j == 0 ? false : true;
		}
	}

	private static void ShuffleMissionsSequence()
	{
		OBTAVEL.Utils.Shuffle( _allMissions, false );
	}

	public static void MoveMissionsSequenceForward()
	{
		// Rotates the queue, so [Police, Taxi, FireFight] becomes [Taxi, FireFight, Police], then
		// renumbers QueueIndex 0 to 2 to match list positions.
		Mission m = _allMissions.First();
		_allMissions.Remove( m );
		_allMissions.Add( m );

		SaveMissionsQueueIndexes();
	}

	private static void SaveMissionsQueueIndexes()
	{
		for ( int i = 0; i < _allMissions.Count; i++ )
		{
			_allMissions[i].QueueIndex = i;
		}
	}

	public static bool AreAllMissionsCompleted()
	{
		// Returns true for an empty list.
		for(int i = 0; i < _allMissions.Count; i++)
		{
			if(!_allMissions[i].IsCompleted)
			{
				return false;
			}
		}

		return true;
	}

	public static Mission GetNextMission()
	{
		return _allMissions.First();
	}

	public static Mission GetUncompletedMission()
	{
		// When all missions are done, it logs an error and falls back to the head of the queue.
		if( !AreAllMissionsCompleted() )
		{
			return _allMissions.First( m => !m.IsCompleted );
		}
		else
		{
			Debug.LogError( "There are no any uncompleted missions." );
			return _allMissions.First();
		}
	}

	public static void ResetPriceIenumerator()
	{
		// The next GetMissionPrice call returns 200 again.
		_pricesIenumerator.Reset();
	}

	/// <summary>
	/// Steps through 200 and then 400. After 400, MoveNext fails, so Reset and MoveNext start again
	/// at 200, giving 200, 400, 200 and so on.
	/// </summary>
	public static int GetMissionPrice()
	{
		if(!_pricesIenumerator.MoveNext())
		{
			_pricesIenumerator.Reset();
			_pricesIenumerator.MoveNext();
		}

		return _pricesIenumerator.Current;
	}
}
