using OBTAVEL.SceneManagement;

namespace RateMePlugin
{
    /// <summary>
    /// Shows the rate-me dialogue (its OfferScene) in place of the next scene when the player leaves one of its scenes,
    /// until the game is rated or the dialogue refused.
    /// </summary>
    public abstract class RataMeBaseOffer : SceneOfferBase
    {
        public override bool CanBeShown(string current_scene)
        {
            return !RateMeModule.IsDone() && base.CanBeShown(current_scene);
        }
    }
}
