/*
 * Numbers seven scenes, with None at zero and Game at six.
 */
namespace OBTAVEL
{
    public enum Scenes
    {
        None = 0,
        MainMenu = 1,
        RateMeScene = 2,
        PurchaseMeNew = 3,
        HomeADSBox = 4,
        NewAdsDemo = 5,
        Game = 6
    }
}
