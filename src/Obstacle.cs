using UnityEngine;

/// <summary>
/// A roadblock beside a city line. Its child trigger carries the "Obstacle" tag that cars react to.
/// </summary>
public class Obstacle : MonoBehaviour
{
    /// <summary>
    /// Breaks the obstacle with the destroy effect.
    /// </summary>
    public void DestroyObstacle()
    {
        if (!gameObject.activeSelf)
            return;

        Pool particles = PoolManager.GetPoolByName("DestroyParticle");
        if (particles != null)
        {
            particles.GetPooledObject(transform.position);
        }
        gameObject.SetActive(false);
    }
}
