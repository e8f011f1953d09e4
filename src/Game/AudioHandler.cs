/*
 * Plays the game's music, ambient, effect and voice sounds by name through OBTAVEL.Audio's
 * AudioController, sorted into the MUSIC, AMBIENT, FX and VOICE stream groups. Most methods are
 * static one-shot or looping calls. Several pick a variant at random, either by appending a number
 * to a base name or by drawing from a RandomList built in Awake. A few static fields keep
 * PlayingSound handles or a coroutine handle, so later calls can stop, restart or re-pitch a sound
 * that is still running. Music volume is read from PlayerPrefs key "TempMusicVolume" in Start and
 * in three of the music methods.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;
namespace Game
{
    /// <summary>
    /// Static facade over OBTAVEL.Audio for the game's sounds. The static methods use fields set in
    /// Awake, so they must not be called before this component has awoken; the coroutine helpers
    /// also need the live instance.
    /// </summary>
    public class AudioHandler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and used only by the coroutine helpers, because StartCoroutine and
        /// StopCoroutine need a live MonoBehaviour.
        /// </summary>
        private static AudioHandler instance;
        /// <summary>
        /// Handle returned by PlayHighwayMusic and read by SetMusicPitch. It stays null until
        /// highway music has been started once.
        /// </summary>
        public static PlayingSound highwayMusicAudioStream;
        /// <summary>
        /// Created with the type rather than in Awake. PlayCarTurnSound indexes it with
        /// Random.Range(0, Count), which gives 0 to 2 for these three names.
        /// </summary>
        private static List<string> turningSounds = new List<string> { "turn_sound 1", "turn_sound 2", "turn_sound 3" };
        /// <summary>
        /// The three RandomList fields are built in Awake, and Get is the only call made on them.
        /// Any method that uses them before Awake finds them null.
        /// </summary>
        private static RandomList<string> personRescueSounds;
        private static RandomList<string> fearEmotions;
        private static RandomList<string> happyEmotions;
        /// <summary>
        /// Coin handles persist between calls, so a repeated call can act on the instance that is
        /// still playing instead of stacking another copy.
        /// </summary>
        private static PlayingSound _coinSound1;
        private static PlayingSound _coinSound2;
        private static PlayingSound _coinsSpendSound;

        /// <summary>
        /// Stored by StartScreaming so that StopScreaming can stop exactly that coroutine.
        /// </summary>
        private Coroutine screamingCoroutine;

        void Awake()
        {
            personRescueSounds = new RandomList<string>(new List<string>(){
                "fire_person_rescued1",
                "fire_person_rescued2",
                "fire_person_rescued3"
            });

            fearEmotions = new RandomList<string>(new List<string>() { "ep-hp-16", "ep-hp-17", "ep-hp-18" });
            happyEmotions = new RandomList<string>(new List<string>() { "ep-hp-27", "ep-hp-28", "ep-hp-29" });
            // Assigned after the lists, so once instance is visible the random lists are already
            // built.
            instance = this;
        }

        private void Start()
        {
            // PlayerPrefs.GetFloat returns 0 when the key was never saved, so in that case a
            // volume of 0 is applied to the MUSIC group.
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
        }

        public static void PlayBackgroundMusic()
        {
             // The MUSIC group is released before the volume is set and the loop is started.
             // PlayMissionMusic skips the release and sets the volume only after starting its
             // loop.
             AudioController.Release(StreamGroup.MUSIC);
             AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
             AudioController.PlaySound("Loop 11 song", StreamGroup.MUSIC, 1, true);
        }
        public static void PlayMissionMusic()
        {
            AudioController.PlaySound("Loop 22 song", StreamGroup.MUSIC, 1, true);
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
        }
        public static void PlayHighwayMusic()
        {
            // Keeps the returned stream so SetMusicPitch can change its pitch later.
            highwayMusicAudioStream = AudioController.PlaySound("Racing 4", StreamGroup.MUSIC, 1, true);

            if (MissionsController.CurrentMission == MissionType.Taxi)
            {
                AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
            }
            else
            {
                AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
            }
        }

        public static void OnNewMissionAvailable()
        {
            // Uses the builder form so it can pass AllowDuplicate(false) along with the FX group.
            AudioController.Play("mission_avaliable").Group(StreamGroup.FX).AllowDuplicate(false).Start();
        }

        public static void OnCarStarting()
        {
            AudioController.PlaySound("car_engine_turn_on", StreamGroup.FX, 1, false);
        }

        public static void OnMonsterLaunched()
        {
            AudioController.PlaySound("cookie_attack", StreamGroup.FX, 1, false);
        }

        public static void PlayPoliceSiren()
        {
            AudioController.PlaySound("police_siren_long", StreamGroup.FX, 0.6f, false);
        }
        public static void PlayPoliceSirenLoop()
        {
            AudioController.PlaySound("police_siren_loop", StreamGroup.FX, 0.3f, true);
        }
        public static void StopPoliceSiren()
        {
            AudioController.StopSound("police_siren_loop");
            AudioController.StopSound("police_siren_long");
        }
        public static void PlayBeepSound()
        {
            // Random.Range(0, 3) on ints excludes 3, so the name is car_signal0, car_signal1 or
            // car_signal2.
            AudioController.PlaySound("car_signal" + Random.Range(0, 3), StreamGroup.FX, 1, false);
        }
        public static void PlayBreakSound()
        {
            AudioController.PlaySound("brake", StreamGroup.FX, 1, false);
        }
        public static void PlayCoinSound()
        {
            // When the previous coin sound is still playing, it is stopped and a new one starts at
            // volume 0.7. In both branches the handle is replaced with the newest instance.
            if (_coinSound1 != null && _coinSound1.IsPlaying())
            {
                _coinSound1.Stop();
                _coinSound1 = AudioController.Play("coin_sound").Volume(0.7f).Start();
            }
            else
            {
                _coinSound1 = AudioController.Play("coin_sound").Volume(0.7f).Start();
            }
        }
        public static void PlayCoinSound2()
        {
            // While coin2 is still playing, Time(0) is called on that same instance instead of
            // starting a second copy. A new instance starts only when none was started yet or the
            // last one has finished.
            if (_coinSound2 != null && _coinSound2.IsPlaying())
            {
                _coinSound2.Time(0);
            }
            else
            {
                _coinSound2 = AudioController.Play("coin2").Start();
            }
        }
        public static void PlayCoinsSpendSound()
        {
            if (_coinsSpendSound != null && _coinsSpendSound.IsPlaying())
            {
                // Handled the same way as coin2: a spend sound that is still playing gets Time(0)
                // instead of a parallel copy.
                _coinsSpendSound.Time(0);
            }
            else
            {
                _coinsSpendSound = AudioController.Play("coins_spend").Start();
            }
        }
        public static void PlayOpenDoorSound()
        {
            AudioController.PlaySound("door_opening", StreamGroup.FX, 1, false);
        }
        public static void PlayCloseDoorSound()
        {
            AudioController.PlaySound("closed_door", StreamGroup.FX, 1, false);
        }
        public static void PlayFailedOpenDoorSound()
        {
            AudioController.PlaySound("car failed open door", StreamGroup.FX, 1, false);
        }
        public static void PlayCarGasSound()
        {
            AudioController.PlaySound("engine_boost3", StreamGroup.FX, 1, false);
        }
        public static void PlayPassingCarSound()
        {
            AudioController.PlaySound("car_pass", StreamGroup.FX, 1, false);
        }
        public static void PlayCrashSound()
        {
            AudioController.PlaySound("car_crash", StreamGroup.FX, 1, false);
        }
        public static void PlayHighwayAmbient()
        {
            // Loops the same clip name the FX one-shot PlayPassingCarSound uses, here in the
            // AMBIENT group at 0.7. StopHighwayAmbient stops it by that name.
            AudioController.PlaySound("car_pass", StreamGroup.AMBIENT, 0.7f, true);
        }
        public static void StopHighwayAmbient()
        {
            AudioController.StopSound("car_pass");
        }
        public static void PlayCityAmbient()
        {
            // The AMBIENT group is released first, then street_ambient loops at 0.5.
            // PlayDeffaultSounds relies on this pairing.
            AudioController.Release(StreamGroup.AMBIENT);
            AudioController.PlaySound("street_ambient", StreamGroup.AMBIENT, 0.5f, true);
        }
        public static void PlayCarTurnSound()
        {
            int index = Random.Range(0, turningSounds.Count);
            AudioController.PlaySound(turningSounds[index], StreamGroup.FX, 1, false);
        }
        public static void SetMusicPitch(float pitchValue)
        {
            // Only the highway stream is affected, and nothing happens if PlayHighwayMusic has
            // never run.
            if (highwayMusicAudioStream != null)
                highwayMusicAudioStream.Pitch(pitchValue);
        }
        public static void PlayMissionCompleteSound()
        {
            // Random.Range(0, 2) yields 0 or 1, so the clip is tadam4 on 0 and tadam6 on 1.
            AudioController.PlaySound("tadam" + (Random.Range(0, 2) == 0 ? 4 : 6), StreamGroup.FX, 0.7f, false);
        }
        public static float PlayUFOAppearSound()
        {
            // The UFO methods hand the PlaySound result, cast to float, back to the caller. The
            // coroutines in this class use the same cast value as a clip length to wait on.
            return (float)AudioController.PlaySound("ufo_appearing", StreamGroup.FX, 1, false);
        }
        public static float PlayUFOStealSound()
        {
            return (float)AudioController.PlaySound("alien_steals_sound", StreamGroup.FX, 1, false);
        }
        public static float PlayUFOMovingSound()
        {
            return (float)AudioController.PlaySound("alien_moving_sound", StreamGroup.FX, 1, false);
        }
        public static float PlayUFOLightSound()
        {
            return (float)AudioController.PlaySound("ufo_ambient", StreamGroup.FX, 1, false);
        }
        public static void PlayMonsterCookieSound()
        {
            // The int range 1 to 3 excludes 3, so the clip is cookie1 or cookie2.
            AudioController.PlaySound("cookie" + Random.Range(1, 3), StreamGroup.FX, 1, false);
        }
        public static void PlayMonsterRobotSound()
        {
            AudioController.PlaySound("robot", StreamGroup.FX, 1, false);
        }
        public static void PlayMonsterGodzillaSound()
        {
            AudioController.PlaySound("dinosour", StreamGroup.FX, 1, false);
        }
        public static void PlayMoneyBagPicked()
        {
            AudioController.PlaySound("moneybag_pikcup", StreamGroup.FX, 1, false);
        }

        public static void PlayBarelPicked()
        {
            AudioController.PlaySound("PickUpWaterBarrel", StreamGroup.FX, 1, false);
        }
        public static void PlayMoneyBagUI()
        {
            AudioController.PlaySound("money_sound", StreamGroup.FX, 1, false);
        }
        public static void PlayCarChangingSound()
        {
            AudioController.PlaySound("CarChangingSound", StreamGroup.FX, 1, false);
        }
        public static void PlayDeffaultSounds()
        {
            // Starts the menu or city baseline: background music followed by city ambient.
            PlayBackgroundMusic();
            PlayCityAmbient();
        }
        public static void PlayHappyEmotion()
        {
            // Emotion clips go to the VOICE group, so PlayTutorialTurnTip's busy check also counts
            // them.
            AudioController.Play(happyEmotions.Get()).Group(StreamGroup.VOICE).Start();
        }

        public static void PlayFearEmotion()
        {
            AudioController.Play(fearEmotions.Get()).Group(StreamGroup.VOICE).Start();
        }

        public static void PlayTaxiDestinationPhrase(CityDistricts destinationDistrict, bool voiseMale)
        {
            // Builds the opening phrase from k, m or f, v- and 1 to 4; for example a male voice
            // and 3 give kmv-3. The cast return value becomes the delay before the second phrase.
            float audioDelay = (float)AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + Random.Range(1, 5), StreamGroup.VOICE, 1, false);
            // The third argument to DOVirtual.DelayedCall is ignoreTimeScale, so the district
            // phrase still follows after the delay while Time.timeScale is 0. For example, a male
            // voice and Beach play kmv-11.
            DOVirtual.DelayedCall(audioDelay,
                () => AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + GetDistrictPhraseString(destinationDistrict), StreamGroup.VOICE, 1, false), true);
        }

        /// <summary>
        /// Maps a district to the number suffix of its phrase clip. Cottages and Port choose
        /// between two clips at random, and the int ranges exclude their upper bound.
        /// </summary>
        private static string GetDistrictPhraseString(CityDistricts district)
        {
            if (district == CityDistricts.Beach) return "11";
            if (district == CityDistricts.Building) return "8";
            if (district == CityDistricts.BusinessCenter) return "15";
            // Random.Range(12, 14) gives 12 or 13.
            if (district == CityDistricts.Cottages) return Random.Range(12, 14).ToString();
            if (district == CityDistricts.Farm) return "10";
            if (district == CityDistricts.Industrial) return "7";
            if (district == CityDistricts.OldTown) return "14";
            if (district == CityDistricts.Park) return "16";
            // Random.Range(5, 7) gives 5 or 6.
            if (district == CityDistricts.Port) return Random.Range(5, 7).ToString();
            // Any district not matched above gets 17 or 18.
            return Random.Range(17, 19).ToString();
        }

        public static void PlayTaxiCustomerFinalPhrase(bool voiseMale)
        {
            // The int range 19 to 23 picks one of four closing clips, numbered 19 to 22.
            AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + Random.Range(19, 23), StreamGroup.VOICE, 1, false);
        }
        public static void PlayShootSound()
        {
            AudioController.PlaySound("gun_shot", StreamGroup.FX, 1, false);
        }
        public static void PlayCameraSoundForSeconds(float time)
        {
            // Runs on the stored instance, so it needs that component enabled on an active object.
            instance.StartCoroutine(instance.CameraSoundRepeatCoroutine(time));
        }

        IEnumerator CameraSoundRepeatCoroutine(float time)
        {
            // Each pass plays photo_sound and adds the chosen wait to timer. The loop ends once
            // the sum of waits reaches time, so the last shot may run past it.
            float timer = 0;
            while (timer < time)
            {
                float soundLength = (float)AudioController.PlaySound("photo_sound", StreamGroup.FX, 1, false);
                // The float range is inclusive, so the wait is the clip length minus a value from
                // -0.1 to 0.6. For a 1.0 s clip and a draw of 0.3 the wait is 0.7, and for time 2
                // the loop plays at 0, 0.7 and 1.4 s before timer reaches 2.1.
                float randomDelay = soundLength - Random.Range(-0.1f, 0.6f);
                timer += randomDelay;
                yield return new WaitForSeconds(randomDelay);
            }
        }

        public static void PlayCameraSound()
        {
            AudioController.PlaySound("photo_sound", StreamGroup.FX, 1, false);
        }
        public static void PlayPolicePatrollingMusic()
        {
            AudioController.PlaySound("police patrolling music", StreamGroup.MUSIC, 1, true);
        }
        public static void PlayLongCarStartEngineSound()
        {
            AudioController.PlaySound("car_long_turnon_and_go", StreamGroup.FX, 1, false);
        }

        public static void PlayCarStartEngineSound()
        {
            AudioController.PlaySound("car_turnon_and_go", StreamGroup.FX, 1, false);
        }
        public static void PlayAlarmSound()
        {
            AudioController.PlaySound("alarm", StreamGroup.FX, 1, false);
        }
        public static void PlayBankAlarmSound()
        {
            AudioController.PlaySound("bank alarm", StreamGroup.FX, 1, false);
        }
        public static void PlayPandaLaughtSound()
        {
            AudioController.PlaySound("panda_happiness", StreamGroup.FX, 1, false);
        }
        public static void PlayPutMoneyBagSound()
        {
            AudioController.PlaySound("moneybag_putdown", StreamGroup.FX, 1, false);
        }
        public static void PlayRhinoCrySound()
        {
            AudioController.PlaySound("rhino_crying", StreamGroup.FX, 1, false);
        }
        public static void PlayFireCarSideMovingSound()
        {
            AudioController.Play("firecar_side_moving").Volume(0.8f).Start();
        }
        public static void PlayFireRescueLadderMovingSound()
        {
            AudioController.Play("fire_ladder_moving").Start();
        }
        public static void PlayPersonDescentsLadderSound()
        {
            AudioController.Play("person_descents_ladder").Start();
            // Both clips start together. The second is one of the three rescue lines from
            // personRescueSounds.
            AudioController.Play(personRescueSounds.Get()).Start();
        }
        public static void PlayWellDoneBuzzer()
        {
            AudioController.Play("WellDoneSound").Start();
        }
        public static void StartHoseSound()
        {
            // Loops at 0.25 volume until StopHoseSound stops it by the same name. The fire sound
            // pairs its start and stop the same way.
            AudioController.PlaySound("water_from_hose", StreamGroup.FX, 0.25f, true);
        }
        public static void StopHoseSound()
        {
            AudioController.StopSound("water_from_hose");
        }
        public static void StartFireSound()
        {
            AudioController.PlaySound("fire_burning", StreamGroup.FX, 0.25f, true);
        }
        public static void StopFireSound()
        {
            AudioController.StopSound("fire_burning");
        }
        public static void StartScreaming()
        {
            // Only the latest handle is kept, and StopScreaming stops the coroutine behind it.
            instance.screamingCoroutine = instance.StartCoroutine(instance.ScreamingCoroutine());
        }

        IEnumerator ScreamingCoroutine()
        {
            float soundLength = 0;
            // The loop has no exit of its own. It runs until StopScreaming, or until Unity stops
            // the instance's coroutines.
            while (true)
            {
                // Picks crying0 to crying2, then waits for that clip's returned length, so screams
                // follow one another without overlapping.
                soundLength = (float)AudioController.PlaySound("crying" + Random.Range(0, 3), StreamGroup.FX, 0.25f, false);
                yield return new WaitForSeconds(soundLength);
            }
        }

        public static void StopScreaming()
        {
            // Stops the coroutine saved by StartScreaming.
            instance.StopCoroutine(instance.screamingCoroutine);
        }
        public static void StartFireCarSiren()
        {
            AudioController.PlaySound("siren", StreamGroup.FX, 0.2f, true);
        }
        public static void StopFireCarSiren()
        {
            AudioController.StopSound("siren");
        }
        public static void PlayCarBreakSound()
        {
            AudioController.PlaySound("car_brake", StreamGroup.FX, 1, false);
        }

        public static void PlayTutorialTouchTip()
        {
            AudioController.PlaySound("hp-32", StreamGroup.VOICE, 1, false);
        }
        public static void PlayTutorialAxcelTip()
        {
            AudioController.PlaySound("hp-33", StreamGroup.VOICE, 1, false);
        }
        public static void PlayTutorialTurnTip(TutorialController.TurnDirection turnOfSpeech)
        {
            // The tip is dropped, not queued, whenever any VOICE sound is playing, so it never
            // talks over an emotion or another tip.
            if (!AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny())
            {
                // Left plays hp-35, and any other direction plays hp-34.
                if (turnOfSpeech == TutorialController.TurnDirection.Left)
                {
                    AudioController.PlaySound("hp-35", StreamGroup.VOICE, 1, false);
                }
                else
                {
                    AudioController.PlaySound("hp-34", StreamGroup.VOICE, 1, false);
                }
            }
        }
        public static void PlayTutorialCoinsCollectTip()
        {
            AudioController.PlaySound("hp-36", StreamGroup.VOICE, 1, false);
        }
        public static void PlayMissionVoiceHelper(MissionType typeOfMission)
        {
            // Mission types without a case here play nothing.
            switch (typeOfMission)
            {
                case MissionType.Taxi:
                    AudioController.Play("hp-37").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
                    break;
                case MissionType.Police:
                    AudioController.Play("hp-39").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
                    break;
                case MissionType.FireFight:
                    AudioController.Play("hp-38").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
                    break;
            }
        }
    }
}
