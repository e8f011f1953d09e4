/*
 * Maps names to pools, which Pool adds in Awake and removes in OnDestroy. A later pool with the
 * same name replaces the earlier entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pools of the loaded scenes, by name.
/// </summary>
public static class PoolManager
{
    static readonly Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();

    public static void AddPool(Pool pool)
    {
        _pools[pool.poolName] = pool;
    }

    public static void RemovePool(Pool pool)
    {
        Pool registered;
        // The identity check keeps a replaced pool's destruction from dropping the pool that
        // replaced it.
        if (_pools.TryGetValue(pool.poolName, out registered) && registered == pool)
            _pools.Remove(pool.poolName);
    }

    public static Pool GetPoolByName(string poolName)
    {
        Pool pool;
        // A missing name logs an error and returns null.
        if (!_pools.TryGetValue(poolName, out pool))
            Debug.LogError("PoolManager: no pool named " + poolName);
        return pool;
    }
}
