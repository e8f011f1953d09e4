/*
 * Runs a reward-box screen. On creation it pauses whatever music is playing, turns off the music
 * group's solo flag and loops its own track. The first click accepted at least one second after
 * Start opens the box at once when IsHomeInterstitialReady allows it; otherwise it shows a wait
 * message and polls TryOpenBox every half second. Opening plays the animation, sound and confetti,
 * then either reveals the children box or calls SwitchToNextScene, which restores the saved music
 * state and leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.PopularNotify
{
	using Audio = OBTAVEL.Audio.AudioControllerBase;

	[DisallowMultipleComponent]
	[RequireComponent(typeof(AudioSource))]
	public class HomeAdsBox : MonoBehaviour, IExternalLinkView, IPointerClickHandler
	{
		protected const float open_box_duration = 1.4f;

		public System.Action OnClosed;
	
		[Header("Warning! Specify camera for Canvases!")]
		public bool isSimulatedTransition = false;

		public Animator animator;
		public HomeChildrenBox homeChildrenBox;
		public ParticleSystem confettiClickBox;
		public ParticleSystem confettiOpenBox;
	
		[Range(0.1f, 1f)]
		public float musicVolume = 0.6f;

		public AudioClip musicClip;
		public AudioClip openBoxClip;
		public AudioClip fireworksClip;
		protected AudioSource fxSource;

		/// <summary>
		/// Clicks are accepted only after this time. It becomes float.MaxValue once a click is
		/// taken, so later clicks are ignored.
		/// </summary>
		float delayTime;
		int errorsCount;

		/// <summary>
		/// Filled and paused in Awake, then resumed and disposed in SwitchToNextScene.
		/// </summary>
		protected System.Collections.Generic.IEnumerable<OBTAVEL.Audio.PlayingSound> pausedMusics;
		bool isSoloMusic;

		WarningPanel warningPanel;

		protected void Awake()
		{
			this.fxSource = this.GetComponent<AudioSource>();
			this.fxSource.loop = false;
			
			var musicGroup = Audio.GetGroup(OBTAVEL.Audio.Groups.Music);
			
			this.pausedMusics = musicGroup.GetAllPlaying();
			
			foreach(var playing in this.pausedMusics)
			{
				playing.Pause(true);
			}

			this.isSoloMusic = musicGroup.Solo;
			musicGroup.Solo = false;
			
			Audio.Play(this.musicClip).Group(OBTAVEL.Audio.Groups.Music).Volume(this.musicVolume).Loop(true).Start();
		}

		protected void Start()
		{
			ExternalLinksManager.AddLink(this);

			delayTime = Time.time + 1f;

			if (HomeChildrenAdsData.isChildrenGame) 
			{
				homeChildrenBox.InitAds();
			}

			animator.SetTrigger("NewChest");	
		}

		protected void OnDestroy()
		{
			ExternalLinksManager.DeleteLink(this);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (delayTime < Time.time)
			{
				if (IsHomeInterstitialReady())
					TryOpenBox();
				else
				{
					ShowErrorReadyPanel();
					// Polls with no initial delay; TryOpenBox cancels this repeat itself once
					// ready.
					InvokeRepeating("TryOpenBox", 0f, 0.5f);
				}

				delayTime = float.MaxValue;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void TryOpenBox()
		{
			if (IsHomeInterstitialReady())
			{
				CancelInvoke("TryOpenBox");

				if (warningPanel != null)
					warningPanel.HideMessage();

				try
				{
					animator.SetTrigger("OpenChest");

					fxSource.clip = openBoxClip;
					fxSource.mute = Audio.GetGroup(OBTAVEL.Audio.Groups.Fx).IsMuted();
					fxSource.Play();
					// Fireworks start when the open clip ends, for example 2 s after Play for a 2
					// s clip, and PlayFireworksSound sets them to loop.
					Invoke("PlayFireworksSound", openBoxClip.length);
				}
				catch(System.Exception e)
				{
					Utils.LogException(e, "Open Ads Box");
				}

				if (HomeChildrenAdsData.isChildrenGame) 
					Invoke("AfterOpenChildrenAds", 1.2f);
				else
					Invoke("SwitchToNextScene", open_box_duration);

				confettiClickBox.Play();
	
			}
			else
			{
				// Failed polls raise the count from 0 to 10; the eleventh failure, about five
				// seconds into half-second polling, leaves the screen anyway.
				if (errorsCount < 10)
					errorsCount++;
				else
					SwitchToNextScene();
			}
		}

		void PlayFireworksSound()
		{
			fxSource.clip = fireworksClip;
			fxSource.mute = Audio.GetGroup(OBTAVEL.Audio.Groups.Fx).IsMuted();
			fxSource.loop = true;
			fxSource.Play();
		}

		void ShowErrorReadyPanel()
		{
			string message;

			if (Languages.GetLanguage() == Languages.Language.Russian)
				message = "Ой, нужно подождать.";
			else
				message = "Oh, you need to wait.";

			warningPanel = WarningPanel.Show(message, false, true);
		}

		public void SwitchToNextScene()
		{	
			// Cancels every pending Invoke on this component, including polling and a fireworks
			// sound not yet started.
			CancelInvoke();

			if(this.OnClosed != null)
				this.OnClosed();

			var musicGroup = Audio.GetGroup(OBTAVEL.Audio.Groups.Music);
			musicGroup.StopSound(this.musicClip.name);

			foreach(var playing in this.pausedMusics)
			{
				playing.Pause(false);
				playing.Dispose();
			}

			musicGroup.Solo = this.isSoloMusic;

			if (warningPanel != null)
				warningPanel.HideMessage();

			// With a simulated transition, Hide and ShowHomeInterstitial are handed to the loader
			// as callbacks instead of loading the suspended scene.
			if (isSimulatedTransition) 
			{
				SceneLoaderBase.SimulateTransition(Hide, ShowHomeInterstitial);
			}
			else SceneLoaderBase.SwitchToScene(
				SceneLoaderBase.GetSuspendedSceneName(), 
				TransitionMethod.Change
			);
		}

		static void ShowHomeInterstitial()
		{
			ManagerGoogle.ShowInterstitial(true, true);
		}

		public static bool IsHomeInterstitialReady()
		{
			// Readiness depends only on these two flags.
			if (HomeChildrenAdsData.isChildrenGame 
				|| HomeAdsBaseOffer.isSkipInterOnSession) 
				return true;
			else return false;
		}

		void AfterOpenChildrenAds()
		{
			// Runs 1.2 s after opening in the children game, scheduled instead of
			// SwitchToNextScene.
			animator.SetTrigger("CloseChest");
			confettiOpenBox.Play();
			homeChildrenBox.Show();
		}

		bool IExternalLinkView.IsStatic => false;
		void IExternalLinkView.Show(bool param)
		{	}
	}
}
