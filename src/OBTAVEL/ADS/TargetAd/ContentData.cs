/*
 * Keeps a per-group list of cached ad entries as JSON in Unity's temporary cache folder, with a
 * rotation position for each model name and one shared banner position. LoadData hands back
 * same-day data at once through the callback; otherwise it passes any parsed data to
 * LoadableContentData. The SetNextReadyIndex methods scan the entries for the next one whose media
 * status is OK and which supports the model and content type. SaveOnDisk writes to the same
 * group-suffixed file that LoadData reads.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using OBTAVEL;

namespace OBTAVEL.ADS.TargetAd
{
    [Serializable]
    public sealed class ContentData
    {
        /// <summary>
        /// The group name is appended to this, so each group has its own cache file.
        /// </summary>
        const string storageFileName = "OBTAVELTargetAdCacheData";

        /// <summary>
        /// models and index are parallel lists: index[i] is the rotation position for models[i].
        /// IndexOfModel keeps them aligned.
        /// </summary>
        public List<string> models = new List<string>();
        public List<int> index = new List<int>();
        public List<CachedApp> data = new List<CachedApp>();
        /// <summary>
        /// Holds DateTime.Today.ToBinary() of the day the data was built. LoadData returns the data
        /// directly only while this matches today.
        /// </summary>
        public long createDate;

        public int smallBannerIndex = 0;

        /// <summary>
        /// JsonUtility skips private fields without SerializeField, so this is never saved and must
        /// be restored through SetGroup after loading.
        /// </summary>
        private string group = string.Empty;

        public static LoadableContentData LoadData(Action<ContentData> result, string group)
        {
            ContentData contentData = null;
            // An empty group falls back to the settings group. The main group name maps to an
            // empty suffix, so its file has the bare name.
            if (string.IsNullOrEmpty(group))
            {
                group = OBTAVELSettings.settings.ads_target_group;
            }
            else if (group == ServerParams.mainGroupName)
            {
                group = string.Empty;
            }

            string path = Path.Combine(Application.temporaryCachePath, storageFileName + group);            

            if (File.Exists(path))
            {
                try
                {
                    string json = File.ReadAllText(path);
                    contentData = JsonUtility.FromJson<ContentData>(json);

                    // Same-day data is delivered synchronously, and null is returned because
                    // nothing needs loading.
                    if (DateTime.Today.ToBinary() == contentData.createDate)
                    {
                        contentData.SetGroup(group);
                        if (result != null)
                        {
                            result(contentData);
                        }
                        return null;
                    }
                }
                catch (Exception e)
                {
                    e.LogException("OBTAVEL Target Ads Load local data");
                }
            }

            // Reached for a missing, stale or unreadable file. Stale parsed data is still passed
            // on.
            return new LoadableContentData(result, contentData, group);
        }

        internal void SetGroup(string group)
        {
            this.group = group;
        }

        public CachedApp this[int i]
        {
            get { return data[i]; }
            set { data[i] = value; }
        }

        public int Count
        {
            get { return data.Count; }
        }

        public int GetIndex(string model)
        {
            // Wraps the stored position into range, e.g. position 7 with 5 entries gives 2. data
            // must not be empty.
            return index[IndexOfModel(model)] % data.Count;
        }

        /// <summary>
        /// An unknown model is added with position 0, so this never returns -1.
        /// </summary>
        public int IndexOfModel(string model)
        {
            int i = models.IndexOf(model);
            if (i < 0)
            {
                models.Add(model);
                index.Add(0);
                i = models.Count - 1;
            }

            return i;
        }

        public int SetNextIndex(string model)
        {
            int i = IndexOfModel(model);
            int next = (index[i] + 1) % Count;
            index[i] = next;

            return next;
        }

        public int SetNextBannerIndex()
        {
            return smallBannerIndex = (smallBannerIndex + 1) % this.Count;
        }

        public int SetNextReadyIndex(string model, AdContent target)
        {
            if (target == AdContent.BannerOnly)
            {
                // Banner requests share smallBannerIndex instead of a per-model position.
                return smallBannerIndex = SetNextReadyIndex(smallBannerIndex, model, AdContent.BannerOnly);
            }

            return index[IndexOfModel(model)] = SetNextReadyIndex(GetIndex(model), model, target);
        }

        /// <summary>
        /// Scans from the start. Entries before currIndex get their status refreshed. The first
        /// ready match at or after currIndex wins. Matches before currIndex are counted, and once
        /// three are found the scan stops and the earliest is returned. Example with currIndex 4:
        /// matches at 1 and 6 give 6; matches at 0, 1 and 2 give 0; a single match at 1 gives 4.
        /// </summary>
        public int SetNextReadyIndex(int currIndex, string modelName, AdContent target)
        {
            int offset = 0;
            int first = -1;
            for (int i = 0; i < Count && offset < 3; i++)
            {
                CachedApp cachedApp = this[i];

                if (i < currIndex)
                {
                    cachedApp.RefreshStatus(target);
                }

                // Static and banner content depend on the image download, other targets on the
                // video download.
                System.Net.HttpStatusCode code = target == AdContent.StaticOnly || target == AdContent.BannerOnly ? cachedApp.imageStatus : cachedApp.videoStatus;
                if (code == System.Net.HttpStatusCode.OK)
                {
                    for (int m = 0; m < cachedApp.models.Length; m++)
                    {
                        Model model = cachedApp.models[m];
                        if (model.name == modelName && model.hits != 0 && model.IsSupported(target))
                        {
                            if (first < 0)
                            {
                                first = i;
                            }

                            if (currIndex <= i)
                            {
                                return i;
                            }

                            offset++;

                            break;
                        }
                    }
                }
            }

            if (offset > 2)
            {
                return first;
            }

            return currIndex;
        }

        public void Remove(CachedApp cachedApp)
        {
            bool delFileSafe = true;

            for (int i = 0; i < Count; i++)
            {
                // Media files are deleted only when no other entry in data shares the alias.
                if (data[i] != cachedApp && data[i].alias == cachedApp.alias)
                {
                    delFileSafe = false;
                    break;
                }
            }

            if (delFileSafe)
            {
                cachedApp.DeleteImage();
                cachedApp.DeleteVideo();
            }

            // Removes by reference equality once the media decision is made.
            data.Remove(cachedApp);
        }

        public void RemoveAt(int i)
        {
            try
            {
                // An out-of-range index is swallowed and is logged only in debug builds.
                data.RemoveAt(i);
            }
            catch (Exception e)
            {
                if (Debug.isDebugBuild)
                {
                    e.LogException("OBTAVELTargetAd");
                }
            }
        }

        public void SaveOnDisk()
        {
            // start saving to disk
            try
            {
                string json = JsonUtility.ToJson(this);
                // Uses the same path as LoadData, so the group must be set first for the data to
                // land in its own group's file.
                File.WriteAllText(Path.Combine(Application.temporaryCachePath, storageFileName + group), json);
            }
            catch (Exception e)
            {
                e.LogException("OBTAVEL Target Ads save data to disk");
            }
        }

    }

}
