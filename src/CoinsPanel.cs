using System.Collections;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coins counter at the top of the screen: the coin icon that flying coins aim at, and the amount.
/// </summary>
public class CoinsPanel : MonoBehaviour
{
    public Image CoinsImage;
    public Text coinsText;

    private Coroutine _scaleAnimation;
    private Tween _punch;

    /// <summary>
    /// animate gives the amount a short punch.
    /// </summary>
    public void UpdateCoinsText(int coins, bool animate = true)
    {
        coinsText.text = coins.ToString();
        if (animate && gameObject.activeInHierarchy)
        {
            _punch.KillIfPlaying(true);
            _punch = coinsText.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 4);
        }
    }

    /// <summary>
    /// The coin icon pulses while the amount counts, until StopCoinsScaleAnimation; without loop it pulses once.
    /// </summary>
    public void StartCoinsScaleAnimation(bool loop)
    {
        StopCoinsScaleAnimation();
        if (gameObject.activeInHierarchy)
        {
            _scaleAnimation = StartCoroutine(ScaleAnimation(loop));
        }
    }

    public void StopCoinsScaleAnimation()
    {
        if (_scaleAnimation != null)
        {
            StopCoroutine(_scaleAnimation);
            _scaleAnimation = null;
        }
        CoinsImage.transform.localScale = Vector3.one;
    }

    IEnumerator ScaleAnimation(bool loop)
    {
        do
        {
            CoinsImage.transform.localScale = Vector3.one;
            yield return CoinsImage.transform.DOPunchScale(Vector3.one * 0.15f, 0.3f, 2).WaitForCompletion();
        }
        while (loop);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
