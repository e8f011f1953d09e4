/*
 * Runs a staged driving tutorial. StartTutorial enters WaitForTouch, and SetState then moves
 * through acceleration, turning, coin collection and mission choice. Each stage stops the previous
 * stage's coroutine and finger hint before starting its own. The touch and acceleration stages run
 * per-frame coroutines that raise a shared progress slider while the right input is held and drain
 * it otherwise; the turn and coin stages count events from the car and coin managers instead.
 * UpdateProgressValue is the one path for slider changes and fires each stage's completion
 * callback at a full slider, and the last UI click stores completion in GameSettings.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using DG.Tweening;
using Game;
using OBTAVEL;
using System.Collections;
using System.Collections.Generic;

public class TutorialController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static TutorialController instance;
	/// <summary>
	/// Starts at Final so the first SetState(WaitForTouch) from StartTutorial is not skipped by
	/// SetState's same-state early return.
	/// </summary>
	TutorialState currentState = TutorialState.Final;
	public TutorialState CurrentState { get { return currentState; } }

	#region FingerHelper

	public enum TurnDirection
	{
		Left,
		Right
	}

	enum FingerHelperType
	{
		Acceleration,
		TurnLeft,
		TurnRight,
		Tap,
		CoinsCollect
	}

	[Header("References")]
	public SkeletonGraphic fingerSkeleton;
	public GameObject tutorialPanel;
	public GameObject joystickObject;

	public Slider stateSlider;
	public Text tipText;

	public GameObject turnHelperCar;
	/// <summary>
	/// Anchor the finger is reparented under in the mission-choice stage.
	/// </summary>
	[SerializeField] RectTransform chosingMissionHelperPosition;
	/// <summary>
	/// Tracks the running slider animation so UpdateProgressValue can stop it before starting
	/// another.
	/// </summary>
	Coroutine progressSettingCoroutine;
	/// <summary>
	/// Slider units drained per second while the expected input is missing; at 1, a full slider
	/// empties in about one second.
	/// </summary>
	float progressDecrementDelta = 1f;

	//Animations
	Spine.Animation tapDownAnimation;
	Spine.Animation tapDownIdleAnimation;

	RectTransform fingerRectTransform;

	bool turnHelperWasShown;
	/// <summary>
	/// False while the tap hint needs re-showing. UpdateProgressValue clears it when progress first
	/// rises on a hidden slider, and WaitForTouch reruns TapTutorial on release while it is false.
	/// </summary>
	bool tapTutorialIsPlayig;

	bool tapLearned;
	bool axcelerationLearned;

	/// <summary>
	/// Each flag lets PlayTutorialSpeech play its clip at most once for this component's lifetime;
	/// StartTutorial does not reset them.
	/// </summary>
	bool tapSpeechWasSpeaked;
	bool axcelerationSpeechWasSpeaked;
	bool rightTurnSpeechWasSpeaked;
	bool leftTurnSpeechWasSpeaked;
	bool coinsSpeechWasSpeaked;
	bool missionChosingTutorialSpeaked;

	float learnProgress;
	float progressUpdateDelta;

	int turnsPerformed;

	/// <summary>
	/// The per-frame increments for the tap and acceleration stages are these speeds times the
	/// frame time sampled once in Start, e.g. 2 × 0.02 s = 0.04 per held frame, which fills the
	/// slider in 25 frames.
	/// </summary>
	[SerializeField, Range (0.5f,5f)] float tapTutorialSpeed;
	[SerializeField, Range (0.5f,5f)] float axcelerationSpeed;
	[SerializeField, Range (1f,10f)] int countOfTutorialTurns;
	[SerializeField, Range (1f,10f)] int countOfTutorialCoins;
	/// <summary>
	/// Progress per coin is 1 / countOfTutorialCoins, so with 5 coins the third pick sets the
	/// slider to 0.6.
	/// </summary>
	float coinTutorialProgressDelta;
	float turnTutorialProgressDelta;
	float tapTutorialProgresDelta;
	float axcelerationTutorialProgressDelta;
	float coinsTutorialProgressValue;
	float turnTutorialProgressValue;

	/// <summary>
	/// Side the helper car last showed. ShowTurnHelperCar alternates from it at junctions open on
	/// both sides, and CallTurnHelper reads it to pick the turn hint.
	/// </summary>
	TurnDirection lastTurnDirection;
	int startCountOfCoins;
	int pickedCoins;
	#endregion

	void Awake ()
	{
		instance = this;
		fingerRectTransform = fingerSkeleton.gameObject.GetComponent<RectTransform> ();
	}

	void Start ()
	{
		// This random side is overridden by StartTutorial, which sets Left.
		lastTurnDirection = Random.Range (0, 2) == 0 ? TurnDirection.Left : TurnDirection.Right;
		InitTutorialProgressData ();
	}

	/// <summary>
	/// Waits in scaled time, then invokes the callback if one is given.
	/// </summary>
	IEnumerator Waiter(float timeToWait, System.Action OnWaitEnd)
	{
		yield return new WaitForSeconds(timeToWait);
        if(OnWaitEnd != null)
		OnWaitEnd ();
	}
	#region FingerHelp
	/// <summary>
	/// Holds the running drag-hint loop so StopFingerHelper can end it.
	/// </summary>
	Coroutine fingerHelperCoroutine;

	/// <summary>
	/// Stops any running finger coroutine and tween first so that only one hint drives the finger.
	/// Tap is placed at the given anchor, the three drag hints run StartFingerHelper, and
	/// CoinsCollect just leaves the finger hidden.
	/// </summary>
	void PlayFingerHelperTip (FingerHelperType typeOfFingerHelper, float fingerAnchorX = 0f, float fingerAnchorY = 0f)
	{
		StopFingerHelper ();
		switch (typeOfFingerHelper) {
		case FingerHelperType.Acceleration:
            fingerHelperCoroutine = StartCoroutine(StartFingerHelper(FingerHelperType.Acceleration));
			break;
		case FingerHelperType.TurnLeft:
                    fingerHelperCoroutine = StartCoroutine(StartFingerHelper(FingerHelperType.TurnLeft));
			break;
		case FingerHelperType.TurnRight:
                    fingerHelperCoroutine = StartCoroutine(StartFingerHelper(FingerHelperType.TurnRight));
			break;
		case FingerHelperType.Tap:
			TapFingerHelper (new Vector2 (fingerAnchorX, fingerAnchorY));
			break;
        default:
            break;
		}
	}

	/// <summary>
	/// Shows a looping tap animation at a fixed anchor; killing tweens first keeps a pending drag
	/// tween from moving the finger away.
	/// </summary>
	void TapFingerHelper (Vector2 tapPosition)
	{
		fingerSkeleton.gameObject.SetActive (true);
		fingerSkeleton.AnimationState.SetAnimation (0, tapDownAnimation, true);
		fingerRectTransform.DOKill ();
		fingerRectTransform.anchoredPosition = tapPosition;
	}

	void StopFingerHelper ()
	{
		if (fingerHelperCoroutine != null) {
			StopCoroutine (fingerHelperCoroutine);
			fingerHelperCoroutine = null;
		}
		fingerRectTransform.gameObject.SetActive (false);
		fingerRectTransform.DOKill ();
	}

	/// <summary>
	/// Loops until stopped. While the matching gesture isn't held, the finger snaps back to
	/// (25,25), tweens to the target in 0.5 s and waits 1.5 s, so it rests at the target for the
	/// last second. Once the gesture is held with the finger at the target, it stays put and is
	/// rechecked every 0.3 s.
	/// </summary>
	IEnumerator StartFingerHelper (FingerHelperType helperType)
	{
		Vector2 startFingerAnchoredPos = Vector2.one * 25f;
		Vector2 targetFingerAnchoredPos = Vector2.zero;
		fingerRectTransform.anchoredPosition = startFingerAnchoredPos;
		switch (helperType) {
		case FingerHelperType.Acceleration:
			targetFingerAnchoredPos = new Vector2 (25, 145);
			break;
		case FingerHelperType.TurnLeft:
			targetFingerAnchoredPos = new Vector2 (-145, 25);
			break;
		case FingerHelperType.TurnRight:
			targetFingerAnchoredPos = new Vector2 (145, 25);
			break;
		}
		fingerSkeleton.gameObject.SetActive (true);
		fingerSkeleton.AnimationState.SetAnimation (0, tapDownIdleAnimation, true);
		while (true) {
			if (!GetFingerFreezeConditions (helperType, targetFingerAnchoredPos)) {
				fingerRectTransform.anchoredPosition = startFingerAnchoredPos;
				fingerRectTransform.DOAnchorPos (targetFingerAnchoredPos, .5f);
				yield return new WaitForSeconds (1.5f);
			} else {
				// The freeze condition already requires the finger to be at the target, so this
				// step only holds it there.
				fingerRectTransform.anchoredPosition = Vector2.MoveTowards (fingerRectTransform.anchoredPosition, targetFingerAnchoredPos, Time.deltaTime * 2f);
				yield return new WaitForSeconds (.3f);
			}
		}
	}

	/// <summary>
	/// Returns true when the finger should stay at its target. Acceleration needs VerticalDelta
	/// above 0.95, and turns need an active touch with SideDelta below -0.8 or above 0.8. Each case
	/// also needs the finger at the target, compared with Unity's approximate Vector2 equality, and
	/// types without a case, such as Tap, return true.
	/// </summary>
	bool GetFingerFreezeConditions(FingerHelperType helperType, Vector2 targetFingerAnchoredPos)
	{
		bool freezeConditionsResult = true;
        switch (helperType)
        {

            case FingerHelperType.Acceleration:
                freezeConditionsResult = TouchController.instance.VerticalDelta > 0.95f && fingerRectTransform.anchoredPosition == targetFingerAnchoredPos;
                break;
            case FingerHelperType.TurnLeft:
                freezeConditionsResult = TouchController.IsTouchActive? TouchController.instance.SideDelta < -0.8f && fingerRectTransform.anchoredPosition == targetFingerAnchoredPos:false;
                break;
            case FingerHelperType.TurnRight:
                freezeConditionsResult= TouchController.IsTouchActive? TouchController.instance.SideDelta > 0.8f && fingerRectTransform.anchoredPosition == targetFingerAnchoredPos:false;
                break;
        }
        return freezeConditionsResult;
    }
	#endregion

	/// <summary>
	/// Marks the tap hint as shown, parks the joystick at a fixed anchor and sets NullifySideDelta
	/// so sideways input is ignored while the player only holds.
	/// </summary>
	private void TapTutorial()
	{
		tapTutorialIsPlayig = true;
		joystickObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (25, -20);
		TouchController.instance.NullifySideDelta = true;
		if (!tapLearned)
			PlayTutorialSpeech (FingerHelperType.Tap);
	}

	/// <summary>
	/// Runs on entry to the turning stage and after each turn or crossroad exit until the turn
	/// target is met. ShowTurnHelperCar must run before the hint is chosen, because it updates
	/// lastTurnDirection for the turn it places. If no turn is found, the helper car stays hidden
	/// and no hint plays.
	/// </summary>
	void CallTurnHelper()
	{
		if (turnsPerformed < countOfTutorialTurns) {
			turnHelperCar.SetActive (false);
			Direction direction = CarController.instance.nextDirection;
			Road closestTurn = NavigationController.instance.GetClosesTurnPart (CarController.instance.currentRoad.coordinates, direction);
			if (closestTurn != null) {
				ShowTurnHelperCar (closestTurn, direction, turnHelperCar.transform);
				FingerHelperType typeOfFingerHelper = lastTurnDirection == TurnDirection.Left ? FingerHelperType.TurnLeft : FingerHelperType.TurnRight;
				PlayTutorialSpeech (typeOfFingerHelper);
				PlayFingerHelperTip (typeOfFingerHelper);
			}
		}
	}
		
	public void HideShowHelperCar()
	{
		if (turnHelperCar.activeSelf)
			turnHelperCar.SetActive (false);
	}

	/// <summary>
	/// Places the helper car 2.5 units diagonally from the turn road's center and yaws it toward
	/// the exit. At a junction open on both sides the side alternates from lastTurnDirection;
	/// otherwise the single open side is used. For example, moving N with only E open gives Right,
	/// x + 2.5, z - 2.5 and yaw 45. If neither side is open, the car sits at the road center with
	/// yaw 0 and lastTurnDirection is unchanged.
	/// </summary>
	public void ShowTurnHelperCar(Road road, Direction moveDirection, Transform turnCarHelper )
	{
		Vector3 position = road.transform.position;
		float angle = 0;
		switch (moveDirection) {
		case Direction.N:
			if (road.IsDirectionAllowed (Direction.E) && road.IsDirectionAllowed (Direction.W)) {
				if (lastTurnDirection == TurnDirection.Right) {
					lastTurnDirection = TurnDirection.Left;
					position.z -= 2.5f;
					position.x -= 2.5f;
					angle = -45;
				} else {
					lastTurnDirection = TurnDirection.Right;
					position.z -= 2.5f;
					position.x += 2.5f;
					angle = 45;
				}
			} else if (road.IsDirectionAllowed (Direction.E)) {
				lastTurnDirection = TurnDirection.Right;
				position.z -= 2.5f;
				position.x += 2.5f;
				angle = 45;
			} else if (road.IsDirectionAllowed (Direction.W)) {
				lastTurnDirection = TurnDirection.Left;
				position.z -= 2.5f;
				position.x -= 2.5f;
				angle = -45;
			}
			break;
		case Direction.E:
			if (road.IsDirectionAllowed (Direction.N) && road.IsDirectionAllowed (Direction.S)) {
				if (lastTurnDirection == TurnDirection.Right) {
					lastTurnDirection = TurnDirection.Left;
					position.z += 2.5f;
					position.x -= 2.5f;
					angle = 45;
				} else {
					lastTurnDirection = TurnDirection.Right;
					position.z -= 2.5f;
					position.x -= 2.5f;
					angle = 135;
				}
			} else if (road.IsDirectionAllowed (Direction.N)) {
				lastTurnDirection = TurnDirection.Left;
				position.z += 2.5f;
				position.x -= 2.5f;
				angle = 45;
			} else if (road.IsDirectionAllowed (Direction.S)) {
				lastTurnDirection = TurnDirection.Right;
				position.z -= 2.5f;
				position.x -= 2.5f;
				angle = 135;
			}
			break;
		case Direction.S:
			if (road.IsDirectionAllowed (Direction.E) && road.IsDirectionAllowed (Direction.W)) {
				if (lastTurnDirection == TurnDirection.Right) {
					lastTurnDirection = TurnDirection.Left;
					position.z += 2.5f;
					position.x += 2.5f;
					angle = -225;
				} else {
					lastTurnDirection = TurnDirection.Right;
					position.z += 2.5f;
					position.x -= 2.5f;
					angle = -135;
				}
			} else if (road.IsDirectionAllowed (Direction.E)) {
				lastTurnDirection = TurnDirection.Left;
				position.z += 2.5f;
				position.x += 2.5f;
				angle = -225;
			} else if (road.IsDirectionAllowed (Direction.W)) {
				lastTurnDirection = TurnDirection.Right;
				position.z += 2.5f;
				position.x -= 2.5f;
				angle = -135;
			}
			break;
		case Direction.W:
			if (road.IsDirectionAllowed (Direction.N) && road.IsDirectionAllowed (Direction.S)) {
				if (lastTurnDirection == TurnDirection.Right) {
					lastTurnDirection = TurnDirection.Left;
					position = position.AddToZ (-2.5f).AddToX (2.5f);
					angle = -135;
				} else {
					lastTurnDirection = TurnDirection.Right;
					position.z += 2.5f;
					position.x += 2.5f;
					angle = -45;
				}
			} else if (road.IsDirectionAllowed (Direction.N)) {
				lastTurnDirection = TurnDirection.Right;
				position.z += 2.5f;
				position.x += 2.5f;
				angle = -45;
			
			} else if (road.IsDirectionAllowed (Direction.S)) {
				lastTurnDirection = TurnDirection.Left;
				position.z -= 2.5f;
				position.x += 2.5f;
				angle = -135;
			}
			break;
		}

		// Height is fixed at 0.29 whatever the road's own height.
		turnCarHelper.position = position.SetY (0.29f);
		turnCarHelper.rotation = Quaternion.Euler (0f, angle, 0f);
		turnCarHelper.gameObject.SetActive (true);
	}
	#region Controller
	/// <summary>
	/// Called from Start, so the coin balance and the per-frame increments are captured once; the
	/// two divisions need non-zero inspector counts.
	/// </summary>
	void InitTutorialProgressData ()
	{
		startCountOfCoins = CoinsManager.instance.Coins;
		coinTutorialProgressDelta = 1f / countOfTutorialCoins;
		turnTutorialProgressDelta = 1f / countOfTutorialTurns;
		tapTutorialProgresDelta = tapTutorialSpeed * Time.deltaTime;
		axcelerationTutorialProgressDelta = axcelerationSpeed * Time.deltaTime;
	}

	Coroutine tutorialStateCoroutine;
	void StopStateCoroutine ()
	{
		if (tutorialStateCoroutine != null) {
			StopCoroutine (tutorialStateCoroutine);
			tutorialStateCoroutine = null;
		}
	}
		/// <summary>
		/// The value is clamped to 0..1. A rise shows the slider and the finger idle animation if
		/// the slider was hidden and clears tapTutorialIsPlayig, while a drop to 0 hides the
		/// slider. Duration 0 sets the value at once and calls onProgressFilled in the same frame
		/// on reaching 1; otherwise a SetStateProgressValue coroutine replaces any running one.
		/// </summary>
		private void UpdateProgressValue (float currrentProgressValue, float duration = 0f, float delayForAction = 0f, System.Action onProgressFilled = null)
	{
		float progressValue = Mathf.Clamp01 (currrentProgressValue);
		if (progressValue > stateSlider.value) {
			if (!stateSlider.gameObject.activeSelf) {
				stateSlider.gameObject.SetActive (true);
				fingerSkeleton.gameObject.SetActive (true);
				fingerSkeleton.AnimationState.SetAnimation (0, tapDownIdleAnimation, true);
				tapTutorialIsPlayig = false;
			}
		} else if (progressValue > 0) {
			if (!stateSlider.gameObject.activeSelf)
				stateSlider.gameObject.SetActive (true);
		} else
			stateSlider.gameObject.SetActive (false);


		if (duration == 0) {
			stateSlider.value = progressValue;
			if (stateSlider.value >= 1 && onProgressFilled != null)
				onProgressFilled ();
		} else {
			if (progressSettingCoroutine != null)
				StopCoroutine (progressSettingCoroutine);
			progressSettingCoroutine = StartCoroutine (SetStateProgressValue (progressValue, duration, delayForAction, onProgressFilled));
		}
	}

	/// <summary>
	/// Moves the slider at a constant rate so the whole distance takes duration unscaled seconds;
	/// 0.4 to 0.6 over 0.3 s gives about 0.67 per second. On reaching a full slider with a
	/// callback, it hides the slider, waits delayForAction in scaled time, then calls the callback.
	/// </summary>
	public  IEnumerator SetStateProgressValue (float valueToSet, float duration, float delayForAction, System.Action onProgressFilled)
	{
		float multiplier = 1 / duration * Mathf.Abs (stateSlider.value - valueToSet);
		// Exact comparison ends the loop because MoveTowards lands exactly on the target.
		while (stateSlider.value != valueToSet) {
			stateSlider.value = Mathf.MoveTowards (stateSlider.value, valueToSet, (Time.unscaledDeltaTime * multiplier));
			yield return null;
		}

		if (stateSlider.value >= 1 && onProgressFilled != null) {
			stateSlider.gameObject.SetActive (false);
			yield return new WaitForSeconds (delayForAction);
			onProgressFilled ();
		}
	}

	#endregion

	#region Controller
	/// <summary>
	/// Re-enables the component, resets the turn count and the update delta, and looks up both
	/// finger animations by name before SetState, because the stage hints play them.
	/// </summary>
	public void StartTutorial ()
	{
		AnalyticsManager.LogEvent (GameEvents.MissionState.ToString (), "StartTutorial");
		lastTurnDirection = TurnDirection.Left;
		enabled = true;
		tutorialPanel.SetActive (true);
		fingerSkeleton.gameObject.SetActive (true);
		fingerSkeleton.Initialize (false);

		progressUpdateDelta = turnsPerformed = 0;

		tapDownAnimation = fingerSkeleton.Skeleton.Data.FindAnimation ("Tap_Down");
		tapDownIdleAnimation = fingerSkeleton.Skeleton.Data.FindAnimation ("Tap_Down_Idle");
		SetState (TutorialState.WaitForTouch);
	}

	/// <summary>
	/// Subscribed in the ChosingMission state to any UI button click. It unsubscribes first so a
	/// second click does nothing here, then restores side input, hides the tutorial UI, disables
	/// this component and stores completion.
	/// </summary>
	void OnTutorialCompleted ()
	{
		UIManager.instance.OnSomeButtonClicked -= OnTutorialCompleted;
		TouchController.instance.NullifySideDelta = false;
		chosingMissionHelperPosition.gameObject.SetActive (false);

		tutorialPanel.SetActive (false);
		enabled = false;
		GameSettings.SetTutorialComplete (true);
	}

	/// <summary>
	/// Changing state resets the slider, hides the tip text and stops the previous stage's
	/// coroutine and finger hint before the new stage starts its own; setting the current state
	/// again does nothing. The turning stage's car event subscriptions are added only the first
	/// time that state is entered.
	/// </summary>
	void SetState (TutorialState state)
	{
		if (currentState == state)
			return;
		currentState = state;
		learnProgress = 0;
		stateSlider.value = learnProgress;
		tipText.gameObject.SetActive (false);
		StopStateCoroutine ();
		StopFingerHelper ();
		if (state == TutorialState.WaitForTouch) {
			tutorialStateCoroutine = StartCoroutine (WaitForTouch ());
		} else if (state == TutorialState.AxcelerationLearn) {
			tutorialStateCoroutine = StartCoroutine (WaitForAxcelerationLearn ());
			PlayFingerHelperTip (FingerHelperType.Acceleration);
		}
		else if (state == TutorialState.TurningLearn) {
			tipText.gameObject.SetActive (true);
			tipText.text = "Make turns: " + turnsPerformed + "/" + countOfTutorialTurns;
			if (!turnHelperWasShown) {
				CallTurnHelper ();
				turnHelperWasShown = true;
				CarController.instance.OnTurnOrCrossroadExit += CallTurnHelper;
				CarController.instance.OnControlledTurn+=CheckTurnTutorialProgress;
			}
					stateSlider.gameObject.SetActive (true);
			TouchController.instance.NullifySideDelta = false;
		}
		else if (state == TutorialState.CoinsCollect) {
			tipText.gameObject.SetActive (true);
			tipText.text = "Collect coins: 0/" + countOfTutorialCoins;
			fingerSkeleton.gameObject.SetActive (false);

			joystickObject.SetActive (false);
			CoinsManager.instance.OnSomeCoinsPicked += CheckCoinsTutorialProgress;
			stateSlider.gameObject.SetActive (true);
			PlayTutorialSpeech (FingerHelperType.CoinsCollect);
			TouchController.instance.NullifySideDelta = false;
		} else if (state == TutorialState.ChosingMission) {
			tipText.gameObject.SetActive (false);
			MissionsController.instance.StartMissionController (false);
			UIManager.instance.ShowSpeedometer ();
				UIManager.instance.OnSomeButtonClicked += OnTutorialCompleted;

			TouchController.instance.NullifySideDelta = false;
			TouchController.Active = true;
			// Reparenting makes the (30, 60) tap position relative to the mission-choice anchor.
			fingerSkeleton.rectTransform.SetParent (chosingMissionHelperPosition);
			TapFingerHelper (new Vector2 (30, 60));
		}
	}
		
	/// <summary>
	/// Runs each frame. While the player touches before the tap is learned, the slider grows by the
	/// tap increment until the full-slider callback moves on to acceleration. Once the tap is
	/// learned, touching returns at once to acceleration or, if that is learned too, to turning.
	/// Releasing re-shows the tap hint when needed and drains the slider.
	/// </summary>
	IEnumerator WaitForTouch ()
	{
			TapTutorial ();
		PlayFingerHelperTip (FingerHelperType.Tap,25,25);
			while (true) {
			if (TouchController.IsTouchActive) {
				if (!tapLearned) {
					if (stateSlider.value < 1) {
						// Duration 0 makes this callback run inside the call, and its SetState
						// stops this coroutine.
						UpdateProgressValue (stateSlider.value + tapTutorialProgresDelta, 0f, 0f, () => {
							Game.AudioHandler.PlayMissionCompleteSound ();
							tapLearned = true;
							SetState (TutorialState.AxcelerationLearn);
						});
					}
				} else if (!axcelerationLearned)
				{
					SetState (TutorialState.AxcelerationLearn);
				}
				else {
					SetState (TutorialState.TurningLearn);
				}
			} else {
				if (!tapTutorialIsPlayig) {
						TapFingerHelper (Vector2.one * 25);
						TapTutorial();
					}
					UpdateProgressValue (stateSlider.value - progressDecrementDelta * Time.deltaTime);
				}
				yield return null;
			}
		}
	
	/// <summary>
	/// Runs each frame while touching: VerticalDelta above 0.7 grows the slider, and anything lower
	/// drains it. A full slider marks acceleration learned and moves to turning. Releasing the
	/// touch drops back to WaitForTouch, which returns here on the next touch because tapLearned is
	/// already set.
	/// </summary>
	IEnumerator WaitForAxcelerationLearn ()
	{
			TouchController.instance.NullifySideDelta = true;
		PlayTutorialSpeech (FingerHelperType.Acceleration);
			while (true) {
			if (!TouchController.IsTouchActive) {
				SetState (TutorialState.WaitForTouch);
			} else {
				if (TouchController.instance.VerticalDelta > 0.7f) {
					if (stateSlider.value < 1) {
						UpdateProgressValue (stateSlider.value + axcelerationTutorialProgressDelta, 0, 0, () => {
							Game.AudioHandler.PlayMissionCompleteSound ();
							axcelerationLearned = true;
							SetState (TutorialState.TurningLearn);
						});
					}
				} else {
					UpdateProgressValue (stateSlider.value - progressDecrementDelta * Time.deltaTime);
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Handles each coin pick in the coin stage. The shown count is clamped at the target and the
	/// slider animates over 0.3 s. When it fills, the handler unsubscribes, disables touch input
	/// and shows the mission-complete panel, whose closing leads to EndOfTutorial.
	/// </summary>
	void CheckCoinsTutorialProgress ()
	{
		pickedCoins++;
		tipText.text = "Collect coins: " + Mathf.Clamp (pickedCoins, 0, countOfTutorialCoins) + "/" + countOfTutorialCoins;
		UpdateProgressValue (pickedCoins * coinTutorialProgressDelta, 0.3f, 0.3f, () => {
			CoinsManager.instance.OnSomeCoinsPicked -= CheckCoinsTutorialProgress;
			TouchController.Active = false;
			UIManager.instance.ShowMissionCompletePanel (MissionType.Tutorial);
			UIManager.instance.OnMissionCompleteClosed += EndOfTutorial;
		});
	}

	/// <summary>
	/// Moves to mission choice and unsubscribes so later closings of the panel don't come back
	/// here.
	/// </summary>
	void EndOfTutorial ()
	{
		SetState (TutorialState.ChosingMission);
		UIManager.instance.OnMissionCompleteClosed -= EndOfTutorial;

	}

	/// <summary>
	/// Counts each controlled turn; with 4 target turns each adds 0.25. When the slider fills, the
	/// handler drops both car subscriptions, hides the helper car, spawns the city's coins and
	/// chests and starts the coin stage.
	/// </summary>
	void CheckTurnTutorialProgress ()
	{
		turnsPerformed++;
		tipText.text = "Make turns: " + turnsPerformed + "/" + countOfTutorialTurns;
		UpdateProgressValue (turnsPerformed * turnTutorialProgressDelta, 0.3f, 0f, () => {
			CarController.instance.OnTurnOrCrossroadExit -= CallTurnHelper;
			CarController.instance.OnControlledTurn-=CheckTurnTutorialProgress;
			Game.AudioHandler.PlayMissionCompleteSound ();
			HideShowHelperCar ();
			SpawnController.instance.InitializeCityCoinsAndChests ();
			SetState (TutorialState.CoinsCollect);
		});
	}

	/// <summary>
	/// Plays each tip's clip only the first time that tip is requested; later requests for the same
	/// tip do nothing.
	/// </summary>
	void PlayTutorialSpeech (FingerHelperType typeOfTutorial)
	{
		switch (typeOfTutorial) {
		case FingerHelperType.Tap:
			if (!tapSpeechWasSpeaked) {
				tapSpeechWasSpeaked = true;
				Game.AudioHandler.PlayTutorialTouchTip ();
				break;
			}
			break;

		case FingerHelperType.Acceleration:
			if (!axcelerationSpeechWasSpeaked) {
				axcelerationSpeechWasSpeaked = true;
				Game.AudioHandler.PlayTutorialAxcelTip ();
				break;
			}
			break;
		case FingerHelperType.TurnLeft:
			if (!leftTurnSpeechWasSpeaked) {
				leftTurnSpeechWasSpeaked = true;
				Game.AudioHandler.PlayTutorialTurnTip (TurnDirection.Left);
				break;
			}
			break;
		case FingerHelperType.TurnRight:
			if (!rightTurnSpeechWasSpeaked) {
				rightTurnSpeechWasSpeaked = true;
				Game.AudioHandler.PlayTutorialTurnTip (TurnDirection.Right);
				break;
			}
			break;
		case FingerHelperType.CoinsCollect:
			if (!coinsSpeechWasSpeaked) {
				coinsSpeechWasSpeaked = true;
				Game.AudioHandler.PlayTutorialCoinsCollectTip ();
				break;
			}
			break;
		}
	}

	#endregion
}
