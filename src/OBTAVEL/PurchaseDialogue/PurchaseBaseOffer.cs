using OBTAVEL.SceneManagement;

namespace OBTAVEL.PurchaseDialogue
{
    /// <summary>
    /// The purchase dialogue between scenes: its OfferScene is shown when leaving one of the
    /// scenes of ScenesList, as any scene offer.
    /// </summary>
    public abstract class PurchaseBaseOffer : SceneOfferBase
    {
    }
}
