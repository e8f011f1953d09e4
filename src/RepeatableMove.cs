using UnityEngine;

/// <summary>
/// Drifts a UI element sideways at a steady speed; past one bound it comes back in at the other.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RepeatableMove : MonoBehaviour
{
    public float speed = 20f;
    public float leftBound = -800f;
    public float rightBound = 800f;

    RectTransform _rectTransform;

    public void UpdatePosition()
    {
        if (_rectTransform == null)
            _rectTransform = (RectTransform)transform;

        Vector2 position = _rectTransform.anchoredPosition;
        position.x += speed * Time.deltaTime;

        if (position.x > rightBound)
            position.x -= rightBound - leftBound;
        else if (position.x < leftBound)
            position.x += rightBound - leftBound;

        _rectTransform.anchoredPosition = position;
    }
}
