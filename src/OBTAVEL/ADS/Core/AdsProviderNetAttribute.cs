/*
 * Tags an ad provider class with the network name that AdsSettings.FindCreateProviders compares to
 * MediationInfo.net. The tagged class also needs a public static method named by the method
 * constant, and that method becomes its factory.
 */
using System;
using OBTAVEL.ADS;
using UnityEngine;

namespace OBTAVEL.ADS.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AdsProviderNetAttribute : Attribute
    {
        public const string method = "Create";

        public readonly string network;
        public readonly bool singleton;

        public AdsProviderNetAttribute(string network)
        {
            this.network = network;
            singleton = false;
        }

        public AdsProviderNetAttribute(string network, bool singleton)
        {
            this.network = network;
            this.singleton = singleton;
        }
    }
}
