/*
 * Receives a banner's loaded app data and click action, or a failure code.
 */
using System;
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd
{
    public interface IBannerListener
    {
        void OnAdLoaded(Action OnClick, string appName, Sprite appIcon, Sprite installIcon, byte[] backgroundImage);
        void OnAdFailedToLoad(int code);
    }
}
