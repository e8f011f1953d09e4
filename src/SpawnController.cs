/*
 * Keeps a shuffled queue of roads that currently hold no item, and places chests, coins,
 * obstacles, water barrels and money bags on the city from it, using named object pools. Every
 * generator takes roads from the front of the queue and asks each one to accept an item. A road
 * that refuses goes to the back, and the loop ends when the target is met, the queue is empty or
 * each road has been tried once. A chest shortfall is kept in chestsNotGenerated, and the coin,
 * obstacle, barrel and money-bag generators retry it before placing their own items. Pickup
 * callbacks put the freed road back into the queue, and coin and chest pickups also spawn a
 * replacement at once.
 */
using System.Collections.Generic;
using Game;
using OBTAVEL;
using UnityEngine;

public class SpawnController : MonoBehaviour
{
   /// <summary>
   /// Overwritten unconditionally in Awake, so the last SpawnController to wake becomes the shared
   /// instance.
   /// </summary>
   public static SpawnController instance;

   [Header("Settings")] 
   [Range(0, 1)] public float roadsWithCoinsPersent;
   /// <summary>
   /// Has no range attribute, and it is applied to the queue size at the moment
   /// GenerateWaterBarrels runs, not at initialization.
   /// </summary>
   public float roadsWithBarrelsPersent;
   public int chestsAmount;
   public int obstaclesAmount;

   [Header("Refernces")]
   public UIManager uiManager;
   public MissionsController missionsController;
   public NavigationController navigationController;


   [HideInInspector]
   public int chestsNotGenerated;

   /// <summary>
   /// Roads are removed from the front when they accept an item, appended to the back when they
   /// refuse, and re-added by the pickup callbacks.
   /// </summary>
   private List<Road> emptyRoads = new List<Road>();

   private Pool coinsPool;
   private Pool chestPool;
   private Pool obstaclesPool;
   private Pool waterBarrelPool;
   private Pool moneyBagPool;

   private void Awake()
   {
      instance = this;
   }

   private void Start()
   {
      // The pools are looked up only here (money bags excepted), so the other generators depend on
      // Start having run.
      coinsPool = PoolManager.GetPoolByName("Coins");
      chestPool = PoolManager.GetPoolByName("Chests");
      obstaclesPool = PoolManager.GetPoolByName("Obstacle");
      waterBarrelPool = PoolManager.GetPoolByName("WaterBarrel");
      moneyBagPool = PoolManager.GetPoolByName("MoneyBag");

      // Before the tutorial is complete, the city stays empty until something else calls
      // InitializeCityCoinsAndChests.
      if (GameSettings.IsTutorialComplete())
      {
         InitializeCityCoinsAndChests();
      }
   }

   public void InitializeCityCoinsAndChests()
   {
      List<Road> roadsForCoins = navigationController.GetRoadsForCoins();
      roadsForCoins = Utils.Shuffle(roadsForCoins, true);

      emptyRoads.Clear();
      emptyRoads.AddRange(roadsForCoins);

      // The queue was just reset to every coin-eligible road, so chests, coins and obstacles
      // already in the scene are returned to their pools to match it; water barrels and money bags
      // are not touched here.
      chestPool.ReturnToPoolEverything();
      coinsPool.ReturnToPoolEverything();
      obstaclesPool.ReturnToPoolEverything();

      // Chests take their roads first, and the coin count is worked out from what remains: with 50
      // roads, 5 chests placed and a coin fraction of 0.2, (int)(0.2 * 45) gives 9.
      GenerateChests(chestsAmount);

      int roadsWithCoinsAmount = (int)(roadsWithCoinsPersent * emptyRoads.Count);
      GenerateCityCoins(roadsWithCoinsAmount);
      GenerateCityObstacles(obstaclesAmount);
   }

   public void GenerateWaterBarrels()
   {
      RemoveAllWaterBarrels();
      // The cast truncates, so 0.15 of 10 roads gives 1 barrel road.
      int roadsWithBarrelsAmount = (int)(roadsWithBarrelsPersent * emptyRoads.Count);
      GenerateCityBarrels(roadsWithBarrelsAmount);
   }
   
