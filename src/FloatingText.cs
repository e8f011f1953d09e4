using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A word of praise that rises from a point on the screen and fades.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public Text text;

    private Tween _rise;
    private Tween _fade;

    public void SetPosition(Vector3 screenPosition)
    {
        transform.position = screenPosition;
    }

    /// <summary>
    /// Rises by `height` pixels over `duration` seconds while fading out.
    /// </summary>
    public void Show(string message, float height, float duration)
    {
        _rise.KillIfPlaying();
        _fade.KillIfPlaying();
        text.text = message;
        text.color = text.color.SetAlpha(1);
        gameObject.SetActive(true);
        _rise = transform.DOMove(transform.position.AddToY(height), duration).SetEase(Ease.OutSine);
        _fade = text.DOFade(0, duration).SetEase(Ease.InCubic).OnComplete(() => gameObject.SetActive(false));
    }
}
