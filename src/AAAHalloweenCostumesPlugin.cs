/*
 * Loads an asset bundle embedded in the assembly, points four of its materials at the game's
 * deferred standard shader, registers display names, and adds four extra skins once the body
 * catalog is built. Awake fills the static bundle field, subscribes the catalog hook, then runs
 * the shader swap and token registration. When BodyCatalog.Init later runs, the hook calls the
 * original and then the four skin builders in a fixed order. Each builder reads icon, material and
 * mesh from the shared bundle, appends a SkinDef to the body's ModelSkinController, and copies the
 * grown array into the catalog's private skin table. Each builder catches its own failures, so one
 * broken skin does not stop the others.
 */
using System.Collections.Generic;
using BepInEx;
using RoR2;
using System;
using R2API;
using UnityEngine;
using System.Linq;
using System.Reflection;

namespace AAAHalloweenCostumes
{
    /// <summary>
    /// Requests only the LoadoutAPI and LanguageAPI submodules of R2API, which this class uses for
    /// SkinDef creation and token registration. It declares that nothing needs syncing over the
    /// network but that every player must run the same mod version.
    /// </summary>
    [R2API.Utils.R2APISubmoduleDependency(nameof(LoadoutAPI), nameof(LanguageAPI))]
    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.NoNeedForSync, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.ElmeMex.AAAHalloweenCostumes", "AAAHalloweenCostumes", "0.4.0")]
    public class AAAHalloweenCostumesPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set once in Awake and read by ReplaceShaders and every skin builder; it stays null until
        /// Awake has run.
        /// </summary>
        static AssetBundle assetBundle;

        /// <summary>
        /// The bundle must be loaded first because ReplaceShaders reads from it straight away. The
        /// hook only fires later, when BodyCatalog.Init runs, so by then the skin builders can also
        /// rely on the bundle.
        /// </summary>
        private void Awake()
        {
            // Manifest resource names are the default namespace joined to the embedded file name;
            // GetManifestResourceStream returns null when no resource has exactly this name.
            var resourceName = "AAAHalloweenCostumes.elmemexaaahalloweencostumes";
            // The using block scopes the resource stream to the single load call.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }
            // Replaces BodyCatalog.Init with BodyCatalogInit, which receives the original method
            // as a delegate and decides when to call it.
            On.RoR2.BodyCatalog.Init += BodyCatalogInit;
            ReplaceShaders();
            AddLanguageTokens();
        }

        /// <summary>
        /// Keeps a reference to each material after its shader is swapped; in the code shown it is
        /// only ever added to.
        /// </summary>
        static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// The four paths are the same material paths the skin builders later pass to LoadAsset for
        /// their renderer infos.
        /// </summary>
        static void ReplaceShaders()
        {
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/matBeeMage.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/matSkeleton.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/matJackoTurret.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/Resources/matInvisibleCommando.mat", "Hopoo Games/Deferred/Standard"));
        }

