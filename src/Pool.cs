using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of a prefab made in Awake under this object and handed out inactive-first. The pool
/// registers itself with PoolManager under poolName.
/// </summary>
public class Pool : MonoBehaviour
{
    public string poolName;
    public GameObject prefab;
    public int amount = 10;
    public bool canGrow = true;

    public List<GameObject> pooledObjects = new List<GameObject>();

    int _respawnIndex;

    void Awake()
    {
        PoolManager.AddPool(this);
        for (int i = 0; i < amount; i++)
            CreatePooledObject();
    }

    void OnDestroy()
    {
        PoolManager.RemovePool(this);
    }

    GameObject CreatePooledObject()
    {
        GameObject pooledObject = Instantiate(prefab, transform);
        pooledObject.name = prefab.name + " " + pooledObjects.Count;
        pooledObject.SetActive(false);
        pooledObjects.Add(pooledObject);
        return pooledObject;
    }

    /// <summary>
    /// Activates a free copy where it is, making a new one when the pool can grow; null when none
    /// is free.
    /// </summary>
    public GameObject GetPooledObject()
    {
        GameObject pooledObject = TakeObject(false);
        if (pooledObject != null)
            pooledObject.SetActive(true);
        return pooledObject;
    }

    /// <summary>
    /// Activates a free copy at pos. With none free, pickupWithRespawn takes the copies in use in
    /// turn and respawns one (disabled and enabled again); otherwise null is returned. spawnAround
    /// moves the spot up to one unit sideways.
    /// </summary>
    public GameObject GetPooledObject(Vector3 pos, bool pickupWithRespawn = false, bool spawnAround = false)
    {
        GameObject pooledObject = TakeObject(pickupWithRespawn);
        if (pooledObject == null)
            return null;

        if (spawnAround)
        {
            Vector2 offset = Random.insideUnitCircle;
            pos += new Vector3(offset.x, 0, offset.y);
        }

        pooledObject.transform.position = pos;
        pooledObject.SetActive(true);
        return pooledObject;
    }

    GameObject TakeObject(bool pickupWithRespawn)
    {
        GameObject pooledObject = pooledObjects.Find(o => !o.activeSelf);

        if (pooledObject == null && canGrow)
            pooledObject = CreatePooledObject();

        if (pooledObject == null)
        {
            if (!pickupWithRespawn || pooledObjects.Count == 0)
                return null;
            pooledObject = pooledObjects[_respawnIndex++ % pooledObjects.Count];
            pooledObject.SetActive(false);
        }
        return pooledObject;
    }

    public void ReturnToPoolEverything()
    {
        foreach (GameObject pooledObject in pooledObjects)
            pooledObject.SetActive(false);
    }
}
