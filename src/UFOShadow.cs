/*
 * Places a sprite shadow on the road below the UFO, sizing and fading it by the UFO's height. UFO
 * calls InitShadow once in Awake to record the starting height and scale. It then calls
 * ShadowUpdate in every LateUpdate.
 */
using UnityEngine;

public class UFOShadow : MonoBehaviour
{
    [SerializeField] private Transform _ufoTransform;
    [SerializeField] private SpriteRenderer _spRenderer;

    private float startDistanceUFO;

    private float distanceCoeficient;
    
    public Vector3 startScale;

    private float heightOfRoad = 0.51f;
    
    /// <summary>
    /// Bounds for the scale ratio; they also set the alpha range below.
    /// </summary>
    private float maxDistanceCoef = 1.1f;
    private float minDistanceCoef = 0.5f;

    public void InitShadow()
    {
        startScale = transform.localScale;
        startDistanceUFO = Vector3.Distance(_ufoTransform.position, new Vector3(_ufoTransform.position.x, heightOfRoad, _ufoTransform.position.z)); 
    }

    public void ShadowUpdate()
    {
        transform.position = new Vector3(_ufoTransform.position.x, heightOfRoad, _ufoTransform.position.z);
        
        // Only y differs between the two points, so this distance is the UFO's height above the
        // road level of 0.51.
        var newDistance = Vector3.Distance(_ufoTransform.position, new Vector3(_ufoTransform.position.x, heightOfRoad, _ufoTransform.position.z));

        // Ratio of start height to current height, clamped to 0.5–1.1; e.g. a start of 10 and a
        // current 20 gives 0.5. At road level the division gives infinity, which the clamp holds
        // at 1.1.
        distanceCoeficient = Mathf.Clamp(startDistanceUFO / newDistance, minDistanceCoef, maxDistanceCoef);

        transform.rotation = Quaternion.Euler(new Vector3(-90, _ufoTransform.rotation.eulerAngles.y, 0));
        transform.localScale = startScale * distanceCoeficient;

        var difference = maxDistanceCoef - minDistanceCoef;
        var currentDiff = distanceCoeficient - minDistanceCoef;

        // Alpha maps the ratio linearly from 0 at 0.5 to 1 at 1.1, capped at 0.65. Ratio 0.5 is
        // invisible, and ratio 1 gives 0.83, capped to 0.65.
        var finalAlpha = currentDiff / difference;
        _spRenderer.color = new Color(_spRenderer.color.r, _spRenderer.color.g, _spRenderer.color.b, Mathf.Clamp(finalAlpha, 0,0.65f));
    }
}
