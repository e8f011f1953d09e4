/*
 * Runs an ad waterfall for each ad type. ProviderStatus wraps one ad provider, starts its
 * initialization at most once with a five-second timeout, and tells the subscribed managers when
 * it ends. AdManagerBase keeps an ordered list of such providers for one ad type and pairs each
 * with a StatusListener that holds its load state, deadline and retry interval. UpdateStack walks
 * that list in priority order, starting initialization or requesting ads until two slots are
 * filled or loading, and a one-second repeating check runs it again when listener deadlines pass.
 * Provider callbacks are passed through NextFrameCall before they touch manager state. A new
 * manager can take over a previous one's listeners, active index and timers; BannerManager adds
 * position, size and a minimum visible time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using OBTAVEL.ADS;
using UnityEngine;

namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// Per-provider record passed to managers through the available_providers array; every manager
    /// that subscribes while initialization is pending gets CreateListener once it finishes or
    /// times out.
    /// </summary>
    internal sealed class ProviderStatus : IAdProviderListener
    {
        public readonly IAdProvider provider;
        public readonly MediationInfo info;

        /// <summary>
        /// Unknown before Init, Loading while waiting, then Succeeded or Error from the callback,
        /// or Warning if the five-second timeout fires first.
        /// </summary>
        public AdStatus state = AdStatus.Unknown;
        /// <summary>
        /// Assigned by OnInitialized even when initialization fails; state only becomes Succeeded
        /// when it is non-null, and CreateListener reads it only in that state.
        /// </summary>
        public IAdAgentFactory factory { get; private set; }
        /// <summary>
        /// Created on first subscription and set back to null after the managers are notified, so a
        /// second notification finds nothing to call.
        /// </summary>
        private List<AdManagerBase> call_on_init;
        private const float init_time_cancel = 5;
        /// <summary>
        /// Starts true so the first banner request sends a size; RefreshBannerAd sets it again for
        /// every provider when the size changes, and Request clears it once a banner request is
        /// accepted.
        /// </summary>
        public bool banner_size_changed = true;
        /// <summary>
        /// Compared with the requested position in Request; it is overwritten with that position
        /// each time the provider accepts a banner request.
        /// </summary>
        public AdPosition banner_loaded_position = (AdPosition)255;

        public ProviderStatus(IAdProvider provider, MediationInfo info)
        {
            this.provider = provider;
            this.info = info;
        }

        /// <summary>
        /// Duplicates are kept, and UpdateStack subscribes again on each pass while the provider is
        /// loading; CreateListener ignores a listener that has already left Unknown.
        /// </summary>
        public void SubscribeOnInit(AdManagerBase manager)
        {
            if (call_on_init == null)
                call_on_init = new List<AdManagerBase>();
            call_on_init.Add(manager);
        }

        /// <summary>
        /// Debug output is both gated by the settings flag and deferred to the next frame; LogError
        /// below is deferred but not gated.
        /// </summary>
        public void Log(string message)
        {
            if (OBTAVELSettings.settings.ads_manager_debug)
                NextFrameCall.Add(() => AdsManager.Log(message));
        }

        public void LogError(string message)
        {
            NextFrameCall.Add(() => AdsManager.LogError(message));
        }

        /// <summary>
        /// Success needs both the flag and a non-null factory. Manager notification goes through
        /// NextFrameCall. If the timeout already fired, the state is still overwritten here, but
        /// call_on_init is already null, so managers only pick up the new state on their next
        /// UpdateStack pass.
        /// </summary>
        void IAdProviderListener.OnInitialized(bool success, IAdAgentFactory factory, string message)
        {
            this.factory = factory;
            string id = "Initialization\t" + GetName();

            if (message == null)
                message = string.Empty;

            if (success && factory != null)
            {
                state = AdStatus.Succeeded;
                Log(id + "successed " + message);
                // Consent is sent to the provider only after a successful initialization.
                provider.SetConsent(AdsSettings.settings.askConsent);
            }
            else
            {
                state = AdStatus.Error;
                LogError(id + "failed: " + message);
            }

            NextFrameCall.Add(CallManagersOnInit);
        }

        /// <summary>
        /// Acts only while still Loading, so a late timer after a real result does nothing.
        /// Managers are notified at once; CreateListener then records "Initialization timeout" and
        /// leaves their listeners in Unknown.
        /// </summary>
        private void InitCancelByTime()
        {
            if (state == AdStatus.Loading)
            {
                state = AdStatus.Warning;
                AdsManager.LogError("Initialization\t" + GetName() + "canceld by time out");
                CallManagersOnInit();
            }
        }

        private void CallManagersOnInit()
        {
            if (call_on_init == null)
                return;

            for (int i = 0; i < call_on_init.Count; i++)
                call_on_init[i].CreateListener(this);
            call_on_init = null;
        }

        /// <summary>
        /// Runs only from Unknown, so calls from several managers start the provider once.
        /// </summary>
        public void Init()
        {
            if (state == AdStatus.Unknown)
            {
                state = AdStatus.Loading;
                provider.Init(info, this, AdsSettings.settings.childrenTagged, AdsSettings.settings.forFamilies);

                // If provider.Init reported back during the call, state has already left Loading
                // and no timeout is scheduled.
                if (state == AdStatus.Loading)
                    DelayedCallHandler.Invoke(this, InitCancelByTime, init_time_cancel, true, true);
            }
        }

        /// <summary>
        /// Returns "[identifier] " with a trailing space so callers can append message text
        /// directly; it falls back to the provider's type name when info is null and to an empty
        /// string when provider is null.
        /// </summary>
        public string GetName()
        {
            if (provider == null)
                return string.Empty;

            if (info != null)
                return '[' + info.identifier + "] ";

            return '[' + provider.GetType().Name + "] ";
        }

        /// <summary>
        /// Returns an empty string without showing anything if reading info.identifier throws.
        /// Otherwise it saves "identifier mediation" to PlayerPrefs under last_info_prefs plus the
        /// type name (for Banner, the prefix followed by "Banner"), then shows the ad and returns
        /// the mediation name, or "Unknown" if that lookup threw.
        /// </summary>
        public string ShowAd(AdType type)
        {
            string provider_identifier;
            try { provider_identifier = info.identifier; }
            catch { return string.Empty; }

            string mediation_name;

            try { mediation_name = provider.GetMediationName(type); }
            catch { mediation_name = "Unknown"; }

            PlayerPrefs.SetString(AdsManager.last_info_prefs + type.ToString(), provider_identifier + " " + mediation_name);
            PlayerPrefs.Save();
            provider.ShowAd(type);
            return mediation_name;
        }

        /// <summary>
        /// For banners the second argument is true only when pos differs from the last accepted
        /// position, and the third carries the pending size change. Example: two Bottom requests
        /// with no size change in between send (true, true) and then (false, false). The stored
        /// flags change only when the provider accepts; other ad types always send (true, true).
        /// </summary>
        public bool Request(AdType type, AdPosition pos = AdPosition.Undefined)
        {
            if (type == AdType.Banner)
            {
                if (!provider.RequestAd(type, pos != banner_loaded_position, banner_size_changed))
                    return false;
                banner_size_changed = false;
                banner_loaded_position = pos;
                return true;
            }
            return provider.RequestAd(type, true, true);
        }
    }

    /// <summary>
    /// Base waterfall for one ad type: providers and status are parallel arrays in priority order,
    /// and index i of one always belongs to index i of the other.
    /// </summary>
    internal abstract class AdManagerBase
    {
        /// <summary>
        /// Most slots one UpdateStack pass will fill with loading or ready providers before it
        /// stops walking the list.
        /// </summary>
        protected const int count_int_stack = 2;
        protected const float update_stack_interval = 5;

        public readonly AdType type;
        protected readonly ProviderStatus[] providers;
        protected readonly StatusListener[] status;
        /// <summary>
        /// Counter from 0 to 999 that CreateListener and the end of UpdateStack advance. A pass
        /// stops as soon as it sees a change, for example when CreateListener runs inside the loop,
        /// and the next-frame UpdateStack queued by CreateListener does the pass again.
        /// </summary>
        public int update_stack_version;
        public string last_mediation_name;

        /// <summary>
        /// Index of the provider last shown by this manager, or -1 if none.
        /// </summary>
        public int active_index = -1;
        /// <summary>
        /// Handle of the one-second HandleIntervals loop, or null when it is not running.
        /// </summary>
        private Coroutine check_intervals_loop;

        /// <summary>
        /// Each settings entry is an index into available_providers. Entries past the end or
        /// pointing at null are skipped and the rest packed together. Example: settings {2, 0, 5}
        /// with three available providers gives [p2, p0]. A listener from source that belongs to
        /// the same ProviderStatus object is reused and re-pointed at this manager and its new
        /// index, and active_index follows it when the source was showing that provider.
        /// </summary>
        public AdManagerBase(AdType type, int[] settings, ProviderStatus[] available_providers, AdManagerBase source)
        {
            this.type = type;

            // A null settings or provider array gives a manager with no providers.
            int length = available_providers == null || settings == null ? 0 : settings.Length;
            providers = new ProviderStatus[length];
            status = new StatusListener[length];

            int index = 0;
            for (int i = 0; i < length; i++)
            {
                int provider_index = settings[i];
                if (provider_index >= available_providers.Length)
                    continue;

                var provaider = available_providers[provider_index];
                if (provaider == null)
                    continue;

                try
                {
                    StatusListener handler = null;
                    int source_index = source == null ? -1 : source.IndexOf(provaider);
                    if (source_index > -1)
                    {
                        handler = source.status[source_index];
                        if (handler != null)
                        {
                            handler.SetManager(this, index);
                            if (source.active_index == source_index)
                                active_index = index;
                        }
                    }
                    if (handler == null)
                    {
                        handler = new StatusListener();
                        handler.SetManager(this, index);
                    }
                    providers[index] = provaider;
                    status[index] = handler;
                    index++;
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                }
            }

            // Trims both arrays to the number of providers actually used so later loops see no
            // empty slots.
            if (index == 0 && providers.Length != 0)
            {
                providers = new ProviderStatus[0];
                status = new StatusListener[0];
            }
            else if (providers.Length != index)
            {
                ProviderStatus[] used_providers = new ProviderStatus[index];
                Array.Copy(providers, 0, used_providers, 0, index);
                providers = used_providers;

                StatusListener[] used_status = new StatusListener[index];
                Array.Copy(status, 0, used_status, 0, index);
                status = used_status;
            }

            // The source's interval loop is stopped because its listeners now report to this
            // manager; this manager starts its own loop when UpdateStack needs one.
            if (source != null)
            {
                last_mediation_name = source.last_mediation_name;
                CoroutineHandler.Stop(source.check_intervals_loop);
            }

            Log("Init " + index + " providers");
        }

        /// <summary>
        /// Called by ProviderStatus when initialization ends; a provider not in this manager is
        /// ignored.
        /// </summary>
        public void CreateListener(ProviderStatus provider)
        {
            int index = IndexOf(provider);
            if (index > -1)
                CreateListener(index);
        }

        /// <summary>
        /// Only acts on a listener still in Unknown. Provider Error makes it Disposed, which no
        /// UpdateStack pass handles again. Provider Warning only records the timeout text and
        /// leaves it Unknown. Provider Succeeded attaches the listener to the factory for this ad
        /// type and gives Succeeded, or Skipped if the factory refused or threw. Any other state
        /// changes nothing here but still triggers a new pass.
        /// </summary>
        protected void CreateListener(int index)
        {
            var provider = providers[index];
            if (provider == null || status[index] == null)
                return;

            if (status[index].type != AdStatus.Unknown)
                return;

            switch (provider.state)
            {
                case AdStatus.Error:
                    status[index].type = AdStatus.Disposed;
                    break;

                case AdStatus.Warning:
                    status[index].error = "Initialization timeout";
                    break;

                case AdStatus.Succeeded:
                    bool success = false;
                    try
                    {
                        switch (type)
                        {
                            case AdType.Banner: success = provider.factory.TrySetBannerListener(status[index]); break;
                            case AdType.Interstitial: success = provider.factory.TrySetInterListener(status[index]); break;
                            case AdType.Rewarded: success = provider.factory.TrySetRewardedListener(status[index]); break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogException(ex, "@ AdsError @ ");
                    }

                    if (success)
                    {
                        status[index].type = AdStatus.Succeeded;
                        status[index].error = null;
                    }
                    else
                    {
                        status[index].type = AdStatus.Skipped;
                        Log(provider.GetName() + "Set listener failed. Provider will be skipped.");
                    }
                    break;
            }

            // Advancing the version stops a pass in progress, and the queued UpdateStack redoes it
            // next frame with the new listener state.
            update_stack_version = (update_stack_version + 1) % 1000;
            NextFrameCall.Add(UpdateStack);
        }

        /// <summary>
        /// Lets StatusListener reach its ProviderStatus through its stored index.
        /// </summary>
        public ProviderStatus this[int index] { get { return providers[index]; } }

        /// <summary>
        /// Matches by reference, which is how listeners are carried over between managers.
        /// </summary>
        public int IndexOf(ProviderStatus provider)
        {
            for (int i = 0; i < providers.Length; i++)
                if (provider == providers[i])
                    return i;
            return -1;
        }

        /// <summary>
        /// The first pass runs one second after enabling.
        /// </summary>
        public void OnEnable()
        {
            DelayedCallHandler.Invoke(this, UpdateStack, 1.0f, true, true);
        }

        /// <summary>
        /// Disposes this type's ads on every provider, but listener states and timers stay as they
        /// are.
        /// </summary>
        public void OnDisable()
        {
            for (int i = 0; i < providers.Length; i++)
                SafeDisposeAd(i);
        }

        private void SafeDisposeAd(int index)
        {
            try
            {
                if (providers[index] != null)
                    providers[index].provider.DisposeAd(type);
            }
            catch (Exception ex)
            {
                Utils.LogException(ex, "@ AdsError @ ");
            }
        }

        protected abstract float GetMinimumRequestInterval();

        /// <summary>
        /// Walks providers in priority order until two slots count as filled. An Unknown listener
        /// starts or waits for initialization, and that counts as a slot, or gets its listener
        /// created. A Loading listener counts. A Succeeded listener either fills the stack outright
        /// when its ad is ready or gets a new request. Error, Warning, Skipped and ignored
        /// listeners are passed over until their timers change them. Example: if provider 0 is
        /// requested and provider 1 is loading, provider 2 is not touched.
        /// </summary>
        public virtual void UpdateStack()
        {
            int filled = 0;
            bool loading = false;
            int ver = update_stack_version;

            for (int i = 0; i < providers.Length && filled < count_int_stack; i++)
            {
                ProviderStatus provider = providers[i];
                if (provider == null)
                    continue;

                if (ver != update_stack_version)
                    return;

                StatusListener handler = status[i];
                switch (handler.type)
                {
                    case AdStatus.Unknown:
                        switch (provider.state)
                        {
                            // Subscribing makes CreateListener run for this manager once
                            // initialization ends.
                            case AdStatus.Unknown: provider.SubscribeOnInit(this); provider.Init(); filled++; continue;
                            case AdStatus.Loading: provider.SubscribeOnInit(this); filled++; continue;
                            case AdStatus.Succeeded: CreateListener(i); continue;
                            // A failed provider is marked Disposed so later passes skip it.
                            case AdStatus.Error: handler.type = AdStatus.Disposed; continue;
                        }
                        continue;

                    case AdStatus.Loading:
                        loading = true;
                        filled++;
                        break;

                    case AdStatus.Succeeded:
                        try
                        {
                            if (provider.provider.IsAdReady(type))
                            {
                                // A ready ad sets filled to the limit, so lower-priority providers
                                // make no requests; break leaves only the switch, and the loop
                                // condition then ends the walk.
                                filled = count_int_stack;
                                break;
                            }

                            Log("Request", i);
                            // Any old ad is disposed before the new request. The loading state,
                            // and with it the timeout, starts before Request so a synchronous
                            // callback sees it; if Request returns false, the state is undone and
                            // the slot is freed.
                            SafeDisposeAd(i);
                            loading = true;
                            filled++;
                            handler.SetLoadingState();

                            if (!provider.Request(type))
                            {
                                filled--;
                                handler.CancelLoadingState();
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.LogException(ex, "@ AdsError @ ");
                            // The slot is given back only if it was counted as loading. After the
                            // 120-second error delay, CheckState turns the listener back to
                            // Succeeded and the next pass requests again.
                            if (handler.type == AdStatus.Loading)
                                filled--;
                            handler.SetErrorState(120f);
                            handler.error = ex.Message;
                        }
                        break;
                }
            }

            // With one provider, one slot is enough; with two or more, two are needed.
            int min_filled = Math.Min(count_int_stack, providers.Length);
            Log("Update Stack status. Is filled: " + filled + '/' + min_filled, -1);

            // The one-second checker keeps running while anything loads or slots are short, so
            // timeouts and error delays get evaluated.
            if (loading || filled < min_filled)
                StartHandlerIntervals();

            update_stack_version = (update_stack_version + 1) % 1000;
        }

        /// <summary>
        /// Does nothing if the loop is already running, so repeated passes never start a second
        /// loop.
        /// </summary>
        protected void StartHandlerIntervals()
        {
            if (check_intervals_loop == null)
                check_intervals_loop = DelayedCallHandler.InvokeRepeating(this, HandleIntervals, 1f, true, true);
        }

        /// <summary>
        /// The loop stops only when no listener has a pending deadline; Ignore and Skipping use
        /// float.MaxValue, so they keep it running.
        /// </summary>
        private void TryStopHandlerIntervals()
        {
            for (int i = 0; i < status.Length; i++)
                if (status[i].status_time_stamp > 0)
                    return;

            CoroutineHandler.Stop(check_intervals_loop);
            check_intervals_loop = null;
        }

        /// <summary>
        /// Every listener is checked (|= does not short-circuit), and a new pass runs if any of
        /// them returned to Succeeded after its delay.
        /// </summary>
        private void HandleIntervals()
        {
            bool loading = false;
            float time = Time.time;
            for (int i = 0; i < status.Length; i++)
                loading |= status[i].CheckState(time);
            if (loading)
                UpdateStack();
        }

        /// <summary>
        /// Asks the providers directly, whatever state the listener is in; a provider that throws
        /// is logged and passed over.
        /// </summary>
        public bool IsReady()
        {
            for (int i = 0; i < providers.Length; i++)
            {
                try
                {
                    if (providers[i] != null && status[i] != null &&
                        providers[i].provider.IsAdReady(type))
                        return true;
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the first provider in priority order whose listener is Succeeded and whose ad is
        /// ready, and records it as active. The no-fill analytics event is sent only when the
        /// device reports network access.
        /// </summary>
        public virtual bool Show()
        {
            for (int i = 0; i < providers.Length; i++)
            {
                var provider = providers[i];
                try
                {
                    if (provider != null && status[i] != null &&
                        status[i].type == AdStatus.Succeeded && provider.provider.IsAdReady(type))
                    {
                        Log("Try Show", i);
                        this.AnalyticsLog("TryShow", i);
                        active_index = i;
                        last_mediation_name = provider.ShowAd(type);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                }
            }
            Log("Show Failed. No Fill");
            if (Application.internetReachability != NetworkReachability.NotReachable)
                this.AnalyticsLog("ShowFailed", -1);
            return false;
        }

        /// <summary>
        /// Only the banner manager overrides these; the other types have no hide, position or size.
        /// </summary>
        public virtual bool Hide()
        {
            return false;
        }

        public virtual AdPosition GetPosition()
        {
            return AdPosition.Undefined;
        }

        public virtual AdSize GetSize()
        {
            return null;
        }

        /// <summary>
        /// Stopping succeeds only when no other listener still has a deadline.
        /// </summary>
        protected virtual void OnLoaded(StatusListener handler)
        {
            Log("Loaded", handler.index);
            TryStopHandlerIntervals();
        }

        /// <summary>
        /// The listener is already in Error with a delay, so this pass moves the request on to
        /// other providers.
        /// </summary>
        protected virtual void OnFailedToLoad(StatusListener handler)
        {
            Warning("Failed to Load: " + handler.error, handler.index);
            UpdateStack();
        }

        protected virtual void OnCompleted(StatusListener handler)
        {
            Log("Completed", handler.index);
            this.AnalyticsLog("Reward", handler.index);
        }

        protected virtual void OnShown(StatusListener handler)
        {
            Log("Shown", handler.index);
            this.AnalyticsLog("Shown", handler.index);
        }

        /// <summary>
        /// Close without a listener: no per-provider log or analytics, only a new pass.
        /// </summary>
        private void OnClosed() { OnClosed(null); }
        protected virtual void OnClosed(StatusListener handler)
        {
            if (handler != null)
            {
                Log("Closed", handler.index);
                this.AnalyticsLog("Closed", handler.index);
            }
            UpdateStack();
        }

        protected virtual void OnClick(StatusListener handler)
        {
            Log("Click", handler.index);
            this.AnalyticsLog("Click", handler.index);
        }

        public IAdStatus[] GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Index -1, or any index out of range, writes the message without a provider name.
        /// </summary>
        public void Log(string message, int index = -1)
        {
            if (OBTAVELSettings.settings.ads_manager_debug)
            {
                string name;
                if (index < 0 || index > providers.Length - 1)
                    name = string.Empty;
                else
                    name = providers[index].GetName();
                AdsManager.Log(type.ToString() + '\t' + name + message);
            }
        }

        public void Warning(string message, int index = -1)
        {
            string name;
            if (index < 0 || index > providers.Length - 1)
                name = string.Empty;
            else
                name = providers[index].GetName();
            AdsManager.LogWarning(type.ToString() + '\t' + name + message);
        }

        /// <summary>
        /// An out-of-range index, such as -1 for a failed show, reports the adapter as "All".
        /// </summary>
        public void AnalyticsLog(string action, int i)
        {
            string adapter = i < 0 || i > providers.Length - 1 ? "All" : providers[i].GetName();
            string ev = "OBTAVEL_AdEvent";
            var dict = new Dictionary<string, object>();
            dict.Add("adapter", adapter);
            dict.Add("ad ", type.ToString());
            dict.Add("action", action);
            AnalyticsManager.Log(ev, dict);
        }

        /// <summary>
        /// One per provider slot, implementing all three listener interfaces so the same object
        /// serves any ad type. Callbacks only queue work for the next frame, where state changes
        /// and manager calls happen. Every state change is sent to AdsInterop under this provider's
        /// identifier.
        /// </summary>
        public sealed class StatusListener : IBannerListener, IInterstitialListener, IRewardedListener, IAdStatus
        {
            public AdStatus type = AdStatus.Unknown;

            public int index;
            public string error;
            /// <summary>
            /// Deadline in Time.time seconds; 0 means none, and float.MaxValue means it never
            /// passes.
            /// </summary>
            public float status_time_stamp;
            /// <summary>
            /// Time of the request in progress, or 0; used to measure how long a load took.
            /// </summary>
            private float last_request_time_stamp = 0;
            /// <summary>
            /// Starts at the manager's minimum and grows to the longest load time seen; half of it
            /// is the loading timeout.
            /// </summary>
            public float request_interval;
            private AdManagerBase manager;

            public StatusListener()
            {
            }

            public AdStatus status { get { return type; } }

            /// <summary>
            /// Also used when a listener is reused, so request_interval goes back to the new
            /// manager's minimum.
            /// </summary>
            public void SetManager(AdManagerBase manager, int index)
            {
                this.index = index;
                this.manager = manager;
                request_interval = manager.GetMinimumRequestInterval();
            }

            /// <summary>
            /// Acts only after a non-zero deadline has passed. A Loading listener becomes Warning
            /// with a new deadline one interval later; any other state becomes Succeeded with no
            /// deadline and returns true so the manager requests again. Example with interval 40
            /// and a request at t=100: Warning at about 120, Succeeded and a new request around
            /// 160.
            /// </summary>
            public bool CheckState(float curr_time)
            {
                bool load = false;
                if (status_time_stamp != 0 && status_time_stamp < curr_time)
                {
                    if (type == AdStatus.Loading)
                    {
                        type = AdStatus.Warning;
                        error = "Request timeout";
                        status_time_stamp = Time.time + request_interval;
                    }
                    else
                    {
                        type = AdStatus.Succeeded;
                        error = null;
                        status_time_stamp = 0;
                        load = true;
                    }

                    AdsInterop.SetStatus(manager.type, GetIdentifier(), false);
                }
                return load;
            }

            /// <summary>
            /// The loading deadline is half the interval; with 40 seconds, a load not reported
            /// within 20 seconds turns into Warning.
            /// </summary>
            public void SetLoadingState()
            {
                last_request_time_stamp = Time.time;
                type = AdStatus.Loading;
                error = null;
                status_time_stamp = last_request_time_stamp + request_interval * 0.5f;
                AdsInterop.SetStatus(manager.type, GetIdentifier(), false);
            }

            /// <summary>
            /// Reverses SetLoadingState after a refused request and reports whether the provider is
            /// actually ready.
            /// </summary>
            public void CancelLoadingState()
            {
                type = AdStatus.Succeeded;
                error = null;
                status_time_stamp = 0;
                last_request_time_stamp = 0;
                AdsInterop.SetStatus(manager.type, GetIdentifier(), IsReady());
            }

            /// <summary>
            /// A delay of 0 means one request_interval. The listener stays in Error until
            /// CheckState sees the deadline and makes it Succeeded.
            /// </summary>
            public void SetErrorState(float delay = 0)
            {
                type = AdStatus.Error;
                if (delay == 0)
                    delay = request_interval;
                status_time_stamp = Time.time + delay;
                AdsInterop.SetStatus(manager.type, GetIdentifier(), false);
                last_request_time_stamp = 0;
            }

            /// <summary>
            /// Cycles a provider between taking part in the waterfall and being passed over,
            /// because UpdateStack has no case for Ignore or Skipping. It does nothing for Skipped
            /// or Disposed listeners, or when provider initialization failed or timed out.
            /// Listeners in Succeeded, Loading, Warning or Error all go to Skipping. Afterwards it
            /// reports readiness and starts a new pass.
            /// </summary>
            public void ToggleIgnoreMode()
            {
                if (type == AdStatus.Skipped || type == AdStatus.Disposed)
                    return;

                switch (manager[index].state)
                {
                    case AdStatus.Error:
                    case AdStatus.Warning:
                        return;
                }

                switch (type)
                {
                    //default status
                    case AdStatus.Unknown:
                        status_time_stamp = float.MaxValue;
                        type = AdStatus.Ignore;
                        break;
                    //already ignored
                    case AdStatus.Skipping:
                        status_time_stamp = 0;
                        error = null;
                        type = AdStatus.Succeeded;
                        break;
                    //ignored by default
                    case AdStatus.Ignore:
                        status_time_stamp = 0;
                        error = null;
                        type = AdStatus.Unknown;
                        break;
                    //allow to request
                    default:
                        type = AdStatus.Skipping;
                        status_time_stamp = float.MaxValue;
                        error = "Ignored";
                        break;
                }

                last_request_time_stamp = 0;
                AdsInterop.SetStatus(manager.type, GetIdentifier(), IsReady());
                manager.UpdateStack();
            }

            private void OnClickMainThread()
            {
                manager.OnClick(this);
            }

            /// <summary>
            /// If a request was timed, the interval grows to the measured load time. Example:
            /// interval 40 and a load that took 55 seconds gives 55, so the next loading timeout is
            /// 27.5. The manager is told before AdsInterop gets the ready status.
            /// </summary>
            private void OnLoadedMainThread()
            {
                error = null;
                type = AdStatus.Succeeded;
                if (last_request_time_stamp != 0)
                    request_interval = Mathf.Max(request_interval, Time.time - last_request_time_stamp);
                manager.OnLoaded(this);
                AdsInterop.SetStatus(manager.type, GetIdentifier(), true);
                last_request_time_stamp = 0;
            }

            /// <summary>
            /// The error text was already stored by the callback; this adds the retry delay and
            /// lets the manager move on.
            /// </summary>
            private void OnFailedToLoadMainThread()
            {
                SetErrorState();
                manager.OnFailedToLoad(this);
            }

            private void OnCompletedMainThread()
            {
                manager.OnCompleted(this);
            }

            private void OnShownMainThread()
            {
                manager.OnShown(this);
            }

            private void OnClosedMainThread()
            {
                manager.OnClosed(this);
                AdsInterop.SetStatus(manager.type, GetIdentifier(), false);
            }

            /// <summary>
            /// These run on whatever thread the provider uses and only queue the main-thread
            /// handlers; only a load failure writes fields at once, inside a lock.
            /// </summary>
            void IBannerListener.OnClick() { NextFrameCall.Add(OnClickMainThread); }
            void IBannerListener.OnLoaded() { NextFrameCall.Add(OnLoadedMainThread); }
            void IBannerListener.OnFailedToLoad(string error)
            {
                lock (this)
                {
                    this.error = error;
                    type = AdStatus.Error;
                }
                NextFrameCall.Add(OnFailedToLoadMainThread);
            }
            void IRewardedListener.OnCompleted() { NextFrameCall.Add(OnCompletedMainThread); }
            void IInterstitialListener.OnShown() { NextFrameCall.Add(OnShownMainThread); }
            private void OnClosedToEndFrame() { NextFrameCall.Add(OnClosedMainThread); }
            /// <summary>
            /// Close is queued twice, so its handling runs one NextFrameCall hop later than the
            /// other callbacks.
            /// </summary>
            void IInterstitialListener.OnClosed() { NextFrameCall.Add(OnClosedToEndFrame); }


            public AdPosition GetPosition()
            {
                return manager.GetPosition();
            }

            public AdSize GetSize()
            {
                return manager.GetSize();
            }

            public string GetMediationName()
            {
                return manager[index].provider.GetMediationName(manager.type);
            }

            public string GetError()
            {
                return error;
            }

            public string GetStatusName()
            {
                return type.ToString();
            }

            /// <summary>
            /// These go through the manager indexer with the stored index, so they rely on
            /// SetManager having given the current manager and index.
            /// </summary>
            public string GetIdentifier()
            {
                return manager[index].info.identifier;
            }

            public bool IsReady()
            {
                return manager[index].provider.IsAdReady(manager.type);
            }
        }
    }


    /// <summary>
    /// Shows at most one banner at a time, choosing the highest-priority loaded one at the current
    /// position, and reloads banners when AdsInterop asks for a new position or size.
    /// </summary>
    internal sealed class BannerManager : AdManagerBase
    {
        /// <summary>
        /// Seconds a banner stays before DelayedUpdateVisible may switch to another one.
        /// </summary>
        private const float minimum_visible_time = 5.0f;
        private AdPosition position;
        private AdSize size;
        private bool visible;
        private Coroutine update_visible_delayed;
        private float last_shown_timestamp;

        /// <summary>
        /// The source is unsubscribed from refresh events before this manager subscribes. With no
        /// providers it returns early, so it neither subscribes nor sets position or size.
        /// </summary>
        public BannerManager(int[] settings, ProviderStatus[] available_providers, BannerManager source = null) :
            base(AdType.Banner, settings, available_providers, source)
        {
            if (source != null)
                AdsInterop.OnRefreshBannerAd -= source.RefreshBannerAd;

            if (providers.Length == 0)
                return;

            if (source == null)
            {
                try
                {
                    // Loads a layout type by name from Assembly-CSharp through reflection; the
                    // true flag makes a missing type throw into the warning below.
                    var classType = Type.GetType("OBTAVEL.ADS.SmallBannerLifecycle, Assembly-CSharp", true);
                    object lifecycle = Activator.CreateInstance(classType);
                    if (lifecycle != null)
                    {
                        size = (AdSize)classType.GetMethod("GetSize", BindingFlags.Public | BindingFlags.Instance).Invoke(lifecycle, null);
                        position = (AdPosition)classType.GetMethod("GetPosition", BindingFlags.Public | BindingFlags.Instance).Invoke(lifecycle, null);
                    }
                }
                catch (Exception ex)
                {
                    AdsManager.LogWarning("SmallBannerLifecycle not found\n" + ex.Message);
                }
                // If no size was obtained, both position and size fall back to bottom and 320x50.
                if (size == null)
                {
                    position = AdPosition.Bottom;
                    size = AdSize.Standard_banner_320x50;
                }
            }
            else
            {
                position = source.position;
                size = source.size;
                visible = source.visible;
                last_shown_timestamp = source.last_shown_timestamp;
                // Stopping the coroutine does not clear the source's field, so the check below
                // still sees that an update was pending and schedules one on this manager.
                CoroutineHandler.Stop(source.update_visible_delayed);
                if (source.update_visible_delayed != null)
                    DelayedUpdateVisible();
            }

            AdsInterop.OnRefreshBannerAd += RefreshBannerAd;
        }

        protected override float GetMinimumRequestInterval()
        {
            return AdsManager.minumum_request_interval;
        }

        public override AdPosition GetPosition()
        {
            return position;
        }

        public override AdSize GetSize()
        {
            return size;
        }

        /// <summary>
        /// Differs from the base pass: Succeeded, Loading and Warning banners are requested again
        /// only when the position or size they hold no longer matches, Warning banners do not count
        /// as filled, a not-ready Succeeded banner is requested without disposing it first, and
        /// Error or other states are passed over.
        /// </summary>
        public override void UpdateStack()
        {
            int filled = 0;
            bool loading = false;
            int ver = update_stack_version;

            for (int i = 0; i < providers.Length && filled < count_int_stack; i++)
            {
                ProviderStatus provider = providers[i];
                if (provider == null)
                    continue;

                if (ver != update_stack_version)
                    return;

                StatusListener handler = status[i];
                switch (handler.type)
                {
                    case AdStatus.Succeeded:
                    case AdStatus.Loading:
                    case AdStatus.Warning:
                        break;

                    case AdStatus.Unknown:
                        switch (provider.state)
                        {
                            case AdStatus.Unknown: provider.SubscribeOnInit(this); provider.Init(); filled++; continue;
                            case AdStatus.Loading: provider.SubscribeOnInit(this); filled++; continue;
                            case AdStatus.Succeeded: CreateListener(i); continue;
                            case AdStatus.Error: handler.type = AdStatus.Disposed; continue;
                        }
                        continue;

                    default: continue;
                }

                try
                {
                    if (handler.type == AdStatus.Loading || handler.type == AdStatus.Warning ||
                        provider.provider.IsAdReady(type))
                    {
                        // Example: a banner loaded at Bottom after a switch to Top gives
                        // refresh_position true, and Request then sends a reload flag for the
                        // position.
                        bool refresh_position = provider.banner_loaded_position != position;
                        bool refresh_size = provider.banner_size_changed && size != null;
                        if (refresh_position || refresh_size)
                        {
                            StringBuilder msg = new StringBuilder("Request Refresh");
                            if (refresh_position)
                                msg.Append(" Position(").Append(position.ToString()).Append(")");
                            if (refresh_size)
                                msg.Append(" Size").Append(size.ToString());
                            Log(msg.ToString(), i);

                            loading = true;
                            handler.SetLoadingState();

                            if (!provider.Request(type, position))
                            {
                                handler.CancelLoadingState();
                                continue;
                            }
                        }
                        if (handler.type != AdStatus.Warning)
                            filled++;
                    }
                    else if (handler.type == AdStatus.Succeeded)
                    {
                        Log("Request Position(" + position.ToString() + ") Size" + size.ToString(), i);
                        loading = true;
                        filled++;
                        handler.SetLoadingState();

                        if (!provider.Request(type, position))
                        {
                            filled--;
                            handler.CancelLoadingState();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                    if (handler.type == AdStatus.Loading)
                        filled--;
                    handler.SetErrorState(120f);
                    handler.error = ex.Message;
                }
            }

            int min_filled = Math.Min(count_int_stack, providers.Length);
            Log("Update Stack status. Is filled: " + filled + '/' + min_filled, -1);

            if (loading || filled < min_filled)
                StartHandlerIntervals();

            update_stack_version = (update_stack_version + 1) % 1000;
        }

        /// <summary>
        /// The argument is ignored.
        /// </summary>
        public void Show(bool ignored)
        {
            Show();
        }

        /// <summary>
        /// Returns true even if no banner is loaded; the banner appears through
        /// DelayedUpdateVisible now or when one loads.
        /// </summary>
        public override bool Show()
        {
            if (visible == false)
            {
                visible = true;
                DelayedUpdateVisible();
            }
            return true;
        }

        /// <summary>
        /// Hiding takes effect at once, without the minimum visible time.
        /// </summary>
        public override bool Hide()
        {
            if (visible == true)
            {
                visible = false;
                UpdateVisible();
            }
            return true;
        }

        /// <summary>
        /// Cancels any pending update, then picks the first provider whose listener is Succeeded,
        /// whose banner was loaded at the current position, and which is ready. The previous banner
        /// is hidden if it was not picked. If showing throws, that listener goes to Error and the
        /// method runs again; each retry leaves one more listener out of Succeeded, so the retries
        /// end.
        /// </summary>
        private void UpdateVisible()
        {
            CancelDelayedUpdateVisible();
            int last_showed = active_index;
            active_index = -1;
            for (int i = 0; i < status.Length; i++)
            {
                try
                {
                    ProviderStatus p = providers[i];
                    if (p == null)
                        continue;

                    if (visible && active_index < 0 && status[i].type==AdStatus.Succeeded && p.banner_loaded_position == position && p.provider.IsAdReady(type))
                        active_index = i;
                    else if (last_showed == i)
                        p.provider.HideAd(type);
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                    if (active_index == i)
                        active_index = -1;
                }
            }
            if (active_index > -1)
            {
                try
                {
                    last_mediation_name = providers[active_index].ShowAd(type);
                    this.AnalyticsLog("Shown", active_index);
                    last_shown_timestamp = Time.time;
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                    status[active_index].error = ex.Message;
                    status[active_index].SetErrorState();
                    UpdateVisible();
                    return;
                }
            }
            Log("Update Visible = " + visible, active_index);
        }

        /// <summary>
        /// An Undefined position or a null size means no change for that part. On any change the
        /// shown banner is hidden and the pending update cancelled, and a new pass requests banners
        /// with the new values; one is shown again when its load reaches OnLoaded.
        /// </summary>
        private void RefreshBannerAd(AdPosition ad_pos, AdSize ad_size)
        {
            bool refresh = false;
            if (ad_pos != AdPosition.Undefined && position != ad_pos)
            {
                position = ad_pos;
                refresh = true;
            }
            if (ad_size != null && size != ad_size)
            {
                size = ad_size;
                for (int i = 0; i < providers.Length; i++)
                {
                    ProviderStatus p = providers[i];
                    if (p != null)
                        p.banner_size_changed = true;
                }
                refresh = true;
            }
            if (refresh)
            {
                try
                {
                    if (active_index > -1)
                        providers[active_index].provider.HideAd(type);
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "@ AdsError @ ");
                }
                active_index = -1;
                CancelDelayedUpdateVisible();
                UpdateStack();
            }
        }

        /// <summary>
        /// Updates visibility when nothing is shown or the loaded provider ranks above the shown
        /// one. Example: active_index 1 and provider 0 loads, so the switch happens after the
        /// minimum visible time.
        /// </summary>
        protected override void OnLoaded(StatusListener handler)
        {
            base.OnLoaded(handler);
            if (active_index < 0 || active_index > handler.index)
                DelayedUpdateVisible();
        }

        /// <summary>
        /// If the failed provider is the one on screen, another is chosen at once.
        /// </summary>
        protected override void OnFailedToLoad(StatusListener handler)
        {
            base.OnFailedToLoad(handler);
            if (active_index == handler.index)
                UpdateVisible();
        }

        /// <summary>
        /// Also clears last_shown_timestamp, so the next DelayedUpdateVisible waits at most five
        /// seconds from the start of play and normally runs at once.
        /// </summary>
        private void CancelDelayedUpdateVisible()
        {
            CoroutineHandler.Stop(update_visible_delayed);
            update_visible_delayed = null;
            last_shown_timestamp = 0;
        }

        /// <summary>
        /// Delay is the last show time plus five minus now. Example: shown at 100 and called at 102
        /// gives a 3-second wait; while one update is pending, more calls do nothing.
        /// </summary>
        private void DelayedUpdateVisible()
        {
            if (update_visible_delayed == null)
            {
                float delay = last_shown_timestamp - Time.time + minimum_visible_time;
                if (delay > 0)
                    update_visible_delayed = DelayedCallHandler.Invoke(this, UpdateVisible, delay, true, true);
                else
                    UpdateVisible();
            }
        }
    }


    /// <summary>
    /// Interstitial waterfall with the base logic; it also tells AdsInterop when an interstitial is
    /// shown and closed.
    /// </summary>
    internal sealed class InterstitialManager : AdManagerBase
    {
        public InterstitialManager(int[] settings, ProviderStatus[] available_providers, InterstitialManager source = null) :
            base(AdType.Interstitial, settings, available_providers, source)
        { }

        protected override float GetMinimumRequestInterval()
        {
            return AdsManager.minumum_request_interval;
        }

        protected override void OnShown(StatusListener handler)
        {
            base.OnShown(handler);
            AdsInterop.InterstitialShown();
        }

        protected override void OnClosed(StatusListener handler)
        {
            base.OnClosed(handler);
            AdsInterop.InterstitialClosed();
        }
    }


    /// <summary>
    /// Rewarded waterfall with a fixed 40-second minimum interval, so its first loading timeout is
    /// 20 seconds; shown, completed and closed events also go to AdsInterop.
    /// </summary>
    internal sealed class RewardedManager : AdManagerBase
    {
        public RewardedManager(int[] settings, ProviderStatus[] available_providers, RewardedManager source = null) :
            base(AdType.Rewarded, settings, available_providers, source)
        { }
        protected override float GetMinimumRequestInterval()
        {
            return 40f;
        }

        protected override void OnShown(StatusListener handler)
        {
            base.OnShown(handler);
            AdsInterop.RewardedShown();
        }

        protected override void OnCompleted(StatusListener handler)
        {
            base.OnCompleted(handler);
            AdsInterop.RewardedCompleted();
        }

        protected override void OnClosed(StatusListener handler)
        {
            base.OnClosed(handler);
            AdsInterop.RewardedClosed();
        }
    }
}
