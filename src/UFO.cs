/*
 * Drives an enemy UFO that hovers over the player car, switches lanes and beams up coins and
 * nearby objects. Appear activates it and starts a behaviour coroutine that repeats a cycle until
 * its planned time budget runs out: wait for in-flight stolen items, glide to a lane, fire the
 * beam. Disappear then plays the exit animation and hides the object. LateUpdate follows the car
 * each frame, taking x from xPosition, which the lane tween writes, and adding a forward lead from
 * a lagging movement coefficient. Beam-spawned items are tracked in _currentStealingStuff and
 * removed by their arrival callbacks, which gates lane changes and leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using OBTAVEL;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class UFO : MonoBehaviour
{
    [Header("Settings")]
    public float apperingAnimationTime;
    public float appearedTime;
    public float rayCastTime;
    public float rayActiveTime;
    public float lineChangeTime;
    [Space(5)]
    public float coinsStealPerSeconds = 3;
    [Range(0, 1)]
    public float chanceToStealRandomStaff = 0;
	
    [Space(5)]
    public Vector3 offsetFromPlayerCar;
    public Vector3 offsetFromCamera;

    [Header("References")]
    public CarController carController;
    public Transform cameraControllerTransform;
    public CoinsManager coinsManager;

    public GameObject glowLineObject;
    public GameObject sparksObject;
    public Material glowLineMaterial;
    
    public Animator animatorRef;
    [SerializeField] private UFOShadow _shadow;
    
    [Header("Dev")]
    public GameObject rayLingtObject;
	
	private Coroutine behaviourCoroutine;

    private Transform transformRef;

    private Pool ufoStealStuffPool;

    private Vector3 ufoDefaultLocalPos;
    private Quaternion ufoDefaultRotation;

    private Vector3 velocity = Vector3.zero;

    private bool updatePosition;
    private bool alreadyStealedRandomStaff = false;

    private float xPosition;

    private float leftLineX;
    private float centralLineX;
    private float rightLineX;

    /// <summary>
    /// ufoMovingCoef trails the car's movingCoef at axceleration per second. The gap, ufoCoefDelta,
    /// shifts the follow point along the car's forward axis.
    /// </summary>
    private float ufoMovingCoef;
    private float axceleration = 1f;
    private float ufoCoefDelta;

    private int disappearAminParameter;

    /// <summary>
    /// Null until the first lane choice after Appear; Disappear resets it.
    /// </summary>
    private RoadLineType? currentLineIndex;

    public LayerMask playerCarLayer;

    public bool HasStolenObject = false;
    private List<UFOStealStuff> _currentStealingStuff;

    private enum RoadLineType
    {
        Left,
        Central,
        Right
    }

    public void Awake()
    {
        _currentStealingStuff = new List<UFOStealStuff>();
        ufoDefaultLocalPos = animatorRef.transform.localPosition;
        ufoDefaultRotation = animatorRef.transform.rotation;
        transformRef = transform;
        // Lane x values are read once here, so HighwayTraficControler.instance must already exist,
        // and later lane moves are not seen.
        leftLineX = HighwayTraficControler.instance.LeftLineX;
        centralLineX = HighwayTraficControler.instance.CentralLineX;
        rightLineX = HighwayTraficControler.instance.RightLineX;
        ufoStealStuffPool = PoolManager.GetPoolByName("UFOStealStuff");
        sparksObject.SetActive(false);
        
        disappearAminParameter = Animator.StringToHash("Disappear");
        
        _shadow.InitShadow();
    }

	public void Appear()
	{
        gameObject.SetActive(true);
        behaviourCoroutine = StartCoroutine(UFOBehaviour());
    }
    
    private void LateUpdate()
    {
        if (updatePosition)
        {
            // Height and depth are smoothed toward a point in the car's local space. x is replaced
            // by xPosition, so sideways motion follows the lane tween directly.
            transformRef.position = Vector3.SmoothDamp(transformRef.position, carController.transformRef.TransformPoint(offsetFromPlayerCar + Vector3.forward * ufoCoefDelta * 5), ref velocity, .1f).SetX(xPosition);
        }

        // Moves the coefficient toward the car's value without overshooting. E.g. if the car's
        // value jumps from 0 to 1, after one 60 fps frame ufoMovingCoef is about 0.017. The delta
        // is then about -0.98, and the follow point sits about 4.9 local units back.
        if (ufoMovingCoef != carController.movingCoef)
        {
            if (ufoMovingCoef < carController.movingCoef)
            {
                ufoMovingCoef += axceleration * Time.deltaTime;
                if (ufoMovingCoef > carController.movingCoef)
                {
                    ufoMovingCoef = carController.movingCoef;
                }
            }
            else
            {
                ufoMovingCoef -= axceleration * Time.deltaTime;
                if (ufoMovingCoef < carController.movingCoef)
                {
                    ufoMovingCoef = carController.movingCoef;
                }
            }
            
        }

        ufoCoefDelta = ufoMovingCoef - carController.movingCoef;
        
        _shadow.ShadowUpdate();
    }
    
    private IEnumerator UFOBehaviour()
    {
        animatorRef.transform.localPosition = ufoDefaultLocalPos;
        animatorRef.Play("Idle");
        
		Game.AudioHandler.PlayUFOAppearSound();
        xPosition = centralLineX;

		Game.AudioHandler.PlayFearEmotion();
        updatePosition = true;
		float timer = 0;

		// timer adds each cycle's configured durations before running it, not real time, so waits
		// for stolen items cost nothing. E.g. appearedTime 10 with line, cast and active times of
		// 1, 1 and 2 starts cycles at timer 0, 4 and 8: three cycles.
		while (timer < appearedTime)
		{
			timer += lineChangeTime;
            // The UFO does not start a lane change while any stolen item is still rising toward
            // it.
            yield return new WaitUntil(() => _currentStealingStuff.Count == 0);
            yield return ChangeLine();

			timer += rayCastTime;
			timer += rayActiveTime;
			yield return CastRay();
		}

        yield return new WaitUntil(() => _currentStealingStuff.Count == 0);
        
        if(updatePosition)
			Disappear();
    }

    IEnumerator CastRay()
    {
        yield return new WaitForSeconds(rayCastTime);

        yield return SetRayEnable(true);

        alreadyStealedRandomStaff = false;
        float timer = 0;
        // Overlap checks repeat every 1 / coinsStealPerSeconds seconds. At 3 per second and
        // rayActiveTime 2, that is about six checks.
        float coinsStealTime = 1f / coinsStealPerSeconds;
        
        while (timer < rayActiveTime)
        {
            // A 1-unit cube under the UFO at the car's height plus 0.5, limited to playerCarLayer.
            var colls = Physics.OverlapBox(transform.position.SetY(carController.transformRef.position.y+0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Quaternion(), playerCarLayer);

            foreach (var c in colls)
            {
                // Each check that hits the Player collider steals one coin item from the car's
                // position.
                if (c.tag == "Player")
                {
                    var newStealingObject = ufoStealStuffPool.GetPooledObject(carController.transformRef.position, true).GetComponent<UFOStealStuff>();
                    // Added before the flight starts and removed by the arrival callback;
                    // UFOBehaviour waits on this list.
                    _currentStealingStuff.Add(newStealingObject);
                    newStealingObject.MoveToUFO(this, true, () =>
                    {
                        _currentStealingStuff.Remove(newStealingObject);
                    });
                }
                else if(!alreadyStealedRandomStaff && !c.name.Equals("BumperTrigger"))
                {
                    // The first other collider in a beam, unless it is named BumperTrigger, sets
                    // the flag whether or not the roll succeeds. So each beam rolls at most once
                    // for a random item.
                    alreadyStealedRandomStaff = true;

                    if (Random.Range(0f, 1f) <= chanceToStealRandomStaff)
                    {
                        var newStealingObject = ufoStealStuffPool
                            .GetPooledObject(c.gameObject.transform.position, true).GetComponent<UFOStealStuff>();
                        _currentStealingStuff.Add(newStealingObject);
                        newStealingObject.MoveToUFO(this, false, () =>
                        {
                            _currentStealingStuff.Remove(newStealingObject);
                        });
                    }
                }
            }

            yield return new WaitForSeconds(coinsStealTime);
            timer += coinsStealTime;
        }

        yield return SetRayEnable(false);
    }
    
    IEnumerator SetRayEnable(bool enableStateOfRay)
    {
        // Both directions animate over 0.2 s. Switching on, texture tiling y goes from 0.5 to 1
        // and the beam's x/z scale from 0 to 6, with y fixed at 9. Switching off, tiling goes from
        // 1 to 0 and scale from 6 to 1. Final values are set after each loop because the last
        // frame stops short of the end.
        float tilingValueY = 0.5f;
        float timer = 0;
        float tilingAnimationTime = 0.2f;

        if (enableStateOfRay)
        {
            rayLingtObject.SetActive(true);
            AudioController.PlaySound("alien_ray_sound", StreamGroup.FX, 1f, true);
            glowLineObject.transform.localScale = new Vector3(0, 9, 0);

            while (timer < tilingAnimationTime)
            {
                glowLineMaterial.SetTextureScale("_MainTex", new Vector2(1, tilingValueY));
                tilingValueY = Mathf.Lerp(0.5f, 1, timer / tilingAnimationTime);
                glowLineObject.transform.localScale = new Vector3(Mathf.Lerp(0, 6, timer/tilingAnimationTime), 9,Mathf.Lerp(0, 6, timer/tilingAnimationTime));
                timer += Time.deltaTime;
                yield return null;
            }
            
            glowLineMaterial.SetTextureScale("_MainTex", new Vector2(1, 1));
            glowLineObject.transform.localScale = new Vector3(6, 9, 6);
            sparksObject.SetActive(true);
        }
        else
        {
            timer = 0;
            tilingValueY = 1;
            sparksObject.SetActive(false);
            // Sparks and the looping sound stop before the shrink animation starts.
            AudioController.StopSound("alien_ray_sound");
            
            while (timer < tilingAnimationTime)
            {
                glowLineMaterial.SetTextureScale("_MainTex", new Vector2(1, tilingValueY));
                tilingValueY = Mathf.Lerp(1, 0, timer / tilingAnimationTime);
                glowLineObject.transform.localScale = new Vector3(Mathf.Lerp(6, 1, timer/tilingAnimationTime), 9,Mathf.Lerp(6, 1, timer/tilingAnimationTime));
                timer += Time.deltaTime;
                yield return null;
            }

            glowLineMaterial.SetTextureScale("_MainTex", new Vector2(1, 0));
            
            rayLingtObject.SetActive(false);
        }
    }

    private IEnumerator ChangeLine()
    {
        float targetLineX = GetLineToChange();

        // When the chosen lane is the current one, the coroutine ends at once with no sound or
        // wait.
        if (xPosition != targetLineX)
        {
			Game.AudioHandler.PlayUFOMovingSound();
            // The DOTween float writes xPosition each update for lineChangeTime. The wait below
            // matches that duration, so the cycle resumes when the glide ends.
            DOVirtual.Float(xPosition, targetLineX, lineChangeTime, x =>
			{
				xPosition = x;
			});
            yield return new WaitForSeconds(lineChangeTime);
        }
    }

    float GetLineToChange()
    {
        // Three lanes, counted from the enum.
        int avaliableLinesCount = Enum.GetNames(typeof(RoadLineType)).Length;
        
        float xValue = 0;
        
        RoadLineType line = RoadLineType.Central;

        // The first choice after Appear can be any lane. UFOBehaviour starts at the central x, so
        // choosing Central produces no glide.
        if (currentLineIndex == null)
        {
            line = (RoadLineType) Random.Range(0, avaliableLinesCount);
        }
        else
        {
            // line starts as Central, so this loop re-rolls only when the current lane is Central.
            // From Left or Right the choice is always Central; from Central it is Left or Right at
            // random, e.g. Right, Central, Left, Central.
            while (currentLineIndex == line)
            {
                line = (RoadLineType) Random.Range(0, avaliableLinesCount);
            }
        }

        currentLineIndex = line;
        
        switch (currentLineIndex)
        {
            case RoadLineType.Left:
                xValue = leftLineX;
                break;
            case RoadLineType.Right:
                xValue = rightLineX;
                break;
            case RoadLineType.Central:
                xValue = centralLineX;
                break;
        }

        return xValue;
    }

    public void Disappear()
    {
        // A null coroutine means the UFO is already leaving or never appeared, so repeated calls
        // do nothing.
        if (behaviourCoroutine == null)
            return;

        StopCoroutine(behaviourCoroutine);
        behaviourCoroutine = null;
        // Stopped while the beam was on, the behaviour never switched it off.
        if (rayLingtObject.activeSelf)
            StartCoroutine(SetRayEnable(false));
        
        // Cleared so the next Appear makes a fresh first lane choice.
        currentLineIndex = null;

        animatorRef.SetTrigger(disappearAminParameter);
        // The hide step waits for the DisappearNew clip's length so the animation finishes first.
        float waitTime = Utils.GetClipLength(animatorRef, "DisappearNew");
        
        StartCoroutine(Waiter(waitTime, () =>
        {
            // Following stops only here, which keeps the UFO over the car during the exit
            // animation. The animator transform is then restored for the next Appear.
            updatePosition = false;
            
            HighwayController.instance.OnUFODisappeared();
            
            gameObject.SetActive(false);
            animatorRef.transform.localPosition = ufoDefaultLocalPos;
            animatorRef.transform.rotation = ufoDefaultRotation;
        }));
    }
    
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.J))
            Disappear();
    }

    private IEnumerator Waiter(float timeToWait, Action onWaitEnd)
    {
        yield return new WaitForSeconds(timeToWait);
        
        if(onWaitEnd != null)
            onWaitEnd();
    }
}