   public void RemoveAllWaterBarrels()
   {
      for (int i = 0; i < waterBarrelPool.pooledObjects.Count; i++)
      {
         // Only active barrels are in the scene; each is picked up with false.
         if (waterBarrelPool.pooledObjects[i].activeInHierarchy)
         {
            waterBarrelPool.pooledObjects[i].GetComponent<WaterBarrel>().PickUp(false);
         }
      }
   }

   /// <summary>
   /// Each road in the queue is tried once, so the loop ends even if every remaining road refuses
   /// a chest.
   /// </summary>
   private void GenerateChests(int chestsToSpawnAmount)
   {
      if (emptyRoads.Count == 0)
         return;

      int spawnedAmount = 0;
      // With a queue of A, B and C and a target of 2: A refuses and moves to the back, then B and
      // C accept, and the break records a shortfall of 0. With a target of 0 the loop never runs,
      // and chestsNotGenerated keeps its previous value.
      int roadsToTry = emptyRoads.Count;
      while (spawnedAmount < chestsToSpawnAmount)
      {
         Road road = emptyRoads[0];
         emptyRoads.RemoveAt(0);

         if (road.GenerateChest())
         {
            spawnedAmount += 1;
         }
         else
         {
            emptyRoads.Add(road);
         }
            

         // The loop stops once the queue is empty or every road has been tried, and records how
         // many chests are still missing.
         if (emptyRoads.Count == 0 || --roadsToTry == 0)
         {
            chestsNotGenerated = chestsToSpawnAmount - spawnedAmount;
            break;
         }
         else
         {
            // Reset on each pass that does not break, so a loop that ends by reaching its target
            // leaves the shortfall at zero.
            chestsNotGenerated = 0;
         }
      }
   }

   private void GenerateCityCoins(int coinsToSpawnAmount)
   {
      // Missing chests are retried first, which gives chests priority over coins whenever roads
      // free up.
      if (chestsNotGenerated > 0)
         GenerateChests(chestsNotGenerated);
      if (emptyRoads.Count == 0)
         return;

      int spawnedAmount = 0;
      int roadsToTry = emptyRoads.Count;
      while (spawnedAmount < coinsToSpawnAmount)
      {
         Road road = emptyRoads[0];
         emptyRoads.RemoveAt(0);

         if (road.GenerateCoin())
         {
            spawnedAmount += 1;
         }
         else
         {
            emptyRoads.Add(road);
         }

         if (emptyRoads.Count == 0 || --roadsToTry == 0)
         {
            break;
         }
      }
   }

   /// <summary>
   /// The parameter shadows the obstaclesAmount field; InitializeCityCoinsAndChests passes that
   /// field in.
   /// </summary>
   public void GenerateCityObstacles(int obstaclesAmount)
   {
      if (chestsNotGenerated > 0)
         GenerateChests(chestsNotGenerated);
      if (emptyRoads.Count == 0)
         return;

      int spawnedAmount = 0;
      int roadsToTry = emptyRoads.Count;
      while (spawnedAmount < obstaclesAmount)
      {
         Road road = emptyRoads[0];
         emptyRoads.RemoveAt(0);

         if (road.GenerateObstacle())
         {
            spawnedAmount += 1;
         }
         else
         {
            emptyRoads.Add(road);
         }

         if (emptyRoads.Count == 0 || --roadsToTry == 0)
         {
            break;
         }
      }
   }

   private void GenerateCityBarrels(int barrelsToSpawnAmount)
   {
      if (chestsNotGenerated > 0)
         GenerateChests(chestsNotGenerated);
      if (emptyRoads.Count == 0)
         return;

      int spawnedAmount = 0;
      int roadsToTry = emptyRoads.Count;
      while (spawnedAmount < barrelsToSpawnAmount)
      {
         Road road = emptyRoads[0];
         emptyRoads.RemoveAt(0);

         if (road.GenerateBarrel())
         {
            spawnedAmount += 1;
         }
         else
         {
            emptyRoads.Add(road);
         }

         if (emptyRoads.Count == 0 || --roadsToTry == 0)
         {
            break;
         }
      }
   }
   
