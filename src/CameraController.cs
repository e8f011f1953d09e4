/*
 * Positions one camera according to a mode. In City and FollowModel modes, LateUpdate smooth-damps
 * toward a separate CameraTarget transform. In Highway mode it places the camera behind the car at
 * a fixed X. FireFight and TaxiCutscene have no LateUpdate branch, so a direct pose, tweens or
 * coroutines drive the camera there. Assigning CameraMode goes through SetCameraMode, which
 * reconfigures the CameraTarget, starts clip-plane or cutscene work and records the mode being
 * left so ResetToPreviousCameraMode can return to it. The transition methods interpolate the far
 * clip plane and the global fog distances over a given time.
 */
using System;
using System.Collections;
using DG.Tweening;
using Game;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    // Unity SerializeFields
    public float smoothTime = 0.3F;
    public float farClipPlaneCity = 200;
    public float fogStartCity = 100;
    public float fogEndCity = 182;
    
    public float xRotationOffset = 25;
    public float farClipPlaneHighway = 140;
    public float fogStartHighway = 100;
    public float fogEndHighway = 182;

    [SerializeField] private Transform _taxiLeftDoorCamPos;
    [SerializeField] private Transform _taxiLeftDoorLookPos;

    
    /// <summary>
    /// SmoothDamp velocity state shared by the City and FollowModel branches, so it carries over
    /// when switching between them.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    // Private Fields
    private bool isCityMode = true;
    /// <summary>
    /// The X coordinate the camera holds on the highway, read from HighwayController.HighwayCenter
    /// each time Highway mode is entered.
    /// </summary>
    private float constantXValue;
    private float defaultNearClipPlane;
    private float _cameraMoveToSideSpeed;
    
    // Public Fields
    public static CameraController instance;
    public Transform carTransform;
    public Camera cameraRef;
    public CameraTarget cameraTarget;

    [Header( "Sity settings" )]
    public Vector3 cameraOffsetCity;
    public Vector3 cameraLookOffset;
    [Header( "Highway settings" )]
    public Vector3 cameraOffsetHighway;
    /// <summary>
    /// Working copy of cameraOffsetHighway whose Z the monster-look methods tween; entering Highway
    /// mode resets it to cameraOffsetHighway.
    /// </summary>
    public Vector3 currentOffsetHighway;

    public Action OnCameraTransition;
    
    private Transform target;
    private Transform carModeTransform;
    private Transform transformRef;

    private bool onTransition;
    private bool lookAtCar;
    /// <summary>
    /// True for two seconds after entering Highway mode, making the camera ease toward its highway
    /// position instead of snapping.
    /// </summary>
    private bool onHighwayModeJustEnabled;
    
    public CameraMode PreviousCameraMode { get; private set; }
    private CameraMode cameraMode;
    /// <summary>
    /// The model transform is cached before SetCameraMode because the FollowModel branch of
    /// LateUpdate reads carModeTransform; this happens even when the mode is unchanged.
    /// </summary>
    public CameraMode CameraMode
    {
        get => cameraMode;
        set
        {
            if( value == CameraMode.FollowModel )
            {
                carModeTransform = CarController.instance.CarModel.transform;
            }
            SetCameraMode( value );
        }
    }
    
    public Vector3 cutsceneCameraRotationOffset;
    
    private Vector3 tempOffset;
    private bool freezeRotation;
    private bool shakingCamera;

    public GameObject cube;

    private bool LookAtMonster;

    private void Awake()
    {
        instance = this;
        transformRef = transform;

        // Captured once so RevertTaxiSettings can restore it after the taxi cutscene pushes the
        // near plane to 5.
        defaultNearClipPlane = cameraRef.nearClipPlane;
        target = cameraTarget.transform;
        _cameraMoveToSideSpeed = 50f;
    }

    private void Start()
    {
        cameraTarget.Offset = cameraOffsetCity;
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so the camera follows the car's position for the
        // current frame.
        if( cameraMode == CameraMode.City )
        {
            transformRef.position = Vector3.SmoothDamp( transformRef.position, target.position,
                ref velocity, smoothTime );
            
            // With frozen rotation the look point comes from the car; otherwise the city offset is
            // undone in target-local space and the look offset is applied there.
            if( freezeRotation )
            {
                Vector3 lookAtPoint = carTransform.TransformPoint( cameraLookOffset );
                transformRef.LookAt( lookAtPoint ); 
            }
            else
            {
                Vector3 lookAtPoint = target.TransformPoint( -cameraOffsetCity + cameraLookOffset );
                transformRef.LookAt( lookAtPoint ); 
            }

          
        }
        else if( cameraMode == CameraMode.Highway )
        {
            // While shaking, only Z follows the car, so the X and Y displacement from
            // DOShakePosition is not overwritten.
            if( shakingCamera )
            {
                transformRef.position = transformRef.position
                    .SetZ( carTransform.position.z + currentOffsetHighway.z );
            }
            else
            {   
                Vector3 newPos = ( carTransform.position + currentOffsetHighway ).SetX( constantXValue );
                if( onHighwayModeJustEnabled )
                {
                    // Closes 70% of the remaining gap each frame: 10 units away leaves 3 after one
                    // frame and 0.9 after two.
                    newPos = Vector3.Lerp( transformRef.position, newPos, 0.7f );    
                }
                transformRef.position = newPos;
            }
            
            if( lookAtCar )
            {
                transformRef.LookAt( carTransform.transform );

                // LookAt sets the yaw toward the car, then the pitch is forced back to
                // xRotationOffset.
                transformRef.localEulerAngles = transformRef.localEulerAngles.SetX( xRotationOffset );
            }
            else if( LookAtMonster )
            {
                // Aims at the monster at height 7.5, zeroes the yaw, then blends 10% of the way
                // from last frame's rotation.
                Vector3 currentRotation = transformRef.localEulerAngles;
                Transform lookPos = CrossroadMonstersController.instance.currentMonster.transform;
                
                transformRef.LookAt( lookPos.position.SetY(7.5f ));
                transform.localEulerAngles = transformRef.localEulerAngles.SetY( 0 );
                transformRef.localEulerAngles = Vector3.Lerp( currentRotation, transformRef.localEulerAngles, 0.1f );
            }
        }
        else if( cameraMode == CameraMode.FollowModel )
        {
            // Half the smooth time makes the camera track the car model more tightly than in City
            // mode.
            transformRef.position = Vector3.SmoothDamp( transformRef.position, target.position,
                ref velocity, smoothTime / 2f );

            Vector3 lookAtPoint = carModeTransform.TransformPoint( cameraLookOffset );
            transformRef.LookAt( lookAtPoint );
        }
    }

    public void LookAtCar( bool value )
    {
        lookAtCar = value;

        if( lookAtCar == false )
        {
            // Releasing the car tweens over two seconds to pitch xRotationOffset with zero yaw and
            // roll.
            transformRef.DORotate( Vector3.zero.SetX( xRotationOffset ), 2f );
        }
    }
    
    public void FreezeRotation( bool value )
    {
        freezeRotation = value;
    }

    private void SetCameraMode( CameraMode modeToEnable )
    {
        // Re-selecting the current mode does nothing, so PreviousCameraMode changes only on a real
        // switch.
        if( modeToEnable == cameraMode )
        {
            return;
        }

        // Leaving the taxi cutscene starts restoring the near clip plane before the new mode is
        // configured.
        if( cameraMode == CameraMode.TaxiCutscene )
        {
            RevertTaxiSettings();
        }
        
        if( modeToEnable == CameraMode.City )
        {
            cameraTarget.SetCarAsTarget();
            cameraTarget.Offset = cameraOffsetCity;

            cameraTarget.Enable = true;
            
            StartCoroutine( SetFarClipPlane( farClipPlaneCity, 0.5f ) );
        }
        else if( modeToEnable == CameraMode.Highway )
        {
            cameraTarget.SetCarAsTarget();
            // The target is disabled because the highway branch of LateUpdate positions the camera
            // from carTransform directly.
            cameraTarget.Enable = false;
            
            transform.rotation = Quaternion.Euler( new Vector3( xRotationOffset, 0f ) );
            constantXValue = HighwayController.HighwayCenter;

            currentOffsetHighway = cameraOffsetHighway;

            onHighwayModeJustEnabled = true;

            // Clears the easing flag after two seconds, even if the mode has changed again in the
            // meantime.
            StartCoroutine( Waiter( 2f, () =>
            {
                onHighwayModeJustEnabled = false;
            } ) );
        }
        else if( modeToEnable == CameraMode.FollowModel )
        {
            cameraTarget.Enable = true;
            cameraTarget.SetCarModelAsTarget();
        }
        else if( modeToEnable == CameraMode.TaxiCutscene )
        {
            SetCameraCutscenePosition();
        }
        
        PreviousCameraMode = cameraMode;
        cameraMode = modeToEnable;
    }

    public void LookAtHighwayMonster( float lookChangeTime )
    {
        LookAtMonster = true;

        // Moves the Z offset 10 units lower over lookChangeTime: an offset Z of -15 becomes -25.
        DOVirtual.Float( currentOffsetHighway.z, currentOffsetHighway.z - 10f, lookChangeTime, ( value ) =>
        {
            currentOffsetHighway.z = value;
        } );
    }

    public void StopLookingAtHighwayMonster()
    {
        LookAtMonster = false;
        
        // Returns to the highway pitch and restores the configured Z offset, both over one second.
        transform.DOLocalRotate( Vector3.zero.SetX( xRotationOffset ), 1f );

        DOVirtual.Float( currentOffsetHighway.z, cameraOffsetHighway.z, 1f, ( value ) =>
        {
            currentOffsetHighway.z = value;
        } );
    }
    
    public void ShakeCamera( float strength = 1.5f )
    {
        shakingCamera = true;
        
        // Shakes for 0.5 s with vibrato 10, randomness 90 and no snapping, then lets the highway
        // branch resume full positioning.
        transform.DOShakePosition( 0.5f, strength, 10, 90, false ).OnComplete( () =>
        {
            shakingCamera = false;
        } );
    }

    /// <summary>
    /// Neither transition method changes CameraMode; they only blend the target offset, the far
    /// plane and the fog over transitionTime.
    /// </summary>
    public void CityToHighwayTransition( float transitionTime )
    {
        cameraTarget.LerpOffset( cameraOffsetHighway, transitionTime );

        StartCoroutine( SetFarClipPlane( farClipPlaneHighway, transitionTime ) );
        StartCoroutine( SetFogSettings( fogStartHighway,fogEndHighway, transitionTime ) );
    }

    public void HighwayToCityTransition( float transitionTime )
    {
        cameraTarget.LerpOffset( cameraOffsetCity, transitionTime );

        StartCoroutine( SetFarClipPlane( farClipPlaneCity, transitionTime ) );
        StartCoroutine( SetFogSettings( fogStartCity, fogEndCity, transitionTime ) );
    }

    /// <summary>
    /// Interpolates linearly from the current value. For example, 200 to 140 over 2 s gives 170 at
    /// 1 s. The final assignment lands exactly on the value despite timer overshoot, and also when
    /// time is zero and the loop is skipped.
    /// </summary>
    private IEnumerator SetFarClipPlane( float value, float time )
    {
        float timer = 0;
        float startValue = cameraRef.farClipPlane;
        float delta = value - cameraRef.farClipPlane;
        while( timer < time )
        {
            cameraRef.farClipPlane = startValue + delta * timer / time;
            timer += Time.deltaTime;
            yield return null;
        }

        cameraRef.farClipPlane = value;
    }

    /// <summary>
    /// Moves the fog start and fog end distances in step over the same time, with the same final
    /// exact assignment.
    /// </summary>
    private IEnumerator SetFogSettings( float startValue, float endValue, float time )
    {
        float timer = 0;
        float initStartValue = RenderSettings.fogStartDistance;
        float initEndValue = RenderSettings.fogEndDistance;
        float startDelta = startValue - initStartValue;
        float endDelta = endValue - initEndValue;

        while( timer < time )
        {
            RenderSettings.fogStartDistance = initStartValue + startDelta * timer / time;
            RenderSettings.fogEndDistance = initEndValue + endDelta * timer / time;
            timer += Time.deltaTime;
            yield return null;
        }

        RenderSettings.fogStartDistance = startValue;
        RenderSettings.fogEndDistance = endValue;
    }

    /// <summary>
    /// FireFight has no LateUpdate branch, so the pose copied from the house persists until the
    /// mode changes.
    /// </summary>
    public void InitializeFireFightCamera( HouseWithFire houseWithFire )
    {
        CameraMode = CameraMode.FireFight;
        transformRef.position = houseWithFire.cameraPosition.position;
        transformRef.rotation = houseWithFire.cameraPosition.rotation;
    }
    
    private void SetCameraCutscenePosition()
    {
        float time = 0.7f;
        // Pulls the near plane out to 5 over 0.7 s while the camera moves beside the taxi door.
        DOVirtual.Float( cameraRef.nearClipPlane, 5f, time, value =>
        {
            cameraRef.nearClipPlane = value;
        } );
        
        StartCoroutine( MoveCameraToPoint( _taxiLeftDoorCamPos.position ) );
    }

    private IEnumerator MoveCameraToPoint( Vector3 positionToMove )
    {
        // MoveTowards lands exactly on the point once it is within one step, so the squared
        // distance reaches zero and the loop ends. Movement is at 50 units per second, and the
        // camera faces the door look point on every frame.
        var sqrDistanceLeft = ( transform.position - positionToMove ).sqrMagnitude;
        
        while( sqrDistanceLeft > float.Epsilon )
        {
            transform.position = Vector3.MoveTowards( transform.position, positionToMove,
                _cameraMoveToSideSpeed * Time.deltaTime );

            sqrDistanceLeft = ( transform.position - positionToMove ).sqrMagnitude;
            
            transformRef.LookAt( _taxiLeftDoorLookPos );
            
            yield return null;
        }
    }

    private void RevertTaxiSettings()
    {
        DOVirtual.Float( cameraRef.nearClipPlane, defaultNearClipPlane, 0.5f, value =>
        {
            cameraRef.nearClipPlane = value;
        } );
    }

    public void ResetToPreviousCameraMode()
    {
        // Going through the property reacquires the car model for FollowModel. Because the mode
        // just left becomes the previous one, two calls toggle between two modes.
        CameraMode = PreviousCameraMode;
    }

    /// <summary>
    /// Runs the callback after a scaled-time delay; the callback may be null.
    /// </summary>
    private IEnumerator Waiter( float timeToWait, Action OnWaitEnd )
    {
        yield return new WaitForSeconds( timeToWait );
        OnWaitEnd?.Invoke();
    }
}
