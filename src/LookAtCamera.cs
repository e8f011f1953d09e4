using UnityEngine;

/// <summary>
/// Keeps a flat character turned to the camera, about the vertical axis only.
/// </summary>
public class LookAtCamera : MonoBehaviour, IUpdatableComponent
{
    private Camera _camera;

    public void SetCameraToLook(Camera cameraToLook)
    {
        _camera = cameraToLook;
    }

    public void InitComponent()
    {
        SetCameraToLook(Camera.main);
    }

    public void UpdateComponent()
    {
        if (_camera == null)
            return;
        transform.rotation = Quaternion.Euler(0, _camera.transform.eulerAngles.y, 0);
    }
}