   public void GenerateCityMoneyBags(int bagsToSpawnAmount)
   {
      if (chestsNotGenerated > 0)
         GenerateChests(chestsNotGenerated);
      if (emptyRoads.Count == 0)
         return;

      int spawnedAmount = 0;
      int roadsToTry = emptyRoads.Count;
      while (spawnedAmount < bagsToSpawnAmount)
      {
         Road road = emptyRoads[0];
         emptyRoads.RemoveAt(0);

         // Placement goes through this class's GenerateMoneyBag rather than a Road method, so the
         // road the car is on is refused and re-queued.
         if (GenerateMoneyBag(road))
         {
            spawnedAmount += 1;
         }
         else
         {
            emptyRoads.Add(road);
         }

         if (emptyRoads.Count == 0 || --roadsToTry == 0)
         {
            break;
         }
      }
   }
  
   public void GenerateMoneyBagAtRoad(Road road)
   {
      // OverlapBox takes half-extents, built here by CoreExtensions.Set from Vector3.zero and 5f,
      // around the road's position.
      Collider[] hitColliders = Physics.OverlapBox(road.transform.position, CoreExtensions.Set(Vector3.zero, 5f));
  
        
      foreach (var collider in hitColliders)
      {
         // Only colliders tagged "Item" are cleared, and each must carry an IPickable, because the
         // GetComponent result is used directly.
         if (collider.tag.Equals("Item"))
         {
            collider.GetComponent<IPickable>().PickUp(false);   
         }
      }
      
      // The road leaves the queue before placement, so the queue-based generators will not pick it
      // again.
      if (emptyRoads.Contains(road))
         emptyRoads.Remove(road);
      GenerateMoneyBag(road);
   }

   public bool GenerateMoneyBag(Road placeToGenerate)
   {
      if (CarController.instance.currentRoad == placeToGenerate)
         return false;

      // Fetched lazily so that calls made before Start still find the pool.
      if (moneyBagPool == null)
      {
         moneyBagPool = PoolManager.GetPoolByName("MoneyBag");
      }
      
      Vector3 offsetDirection = new Vector3();
    
      // Random.Range(0, 2) returns 0 or 1, so each offset is ±1.5. A north-south road shifts the
      // bag on X, an east-west road shifts it on Z, and a road allowing both gets both offsets,
      // which puts the bag diagonally off centre.
      if (placeToGenerate.IsDirectionAllowed(Direction.N) || placeToGenerate.IsDirectionAllowed(Direction.S))
      {
         offsetDirection = offsetDirection.SetX(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);
      }
      if (placeToGenerate.IsDirectionAllowed(Direction.W) || placeToGenerate.IsDirectionAllowed(Direction.E))
      {
         offsetDirection = offsetDirection.SetZ(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);
      }
    
      GameObject cashBag = moneyBagPool
                           .GetPooledObject(placeToGenerate.transform.position.SetY(0.2f) + offsetDirection, true);
      // The bag keeps its road so it can be linked back to that road later.
      cashBag.GetComponent<MoneyBag>().roadReference = placeToGenerate;

      return true;
   }

   public void RemoveAllMoneyBags()
   {
      Debug.Log("Remove all money bags");
      // Bags go back to the pool, but their roads are not added back to the queue here.
      moneyBagPool.ReturnToPoolEverything();
   }

   public void OnCoinPickedUp(Road roadWithCoins)
   {
      emptyRoads.Add(roadWithCoins);
      // The freed road is appended at the back, while GenerateCityCoins takes from the front, so
      // the replacement coin usually lands on a different road.
      GenerateCityCoins(1);
   }

   public void OnChestPickedUp(Road roadWithChest)
   {
      emptyRoads.Add(roadWithChest);
      GenerateChests(1);
   }

   /// <summary>
   /// Barrel and money-bag pickups only re-queue the road; no replacement is spawned here.
   /// </summary>
   public void OnBarrelPicked(Road roadWithBarrel, bool pickedByPlayer)
   {
      emptyRoads.Add(roadWithBarrel);
      
      if (pickedByPlayer)
      {
         uiManager.GeneratePickedByCarWaterDrop();
         MissionsController.instance.OnWaterBarrelPicked();
      }
   }
   
   public void OnMoneyBagPicked(Road roadWithBag)
   {
      emptyRoads.Add(roadWithBag);
      MissionsController.instance.OnMoneyBagPicked(roadWithBag);
   }

}
