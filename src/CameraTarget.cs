using DG.Tweening;
using Extensions;
using UnityEngine;

/// <summary>
/// The point the city camera follows: Offset behind and above the car (or its model), turned with the car's heading.
/// The heading is taken when a turn ends (TurnToMoveChange), so the camera swings round after the turn, not during it.
/// </summary>
public class CameraTarget : MonoBehaviour
{
    public Transform carTransform;
    public float turnChangeTime = 0.6f;

    [SerializeField]
    private Vector3 _offset;
    private bool _enabled = true;
    private Transform _target;
    private Quaternion _heading = Quaternion.identity;
    private Tween _headingTween;
    private Tween _offsetTween;

    public Vector3 Offset
    {
        get { return _offset; }
        set
        {
            _offsetTween.KillIfPlaying();
            _offset = value;
        }
    }

    /// <summary>
    /// While disabled the target stays where it is.
    /// </summary>
    public bool Enable
    {
        set { _enabled = value; }
    }

    private void Awake()
    {
        _target = carTransform;
        _heading = YawOf(carTransform);
    }

    private void LateUpdate()
    {
        if (!_enabled || _target == null)
            return;

        transform.rotation = _heading;
        transform.position = _target.position + _heading * _offset;
    }

    public void SetCarAsTarget()
    {
        _target = carTransform;
    }

    public void SetCarModelAsTarget()
    {
        _target = CarController.instance.CarModel.transform;
    }

    public void LerpOffset(Vector3 newOffset, float time)
    {
        _offsetTween.KillIfPlaying();
        Vector3 from = _offset;
        _offsetTween = DOTween.To(() => 0f, t => _offset = Vector3.Lerp(from, newOffset, t), 1f, time).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Turns to the car's new heading.
    /// </summary>
    public void TurnToMoveChange()
    {
        _headingTween.KillIfPlaying();
        Quaternion from = _heading;
        Quaternion to = YawOf(carTransform);
        _headingTween = DOTween.To(() => 0f, t => _heading = Quaternion.Slerp(from, to, t), 1f, turnChangeTime).SetEase(Ease.InOutSine);
    }

    static Quaternion YawOf(Transform t)
    {
        return t == null ? Quaternion.identity : Quaternion.Euler(0, t.eulerAngles.y, 0);
    }
}
