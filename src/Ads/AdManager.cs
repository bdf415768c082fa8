namespace Ads
{
    using b;
    using c;
    using e;
    using Core;
    using Magic;
    using Magic.Game.Common.Profile;
    using ProtoBuf;
    using Support;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using UnityEngine;

    public class AdManager : State
    {
        public List<int> BannerIds;
        private BannerProvider bannerProvider;
        private Dictionary<int, int> bannerGroupIndices;
        private List<Material> adMaterials;
        private DigaStore digaStore;
        private FW digaSender;
        private float[] groupVisibleAreas;
        private int groupCount;
        public List<AdSlotBase> Slots = new List<AdSlotBase>();
        public List<AdSlotBase> InactiveSlots = new List<AdSlotBase>();

        public override void OnDisable2()
        {
            base.OnDisable2();
            // Clears textures that were set on shared materials by ApplyTextures.
            if (adMaterials != null)
            {
                foreach (Material k in adMaterials)
                {
                    if (k)
                        k.mainTexture = null;
                }
                adMaterials = null;
            }
        }

        public override void OnEnable2()
        {
            Start();
            bannerProvider = new BannerProvider();
            digaStore = new DigaStore();
            adMaterials = new List<Material>();
            Magic.Game.Common.Profile.XmlProfile k = State.GetState<E.Eq>().b();
            // A missing or default profile gives the store PlatformHelper.E() and false instead of
            // the nickname. The ER event repeats this when the profile changes.
            if (k == null || k.IsDefaultProfile)
            {
                digaStore.A(PlatformHelper.E(), false);
            }
            else
            {
                digaStore.A(k.Player.Nickname, true);
            }
            RegisterEnabledScriptList(Slots,
                                      delegate(AdSlotBase slot)
                                      {
                                          TryAddAdSlot(slot);
                                      },
                                      delegate(AdSlotBase slot)
                                      {
                                          TryRemoveAdSlot(slot);
                                      });
            // Builds indices from the slots already in Slots at this point. Slots that register
            // later get their index in RegisterSlot.
            int l = InitGroupIndices();
            groupVisibleAreas = new float[l];
            dJ n = State.GetState<dJ>();
            Fl o = new Fl(this);
            digaSender = new FW(o, n.d(), 0);
            digaSender.A(false);
        }

        public override void OnEvent(object k, ref bool l)
        {
            if (k is bq)
                RegisterScenes();
            if (k is bq)
                SetAdTextures();
            if (k is E.Eq.ER)
            {
                XmlProfile m = State.GetState<E.Eq>().b();
                if (m == null || m.IsDefaultProfile)
                {
                    digaStore.A(PlatformHelper.E(), false);
                }
                else
                {
                    digaStore.A(m.Player.Nickname, true);
                }
            }
            if (k is FT || k is Fs || k is Ft || k is FU)
            {
                if (digaSender != null)
                {
                    // The sender is handed to Fx and dropped. SendDigaData builds a new one when
                    // it is needed again.
                    digaSender.a();
                    State.GetState<Fx>().A(digaSender.d());
                    digaSender = null;
                }
            }
            base.OnEvent(k, ref l);
        }

        public override void HandleCommand(object k)
        {
            ComponentBase l = (ComponentBase)k;
            if (l is DigaCommand)
            {
                if (!l.E())
                {
                    PlatformHelper.LogInfo(LogCat.DIGA, "command succeeded, clearing data", null);
                    this.ClearStoredData();
                }
                // The profile is saved whether or not the stored data was cleared.
                this.SaveToProfile(false);
            }
        }

        public void ClearLiveData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "clearing live data", null);
            foreach (AdSlotBase l in Slots)
            {
                l.A();
            }
        }

        public void ClearStoredData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "clearing stored data", null);
            digaStore.A();
        }

        public DigaCommand BuildDigaCommand()
        {
            if (!IsActive())
            {
                return null;
            }
            DigaCommand k = digaStore.A(this);
            // When setting pS is on, the built data is discarded with the same call
            // ClearStoredData makes, and nothing is returned to send.
            if (PlatformHelper.IsEnabled(PlatformSettings.pS))
            {
                PlatformHelper.LogInfo(LogCat.DIGA, "Returning " + ((k == null) ? "empty " : string.Empty) + "diga command - DEV MODE -> not sending DIGA data", null);
                digaStore.A();
                return null;
            }
            PlatformHelper.LogInfo(LogCat.DIGA, (k == null) ? "Returning empty diga command" : "Returning diga command", null);
            return k;
        }

        public DigaStore GetStore() { return digaStore; }

        public static bool LoadSceneAds(string k)
        {
            XmlAdScene l = LoadAdScene(k);
            if (l == null)
                return false;

            // FindObjectsOfType only returns active loaded objects, so slots on inactive objects
            // are not matched.
            GameObject[] m = FindObjectsOfType(typeof (GameObject)) as GameObject[];
            if (m == null)
                return false;

            List<GameObject> n = new List<GameObject>(m.Length);
            foreach (GameObject o in m)
            {
                AdSlotBase[] r = o.GetComponents<AdSlotBase>();
                if (r == null)
                    continue;

                foreach (AdSlotBase s in r)
                {
                    if (!string.IsNullOrEmpty(s.SceneName) && s.SceneName.Equals(k))
                        n.Add(o);
                }
            }

            Dictionary<string, GameObject> v = new Dictionary<string, GameObject>(n.Count);
            foreach (GameObject w in n)
            {
                // The key puts the scene name between the parent path and the object's own name.
                // Example: "Banner" under "Stadium/Board" in scene "Arena" gives
                // "Stadium|Board|Arena|Banner". XmlAdSlot.ObjectName must use this form.
                string x = k + "|" + w.name;
                Transform y;
                for (y = w.transform.parent; y != null; y = y.parent)
                {
                    x = y.name + "|" + x;
                }
                if (!v.ContainsKey(x))
                {
                    v.Add(x, w); continue;
                }
                // The same object appears once per matching component, so a repeat key is only an
                // error when it belongs to a different object. The first object keeps the key.
                if (v[x] != w)
                {
                    PlatformHelper.LogError("Unexpected error. Please investigate.", null);
                }
            }
            foreach (XmlAdGroup z in l.Groups)
            {
                // A fresh AdGroup is made per XML group on every load and shared by all slots of
                // that group.
                AdGroup ac = ScriptableObject.CreateInstance(typeof (AdGroup)) as AdGroup;
                if (!ac)
                {
                    PlatformHelper.LogError(LogCat.DIGA, "Could not instantiate AdGroup.", null);
                    return false;
                }
                ac.AdrectUv0.x = z.AdrectU0;
                ac.AdrectUv0.y = z.AdrectV0;
                ac.AdrectUv1.x = z.AdrectU1;
                ac.AdrectUv1.y = z.AdrectV1;
                ac.Editions = z.Editions;
                ac.Textures = z.Textures;
                ac.Id = z.Id;
                ac.Name = z.Name;
                ac.name = z.Name;
                ac.Removeable = z.Removeable;
                foreach (XmlAdSlot ad in z.Slots)
                {
                    GameObject af;
                    if (!v.TryGetValue(ad.ObjectName, out af) || af == null)
                    {
                        PlatformHelper.LogWarning(LogCat.DIGA, "GameObject at '" + ad.ObjectName + "' not found.", null);
                        continue;
                    }
                    AdSlotBase[] ag = af.GetComponents<AdSlotBase>();
                    if (ag == null)
                    {
                        PlatformHelper.LogWarning(LogCat.DIGA, "No AdSlots found on '" + af.name + "'.", af);
                        continue;
                    }
                    foreach (AdSlotBase ah in ag)
                    {
                        // Only unassigned (Id -1), disabled components take an XML slot, and the
                        // break gives each XML slot to at most one component.
                        if (ah.Id == -1 && !ah.enabled)
                        {
                            ah.Id = ad.Id;
                            ah.DebugDrawAdRects = ad.DebugDrawAdRects;
                            ah.AdGroup = ac;
                            AdSlot ak = ah as AdSlot;
                            if (ak != null)
                            {
                                // AdRects is a flat float list read in threes as Vector3. The
                                // count must be a multiple of 12, meaning whole groups of four
                                // vectors. Example: 24 floats give 8 vectors.
                                if (ad.AdRects.Count % 12 != 0)
                                {
                                    PlatformHelper.LogWarning(LogCat.DIGA, "XmlAdSlot '" + ad.ObjectName + "' has an invalid AdRect Count of " + ad.AdRects.Count + " (should be a multiple of 12)", null);
                                    // The component keeps the Id and group just set but stays
                                    // disabled, and the next component on the object is tried.
                                    continue;
                                }
                                ak.AdRects = new List<Vector3>(ad.AdRects.Count / 3);
                                for (int al = 0; al < ad.AdRects.Count; al += 3)
                                {
                                    Vector3 am = new Vector3(ad.AdRects[al], ad.AdRects[al + 1], ad.AdRects[al + 2]);
                                    ak.AdRects.Add(am);
                                }
                            }
                            // Enabling comes last, so Id, AdGroup and AdRects are set before the
                            // slot is enabled.
                            ah.enabled = true;
                            break;
                        }
                    }
                }
            }
            return true;
        }

        public bool RegisterScenes()
        {
            if (!bannerProvider.A())
                return true;

            List<string> k = new List<string>();
            GameObject[] l = FindObjectsOfType(typeof (GameObject)) as GameObject[];
            if (l == null)
                return false;

            foreach (GameObject m in l)
            {
                AdSlotBase[] p = m.GetComponents<AdSlotBase>();
                if (p == null)
                    continue;

                foreach (AdSlotBase q in p)
                {
                    string t = q.SceneName;
                    // Each scene name is loaded once per call, however many slots carry it.
                    if (!string.IsNullOrEmpty(t) && !k.Contains(t))
                    {
                        LoadSceneAds(t);
                        k.Add(t);
                    }
                }
            }
            // The consistency check across all AdGroups runs only in the editor.
            if (Application.isEditor)
            {
                ValidateAdGroups();
            }
            return true;
        }

        public void OnApplicationPause()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "application goes to background, saving DIGA data", null);
            this.SaveToProfile(false);
        }

        public void SaveToProfile(bool k = false)
        {
            if (!IsActive())
            {
                return;
            }
            PlatformHelper.LogInfo(LogCat.DIGA, "saving stored data to profile", null);
            digaStore.b();
            // Passing true saves to the store but skips the ee step.
            if (!k)
            {
                ee l = State.GetState<ee>();
                l.d();
            }
        }

        public void SendDigaData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "AdManager.SendDigaData()", null);
            DigaCommand k = BuildDigaCommand();
            if (k == null)
            {
                return;
            }
            // Rebuilds the sender if an earlier event handed it off.
            if (digaSender == null)
            {
                dJ m = State.GetState<dJ>();
                Fl o = new Fl(this);
                digaSender = new FW(o, m.d(), 0);
            }
            digaSender.a();
            digaSender.A(false);
            digaSender.A(k);
        }

        public bool SetAdTextures()
        {
            if (!bannerProvider.A())
                return true;

            dJ k = State.GetState<dJ>();
            if (k == null)
            {
                PlatformHelper.LogError("AdManager.SetAdTextures failed, args == null", null);
                return false;
            }
            ApplyTextures(k.Vy.Id, Slots, bannerProvider, adMaterials);
            return true;
        }

        public static void ApplyTextures(string k, IEnumerable<AdSlotBase> l, BannerProvider m, List<Material> n = null)
        {
            if (l == null)
                return;

            foreach (AdSlotBase o in l)
            {
                GameObject q = o.gameObject;
                if (!q || !q.renderer || !q.renderer.sharedMaterial || !o.AdGroup)
                {
                    continue;
                }
                List<string> r = o.AdGroup.Editions;
                if (r == null)
                {
                    continue;
                }
                // Editions and Textures are parallel lists. Example: Editions ["x","y"] with
                // Textures ["a","b"] and edition "y" selects "b". An unknown edition leaves the
                // current texture untouched.
                int s = -1;
                for (int t = 0; t < r.Count; t++)
                {
                    if (r[t] == k)
                    {
                        s = t;
                        break;
                    }
                }
                if (s >= 0 && s < o.AdGroup.Textures.Count)
                {
                    Texture u;
                    if (!cp.A())
                        u = cp.A("Assets/" + o.AdGroup.Textures[s]) as Texture;
                    else
                        u = bR.A(o, o.AdGroup.Textures[s]) as Texture;

                    if (u != null)
                    {
                        // This writes to the shared material, so every renderer using it changes.
                        // The material is recorded so OnDisable2 can clear it again.
                        q.renderer.sharedMaterial.mainTexture = u;
                        if (n != null && !n.Contains(q.renderer.sharedMaterial))
                            n.Add(q.renderer.sharedMaterial);
                    }
                    else if (string.IsNullOrEmpty(o.AdGroup.Textures[s]))
                    {
                        PlatformHelper.LogError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): No Texture was assigned for '{2}'", o.AdGroup.name, o.AdGroup.Id, k), null);
                    }
                    else
                    {
                        PlatformHelper.LogError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): Could not load '{2}'", o.AdGroup.name, o.AdGroup.Id, o.AdGroup.Textures[s]), null);
                    }
                }
                // BannerId is refreshed even when no texture was applied.
                if (m != null)
                    o.AdGroup.BannerId = m.A(o.AdGroup.Id, o.AdGroup.Removeable);
            }
        }

        public void TryAddAdSlot(AdSlotBase k)
        {
            if (k == null)
            {
                PlatformHelper.LogError(LogCat.DIGA, "TryAddAdSlot: slot is null", null);
            }
            else if (!RegisterSlot(k))
            {
                // A slot that fails to register moves to InactiveSlots. A removable group hides
                // the renderer; otherwise the surface stays visible with no texture.
                Slots.Remove(k);
                InactiveSlots.Add(k);
                if (k.gameObject.renderer)
                {
                    if (k.AdGroup != null && k.AdGroup.Removeable)
                    {
                        k.gameObject.renderer.enabled = false;
                    }
                    else
                    {
                        Material l = k.gameObject.renderer.sharedMaterial;
                        if (l)
                        {
                            l.mainTexture = null;
                        }
                    }
                }
            }
        }

        public void TryRemoveAdSlot(AdSlotBase k)
        {
            if (k == null)
            {
                PlatformHelper.LogError(LogCat.DIGA, "TryRemoveAdSlot: slot is null", null);
            }
            else if (!UnregisterSlot(k))
            {
                k.A();
                InactiveSlots.Remove(k);
            }
        }

        public void Update()
        {
            float k = 0f;
            foreach (AdSlotBase l in Slots)
            {
                k += l.VisibleArea;
            }
            // With nothing visible, the per-banner sums are not rebuilt and no slot gets a bucket
            // this frame. The A calls are skipped, but b still runs for every slot below.
            if (k > 0f)
            {
                // Sums are zeroed and rebuilt every frame, so a reallocated array in RegisterSlot
                // loses nothing.
                for (int n = 0; n < groupVisibleAreas.Length; n++)
                {
                    groupVisibleAreas[n] = 0f;
                }
                foreach (AdSlotBase o in Slots.Where(delegate (AdSlotBase x)
                                                  {
                                                      return x.AdGroup.BannerId != 0 && x.VisibleArea > 0f;
                                                  }))
                {
                    int q;
                    if (!bannerGroupIndices.TryGetValue(o.AdGroup.BannerId, out q))
                    {
                        PlatformHelper.LogInfo(LogCat.DIGA, "groupindex " + o.AdGroup.BannerId + " not found for banner", null);
                        continue;
                    }
                    groupVisibleAreas[q] += o.VisibleArea;
                }
                foreach (AdSlotBase r in Slots.Where(delegate (AdSlotBase x)
                                                  {
                                                      return x.AdGroup.BannerId != 0 && x.VisibleArea > 0f;
                                                  }))
                {
                    int t;
                    if (!bannerGroupIndices.TryGetValue(r.AdGroup.BannerId, out t))
                    {
                        continue;
                    }
                    // Each slot gets a bucket from 0 to 4 for its banner's share of all visible ad
                    // area. Example: the banner's slots show 0.3 of a total 1.2, so 0.25 × 5 =
                    // 1.25 and the bucket is 1. A banner holding the whole area gives exactly 5,
                    // which is clamped to 4.
                    float u = groupVisibleAreas[t] / k * 5f;
                    if (u >= 5f)
                    {
                        u = 4f;
                    }
                    r.A((int) u);
                }
            }
            foreach (AdSlotBase v in Slots)
            {
                v.b();
            }
        }

        private bool RegisterSlot(AdSlotBase k)
        {
            if (!bannerProvider.A())
                return false;

            if (k.AdGroup == null)
            {
                PlatformHelper.LogError(LogCat.DIGA, "error, adgroup for slot " + k.Id + " is null", (k == null || k.gameObject == null) ? null : k.gameObject);
                return false;
            }
            if (k.AdGroup.BannerId == 0)
            {
                k.AdGroup.BannerId = bannerProvider.A(k.AdGroup.Id, k.AdGroup.Removeable);
                if (k.AdGroup.BannerId == 0)
                {
                    if (!k.AdGroup.Removeable)
                        PlatformHelper.LogError(LogCat.DIGA, "error, no banner found for non-removeable slot " + k.Id + ", group " + k.AdGroup.Id, (k == null || k.gameObject == null) ? null : k.gameObject);
                
                    return false;
                }
            }
            // A banner seen for the first time gets the next free index. The sum array is
            // reallocated to groupCount + 1, so that index fits.
            if (!bannerGroupIndices.ContainsKey(k.AdGroup.BannerId))
            {
                bannerGroupIndices.Add(k.AdGroup.BannerId, groupCount);
                groupCount++;
                groupVisibleAreas = new float[groupCount + 1];
            }
            // Counts the registered slots sharing this group. UnregisterSlot uses the count to
            // decide when to drop the banner's index.
            k.AdGroup.AdRefCount += 1;
            CheckDuplicateIds(Slots);
            if (!ValidateSlotGroups(k))
            {
                return false;
            }
            if (k is AdSlotGui && k.renderer != null)
            {
                k.renderer.enabled = false;
            }
            return true;
        }

        private int InitGroupIndices()
        {
            BannerIds = new List<int>(Slots.Count);
            bannerGroupIndices = new Dictionary<int, int>();
            groupCount = 0;
            foreach (AdSlotBase k in Slots)
            {
                if (!bannerGroupIndices.ContainsKey(k.AdGroup.BannerId))
                {
                    bannerGroupIndices.Add(k.AdGroup.BannerId, groupCount);
                    groupCount++;
                }
                k.AdGroup.AdRefCount += 1;
            }
            // The caller sizes groupVisibleAreas from this, one entry more than the number of
            // banners.
            return groupCount + 1;
        }

        private void ValidateAdGroups()
        {
            AdGroup[] k = FindObjectsOfType(typeof (AdGroup)) as AdGroup[];
            if (k == null || k.Length == 0)
            {
                return;
            }
            bool l = true;
            for (int m = 0; m < k.Length; m++)
            {
                AdGroup n = k[m];
                // Every group is compared with the first one found, and the first mismatch stops
                // the loop after one log.
                if (n.Textures.Count != k[0].Textures.Count)
                {
                    l = false;
                }
                if (n.Editions.Count != k[0].Editions.Count)
                {
                    l = false;
                }
                if (l)
                {
                    for (int o = 0; o < n.Editions.Count; o++)
                    {
                        if (!n.Editions[o].Equals(k[0].Editions[o]))
                        {
                            l = false;
                        }
                    }
                }
                if (!l)
                {
                    PlatformHelper.LogError("AdGroups have inconsistent Texture/Editions data. E.g. AdGroup " + k[0].Id + " and " + k[m].Id + ". Please investigate!", null);
                    break;
                }
            }
        }

        private bool ValidateSlotGroups(AdSlotBase k)
        {
            if (k == null)
            {
                return false;
            }
            GameObject l = k.gameObject;
            if (l == null)
            {
                return false;
            }
            // Every other AdSlotBase on the object must use a different AdGroup instance with
            // identical Textures and Editions. A missing group on either side rejects the slot
            // without a log.
            AdSlotBase[] m = k.gameObject.GetComponents<AdSlotBase>();
            if (m == null)
            {
                return false;
            }
            foreach (AdSlotBase n in m.Where(delegate(AdSlotBase x)
                                             {
                                                 return x != k;
                                             }))
            {
                if (k.AdGroup != null && n.AdGroup != null)
                {
                    if (k.AdGroup == n.AdGroup)
                    {
                        PlatformHelper.LogError(LogCat.DIGA, "Identical AdGroup used by multiple slots on '" + k.gameObject.name + "'.", k.gameObject);
                        return false;
                    }
                    if (k.AdGroup.Textures.Count == n.AdGroup.Textures.Count && k.AdGroup.Editions.Count == n.AdGroup.Editions.Count)
                    {
                        if (k.AdGroup.Textures.Where(delegate(string x, int i)
                                                     {
                                                         return !x.Equals(n.AdGroup.Textures[i]);
                                                     }).Any())
                        {
                            PlatformHelper.LogError(LogCat.DIGA, "Multiple AdSlots on '" + k.gameObject.name + "' use AdGroups with non matching Textures.", k.gameObject);
                            return false;
                        }
                        if (k.AdGroup.Editions.Where(delegate(string x, int i)
                                                     {
                                                         return !x.Equals(n.AdGroup.Editions[i]);
                                                     }).Any())
                        {
                            PlatformHelper.LogError(LogCat.DIGA, "Multiple AdSlots on '" + k.gameObject.name + "' use AdGroups with non matching Editions.", k.gameObject);
                            return false;
                        }
                    }
                    else
                    {
                        PlatformHelper.LogError(LogCat.DIGA, "Multiple AdSlots on '" + k.gameObject.name + "' use AdGroups with a non matching amount of Editions or Textures.", k.gameObject);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Duplicates are only logged and do not stop registration. Each pair is checked once.
        /// </summary>
        private static void CheckDuplicateIds(IList<AdSlotBase> k)
        {
            for (int l = 0; l < k.Count; l++)
            {
                for (int m = l + 1; m < k.Count; m++)
                {
                    if (k[l].Id == k[m].Id)
                    {
                        PlatformHelper.LogError(LogCat.DIGA, string.Format("ERROR: duplicate adslot IDs ({0}) found on gameobjects '{1}' and '{2}'", k[l].Id, k[l].gameObject.name, k[m].gameObject.name), null);
                    }
                }
            }
        }

        private static XmlAdScene LoadAdScene(string k)
        {
            string l = "Ads/Tracks/" + k;
            // Built players, or when PlatformHelper.e() holds, try the protobuf asset first. A
            // missing asset, a null result or an exception falls through to the XML paths below.
            if (!Application.isEditor || PlatformHelper.e())
            {
                string n = l + ".protobuf.bytes";
                TextAsset m = LoadTextAsset(n);
                if (m == null)
                {
                    PlatformHelper.LogWarning("could not load '" + n + "', loading xml instead", null);
                }
                else
                {
                    // The stream is closed on both the success path and the fall-through path.
                    MemoryStream o = new MemoryStream(m.bytes);
                    try
                    {
                        XmlAdScene p = Serializer.Deserialize<XmlAdScene>(o);
                        if (p != null)
                        {
                            XmlAdScene x = p;
                            o.Close();
                            return x;
                        }
                    }
                    catch (Exception q)
                    {
                        PlatformHelper.LogError("deserialization of '" + n + "' failed, exception " + q + " " + q.InnerException, null);
                    }
                    o.Close();
                }
            }
            if (Application.isEditor)
            {
                // In the editor the XML is read straight from the file under Assets rather than
                // through an asset loader.
                string r = "Assets/" + l + ".xml";
                byte[] s = PlatformHelper.A(new FileInfo(r));
                string t = Encoding.UTF8.GetString(s);
                if (t == null)
                {
                    PlatformHelper.LogError("could not load '" + r + "'", null);
                    return null;
                }
                return XmlTools.LoadXmlFromString(t, null, true, null) as XmlAdScene;
            }
            TextAsset u;
            if (cp.A())
                u = bR.A(null, "Ads/Tracks/" + k + ".xml") as TextAsset;
            else
                u = cp.A("Assets/Ads/Tracks/" + k + ".xml") as TextAsset;

            if (u == null)
                return null;

            return XmlTools.LoadXmlFromString(u.text, null, true, null) as XmlAdScene;
        }

        private static TextAsset LoadTextAsset(string k)
        {
            if (cp.A())
                return bR.A(null, k) as TextAsset;

            return cp.A("Assets/" + k) as TextAsset;
        }

        private bool UnregisterSlot(AdSlotBase k)
        {
            // A removable group with BannerId 0 was turned away by RegisterSlot and never counted.
            // Returning false sends the slot down the inactive path in TryRemoveAdSlot.
            if (!k.AdGroup || k.AdGroup.Removeable && k.AdGroup.BannerId == 0)
            {
                return false;
            }
            digaStore.a().A(k);
            k.AdGroup.AdRefCount -= 1;
            // A banner keeps its index until the last registered slot using its group is gone.
            if (k.AdGroup.AdRefCount == 0)
            {
                int l;
                if (!bannerGroupIndices.TryGetValue(k.AdGroup.BannerId, out l))
                {
                    PlatformHelper.LogError(LogCat.DIGA, string.Format("banner {0} not found in groupindex list, list size = {1}", k.AdGroup.BannerId, bannerGroupIndices.Count), null);
                    return true;
                }
                bannerGroupIndices.Remove(k.AdGroup.BannerId);
                // Indices above the removed one move down by one, which keeps them contiguous from
                // 0 to groupCount - 1. Example: {A:0, B:1, C:2} with B removed becomes {A:0, C:1}.
                Dictionary<int, int> m = new Dictionary<int, int>(bannerGroupIndices.Count);
                foreach (KeyValuePair<int, int> n in bannerGroupIndices)
                {
                    int p = n.Key;
                    int q = n.Value;
                    if (q > l)
                    {
                        q--;
                    }
                    m.Add(p, q);
                }
                bannerGroupIndices = m;
                groupCount--;
            }
            return true;
        }
    }
}
