using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A picked item (water drop, money bag) that flies from where it appeared on the screen to its panel, then goes.
/// </summary>
public class UIPickedItem : MonoBehaviour
{
    public RectTransform target;
    public float moveTime = 0.8f;

    public void MoveToUI(Action onReached)
    {
        transform.localScale = Vector3.one;
        transform.DOMove(target.position, moveTime).SetEase(Ease.InCubic).OnComplete(() =>
        {
            gameObject.SetActive(false);
            if (onReached != null)
            {
                onReached();
            }
        });
    }
}
