/*
 * Counts pointer clicks on a UI element and, once enough arrive in a short span, swaps the current
 * scene for a generated password screen and then a diagnostics panel. ShowAccessWindow creates an
 * empty scene, unloads the current one and builds an AccessWindow whose success callback is
 * ShowWindow. ShowWindow builds a HiddenWindow that keeps the unloaded scene's name for the way
 * back. Both screens override the small and native banner ads to the Hidden position. The panel
 * builds its UI over several frames, shows app, rating, notification, ad and purchase data,
 * refreshes ad status every three time units and on ad events, and drops its event subscriptions
 * when closed or rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using AssetBundles = OBTAVEL.AssetBundles.BundlesManager;
using AdsInterop = OBTAVEL.ADS.AdsInterop;
using AdEventsListener = OBTAVEL.ADS.AdEventsListener;
using BillingManager = OBTAVEL.IAP.BillingManagerBase;
using ProductProperties = OBTAVEL.IAP.ProductProperties;
using NotifyRating = OBTAVEL.PopularNotify.PopularityRating;
using SceneLoaderBase = OBTAVEL.SceneManagement.SceneLoaderBase;
using AdType = OBTAVEL.ADS.AdType;
using MediationInfo = OBTAVEL.ADS.Core.MediationInfo;
using SmallBannerAdLifecycle = OBTAVEL.ADS.Core.SmallBannerAdLifecycle;
using NativeBannerAdLifecycle = OBTAVEL.ADS.Core.NativeBannerAdLifecycle;
using AdStatus = OBTAVEL.ADS.Core.AdStatus;

namespace OBTAVEL
{
    /// <summary>
    /// Component that opens the hidden screens from pointer clicks on its own object; only one may
    /// sit on a GameObject.
    /// </summary>
    [AddComponentMenu("Miscellaneous/Hidden Information", 1000)]
    [DisallowMultipleComponent]
    public class HiddenInformation : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// When false, clicks are neither counted nor scheduled for reset, so this component never
        /// opens the screens; the header text embeds the password constant so it shows in the
        /// inspector.
        /// </summary>
        [Header("Information will be show after 7 pointer clicks. Password: " + passValue)]
        public bool active = true;

        /// <summary>
        /// Name of the empty scene created for the screens; both windows also pass it to their base
        /// constructor, and HiddenWindow names its canvas with it.
        /// </summary>
        private const string sceneName = "HiddenInfo";
        /// <summary>
        /// Value the access window's input must equal exactly, by string comparison, before the
        /// panel opens.
        /// </summary>
        private const string passValue = "1606";
        /// <summary>
        /// Clicks counted in the current series; zeroed by the delayed reset or when the window
        /// opens.
        /// </summary>
        private int clicksInRow = 0;
        //---------------------------------------------------------------------
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // A disabled component neither counts the click nor schedules a reset.
            if (active == false) return;

            // Only the first click of a series schedules the reset, with a delay of 8, so a series
            // that is too slow starts over from one.
            if (clicksInRow == 0)
            {
                DelayedCallHandler.Invoke(this, ClearCountClicks, 8);
            }

            clicksInRow++;
            // Opens on the eighth counted click: clicks one to seven raise the count to 7 with no
            // effect, and the eighth makes it 8, which is greater than 7.
            if (clicksInRow > 7)
            {
                // Drops Invoke calls pending on this component and restarts the count before the
                // window is built.
                CancelInvoke();
                clicksInRow = 0;
                ShowAccessWindow();
            }
        }
        //---------------------------------------------------------------------
        public static void ShowAccessWindow()
        {
            // The new empty scene is created before the current one is unloaded, so a scene is
            // still loaded during the swap. The screen is covered and the loading UI shown first,
            // and both are undone at the end once the window exists.
            SceneManager.CreateScene(sceneName);
            ServiceFade.FadeScreen(1, 0);
            ServiceFade.ShowLoadingUI();
            // Read before unloading because the name is still needed afterwards: the window hands
            // it on so Cancel or the panel's Close can switch back.
            string currentScene = SceneLoaderBase.GetCurrentSceneName();
            SceneManager.UnloadScene(currentScene);
            // The window builds itself in its constructor and the reference is not kept; on the
            // right password it calls ShowWindow with the saved scene name.
            AccessWindow wind = new AccessWindow(passValue, ShowWindow, currentScene);

            // Each banner lifecycle may be null, hence the checks; here both are given false and
            // the Hidden position, while ShowWindow later passes null with the same position.
            SmallBannerAdLifecycle smallBanner = ManagerGoogle.small_banner_lifecycle;
            if (smallBanner != null)
            {
                smallBanner.OverrideSettings(false, OBTAVEL.ADS.AdPosition.Hidden);
            }
            NativeBannerAdLifecycle nativeBanner = ManagerGoogle.native_banner_lifecycle;
            if (nativeBanner != null)
            {
                nativeBanner.OverrideSettings(false, OBTAVEL.ADS.AdPosition.Hidden);
            }

            ServiceFade.HideLoadingUI();
            // Fades back in over 0.5 with no completion callback.
            ServiceFade.FadeScreen(0, 0.5f, null);
        }
        //---------------------------------------------------------------------
        public static void ShowWindow(string backToSceneName)
        {
            // The panel's constructor only starts a coroutine, so its UI appears over the
            // following frames rather than when this call returns.
            new HiddenWindow(backToSceneName);

            // Same banner override as the password screen, but with null instead of false as the
            // first argument.
            SmallBannerAdLifecycle smallBanner = ManagerGoogle.small_banner_lifecycle;
            if (smallBanner != null)
            {
                smallBanner.OverrideSettings(null, OBTAVEL.ADS.AdPosition.Hidden);
            }
            NativeBannerAdLifecycle nativeBanner = ManagerGoogle.native_banner_lifecycle;
            if (nativeBanner != null)
            {
                nativeBanner.OverrideSettings(null, OBTAVEL.ADS.AdPosition.Hidden);
            }

            // Fades in over 0.5, as at the end of the password screen.
            ServiceFade.FadeScreen(0, 0.5f, null);
        }
        //---------------------------------------------------------------------
        private void ClearCountClicks()
        {
            // Target of the delayed call set on the first click; zeroing the count makes a slow
            // series start again from one.
            clicksInRow = 0;
        }
        //---------------------------------------------------------------------
        public class AccessWindow : CanvasConstructor
        {
            /// <summary>
            /// Password field; both its end-edit event and the Enter button run the same check
            /// against the stored value.
            /// </summary>
            public readonly InputField passwordInput;
            /// <summary>
            /// Expected value; string equality means any extra character, such as a leading zero,
            /// fails the check.
            /// </summary>
            public readonly string targetValue;
            /// <summary>
            /// When true, the default, the canvas is destroyed before the success callback runs.
            /// </summary>
            public bool destroyWindowOnSuccses;
            /// <summary>
            /// Scene name passed to the success callback and used by Cancel.
            /// </summary>
            public string backToSceneName;

            /// <summary>
            /// Builds the whole window in the constructor: fields are set first, then a full
            /// background, a vertical layout with padding 50 and spacing 10, the input, and Enter
            /// and Cancel buttons in that order.
            /// </summary>
            public AccessWindow(string password, Action<string> OnSuccses, string backToSceneName, bool destroyWindowOnSuccses = true)
                : base(sceneName, CreateCanvas())
            {
                // A null callback means the success check can never pass, so the window just stays
                // open.
                this.OnSuccses = OnSuccses;
                this.backToSceneName = backToSceneName;
                this.targetValue = password;
                this.destroyWindowOnSuccses = destroyWindowOnSuccses;

                Image background = baseObject.AddComponent<Image>();
                background.color = new Color32(200, 127, 127, 255);

                VerticalLayoutGroup layout = baseTran.gameObject.AddComponent<VerticalLayoutGroup>();
                layout.padding = new RectOffset(50, 50, 50, 50);
                layout.spacing = 10;

                passwordInput = AddInputField(baseTran);
                // Pin masks the typed characters, and Integer validation limits input to digits
                // and a leading minus sign.
                passwordInput.contentType = InputField.ContentType.Pin;
                passwordInput.characterValidation = InputField.CharacterValidation.Integer;
                // onEndEdit supplies the typed text to the string overload; the Enter button uses
                // the parameterless overload, which reads the field.
                passwordInput.onEndEdit.AddListener(CheckValidPassword);

                AddButton(baseTran, "Enter", CheckValidPassword);
                // Cancel does not destroy the canvas itself; it hands the saved scene name to
                // SwitchToScene.
                AddButton(baseTran, "Cancel", LoadFirstScene);
            }

            /// <summary>
            /// Success event; the check requires at least one subscriber.
            /// </summary>
            public event Action<string> OnSuccses;
            //-----------------------------------------------------------------
            private static RectTransform CreateCanvas()
            {
                RectTransform baseTran;
                // Overlay canvas with sorting order -500, so overlay canvases with higher orders
                // draw above it; the root RectTransform goes to the base constructor.
                Canvas canvas = CreateCanvas("AccessWindow", RenderMode.ScreenSpaceOverlay, out baseTran);
                canvas.sortingOrder = -500;
                return baseTran;
            }
            //-----------------------------------------------------------------
            private void CheckValidPassword()
            {
                // Button path: checks whatever text the field holds at that moment.
                CheckValidPassword(passwordInput.text);
            }
            //-----------------------------------------------------------------
            private void CheckValidPassword(string content)
            {
                // A wrong value does nothing: no message, the field keeps its text and the window
                // stays.
                if (OnSuccses != null && content == targetValue)
                {
                    // The canvas goes first, then the callback runs with the stored scene name.
                    if (destroyWindowOnSuccses)
                    {
                        DestroyWindow();
                    }
                    OnSuccses(backToSceneName);
                }
            }
            //-----------------------------------------------------------------
            public void DestroyWindow()
            {
                // Destroys the GameObject above the root transform rather than the root alone.
                Destroy(baseTran.parent.gameObject);
            }
            //-----------------------------------------------------------------
            public void LoadFirstScene()
            {
                // Resets the last-interstitial time before switching scenes, as the panel's Close
                // does.
                ManagerGoogle.ResetLastInterstitialTime();
                SceneLoaderBase.SwitchToScene(backToSceneName);
            }
        }
        //---------------------------------------------------------------------
        public class HiddenWindow : CanvasConstructor
        {
            /// <summary>
            /// Chooses which banner the show, hide and move buttons act on: on means the small
            /// banner, off the native one; it starts on.
            /// </summary>
            public Toggle bannerOrNative;
            public Toggle debugToggle;
            /// <summary>
            /// Ads-enabled label, set once at build and then from the OnAdsEnabled event.
            /// </summary>
            public Text adsEnabledInfo;
            /// <summary>
            /// One label per ad status entry, in the order CreateAdStatus walks ad types and
            /// entries; UpdateAdStatus writes into them by index and depends on that same order.
            /// </summary>
            public List<Text> adsToggles = new List<Text>();
            /// <summary>
            /// Assigned in a later frame of the build, so code that writes these labels should run
            /// only after the build reaches them.
            /// </summary>
            private Text lastAdInfo;
            private Text lastRewardedInfo;
            public string backToSceneName;

            /// <summary>
            /// Only stores the scene name and starts the build coroutine, so fields are filled
            /// across several frames.
            /// </summary>
            public HiddenWindow(string backToSceneName)
                : base(sceneName, CreateCanvas())
            {
                this.backToSceneName = backToSceneName;
                CoroutineHandler.Start(CreateGUI());
            }
            //-----------------------------------------------------------------
            private static RectTransform CreateCanvas()
            {
                RectTransform baseTran;
                // Same overlay canvas and sorting order as the access window, named after the
                // scene constant.
                Canvas canvas = CreateCanvas(sceneName, RenderMode.ScreenSpaceOverlay, out baseTran);
                canvas.sortingOrder = -500;
                return baseTran;
            }
            //-----------------------------------------------------------------
            private IEnumerator CreateGUI()
            {
                // Running offset down from the top of the scroll content: each block is placed at
                // -contentHeight and then adds its own height; 5 is the top margin.
                float contentHeight = 5;

                Image background = baseObject.AddComponent<Image>();
                background.color = new Color32(115, 200, 215, 255);

                RectTransform mainContentViewRect;
                RectTransform mainContentTran = AddRectView(baseTran, 1000, out mainContentViewRect);
                // The scroll view spans the full width and from 17% of the height to the top,
                // leaving the bottom part of the canvas outside it.
                mainContentViewRect.anchorMin = new Vector2(0, 0.17f);
                mainContentViewRect.anchorMax = Vector2.one;
                mainContentViewRect.sizeDelta = Vector2.zero;

                Text mainInfoText = AddText(mainContentTran, Vector2.up, Vector2.one);
                mainInfoText.alignment = TextAnchor.UpperCenter;
                mainInfoText.resizeTextMaxSize = 30;
                mainInfoText.rectTransform.pivot = new Vector2(0.5f, 1);
                mainInfoText.rectTransform.anchoredPosition = new Vector2(0, -contentHeight);
                StringBuilder infoBuilder = new StringBuilder();
                // Info text: game version, alias, engine version, a fixed prototype version,
                // popularity position and the saved notifications text.
                infoBuilder.Append("Game v: <b>").Append(Application.version).Append("</b>").AppendLine();
                infoBuilder.Append(ConstSettings.GetApplicationAlias());
                infoBuilder.Append("\nUnity v: <b>").Append(Application.unityVersion).Append("</b>");
                infoBuilder.Append(" Prototype v: <b>").Append("5.2.5").Append("</b>");
                // The rating object is disposed as soon as its last position has been read.
                using (NotifyRating rating = NotifyRating.Builder())
                {
                    int popPos = rating.GetLastRatingPosition();
                    infoBuilder.Append("\nRating:<b>");
                    // Positions 1 to 7 are shown as the number; anything else, such as 0 or 8,
                    // shows as Not popular.
                    if (popPos < 1 || popPos > 7)
                    {
                        infoBuilder.Append("Not popular");
                    }
                    else
                    {
                        infoBuilder.Append(popPos);
                    }
                    infoBuilder.Append("</b>");
                }
                infoBuilder.AppendLine();
                infoBuilder.Append(NativeNotifications.CallNative<string>("getAllSavedNotificationsString"));
                mainInfoText.text = infoBuilder.ToString();
                // Height is estimated at 30 per line from the count of pieces split on newline.
                // With no newlines in the alias or notifications text there are four, giving five
                // pieces: 5 + 5 × 30 = 155.
                contentHeight += mainInfoText.text.Split('\n').Length * 30;
                mainInfoText.rectTransform.sizeDelta = new Vector2(0, contentHeight);

                // Each yield moves the rest of the build to the next frame.
                yield return null;
                //-------------------------------------------------------------
                RectTransform secondContentTran = AddVertical(mainContentTran);
                secondContentTran.pivot = Vector2.up;
                secondContentTran.sizeDelta = new Vector2(0, 500);
                secondContentTran.anchorMin = Vector2.up;
                secondContentTran.anchorMax = Vector2.one;
                secondContentTran.anchoredPosition = new Vector2(0, -contentHeight);
                //-------------------------------------------------------------
                {
                    // FIRST LINE
                    RectTransform firstLineTran = AddHorizontal(secondContentTran);
                    AddButton(firstLineTran, "Rate app", OnRateMe);
                    AddButton(firstLineTran, "Test Push", CallNotification);
                    AddButton(firstLineTran, "Close", CloseWindow);
                }
                {
                    // SECOND LINE
                    RectTransform secondLineTran = AddHorizontal(secondContentTran);
                    // These toggles write straight to settings and show the values current at
                    // build time.
                    AddToggle(secondLineTran, "Unlock progress", OBTAVELSettings.isUnlockedProgress, OnUnlockProgress);
                    AddToggle(secondLineTran, "Experimental mode", OBTAVELSettings.settings.experimental_logic, OnChangeExperimentalMode);
                    AddButton(secondLineTran, "Update bundles", AssetBundles.BundlesManager.UpdateAndReloadAllBundles);
                }
                {
                    // THREE LINE
                    RectTransform thirdLineTran = AddHorizontal(secondContentTran);
                    AddButton(thirdLineTran, "Show Interstitial", OnShowInterstitial);
                    AddButton(thirdLineTran, "Show Rewarded", OnShowRewarded);
                    debugToggle = AddToggle(thirdLineTran, "Debug Ads", OBTAVELSettings.settings.ads_manager_debug, ToggleAdsDebug);
                }
                {
                    RectTransform fourthLineTran = AddHorizontal(secondContentTran);
                    AddButton(fourthLineTran, "Show Small", OnShowAdBanner);
                    AddButton(fourthLineTran, "Hide Small", OnHideAdBanner);
                    // Created without a handler; its state is only read when a banner button is
                    // pressed.
                    bannerOrNative = AddToggle(fourthLineTran, "Banner/Native", true);
                }
                {
                    RectTransform fifthLineTran = AddHorizontal(secondContentTran);
                    AddButton(fifthLineTran, "Left Small", MoveBannerLeft);
                    AddButton(fifthLineTran, "Center Small", MoveBannerCenter);
                    AddButton(fifthLineTran, "Right Small", MoveBannerRight);
                }
                {
                    RectTransform tenLineTran = AddHorizontal(secondContentTran);
                    // One toggle per configured product, labelled with the product name and set
                    // from its purchased state; ToggleIAPProduct later looks the product up by
                    // that label.
                    ProductProperties[] properties = OBTAVELSettings.settings.products_SKU;
                    for (int i = 0; i < properties.Length; i++)
                    {
                        string name = properties[i].product;
                        bool purchased = BillingManager.IsProductPurchased(name);
                        AddToggle(tenLineTran, name, purchased, ToggleIAPProduct);
                    }
                }
                contentHeight += 500;
                yield return null;
                //-------------------------------------------------------------
                {
                    RectTransform lastInfoRect;
                    // Row 32 high: the ads-enabled label fills the left quarter and the last
                    // interstitial info the rest.
                    AddObject("Last Ad Info", mainContentTran, out lastInfoRect, new Vector4(0, 1, 1, 1), new Rect(0, -contentHeight, 0, 32), 0.5f, 1);
                    adsEnabledInfo = AddText(lastInfoRect, Vector2.zero, new Vector2(0.25f, 1));
                    SetEnableADSIndicator(ManagerGoogle.IsAdmobEnabled());
                    lastAdInfo = AddText(lastInfoRect, new Vector2(0.25f, 0), Vector2.one);
                }
                // Filled once here and again whenever the panel returns from an ad.
                UpdateLastInterInfo();
                contentHeight += 32;
                {
                    RectTransform lastRewardedInfoRect;
                    AddObject("Last rewarded Info", mainContentTran, out lastRewardedInfoRect, new Vector4(0, 1, 1, 1), new Rect(0, -contentHeight, 0, 32), 0.5f, 1);
                    lastRewardedInfo = AddText(lastRewardedInfoRect, new Vector2(0.25f, 0), Vector2.one);
                }
                // Starts as Unknown, followed by whatever last rewarded info the manager holds.
                OnRewardedrResult("Unknown");
                contentHeight += 32;
                //-------------------------------------------------------------
                {
                    StringBuilder bulder = new StringBuilder();
                    bulder.Append("Analytics ID: ").Append(OBTAVELSettings.settings.analytics_id);
                    // Analytics id line, 30 high.
                    Text analyticsTxt = AddText(mainContentTran, new Vector4(0, 1, 1, 1), new Rect(0, -contentHeight, 0, 30), 0.5f, 1);
                    analyticsTxt.text = bulder.ToString();
                }
                contentHeight += 30;
                yield return null;
                //-------------------------------------------------------------
                contentHeight = CreateAdStatus(mainContentTran, contentHeight);
                // Status text refresh every 3, registered on baseObject.
                DelayedCallHandler.InvokeRepeating(baseObject, UpdateAdStatus, 3f);
                //-------------------------------------------------------------
                mainContentTran.sizeDelta = new Vector2(0, contentHeight);
                // Events are subscribed last, once the ads-enabled label and status labels their
                // handlers write to exist.
                SubscribeEvents();
            }

            private void OnChangeExperimentalMode(CanvasConstructor.ChangeToggle toggle, bool value)
            {
                // Writes the toggle value straight into the settings object.
                OBTAVELSettings.settings.experimental_logic = value;
            }

            /// <summary>
            /// Both are static events, so UnsubscribeEvents must run before the window goes away,
            /// or the handlers keep pointing at its destroyed labels.
            /// </summary>
            private void SubscribeEvents()
            {
                AdEventsListener.OnAdEvent += OnAdStatusChanged;
                ManagerGoogle.OnAdsEnabled += SetEnableADSIndicator;
            }

            private void UnsubscribeEvents()
            {
                AdEventsListener.OnAdEvent -= OnAdStatusChanged;
                ManagerGoogle.OnAdsEnabled -= SetEnableADSIndicator;
            }

            private void CloseWindow()
            {
                // Unsubscribes before the scene switch so static events stop calling into this
                // window.
                UnsubscribeEvents();
                ManagerGoogle.ResetLastInterstitialTime();
                SceneLoaderBase.SwitchToScene(backToSceneName);
            }

            private void CallNotification()
            {
                // Schedules a test notification 10 seconds out that opens the named intent, using
                // the configured style and background, then quits the application.
                NativeNotifications.Builder builder =
                    new NativeNotifications.Builder("Test Title", "Test message");
                builder.DelaySeconds(10);
                builder.OpenIntent("NotificationPushAds");
                builder.StyleType(OBTAVELSettings.settings.popul_notify_style);
                builder.Background(OBTAVELSettings.settings.popul_notify_background_res);
                builder.Build();
                Application.Quit();
            }

            private void OnRateMe()
            {
                // Opens the store URL taken from the constant settings.
                Application.OpenURL(ConstSettings.GetApplicationMarketURL());
            }

            private void OnUnlockProgress(CanvasConstructor.ChangeToggle toggle, bool enabled)
            {
                // Sets the unlock flag from the toggle value.
                OBTAVELSettings.isUnlockedProgress = enabled;
            }

            private void SetEnableADSIndicator(bool enabled)
            {
                // A bool formats as True or False, so the label reads, for example, "ADS: True".
                adsEnabledInfo.text = "ADS: " + enabled;
            }

            private void OnShowAdBanner()
            {
                // On shows the small banner, off the native one.
                if (bannerOrNative.isOn)
                {
                    ManagerGoogle.ShowSmallBanner();
                }
                else
                {
                    ManagerGoogle.ShowNativeBanner();
                }
            }

            private void OnHideAdBanner()
            {
                if (bannerOrNative.isOn)
                {
                    ManagerGoogle.HideSmallBanner(true);
                }
                else
                {
                    ManagerGoogle.HideNativeBanner(true);
                }
            }

            private void OnShowRewarded()
            {
                // Only when the rewarded ad starts is the panel hidden and ShowPanelAgain hooked
                // to its close event; a false return changes nothing.
                if (ManagerGoogle.TryShowRewardedVideoAd(OnRewardedSuccses, OnRewardedFail))
                {
                    ManagerGoogle.OnRewardedClosed += ShowPanelAgain;
                    baseObject.SetActive(false);
                }
            }

            private void ToggleAdsDebug(ChangeToggle toggle, bool isEnabled)
            {
                // One toggle drives both debug flags.
                OBTAVELSettings.settings.ads_manager_debug = isEnabled;
                OBTAVELSettings.settings.manager_google_debug = isEnabled;
            }

            private void OnRewardedSuccses()
            {
                OnRewardedrResult("Success");
            }

            private void OnRewardedFail()
            {
                OnRewardedrResult("Fail");
            }

            private void OnRewardedrResult(string result)
            {
                // Builds, for example, "Last Rewarded: Success Net(Med)": the network is added
                // only when known, the mediator is cut to its class name, and the brackets appear
                // even when empty, as in "Last Rewarded: Unknown()".
                StringBuilder build = new StringBuilder("Last Rewarded: ");
                build.Append(result);

                string network, mediator;
                AdsInterop.manager.GetLastInfo(AdType.Rewarded, out network, out mediator);
                mediator = GetClassNameOnly(mediator);
                if (!string.IsNullOrEmpty(network))
                {
                    build.Append(' ').Append(network);
                }
                build.Append('(').Append(mediator).Append(')');
                lastRewardedInfo.text = build.ToString();
            }

            private void ShowPanelAgain()
            {
                // Unhooks itself from both close events because it may have been added to either;
                // removing a handler that was never added leaves a C# event unchanged.
                baseObject.SetActive(true);
                ManagerGoogle.OnRewardedClosed -= ShowPanelAgain;
                ManagerGoogle.OnInterstitialClosed -= ShowPanelAgain;
                UpdateLastInterInfo();
            }

            private void OnShowInterstitial()
            {
                // If the interstitial is shown, the panel hides until the close event brings it
                // back.
                if (ManagerGoogle.ShowInterstitial(false, true))
                {
                    baseObject.SetActive(false);
                    ManagerGoogle.OnInterstitialClosed += ShowPanelAgain;
                }
            }

            private void MoveBannerRight()
            {
                MoveBannerTo(OBTAVEL.ADS.AdPosition.BottomRight);
            }

            private void MoveBannerCenter()
            {
                MoveBannerTo(OBTAVEL.ADS.AdPosition.BottomCenter);
            }

            private void MoveBannerLeft()
            {
                MoveBannerTo(OBTAVEL.ADS.AdPosition.BottomLeft);
            }

            /// <summary>
            /// Refreshes the selected banner at the given bottom position with a fixed size: 320x50
            /// standard or 320x80 minimal native.
            /// </summary>
            private void MoveBannerTo(OBTAVEL.ADS.AdPosition pos)
            {
                if (bannerOrNative.isOn)
                {
                    ManagerGoogle.RefreshSmallBanner(pos, OBTAVEL.ADS.AdSize.Standard_banner_320x50);
                }
                else
                {
                    ManagerGoogle.RefreshNativeBanner(pos, OBTAVEL.ADS.AdSize.Native_banner_minimal_320x80);
                }
            }

            private float CreateAdStatus(RectTransform parent, float position)
            {
                // Without an ads manager no rows are built and the label list stays empty;
                // UpdateAdStatus returns early in the same case.
                if (AdsInterop.manager == null) return position;
                MediationInfo[] providers = OBTAVEL.ADS.Core.AdsSettings.settings.providers;

                Type adType = typeof(AdType);
                // Types with no status entries get no section. Each section has a 30-high title,
                // then a 60-high row per entry with the offset stepping 64. Example: two entries
                // starting at 500 put the title at 500 and the rows at 530 and 594, returning 658.
                foreach (int adTypeId in Enum.GetValues(adType))
                {
                    OBTAVEL.ADS.IAdStatus[] statuses = AdsInterop.manager.GetStatus((AdType)adTypeId);
                    if (statuses == null || statuses.Length == 0) continue;

                    AddText(parent, Vector2.up, Vector2.one, 30);

                    Text titleText = AddText(parent, new Vector4(0, 1, 1, 1), new Rect(0, -position, 0, 30), 0.5f, 1);
                    titleText.text = "--- " + Enum.GetName(adType, adTypeId) + " ---";
                    position += 30;

                    for (int i = 0; i < statuses.Length; i++)
                    {
                        OBTAVEL.ADS.IAdStatus status = statuses[i];
                        // A null entry still gets a row, shown as Pending with identifier "empty",
                        // so the row count matches the array length.
                        string identifier = status == null ? "empty" : status.GetIdentifier();
                        RectTransform adssToggleRect;
                        GameObject adsToggleObj = AddObject("NetworkOne", parent, out adssToggleRect, new Vector4(0, 1, 1, 1), new Rect(0, -position, 0, 60), 0.5f, 1);
                        // The click toggles ignore mode on that row's own status, since status is
                        // declared inside the loop and each closure captures its own.
                        adsToggleObj.AddComponent<PointerClickHandler>().OnClick(
                            delegate (PointerEventData pointer)
                            {
                                if (status != null) status.ToggleIgnoreMode();
                            });
                        RawImage background = adsToggleObj.AddComponent<RawImage>();
                        background.color = new Color(0.8f, 1, 1, 1);

                        Text netwotkText = AddText(adssToggleRect, new Vector4(0, 0.5f, 1, 1), new Rect(0, 0, 0, 0), 0.5f, 0.5f);
                        netwotkText.text = GetStatusInfo(status);
                        // Labels are added in the same order UpdateAdStatus walks.
                        adsToggles.Add(netwotkText);

                        Text mediatorText = AddText(adssToggleRect, new Vector4(0, 0, 1, 0.5f), new Rect(0, 0, 0, 0), 0.5f, 0.5f);
                        mediatorText.resizeTextMinSize = 7;
                        mediatorText.resizeTextMaxSize = 20;

                        // The lower line shows the settings text of the first provider whose
                        // identifier matches; with no match it stays blank.
                        for (int iProvider = 0; iProvider < providers.Length; iProvider++)
                        {
                            if (providers[iProvider].identifier == identifier)
                            {
                                mediatorText.text = providers[iProvider].settings;
                                break;
                            }
                        }

                        position += 64;
                    }
                }
                return position;
            }

            private string GetStatusInfo(OBTAVEL.ADS.IAdStatus status)
            {
                // Colours the identifier grey when Disabled, green when ready and red otherwise,
                // then adds ":" and the status name unless it is NoFill, the mediation class name
                // in brackets, and any error in square brackets.
                if (status == null) return "Pending";

                StringBuilder build = new StringBuilder();
                if (status.status == AdStatus.Disabled)
                {
                    build.Append("<color=#646464ff>");
                }
                else if (status.IsReady())
                {
                    build.Append("<color=#008000ff>");
                }
                else
                {
                    build.Append("<color=#ff0000ff>");
                }
                build.Append(status.GetIdentifier());
                build.Append("</color>");

                if (status.status != AdStatus.NoFill)
                {
                    build.Append(':').Append(status.status.ToString());
                }

                build.Append('(').Append(GetClassNameOnly(status.GetMediationName())).Append(')');
                if (!string.IsNullOrEmpty(status.GetError()))
                {
                    build.Append('[').Append(status.GetError()).Append(']');
                }

                return build.ToString();
            }

            private void UpdateAdStatus()
            {
                // Walks types and entries in the same order as CreateAdStatus and writes each
                // entry's text into the label at the running index.
                if (AdsInterop.manager == null) return;
                int toggleIndex = 0;

                Type adTypeType = typeof(AdType);
                foreach (int type in Enum.GetValues(adTypeType))
                {
                    OBTAVEL.ADS.IAdStatus[] statuses = AdsInterop.manager.GetStatus((AdType)type);
                    if (statuses == null || statuses.Length == 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < statuses.Length; i++)
                    {
                        if (toggleIndex == adsToggles.Count)
                        {
                            // A status came after the window was built: the window is built again with it.
                            UnsubscribeEvents();
                            Destroy(baseTran.parent.gameObject);
                            // The new window builds its own rows and subscriptions; returning
                            // stops writes to the destroyed labels.
                            new HiddenWindow(backToSceneName);
                            return;
                        }
                        adsToggles[toggleIndex].text = GetStatusInfo(statuses[i]);
                        toggleIndex += 1;
                    }
                }
            }

            private void OnAdStatusChanged(string net, AdType src, bool state)
            {
                // Any ad event refreshes every row; the event arguments are not used.
                UpdateAdStatus();
            }

            private string GetLastAdInfo(AdType type)
            {
                // Gives, for example, "Last Interstitial: Net(Med)", or "Last Interstitial
                // information not found" when no network is known.
                string network, mediator;
                AdsInterop.manager.GetLastInfo(type, out network, out mediator);
                mediator = GetClassNameOnly(mediator);
                string result = "Last " + type.ToString();
                if (string.IsNullOrEmpty(network))
                {
                    return result + " information not found";
                }
                return result + ": " + network + "(" + mediator + ")";
            }

            private void UpdateLastInterInfo()
            {
                lastAdInfo.text = GetLastAdInfo(AdType.Interstitial);
            }

            private string GetClassNameOnly(string fullName)
            {
                // Returns the text after the last dot, so "A.B.Med" gives "Med"; a name with no
                // dot comes back whole, because LastIndexOf returns -1 and Substring starts at 0.
                // Null or empty gives an empty string.
                if (!string.IsNullOrEmpty(fullName))
                {
                    return fullName.Substring(fullName.LastIndexOf('.') + 1);
                }
                return string.Empty;
            }

            private void ToggleIAPProduct(ChangeToggle toggle, bool isEnabled)
            {
                // Looks the product up by the toggle label, which holds the product name, then
                // calls the billing manager's non-public static PurchaseSucceded or
                // PurchaseCancelled through reflection with that product's sku.
                ProductProperties prop = BillingManager.GetPropertyByName(toggle.label.text);
                if (isEnabled)
                {
                    typeof(BillingManager).GetMethod("PurchaseSucceded", BindingFlags.Static | BindingFlags.NonPublic)
                        .Invoke(null, new object[] { prop.sku });
                }
                else
                {
                    typeof(BillingManager).GetMethod("PurchaseCancelled", BindingFlags.Static | BindingFlags.NonPublic)
                        .Invoke(null, new object[] { prop.sku });
                }
            }
        }
    }
}
