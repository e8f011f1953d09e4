/*
 * Spins its object by a fixed euler rotation on every frame.
 */
using UnityEngine;

namespace OBTAVEL
{
    [AddComponentMenu("Miscellaneous/Endless Rotation")]
    [DisallowMultipleComponent]
    public class EndlessRotation : MonoBehaviour
    {
        // How fast the object is rotating in euler angles per frame
        [SerializeField] private Vector3 current_speed = Vector3.forward;
        public Vector3 speed
        {
            get { return current_speed; }
            set
            {
                current_speed = value;
                // Caches the quaternion so Update only has to multiply; assigning speed at runtime
                // rebuilds it.
                rotate_per_frame = Quaternion.Euler(current_speed);
            }
        }

        Quaternion rotate_per_frame;

        protected void Awake ()
        {
            speed = current_speed; // update rotate_per_frame value
        }

        protected void Update ()
        {
            // Right-multiplying applies the step about local axes, and the turn per second depends
            // on frame rate.
            transform.localRotation *= rotate_per_frame;
        }
    }
}
