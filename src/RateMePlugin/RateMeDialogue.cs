using UnityEngine;

namespace RateMePlugin
{
    /// <summary>
    /// The dialogue of the RateMeScene: shows the buttons that RateMeModule was asked for and hands their clicks to it.
    /// </summary>
    public class RateMeDialogue : MonoBehaviour
    {
        public GameObject rateButton;
        public GameObject laterButton;
        public GameObject neverButton;

        void Awake()
        {
            rateButton.SetActive(RateMeModule.showRate);
            laterButton.SetActive(RateMeModule.showLater);
            neverButton.SetActive(RateMeModule.showNever);
        }

        public void Rate()
        {
            RateMeModule.Rate();
        }

        public void Later()
        {
            RateMeModule.CloseDialogue(false, false);
        }

        public void Never()
        {
            RateMeModule.CloseDialogue(false, true);
        }
    }
}
