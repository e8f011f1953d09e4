/*
 * A coin icon that flies along a randomized linear path to a screen position and then deactivates
 * itself. OnEnable resets raycast, interactivity, alpha and scale and recomputes the target from
 * UIManager's PickedCoinsTarget, 25 units to its left, so a reused coin starts fresh.
 * MoveToCoinsUI flies to that stored target, and MoveCoin flies to a position the caller passes
 * in.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Game;

public class CoinUI : MonoBehaviour
{
    [Header("References")]
    public Image coinImageRef;
    public Button buttonRef;
    public RectTransform rectTransform;

    Vector3 coinUIPosition;

    public float coinMoveTime = 1f;

    /// <summary>
    /// Recomputes the same target position as OnEnable from UIManager.PickedCoinsTarget.
    /// </summary>
    public void Init(RectTransform targetRect)
    {
        RectTransform target = UIManager.instance.PickedCoinsTarget;
        coinUIPosition = target.position + Vector3.zero.SetX(-25);
    }

    private void OnEnable()
    {
        RectTransform target = UIManager.instance.PickedCoinsTarget;
        coinUIPosition = target.position + Vector3.zero.SetX(-25);

        coinImageRef.raycastTarget = true;
        buttonRef.interactable = true;

        coinImageRef.color = coinImageRef.color.SetAlpha(1);

        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void MoveToCoinsUI(System.Action onCompleteAction)
    {
        // Coins fly at 0.8 scale; OnEnable restores scale 1 on the next activation.
        rectTransform.localScale = new Vector3(.8f, .8f, .8f);

        var offset = coinUIPosition - rectTransform.position;

        // Waypoints are random fractions of the offset on each axis, 20–50% for the first and
        // 50–80% for the second. For an offset of (100, 200), p1 lies in x 20–50 and y 40–100, and
        // p2 in x 50–80 and y 100–160.
        var p1 = Vector3.zero.SetX(Random.Range(offset.x * 0.2f, offset.x * 0.5f)).SetY(Random.Range(offset.y * 0.2f, offset.y * 0.5f));
        var p2 = Vector3.zero.SetX(Random.Range(offset.x * 0.5f, offset.x * 0.8f)).SetY(Random.Range(offset.y * 0.5f, offset.y * 0.8f));

        Vector3[] path = new Vector3[] { transform.position + p1, transform.position + p2, coinUIPosition };
        rectTransform.DOPath(path, coinMoveTime, PathType.Linear, PathMode.Full3D, 10)
                       .SetEase(Ease.OutSine)
                       .OnComplete(()=> 
                                    {
                                        // The callback runs before the coin deactivates itself.
                                        if (onCompleteAction != null)
                                        {
                                            onCompleteAction();
                                        }

                                        gameObject.SetActive(false);
                                    });
    }

    public void MoveCoin(System.Action onCompleteAction, Vector3 finalScreenPosition, float movingTime = 1f)
    {
        rectTransform.localScale = new Vector3(.8f, .8f, .8f);

        var offset = finalScreenPosition - rectTransform.position;

        // A single waypoint anywhere from 20% to 80% along each axis of the offset, then the final
        // position.
        var p1 = Vector3.zero.SetX(Random.Range(offset.x * 0.2f, offset.x * 0.8f)).SetY(Random.Range(offset.y * 0.2f, offset.y * 0.8f));

        Vector3[] path = new Vector3[] { transform.position + p1, finalScreenPosition };
        rectTransform.DOPath(path, movingTime, PathType.Linear, PathMode.Full3D, 10)
                       .SetEase(Ease.OutSine)
                       .OnComplete(() =>
                       {
                           if (onCompleteAction != null)
                           {
                               onCompleteAction();
                           }

                           gameObject.SetActive(false);
                       });
    }

    void DisableCoin()
    {
        gameObject.SetActive(false);
    }
}
