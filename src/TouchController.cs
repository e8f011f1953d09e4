/*
 * Turns EasyTouch touches into a floating virtual joystick that drives the car. A touch start
 * places the joystick under the finger, held within a band of the screen, and may start the engine
 * sound. Touch-down moves the handle inside the joystick radius and writes joystickDelta, which
 * SideDelta and VerticalDelta expose. Touch-up hides the joystick, clears forward input and starts
 * a coroutine that calls SpeedDown every frame. The static Active and Mute properties act through
 * the singleton instance and reuse the same release and deceleration steps. The M and U keys
 * toggle Mute.
 */
using System.Collections;
using EasyTouchBundle;
using Game;
using UnityEngine;
using UnityEngine.UI;

public class TouchController : MonoBehaviour
{
   public static TouchController instance;

   [Header("References")]
   public CarController carController;
   public Image joystickBorder;
   public Image joystickHandle;
   public Canvas canvasRef;
   public UIManager uiManager;
   
   [Header("Settings")]
   [Range(0, 1)] public float controlableArea = 0.7f;
   public float maxVerticalDelta = 80f;
   [Space(5)] 
   public float timeBetweenStartCarSounds = 5f;
   public float timeBetweenGasSounds = .5f;

   public float SideDelta
   {
      get
      {
         // Steering reads are zeroed without touching the stored x, so steering returns as soon as
         // the flag is cleared.
         return nullifySideDelta ? 0f : joystickDelta.x;
      }
   }

   public float VerticalDelta
   {
      get { return joystickDelta.y; }

      set { joystickDelta = joystickDelta.SetY(value); }
   }

   public bool NullifySideDelta
   {
      get { return nullifySideDelta; }
      set { nullifySideDelta = value; }
   }
   
   public static bool Active
   {
      // These static accessors dereference instance, so they only work after Awake.
      get { return instance.enableTouchController; }

      set
      {
         instance.enableTouchController = value;

         if (!value)
         {
            instance.joystickDelta = instance.joystickDelta.SetY(0f);
            // Turning the controller off runs the same release path as lifting a finger;
            // On_TouchUp never reads its gesture, so null is accepted.
            instance.On_TouchUp(null);
            instance.EnableDisableJoystick(false);
         }
      }
   }
   
   public static bool IsTouchActive { get { return instance.isTouchActive; } }
   
   public static bool Mute
   {
      get { return instance.isMuted; }

      set
      {
         instance.isMuted = value;

         if (instance.isMuted)
         {
            // Only forward input is cleared, and a negative (braking) value is kept.
            if (instance.joystickDelta.y > 0)
            {
               instance.joystickDelta = instance.joystickDelta.SetY(0f);
            }

            instance.enableDeceleration = true;
            // The old coroutine is stopped first, so only one deceleration loop runs at a time.
            if (instance.decelerationCoroutine != null)
               instance.StopCoroutine(instance.decelerationCoroutine);
            instance.decelerationCoroutine = instance.StartCoroutine(instance.StartDeceleration());
            instance.EnableDisableJoystick(false);
         }
         else
         {
            // Unmuting shows the joystick again only if a touch is still in progress.
            instance.EnableDisableJoystick(instance.isTouchActive);
         }
      }
   }

   private bool enableTouchController = true;
   
   private Vector2 touchStartPosition;
   private Vector2 joystickDelta;
   private float joystickRadius;

   private bool enableDeceleration = false;
   private Coroutine decelerationCoroutine;
   private bool shouldPlayGasSound = true;
   private bool shouldPlayStartCarSound = false;

   private bool joystickHandleOnBorder = false;
   private bool joystickVisible = false;
   private bool isTouchActive;
   private bool nullifySideDelta;

   private float lastStopAudioTime = -10;
   private float lastGasAudioTime = -10;

   private bool isMuted = false;
   private int controllType;

   private float _controlledTurnOffset = 0.7f;

   private void Awake()
   {
      // The first instance is kept, and later copies do not replace it.
      if (instance == null)
      {
         instance = this;
      }

      // Rect width divided by 2.2, times the canvas scale: a border 220 wide at scale 1 gives a
      // radius of 100 screen pixels, slightly under half the width.
      joystickRadius = joystickBorder.rectTransform.rect.size.x / 2.2f * canvasRef.transform.localScale.x;
   }

   private void OnEnable()
   {
      EasyTouch.On_TouchUp += On_TouchUp;
      EasyTouch.On_TouchStart += On_TouchStart;
      EasyTouch.On_TouchDown += On_TouchDown;
   }

   private void Update()
   {
      if (Input.GetKeyDown(KeyCode.M))
      {
         Mute = true;
      }
      else if (Input.GetKeyDown(KeyCode.U))
      {
         Mute = false;
      }
   }

   private void OnDisable()
   {
      EasyTouch.On_TouchUp -= On_TouchUp;
      EasyTouch.On_TouchStart -= On_TouchStart;
      EasyTouch.On_TouchDown -= On_TouchDown;
   }

   private void OnDestroy()
   {
      // Removing a handler that is not subscribed does nothing, so repeating the unsubscribe after
      // OnDisable is harmless.
      EasyTouch.On_TouchUp -= On_TouchUp;
      EasyTouch.On_TouchStart -= On_TouchStart;
      EasyTouch.On_TouchDown -= On_TouchDown;
   }

