/*
 * Spawns AI traffic on a three-lane highway around the player car and exposes itself as a
 * singleton to other scripts. Start fetches seventeen car pools by name and hooks each pooled
 * car's disable event. SetTraficEnableState sets the shared active flag and starts two coroutines:
 * one spawns same-direction cars behind the player and the other spawns oncoming cars ahead, until
 * active turns false. GenerateCar checks a lane's spawn point for overlaps before taking a car
 * from a random pool. AreAllCarsDisabled reports when every car under carsObjectsTransform is
 * inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class HighwayTraficControler : MonoBehaviour
{
    public static HighwayTraficControler instance;

    [Header("Settings")]
	public float traficHardness;
	[Space]
	public float averageCreationTime = 3;
	[Range(0, 1)]
	public float persentsOfCounterCars = 0.5f;
	[Range(0, 1)]
	public float randomless;

	/// <summary>
	/// Static shortcut to the instance's serialized flag. Both accessors need instance to be
	/// assigned by Awake first, and the generators poll it every frame to know when to stop.
	/// </summary>
	public static bool active
	{
		get{ return instance.isTraficControllerActive; }
		set { instance.isTraficControllerActive = value; }
	}

    [Header("References")]
    public Transform leftLineTransform;
	public float LeftLineX => leftLineTransform.position.x;
	public Transform centralLineTransform;
	public float CentralLineX => centralLineTransform.position.x;
	public Transform rightLineTransform;
	public float RightLineX => rightLineTransform.position.x;

	[Space(5)]
	public Transform backEdgePosition;
	public Transform frontEdgePosition;

	[Space(5)]
	public Transform carsObjectsTransform;
	
	[SerializeField] private bool isTraficControllerActive;
	private bool poolsInited;

	/// <summary>
	/// InitPools fills this with one pool for each index from 0 to carsCount - 1, and GenerateCar
	/// indexes it at random.
	/// </summary>
	private List<Pool> carsToSpawnPools = new List<Pool>();
	private int carsCount = 17;

	/// <summary>
	/// Spacing in world units between spawned cars. Awake derives it from creation time and the
	/// autopilot's average speed.
	/// </summary>
	private float averageDistance;

	[Header("Debug")]
	public bool showGizmos;
	
	public System.Action OnAllCarsDisabled;

	public delegate void TraficEvent();
	public static event TraficEvent OnFreeze;
	public static event TraficEvent OnUnfreeze;

	public float speed;

    private void Awake()
    {
        // The first controller to wake keeps the singleton; later ones still compute their own
        // spacing. With averageCreationTime 3 and an average move speed of 10, averageDistance is
        // 30.
        if (instance == null)
        {
            instance = this;
        }

		averageDistance = averageCreationTime * CarAutopilot.averageMoveSpeed;
	}
    // Start is called before the first frame update
    void Start()
    {
		InitPools();
	}

	private void InitPools()
	{
		// This guard keeps repeated calls from subscribing AreAllCarsDisabled to the same car
		// twice.
		if(poolsInited)
			return;

		for(int i = 0; i < carsCount; ++i)
		{
			carsToSpawnPools.Add(PoolManager.GetPoolByName("Car" + i));
		}

		for(int s = 0; s < carsToSpawnPools.Count; ++s)
		{
			Pool pool = carsToSpawnPools[s];

			int poolSize = pool.pooledObjects.Count;

			for(int j = 0; j < poolSize; ++j)
			{
				// Only cars already in a pool at this point get subscribed, and each one reports
				// back when it is disabled.
				pool.pooledObjects[j].GetComponent<CarAutopilot>().OnCarDisabled += AreAllCarsDisabled;
			}
		}

		poolsInited = true;
	}

	public void SetTraficEnableState(bool enableState, bool setStateImidiately = false)
	{
		active = enableState;
		
		// Each call with true starts another pair of generators. They run until active becomes
		// false, which ends them on their next frame.
		if(active)
		{
			StartTraficController();
			if (setStateImidiately)
			{
				SetCarsActiveState(true);
			}

		}
		else
		{
            if (setStateImidiately)
            {
                SetCarsActiveState(false);
            }

        }

        active = enableState;

        // With the immediate flag, every direct child of carsObjectsTransform is shown or hidden
        // at once. Without it, cars already on the road keep their state.
        if (setStateImidiately)
		{
            foreach (Transform car in carsObjectsTransform)
            {
                car.gameObject.SetActive(enableState);
            }
        }
	}
	
	void OnTraficControllerActiveChange()
	{
		if (isTraficControllerActive)
		{
			StartTraficController();
		}
		else
		{
			StopTraficController();
		}
	}

	void StartTraficController()
	{
		if (!poolsInited)
		{
			InitPools();		
		}

		StartCoroutine(PassingTraficGenerator());
		StartCoroutine(OppositeTraficGenerator());
	}

	IEnumerator PassingTraficGenerator()
	{
		// Same-direction cars are spaced 1.5 times the average distance, e.g. 45 units when
		// averageDistance is 30.
		float currentDistance = averageDistance * 1.5f;

		while(active)
		{
			GenerateCar();

			var lastTime = Time.timeSinceLevelLoad;
			float timeBetweenSpawns = 0;

			while(active)
			{
				// The spawn interval follows the relative speed between player and traffic. At
				// player speed 25 and average 10, relative speed 15 gives 45 / 15 = 3 s. When the
				// speeds match, the division yields infinity and no car spawns until they differ.
				speed = Mathf.Abs(CarController.instance.GetCurrentSpeed() - CarAutopilot.averageMoveSpeed);
			
				timeBetweenSpawns = currentDistance / speed;

				if(lastTime + timeBetweenSpawns < Time.timeSinceLevelLoad)
				{
					GenerateCar();
					lastTime = Time.timeSinceLevelLoad;
				}

				yield return null;
			}
		}
	}

	IEnumerator OppositeTraficGenerator()
	{
		// Oncoming cars use three times the average spacing, and their interval uses the closing
		// speed, player plus traffic.
		float currentDistance = averageDistance * 3;
		float timeBetweenSpawns = 0;
		GenerateCar(true);
		float averMS = CarController.instance.GetCurrentSpeed();
		float lastTime = Time.timeSinceLevelLoad;
		float randomOffset = 0;
		int frames = 1;
		while(active)
		{
			frames++;
			// Running mean of player speed since the last spawn; frames counts samples, so each
			// new speed is weighted 1/frames. E.g. 90 units at a mean of 20 plus 10 gives one car
			// every 3 s.
			averMS = averMS + (CarController.instance.GetCurrentSpeed() - averMS) / frames;
			timeBetweenSpawns = currentDistance / (averMS + CarAutopilot.averageMoveSpeed);

			if( lastTime +timeBetweenSpawns + randomOffset < Time.timeSinceLevelLoad)
			{
				GenerateCar(true);
				// The next interval is jittered by up to plus or minus the current interval times
				// randomless. At 3 s and randomless 0.5, the offset falls between -1.5 and 1.5 s.
				// The mean then restarts from the current speed.
				randomOffset = UnityEngine.Random.Range(-timeBetweenSpawns, timeBetweenSpawns) * randomless;
				lastTime = Time.timeSinceLevelLoad;
				averMS = CarController.instance.GetCurrentSpeed();
				frames = 1;
			}
			yield return null;
		}
	}

	void GenerateCar(bool itIsCounterCar = false)
	{
		// Oncoming cars always use Line.Left. Others get an int Random.Range(1, 3), which excludes
		// 3, so only Line values 1 and 2 occur.
		Line line = itIsCounterCar ? Line.Left : (Line)UnityEngine.Random.Range(1, 3);
		// The check box has half extents 0.5, 0.25 and 6, so it is 12 units long, and sits at
		// height 1 on the spawn point. A car spawns only when nothing overlaps it; otherwise this
		// attempt is skipped.
		var checkObjects = Physics.OverlapBox(GetPosition(line).SetY(1), new Vector3(0.5f, 0.25f, 6));
		if (checkObjects.IsNullOrEmpty())
		{
			// The pool index runs from 0 to carsCount - 1 because the int upper bound is
			// exclusive.
			carsToSpawnPools[UnityEngine.Random.Range(0, carsCount)].GetPooledObject(GetPosition(line), true).GetComponent<CarAutopilot>().Init(line);
		}
	}

	public Vector3 GetPosition(Line line)
	{
		var carPosition = new Vector3();

		// Left-line cars start at the front edge so they drive toward the player, and other lines
		// start at the back edge. Only x comes from the line transform; y and z come from the
		// edge.
		if(line == Line.Left)
		{
			carPosition = frontEdgePosition.position;
			carPosition.x = leftLineTransform.position.x;

		}
		else
		{
			carPosition = backEdgePosition.position;
			if(line == Line.Central)
			{
				carPosition.x = centralLineTransform.position.x;
			}
			else
			{
				carPosition.x = rightLineTransform.position.x;
			}
		}

		return carPosition;
	}

	public void ShiftAllCarsOnZ(float delta)
	{
		foreach (Transform car in carsObjectsTransform)
		{
			// Only direct children are moved, all by the same delta, so their spacing is kept.
			car.position = car.position.AddToZ(delta);
		}
	}

	void StopTraficController()
	{
		Debug.Log("Turn of cars on highway");
		foreach (Transform car in carsObjectsTransform)
		{
			car.gameObject.SetActive(false);
		}
	}

	public void AreAllCarsDisabled()
	{
		// Every car's disable event calls this. The scan runs only when someone listens and stops
		// at the first child still active. The event fires when none are active, including when
		// there are no children.
		if(OnAllCarsDisabled != null)
		{
			int carsCount = carsObjectsTransform.childCount;
			for(int i = 0; i < carsCount; ++i)
			{
				if(carsObjectsTransform.GetChild(i).gameObject.activeSelf)
					return;
			}

			OnAllCarsDisabled();
		}
	}


	public float GetLineXPosition(Line line)
	{
		// Any line other than Central or Left falls through to the right line's x.
		if(line == Line.Central)
		{
			return centralLineTransform.position.x;
		}
		else if(line == Line.Left)
		{
			return leftLineTransform.position.x;
		}
		else
		{
			return rightLineTransform.position.x;
		}
	}
	

	public static void FreezeTrafic()
	{
		// Raised for subscribers; the null check skips the call when there are none.
		if(OnFreeze != null)
		{
			OnFreeze();
		}
	}
	public static void UnfreezeTrafic()
	{
		if(OnUnfreeze != null)
		{
			OnUnfreeze();
		}
	}

	[ContextMenu("TurnOffCars")]
	public void TurnOffCars()
	{
		// Stops the generators without the immediate flag, so cars already spawned stay active.
		SetTraficEnableState(false);
	}

	[ContextMenu("TurnOnCars")]
	public void SetCarsActiveState(bool activeState)
	{
		Debug.Log("Turn of cars on highway");
		
		foreach (Transform car in carsObjectsTransform)
		{
			car.gameObject.SetActive(activeState);
		}
	}
}
