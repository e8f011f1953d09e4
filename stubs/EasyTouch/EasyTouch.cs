// Stand-in for EasyTouch: the component in the scene turns the finger that the host puts on the screen (Input touches) into
// the static touch events, each with a Gesture in screen pixels: start on the first frame, down on every later frame while
// the finger stays, up when it lifts.
using UnityEngine;

namespace EasyTouchBundle
{
    public class Gesture
    {
        public int fingerIndex;
        public Vector2 position, startPosition, deltaPosition;
        public float actionTime, deltaTime;

        /// <summary>The touch point at a distance z from the main camera, in world space.</summary>
        public Vector3 GetTouchToWorldPoint(float z) => Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
    }

    public class EasyTouch : MonoBehaviour
    {
        public delegate void TouchStartHandler(Gesture gesture);
        public delegate void TouchDownHandler(Gesture gesture);
        public delegate void TouchUpHandler(Gesture gesture);

        public static event TouchStartHandler On_TouchStart;
        public static event TouchDownHandler On_TouchDown;
        public static event TouchUpHandler On_TouchUp;

        Vector2 start;
        float startTime;

        void Update()
        {
            if (Input.touchCount == 0) return;
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began) { start = touch.position; startTime = Time.time; }
            var gesture = new Gesture
            {
                fingerIndex = touch.fingerId, position = touch.position, startPosition = start, deltaPosition = touch.deltaPosition,
                actionTime = Time.time - startTime, deltaTime = Time.deltaTime,
            };
            if (touch.phase == TouchPhase.Began) On_TouchStart?.Invoke(gesture);
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) On_TouchUp?.Invoke(gesture);
            else On_TouchDown?.Invoke(gesture);
        }
    }
}