   private void On_TouchStart(Gesture gesture)
   {
      if (!enableTouchController)
         return;
      
      isTouchActive = true;

      touchStartPosition = gesture.position;

      // The centre is kept at least a radius plus 8% of the width from either side. With a width
      // of 1000, a radius of 100 and a touch at x 950, the centre moves to 820.
      if (Screen.width - touchStartPosition.x < joystickRadius)
      {
         touchStartPosition = touchStartPosition.SetX(Screen.width - joystickRadius - Screen.width * .08f);
      }
      else if (touchStartPosition.x < joystickRadius)
      {
         touchStartPosition = touchStartPosition.SetX(joystickRadius + Screen.width * .08f);
      }

      // The vertical position is clamped to 20%–32% of the screen height: with a height of 2000,
      // that band is 400 to 640.
      if (touchStartPosition.y > Screen.height * .32f)
      {
         touchStartPosition = touchStartPosition.SetY(Screen.height * .32f);
      }
      else if (touchStartPosition.y < Screen.height * .20f)
      {
         touchStartPosition = touchStartPosition.SetY(Screen.height * .20f);
      }

      joystickBorder.rectTransform.position = touchStartPosition;
      joystickHandle.rectTransform.position = touchStartPosition;

      // While muted, the touch is still recorded and positioned, so unmuting during a touch shows
      // the joystick in the right place.
      if (isMuted)
         return;

      EnableDisableJoystick(true);


      // The start sound plays when the engine is off and the car is at rest, or once after
      // AllowStartCarEngineSound.
      if ((!CarController.instance.IsEngineEnabled && carController.forwardMoveCoef == 0f) || shouldPlayStartCarSound)
      {
         shouldPlayStartCarSound = false;
         Game.AudioHandler.OnCarStarting();
         CarController.instance.EnableEngineSound(true);
      }

      uiManager.HideMissionsButtons();
   }

   private void On_TouchDown(Gesture gesture)
   {
      // Drags count only if the touch started while the controller was enabled.
      if (!enableTouchController || !isTouchActive)
         return;

      if (isMuted)
         return;

      if (!joystickVisible)
         EnableDisableJoystick(true);

      Vector2 handlePosition;

      handlePosition = gesture.position;

      float touchStartPosDistance = Vector2.Distance(gesture.position, touchStartPosition);

      if (touchStartPosDistance > joystickRadius)
      {
         // Beyond the radius, the handle is pulled back onto the circle in the direction of the
         // finger.
         handlePosition = touchStartPosition + (handlePosition - touchStartPosition).normalized * joystickRadius;
      }

      // Increase gas if its off
      CarController.instance.SpeedUp();
      enableDeceleration = false;

      // Horizontal input is boosted by 1.2 and clamped: a handle 0.9 radius to the right gives
      // 1.08, which becomes 1. Vertical input is bounded by the handle clamp.
      Vector2 newDelta = new Vector2(
         Mathf.Clamp((handlePosition.x - touchStartPosition.x) * 1.2f /  joystickRadius, -1f, 1f),
         (handlePosition.y - touchStartPosition.y) / joystickRadius);

      // The flag comes from the previous drag. While the handle sat on the border, a lower y is
      // ignored unless it reaches -0.3 or below: with a previous y of 1, a new 0.2 stays at 1, but
      // -0.5 is applied.
      if (joystickHandleOnBorder)
      {
         if (newDelta.y < joystickDelta.y && newDelta.y > -.3f)
         {
            // Block brake
            newDelta = newDelta.SetY(joystickDelta.y);
         }
      }

      joystickDelta = newDelta;

      joystickHandleOnBorder = touchStartPosDistance >= joystickRadius * .95f;

      joystickHandle.transform.position = handlePosition;
   }



   private void On_TouchUp(Gesture gesture)
   {
      uiManager.ShowMissionsButtons(null);

      isTouchActive = false;

      if (joystickDelta.y > 0)
      {
         joystickDelta = joystickDelta.SetY(0f);
      }

      enableDeceleration = true;

      EnableDisableJoystick(false);

      if (decelerationCoroutine != null)
         StopCoroutine(decelerationCoroutine);
      decelerationCoroutine = StartCoroutine(StartDeceleration());
   }
   

   private IEnumerator StartDeceleration()
   {
      lastStopAudioTime = Time.time;

      // The loop ends when the car stops or when a new drag clears enableDeceleration.
      while (CarController.instance.forwardMoveCoef > 0 && enableDeceleration)
      {
         CarController.instance.SpeedDown();
         yield return null;
      }

      lastStopAudioTime = Time.time;

      // Once stopped, the steering x takes the car's sideOffset.
      joystickDelta = joystickDelta.SetX(carController.sideOffset);
   }

   public void AllowStartCarEngineSound()
   {
      shouldPlayStartCarSound = true;
   }

   private void EnableDisableJoystick(bool enable)
   {
      instance.joystickBorder.gameObject.SetActive(enable);
      instance.joystickVisible = enable;
   }

   public bool IsTurnControlled()
   {
      // The threshold is 0.7, so a SideDelta of 0.8 counts as a controlled turn, and a nullified
      // side delta never does.
      return Mathf.Abs(SideDelta) > _controlledTurnOffset;
   }
}
