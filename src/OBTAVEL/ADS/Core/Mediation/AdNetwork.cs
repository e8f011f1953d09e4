/*
 * Holds the string names of the ad networks, used as keys such as the AdsProviderNet attribute on
 * FacebookProvider. The value of a constant can differ from its name: Applovin is "AppLovin" and
 * UnityAds is "Unity".
 */
using UnityEngine;
using OBTAVEL.ADS.Core.Mediation;

namespace OBTAVEL.ADS.Core.Mediation {
	public class AdNetwork {
		public const string Facebook = "Facebook";
		public const string Applovin = "AppLovin";
		public const string MyTarget = "myTarget";
		public const string InMobi = "InMobi";
		public const string MobFox = "MobFox";
		public const string Chartboost = "Chartboost";
		public const string Vungle = "Vungle";
		public const string Kidoz = "Kidoz";
		public const string UnityAds = "Unity";
		public const string Admob = "AdMob";
		public const string AdmobRewarded = "AdMobRewarded";
		public const string OBTAVELTarget = "OBTAVELTarget";
		public const string Dummy = "Dummy";
		public const string StartApp = "StartApp";
		public const string AppBrain = "AppBrain";
	}

}
