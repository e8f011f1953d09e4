/*
 * Registers a purchase offer whose scene list is empty and whose OfferScene returns null;
 * everything else is inherited.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.PurchaseDialogue
{
    [InitializeSceneOffer]
    public class PurchaseOffer : PurchaseBaseOffer {
        private readonly HashSet<string> purchase_dialogue_after = new HashSet<string> () {
        };

        public override HashSet<string> ScenesList () {
            return purchase_dialogue_after;
        }

        public override string OfferScene () {
            return null;
        }
    }
}
