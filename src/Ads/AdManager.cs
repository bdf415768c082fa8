/*
 * Reads per-scene ad track data, groups the scene's ad slot components under the ad groups it
 * describes, gives those groups banner ids and textures, and each frame turns each banner's share
 * of the visible ad area into a bucket that it passes to the slot. OnEnable2 must run first: it
 * creates bannerProvider and digaStore, registers TryAddAdSlot and TryRemoveAdSlot with
 * RegisterEnabledScriptList for Slots, and sizes groupVisibleAreas from the slots already present.
 * A bq event then runs RegisterScenes, which calls LoadSceneAds once per distinct scene name to
 * claim and enable slot components, and then SetAdTextures. Registered slots share
 * bannerGroupIndices, groupCount and each group's AdRefCount, which RegisterSlot, InitGroupIndices
 * and UnregisterSlot keep in step. Stored data is built into a command by BuildDigaCommand, sent
 * by SendDigaData through digaSender, and either cleared or kept by HandleCommand, with
 * SaveToProfile writing it out.
 */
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
        /// <summary>
        /// Maps each banner id to its index in groupVisibleAreas. UnregisterSlot shifts higher
        /// indices down when it removes one, so the indices stay 0 to groupCount - 1 with no gaps.
        /// </summary>
        private Dictionary<int, int> bannerGroupIndices;
        /// <summary>
        /// These are the shared materials that received a texture from ApplyTextures. Each material
        /// is listed once.
        /// </summary>
        private List<Material> adMaterials;
        private DigaStore digaStore;
        private FW digaSender;
        /// <summary>
        /// Holds the visible area summed per banner in Update, indexed through bannerGroupIndices.
        /// The array is sized groupCount + 1 whenever it is allocated.
        /// </summary>
        private float[] groupVisibleAreas;
        /// <summary>
        /// Counts the distinct banner ids in bannerGroupIndices, so it is also the index the next
        /// new banner id receives.
        /// </summary>
        private int groupCount;
        public List<AdSlotBase> Slots = new List<AdSlotBase>();
        /// <summary>
        /// Slots that RegisterSlot rejected are moved here from Slots by TryAddAdSlot.
        /// </summary>
        public List<AdSlotBase> InactiveSlots = new List<AdSlotBase>();

        public override void OnDisable2()
        {
            base.OnDisable2();
            // The textures were set through sharedMaterial, so they stay on every renderer that
            // shares the material until they are cleared here.
            if (adMaterials != null)
            {
                foreach (Material material in adMaterials)
                {
                    // Unity's bool conversion skips materials that have already been destroyed.
                    if (material)
                        material.mainTexture = null;
                }
                adMaterials = null;
            }
        }

        public override void OnEnable2()
        {
            Start();
            // These objects must exist before the callbacks below and the later event handlers use
            // them.
            bannerProvider = new BannerProvider();
            digaStore = new DigaStore();
            adMaterials = new List<Material>();
            XmlProfile profile = State.GetState<E.Eq>().b();
            // With no profile, or only the default one, the store is keyed by PlatformHelper.E()
            // with false; otherwise it uses the player's nickname with true. OnEvent repeats the
            // same choice on E.Eq.ER.
            if (profile == null || profile.IsDefaultProfile)
            {
                digaStore.A(PlatformHelper.E(), false);
            }
            else
            {
                digaStore.A(profile.Player.Nickname, true);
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
            // Example: Slots whose groups have BannerIds 7, 7 and 9 give the mapping {7:0, 9:1},
            // groupCount 2 and an array of length 3.
            groupVisibleAreas = new float[InitGroupIndices()];
            dJ session = State.GetState<dJ>();
            Fl listener = new Fl(this);
            // SendDigaData builds the sender again in the same way if OnEvent has discarded it.
            digaSender = new FW(listener, session.d(), 0);
            digaSender.A(false);
        }

        public override void OnEvent(object notification, ref bool handled)
        {
            // Scenes are loaded before textures are applied because ApplyTextures skips any slot
            // that has no AdGroup yet, and LoadSceneAds is what assigns the groups.
            if (notification is bq)
                RegisterScenes();
            if (notification is bq)
                SetAdTextures();
            if (notification is E.Eq.ER)
            {
                XmlProfile profile = State.GetState<E.Eq>().b();
                if (profile == null || profile.IsDefaultProfile)
                {
                    digaStore.A(PlatformHelper.E(), false);
                }
                else
                {
                    digaStore.A(profile.Player.Nickname, true);
                }
            }
            // On any of these four notifications the sender is finished with a(), its d() is
            // passed to the Fx state, and the field is set to null. The null check makes repeated
            // notifications harmless.
            if (notification is FT || notification is Fs || notification is Ft || notification is FU)
            {
                if (digaSender != null)
                {
                    digaSender.a();
                    State.GetState<Fx>().A(digaSender.d());
                    digaSender = null;
                }
            }
            base.OnEvent(notification, ref handled);
        }

        public override void HandleCommand(object command)
        {
            // The cast is explicit, so a command that is not a ComponentBase throws
            // InvalidCastException.
            ComponentBase component = (ComponentBase)command;
            if (component is DigaCommand)
            {
                // Stored data is cleared only when E() returns false. The profile is saved in both
                // cases, so data that was not cleared is persisted for a later send.
                if (!component.E())
                {
                    PlatformHelper.LogInfo(LogCat.DIGA, "command succeeded, clearing data", null);
                    this.ClearStoredData();
                }
                this.SaveToProfile(false);
            }
        }

        public void ClearLiveData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "clearing live data", null);
            // Only active slots are reset here; slots in InactiveSlots are left alone.
            foreach (AdSlotBase slot in Slots)
            {
                slot.A();
            }
        }

        public void ClearStoredData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "clearing stored data", null);
            digaStore.A();
        }

        public DigaCommand BuildDigaCommand()
        {
            // Returns null while the state is inactive, so nothing is built or sent.
            if (!IsActive())
            {
                return null;
            }
            DigaCommand command = digaStore.A(this);
            // When this platform setting is on, the command is built and the store is then
            // cleared, so the collected data is discarded instead of sent.
            if (PlatformHelper.IsEnabled(PlatformSettings.pS))
            {
                PlatformHelper.LogInfo(LogCat.DIGA, "Returning " + ((command == null) ? "empty " : string.Empty) + "diga command - DEV MODE -> not sending DIGA data", null);
                digaStore.A();
                return null;
            }
            PlatformHelper.LogInfo(LogCat.DIGA, (command == null) ? "Returning empty diga command" : "Returning diga command", null);
            return command;
        }

        public DigaStore GetStore() { return digaStore; }

        /// <summary>
        /// The method returns false if the track can't be read or an AdGroup can't be created.
        /// Slots listed in the track but missing from the scene only produce warnings, and the
        /// method still returns true.
        /// </summary>
        public static bool LoadSceneAds(string sceneName)
        {
            XmlAdScene scene = LoadAdScene(sceneName);
            if (scene == null)
                return false;

            GameObject[] objects = FindObjectsOfType(typeof (GameObject)) as GameObject[];
            if (objects == null)
                return false;

            List<GameObject> sceneObjects = new List<GameObject>(objects.Length);
            foreach (GameObject found in objects)
            {
                AdSlotBase[] slots = found.GetComponents<AdSlotBase>();
                if (slots == null)
                    continue;

                foreach (AdSlotBase slot in slots)
                {
                    // An object with several slot components for this scene is added once per
                    // component. The path map below collapses these duplicates.
                    if (!string.IsNullOrEmpty(slot.SceneName) && slot.SceneName.Equals(sceneName))
                        sceneObjects.Add(found);
                }
            }

            Dictionary<string, GameObject> objectsByPath = new Dictionary<string, GameObject>(sceneObjects.Count);
            foreach (GameObject sceneObject in sceneObjects)
            {
                // The path is built outward to the root, so the scene name sits just before the
                // object's own name. Example: object "Board" under "Stand" under "Track" in scene
                // "S1" becomes "Track|Stand|S1|Board". XmlAdSlot.ObjectName must use this format.
                string path = sceneName + "|" + sceneObject.name;
                Transform parent;
                for (parent = sceneObject.transform.parent; parent != null; parent = parent.parent)
                {
                    path = parent.name + "|" + path;
                }
                if (!objectsByPath.ContainsKey(path))
                {
                    objectsByPath.Add(path, sceneObject); continue;
                }
                // Two different objects with the same path keep the first one found; the second
                // only logs an error.
                if (objectsByPath[path] != sceneObject)
                {
                    PlatformHelper.LogError("Unexpected error. Please investigate.", null);
                }
            }
            foreach (XmlAdGroup xmlGroup in scene.Groups)
            {
                // One AdGroup asset is created per XML group, and every slot in that group points
                // to it. Both Name and Unity's name are set so logs can show either.
                AdGroup group = ScriptableObject.CreateInstance(typeof (AdGroup)) as AdGroup;
                if (!group)
                {
                    PlatformHelper.LogError(LogCat.DIGA, "Could not instantiate AdGroup.", null);
                    return false;
                }
                group.AdrectUv0.x = xmlGroup.AdrectU0;
                group.AdrectUv0.y = xmlGroup.AdrectV0;
                group.AdrectUv1.x = xmlGroup.AdrectU1;
                group.AdrectUv1.y = xmlGroup.AdrectV1;
                group.Editions = xmlGroup.Editions;
                group.Textures = xmlGroup.Textures;
                group.Id = xmlGroup.Id;
                group.Name = xmlGroup.Name;
                group.name = xmlGroup.Name;
                group.Removeable = xmlGroup.Removeable;
                foreach (XmlAdSlot xmlSlot in xmlGroup.Slots)
                {
                    GameObject slotObject;
                    if (!objectsByPath.TryGetValue(xmlSlot.ObjectName, out slotObject) || slotObject == null)
                    {
                        PlatformHelper.LogWarning(LogCat.DIGA, "GameObject at '" + xmlSlot.ObjectName + "' not found.", null);
                        continue;
                    }
                    AdSlotBase[] slotComponents = slotObject.GetComponents<AdSlotBase>();
                    if (slotComponents == null)
                    {
                        PlatformHelper.LogWarning(LogCat.DIGA, "No AdSlots found on '" + slotObject.name + "'.", slotObject);
                        continue;
                    }
                    foreach (AdSlotBase component in slotComponents)
                    {
                        // Only components that are still disabled with Id -1 are claimed. Enabling
                        // the component at the end marks it as taken, so a second XmlAdSlot for
                        // the same object configures the next unclaimed component.
                        if (component.Id == -1 && !component.enabled)
                        {
                            component.Id = xmlSlot.Id;
                            component.DebugDrawAdRects = xmlSlot.DebugDrawAdRects;
                            component.AdGroup = group;
                            AdSlot adSlot = component as AdSlot;
                            if (adSlot != null)
                            {
                                // AdRects is a flat list of floats that is read three at a time
                                // into Vector3s. A count that is not divisible by 12 logs a
                                // warning and leaves this component disabled.
                                if (xmlSlot.AdRects.Count % 12 != 0)
                                {
                                    PlatformHelper.LogWarning(LogCat.DIGA, "XmlAdSlot '" + xmlSlot.ObjectName + "' has an invalid AdRect Count of " + xmlSlot.AdRects.Count + " (should be a multiple of 12)", null);
                                    continue;
                                }
                                // Example: 24 floats become 8 Vector3s: (f0,f1,f2), (f3,f4,f5),
                                // and so on.
                                adSlot.AdRects = new List<Vector3>(xmlSlot.AdRects.Count / 3);
                                for (int i = 0; i < xmlSlot.AdRects.Count; i += 3)
                                {
                                    adSlot.AdRects.Add(new Vector3(xmlSlot.AdRects[i], xmlSlot.AdRects[i + 1], xmlSlot.AdRects[i + 2]));
                                }
                            }
                            // The component is enabled only after its id, group and rects are set,
                            // so they are already in place when it becomes enabled.
                            component.enabled = true;
                            break;
                        }
                    }
                }
            }
            return true;
        }

        public bool RegisterScenes()
        {
            // When bannerProvider.A() returns false, no scenes are loaded and the method still
            // reports true.
            if (!bannerProvider.A())
                return true;

            List<string> loadedScenes = new List<string>();
            GameObject[] objects = FindObjectsOfType(typeof (GameObject)) as GameObject[];
            if (objects == null)
                return false;

            foreach (GameObject found in objects)
            {
                AdSlotBase[] slots = found.GetComponents<AdSlotBase>();
                if (slots == null)
                    continue;

                foreach (AdSlotBase slot in slots)
                {
                    string sceneName = slot.SceneName;
                    // The list makes each scene name load once per call, however many slots name
                    // it. The results of LoadSceneAds are ignored.
                    if (!string.IsNullOrEmpty(sceneName) && !loadedScenes.Contains(sceneName))
                    {
                        LoadSceneAds(sceneName);
                        loadedScenes.Add(sceneName);
                    }
                }
            }
            // The cross-group consistency check runs only in the editor.
            if (Application.isEditor)
            {
                ValidateAdGroups();
            }
            return true;
        }

        public void OnApplicationPause()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "application goes to background, saving DIGA data", null);
            // Calls SaveToProfile with storeOnly false, so the store is saved and the ee state's
            // d() is also run.
            this.SaveToProfile(false);
        }

        public void SaveToProfile(bool storeOnly = false)
        {
            if (!IsActive())
            {
                return;
            }
            PlatformHelper.LogInfo(LogCat.DIGA, "saving stored data to profile", null);
            digaStore.b();
            // With storeOnly true only digaStore.b() runs. Otherwise d() on the ee state follows
            // it.
            if (!storeOnly)
            {
                State.GetState<ee>().d();
            }
        }

        public void SendDigaData()
        {
            PlatformHelper.LogInfo(LogCat.DIGA, "AdManager.SendDigaData()", null);
            DigaCommand command = BuildDigaCommand();
            // A null command, from inactivity, the platform setting or an empty store, sends
            // nothing and leaves digaSender untouched.
            if (command == null)
            {
                return;
            }
            // Recreates the sender if OnEvent nulled it, using the same construction as OnEnable2.
            if (digaSender == null)
            {
                dJ session = State.GetState<dJ>();
                Fl listener = new Fl(this);
                digaSender = new FW(listener, session.d(), 0);
            }
            digaSender.a();
            digaSender.A(false);
            digaSender.A(command);
        }

        public bool SetAdTextures()
        {
            if (!bannerProvider.A())
                return true;

            dJ session = State.GetState<dJ>();
            if (session == null)
            {
                PlatformHelper.LogError("AdManager.SetAdTextures failed, args == null", null);
                return false;
            }
            // The edition string is session.Vy.Id. Textures are matched against each group's
            // Editions list.
            ApplyTextures(session.Vy.Id, Slots, bannerProvider, adMaterials);
            return true;
        }

        /// <summary>
        /// Editions and Textures are parallel lists. Example: Editions ["x","y"], Textures
        /// ["t0","t1"] and edition "y" give index 1 and texture "t1".
        /// </summary>
        public static void ApplyTextures(string edition, IEnumerable<AdSlotBase> slots, BannerProvider provider, List<Material> materials = null)
        {
            if (slots == null)
                return;

            foreach (AdSlotBase slot in slots)
            {
                GameObject slotObject = slot.gameObject;
                // Slots without a renderer, shared material or group are skipped entirely,
                // including the banner id assignment at the end of the loop.
                if (!slotObject || !slotObject.renderer || !slotObject.renderer.sharedMaterial || !slot.AdGroup)
                {
                    continue;
                }
                List<string> editions = slot.AdGroup.Editions;
                if (editions == null)
                {
                    continue;
                }
                int index = -1;
                for (int i = 0; i < editions.Count; i++)
                {
                    if (editions[i] == edition)
                    {
                        index = i;
                        break;
                    }
                }
                // If the edition isn't listed, or its index is past the end of Textures, the
                // material is left unchanged, but the banner id below is still assigned.
                if (index >= 0 && index < slot.AdGroup.Textures.Count)
                {
                    Texture texture;
                    // The cp.A() result picks the loader: cp.A with an "Assets/" prefixed path, or
                    // bR.A with the slot and the bare texture name.
                    if (!cp.A())
                        texture = cp.A("Assets/" + slot.AdGroup.Textures[index]) as Texture;
                    else
                        texture = bR.A(slot, slot.AdGroup.Textures[index]) as Texture;

                    if (texture != null)
                    {
                        slotObject.renderer.sharedMaterial.mainTexture = texture;
                        // Because the material is shared, it is added only once, even when many
                        // slots use it.
                        if (materials != null && !materials.Contains(slotObject.renderer.sharedMaterial))
                            materials.Add(slotObject.renderer.sharedMaterial);
                    }
                    else if (string.IsNullOrEmpty(slot.AdGroup.Textures[index]))
                    {
                        PlatformHelper.LogError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): No Texture was assigned for '{2}'", slot.AdGroup.name, slot.AdGroup.Id, edition), null);
                    }
                    else
                    {
                        PlatformHelper.LogError(LogCat.DIGA, string.Format("error, Ad Group '{0}' (Id: {1}): Could not load '{2}'", slot.AdGroup.name, slot.AdGroup.Id, slot.AdGroup.Textures[index]), null);
                    }
                }
                // This overwrites any BannerId the group already has, and runs once for every slot
                // that shares the group.
                if (provider != null)
                    slot.AdGroup.BannerId = provider.A(slot.AdGroup.Id, slot.AdGroup.Removeable);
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
            // The total includes slots whose group has BannerId 0, so the banner shares computed
            // below can add up to less than one.
            float totalArea = 0f;
            foreach (AdSlotBase slot in Slots)
            {
                totalArea += slot.VisibleArea;
            }
            // With no visible area, the buckets are not updated this frame, but b() below still
            // runs on every slot.
            if (totalArea > 0f)
            {
                for (int i = 0; i < groupVisibleAreas.Length; i++)
                {
                    groupVisibleAreas[i] = 0f;
                }
                // The first pass adds each slot's area to its banner's total. A banner id missing
                // from the map is logged here and skipped silently in the second pass.
                foreach (AdSlotBase slot in Slots.Where(delegate (AdSlotBase x)
                                                  {
                                                      return x.AdGroup.BannerId != 0 && x.VisibleArea > 0f;
                                                  }))
                {
                    int index;
                    if (!bannerGroupIndices.TryGetValue(slot.AdGroup.BannerId, out index))
                    {
                        PlatformHelper.LogInfo(LogCat.DIGA, "groupindex " + slot.AdGroup.BannerId + " not found for banner", null);
                        continue;
                    }
                    groupVisibleAreas[index] += slot.VisibleArea;
                }
                foreach (AdSlotBase slot in Slots.Where(delegate (AdSlotBase x)
                                                  {
                                                      return x.AdGroup.BannerId != 0 && x.VisibleArea > 0f;
                                                  }))
                {
                    int index;
                    if (!bannerGroupIndices.TryGetValue(slot.AdGroup.BannerId, out index))
                    {
                        continue;
                    }
                    // The share of the total is scaled to a bucket from 0 to 4 and then truncated.
                    // Example: 30 of 100 gives 1.5, which becomes 1; a full share gives 5, which
                    // is clamped to 4.
                    float bucket = groupVisibleAreas[index] / totalArea * 5f;
                    if (bucket >= 5f)
                    {
                        bucket = 4f;
                    }
                    slot.A((int) bucket);
                }
            }
            foreach (AdSlotBase slot in Slots)
            {
                slot.b();
            }
        }

        /// <summary>
        /// Returns false when bannerProvider.A() returns false, when there is no group, when no
        /// banner is available, or when validation fails. The caller then moves the slot to
        /// InactiveSlots.
        /// </summary>
        private bool RegisterSlot(AdSlotBase k)
        {
            if (!bannerProvider.A())
                return false;

            if (k.AdGroup == null)
            {
                PlatformHelper.LogError(LogCat.DIGA, "error, adgroup for slot " + k.Id + " is null", (k == null || k.gameObject == null) ? null : k.gameObject);
                return false;
            }
            // BannerId 0 means not yet assigned, so the id is fetched once per group. A removable
            // group that still gets 0 fails without an error.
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
            // A new banner id takes the next index. The area array is reallocated with zeros,
            // which Update refills from visible areas anyway.
            if (!bannerGroupIndices.ContainsKey(k.AdGroup.BannerId))
            {
                bannerGroupIndices.Add(k.AdGroup.BannerId, groupCount);
                groupCount++;
                groupVisibleAreas = new float[groupCount + 1];
            }
            k.AdGroup.AdRefCount += 1;
            // Duplicate ids are only logged here; they do not reject the slot.
            CheckDuplicateIds(Slots);
            if (!ValidateSlotGroups(k))
            {
                return false;
            }
            // GUI slots have their scene renderer turned off.
            if (k is AdSlotGui && k.renderer != null)
            {
                k.renderer.enabled = false;
            }
            return true;
        }

        /// <summary>
        /// The index mapping is rebuilt from every slot already in Slots, and each group's
        /// AdRefCount rises once per slot. The return value is groupCount + 1, which OnEnable2 uses
        /// as the array length.
        /// </summary>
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
            return groupCount + 1;
        }

        /// <summary>
        /// Every AdGroup asset in memory is compared with the first one: the Texture counts, the
        /// Edition counts, and the Editions in order. Only the first mismatch is logged, then the
        /// loop stops.
        /// </summary>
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

        /// <summary>
        /// Every other slot component on the same object must have its own distinct group whose
        /// Textures and Editions match k's in count and order. Example: k with Textures ["a","b"]
        /// and a sibling with ["a","c"] fails on the Textures check.
        /// </summary>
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
                    // A sibling slot with no group rejects k without logging.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every pair of slots, so three slots sharing one id log three errors. Nothing is
        /// removed or rejected.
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

        private static XmlAdScene LoadAdScene(string sceneName)
        {
            // Outside the editor, or when PlatformHelper.e() is true, the protobuf-net binary
            // "<path>.protobuf.bytes" is tried first. A missing asset or a failed deserialization
            // falls back to XML.
            string path = "Ads/Tracks/" + sceneName;
            if (!Application.isEditor || PlatformHelper.e())
            {
                string assetName = path + ".protobuf.bytes";
                TextAsset asset = LoadTextAsset(assetName);
                if (asset == null)
                {
                    PlatformHelper.LogWarning("could not load '" + assetName + "', loading xml instead", null);
                }
                else
                {
                    MemoryStream stream = new MemoryStream(asset.bytes);
                    try
                    {
                        XmlAdScene scene = Serializer.Deserialize<XmlAdScene>(stream);
                        if (scene != null)
                        {
                            // The stream is closed on both the success path and the fallback path.
                            stream.Close();
                            return scene;
                        }
                    }
                    catch (Exception exception)
                    {
                        PlatformHelper.LogError("deserialization of '" + assetName + "' failed, exception " + exception + " " + exception.InnerException, null);
                    }
                    stream.Close();
                }
            }
            // The editor reads the XML straight from disk under Assets, so the text doesn't have
            // to be loaded as an asset.
            if (Application.isEditor)
            {
                string filePath = "Assets/" + path + ".xml";
                byte[] bytes = PlatformHelper.A(new FileInfo(filePath));
                string text = Encoding.UTF8.GetString(bytes);
                if (text == null)
                {
                    PlatformHelper.LogError("could not load '" + filePath + "'", null);
                    return null;
                }
                // The "as" cast yields null when the XML root is not an XmlAdScene, and callers
                // treat that as a missing track.
                return XmlTools.LoadXmlFromString(text, null, true, null) as XmlAdScene;
            }
            TextAsset textAsset;
            // This uses the same two-way loader choice as ApplyTextures and LoadTextAsset.
            if (cp.A())
                textAsset = bR.A(null, "Ads/Tracks/" + sceneName + ".xml") as TextAsset;
            else
                textAsset = cp.A("Assets/Ads/Tracks/" + sceneName + ".xml") as TextAsset;

            if (textAsset == null)
                return null;

            return XmlTools.LoadXmlFromString(textAsset.text, null, true, null) as XmlAdScene;
        }

        private static TextAsset LoadTextAsset(string assetName)
        {
            // Only the cp.A path takes the "Assets/" prefix; bR.A takes the bare name.
            if (cp.A())
                return bR.A(null, assetName) as TextAsset;

            return cp.A("Assets/" + assetName) as TextAsset;
        }

        private bool UnregisterSlot(AdSlotBase k)
        {
            // These are the slots that RegisterSlot could not give a banner, so there is no
            // reference count to release for them.
            if (!k.AdGroup || k.AdGroup.Removeable && k.AdGroup.BannerId == 0)
            {
                return false;
            }
            digaStore.a().A(k);
            k.AdGroup.AdRefCount -= 1;
            // When the last slot of a group leaves, its banner index is removed and the higher
            // indices are shifted down. Example: {7:0, 9:1, 12:2} without 9 (l = 1) becomes {7:0,
            // 12:1} and groupCount goes from 3 to 2. groupVisibleAreas keeps its old length.
            if (k.AdGroup.AdRefCount == 0)
            {
                int l;
                if (!bannerGroupIndices.TryGetValue(k.AdGroup.BannerId, out l))
                {
                    PlatformHelper.LogError(LogCat.DIGA, string.Format("banner {0} not found in groupindex list, list size = {1}", k.AdGroup.BannerId, bannerGroupIndices.Count), null);
                    // A banner missing from the map is logged and treated as unregistered, without
                    // changing groupCount.
                    return true;
                }
                bannerGroupIndices.Remove(k.AdGroup.BannerId);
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
