using UnityEngine;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// The asset bundles of the game. This game loads none (its scenes and resources are built
    /// in), so updating and reloading them has nothing to fetch or reload.
    /// </summary>
    public static class BundlesManager
    {
        public static void UpdateAndReloadAllBundles()
        {
            Debug.Log("BundlesManager: no asset bundles are loaded, nothing to update");
        }
    }
}