        /// <summary>
        /// If the path is not in the bundle, LoadAsset gives null and setting shader throws.
        /// Nothing here catches that, so Awake stops before AddLanguageTokens, though the hook is
        /// already subscribed. Shader.Find returns null when no loaded shader has that name.
        /// </summary>
        static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            var mat = assetBundle.LoadAsset<Material>(materialPath);
            mat.shader = Shader.Find(shaderName);
            return mat;
        }

        /// <summary>
        /// Each token is registered twice, once without a language argument and once for "en".
        /// These tokens must match the NameToken strings in the skin builders character for
        /// character, or the skins show a raw token instead of a name.
        /// </summary>
        static void AddLanguageTokens()
        {
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_BEEMAGESKIN_NAME", "beeMage");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_BEEMAGESKIN_NAME", "beeMage", "en");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_JACKOTURRET_NAME", "jackoturret");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_JACKOTURRET_NAME", "jackoturret", "en");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_INVISIBLECOMMANDOSKIN_NAME", "InvisibleCommando");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_INVISIBLECOMMANDOSKIN_NAME", "InvisibleCommando", "en");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_SKELEENGI_NAME", "skeleNeer");
            R2API.LanguageAPI.Add("ELMEMEX_SKIN_SKELEENGI_NAME", "skeleNeer", "en");
        }

        /// <summary>
        /// orig() must run first so the catalog holds prefabs and its skin table before
        /// FindBodyPrefab and FindBodyIndex are used. The turret builder runs before the engineer
        /// builder because the engineer skin looks up the turret skin by name.
        /// </summary>
        static void BodyCatalogInit(On.RoR2.BodyCatalog.orig_Init orig)
        {
            orig();
            AddMageBodyBeeMageSkinSkin();
            AddEngiTurretBodyJackoturretSkin();
            AddCommandoBodyInvisibleCommandoSkinSkin();
            AddEngiBodySkeleEngiSkin();
        }

        /// <summary>
        /// Every builder follows the same steps. It finds the body prefab and its renderers, then
        /// builds a SkinDefInfo over the default skin. The new skin goes at the end of the
        /// controller's array, and that array is written back into the catalog. Only the body name,
        /// skin name, assets, token and renderer index differ between them.
        /// </summary>
        static void AddMageBodyBeeMageSkinSkin()
        {
            string bodyName = "MageBody";
            string skinName = "beeMageSkin";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Passing true includes inactive children, so the fixed indexes used below count
                // hidden renderers too and depend on the prefab's hierarchy order. Too few
                // renderers throws IndexOutOfRangeException, which the catch logs.
                var renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                // The first ModelSkinController found in the prefab's children provides the skins
                // array and the root object. Its skins[0] is treated as the default skin and used
                // as the base.
                var modelSkinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                var rootObject = modelSkinController.gameObject;
                // Empty arrays for activations, minion replacements and projectile ghosts mean
                // this skin changes only the one renderer's material and mesh on top of the base
                // skin.
                var skinDefInfo = new R2API.LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AAAHalloweenCostumes\\Icons\\beeMageSkinIcon.png"),
                    Name = skinName,
                    NameToken = "ELMEMEX_SKIN_BEEMAGESKIN_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[]
                    {
                        modelSkinController.skins[0],//default skin
                    },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[] { },
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new CharacterModel.RendererInfo
                        {
                            // Same material as the first entry in ReplaceShaders; shadow casting
                            // is switched off for this renderer.
                            defaultMaterial =  assetBundle.LoadAsset<Material>("Assets/Resources/matBeeMage.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                            ignoreOverlays = false,
                            renderer = renderers[7]
                        },
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new SkinDef.MeshReplacement
                        {
                            // Replaces the mesh on the same renderer the material entry targets,
                            // index 7 of the renderers array.
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AAAHalloweenCostumes\\Meshes\\RigModels_BeeBarry.mesh"),
                            renderer = renderers[7]
                        }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[] { },
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { },
                };
                // Array.Resize allocates a new array and copies the old entries. With two existing
                // skins the length becomes 3 and the new skin lands at index 2. The catalog still
                // points at the old array at that moment, which is why the next two lines write
                // the new one in.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = R2API.LoadoutAPI.CreateNewSkinDef(skinDefInfo);
                // Reads BodyCatalog's private static "skins" field, an array of skin arrays
                // indexed by body index. Assigning into it changes the catalog's own table, so
                // GetBodySkins afterwards returns the grown array.
                SkinDef[][] skins = R2API.Utils.Reflection.GetFieldValue<SkinDef[][]>(typeof(RoR2.BodyCatalog), "skins");
                skins[BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception ex)
            {
                // The warning names the skin and body and the error carries the exception. Control
                // then returns to BodyCatalogInit, which goes on to the next builder.
                UnityEngine.Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                UnityEngine.Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Builds the turret skin. Its skinName "jackoturret" is the SkinDef name that the engineer
        /// builder later searches for.
        /// </summary>
        static void AddEngiTurretBodyJackoturretSkin()
        {
            string bodyName = "EngiTurretBody";
            string skinName = "jackoturret";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // The turret model's material and mesh are applied to renderers[0], the first
                // renderer found in the prefab including inactive ones.
                var renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                var modelSkinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                var rootObject = modelSkinController.gameObject;
                var skinDefInfo = new R2API.LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AAAHalloweenCostumes\\Icons\\jackoturretIcon.png"),
                    Name = skinName,
                    NameToken = "ELMEMEX_SKIN_JACKOTURRET_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[]
                    {
                        modelSkinController.skins[0],//default skin
                    },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[] { },
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new CharacterModel.RendererInfo
                        {
                            defaultMaterial =  assetBundle.LoadAsset<Material>("Assets/Resources/matJackoTurret.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                            ignoreOverlays = false,
                            renderer = renderers[0]
                        },
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new SkinDef.MeshReplacement
                        {
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AAAHalloweenCostumes\\Meshes\\RigModels_Jack-O-Lantern.mesh"),
                            renderer = renderers[0]
                        }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[] { },
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { },
                };
                // Same grow-and-append step as in the mage builder, for EngiTurretBody.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = R2API.LoadoutAPI.CreateNewSkinDef(skinDefInfo);
                // Writing the array back is what makes the jackoturret skin visible to
                // GetBodySkins when the engineer builder runs next.
                SkinDef[][] skins = R2API.Utils.Reflection.GetFieldValue<SkinDef[][]>(typeof(RoR2.BodyCatalog), "skins");
                skins[BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                UnityEngine.Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Builds the commando skin, which targets renderers[2] with the commando material and
        /// mesh.
        /// </summary>
        static void AddCommandoBodyInvisibleCommandoSkinSkin()
        {
            string bodyName = "CommandoBody";
            string skinName = "InvisibleCommandoSkin";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                var renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                var modelSkinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                var rootObject = modelSkinController.gameObject;
                var skinDefInfo = new R2API.LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AAAHalloweenCostumes\\Icons\\InvisibleCommandoSkinIcon.png"),
                    Name = skinName,
                    NameToken = "ELMEMEX_SKIN_INVISIBLECOMMANDOSKIN_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[]
                    {
                        modelSkinController.skins[0],//default skin
                    },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[] { },
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new CharacterModel.RendererInfo
                        {
                            defaultMaterial =  assetBundle.LoadAsset<Material>("Assets/Resources/matInvisibleCommando.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                            ignoreOverlays = false,
                            renderer = renderers[2]
                        },
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new SkinDef.MeshReplacement
                        {
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AAAHalloweenCostumes\\Meshes\\RigModels_JohnCenaSoldier.mesh"),
                            renderer = renderers[2]
                        }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[] { },
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { },
                };
                // Same grow-and-append step as in the other builders, for CommandoBody.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = R2API.LoadoutAPI.CreateNewSkinDef(skinDefInfo);
                // Copies the grown commando array into the catalog table under the commando body
                // index.
                SkinDef[][] skins = R2API.Utils.Reflection.GetFieldValue<SkinDef[][]>(typeof(RoR2.BodyCatalog), "skins");
                skins[BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                UnityEngine.Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Builds the engineer skin on renderers[4]. Unlike the other three, it also declares a
        /// minion skin replacement, so turrets belonging to an engineer in this skin use the
        /// jackoturret skin.
        /// </summary>
        static void AddEngiBodySkeleEngiSkin()
        {
            string bodyName = "EngiBody";
            string skinName = "skeleEngi";
            try
            {
                var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                var renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                var modelSkinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                var rootObject = modelSkinController.gameObject;
                var skinDefInfo = new R2API.LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AAAHalloweenCostumes\\Icons\\skeleEngiIcon.png"),
                    Name = skinName,
                    NameToken = "ELMEMEX_SKIN_SKELEENGI_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[]
                    {
                        modelSkinController.skins[0],//default skin
                    },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[] { },
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new CharacterModel.RendererInfo
                        {
                            defaultMaterial =  assetBundle.LoadAsset<Material>("Assets/Resources/matSkeleton.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                            ignoreOverlays = false,
                            renderer = renderers[4]
                        },
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new SkinDef.MeshReplacement
                        {
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AAAHalloweenCostumes\\Meshes\\RigModels_Skeleton.mesh"),
                            renderer = renderers[4]
                        }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[]
                    {
                        new SkinDef.MinionSkinReplacement
                        {
                            // The lookup matches the SkinDef name "jackoturret" set as
                            // skinName in AddEngiTurretBodyJackoturretSkin, so that method
                            // must run first and the two strings must stay identical. If no turret
                            // skin has that name, First throws, the catch below logs it, and the
                            // engineer gets no skeleton skin at all.
                            minionBodyPrefab = BodyCatalog.FindBodyPrefab("EngiTurretBody"),
                            minionSkin = BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex("EngiTurretBody")).First(s => s.name == "jackoturret")
                        }
                    },
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { },
                };
                // Same grow-and-append step, run only after the turret skin lookup above has
                // succeeded.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = R2API.LoadoutAPI.CreateNewSkinDef(skinDefInfo);
                // Copies the grown engineer array into the catalog table under the engineer body
                // index.
                SkinDef[][] skins = R2API.Utils.Reflection.GetFieldValue<SkinDef[][]>(typeof(RoR2.BodyCatalog), "skins");
                skins[BodyCatalog.FindBodyIndex(bodyPrefab)] = modelSkinController.skins;
            }
            catch (Exception ex)
            {
                // Also reached when no jackoturret skin is found, so this warning can point to a
                // turret-side failure rather than an engineer asset.
                UnityEngine.Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                UnityEngine.Debug.LogError(ex);
            }
        }
    }
}
