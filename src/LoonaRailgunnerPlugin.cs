/*
 * Plugin entry point that adds one extra skin to RailgunnerBody and drives the two extension
 * objects through fixed phases. Start sets Instance and runs each extension's BeforeStart. It then
 * loads an embedded asset bundle, schedules BodyCatalogInit for when the body catalog is ready,
 * hooks language loading to add the skin's name, swaps two bundle materials onto the game's
 * standard shader, and runs each extension's AfterStart. BodyCatalogInit builds the SkinDef with
 * SkinDef.Awake suppressed, appends it to the body's skin list and catalog entry, then raises the
 * skin-added event. Shared state is static.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

using BepInEx;
using BepInEx.Logging;

using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;

using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using System.Reflection.Emit;
using System.Collections.Generic;

using BriteFenMods;

using BriteFenMods.DynamicSkins;
using static BriteFenMods.DynamicSkins.DynamicSkinManager;
using BriteFenMods.CustomItemDisplays;

#pragma warning disable CS0618 // Type or member is obsolete

[assembly: SecurityPermission(SecurityAction.RequestMinimum, SkipVerification = true)]

namespace LoonaRailgunner
{
    [BepInPlugin("com.CylaLin.LoonaRailgunner", "Loona Railgunner", "1.1.0")]
    public partial class LoonaRailgunnerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Carries the label of the skin field whose setup threw, with the original exception kept
        /// as InnerException. Only TryCatchThrow creates it.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// Assigned once in Start. ReplaceShaders, the skin builder and the dynamic skin
        /// extension's Modification constructors all read it afterwards.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Collects every bundle material whose shader LoadMaterialsWithReplacedShader has
        /// replaced.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// Static field initializers create these four objects before Start runs. The nested
        /// extension classes reach the managers through these private static fields.
        /// </summary>
        private static CustomItemDisplayExtension _CustomItemDisplayExtension = new CustomItemDisplayExtension();
        private static CustomItemDisplayManager _CustomItemDisplayManager = new CustomItemDisplayManager();
        private static DynamicSkinExtension _DynamicSkinExtension = new DynamicSkinExtension();
        private static DynamicSkinManager _DynamicSkinManager = new DynamicSkinManager();

        public delegate void VoidDelegate();

        /// <summary>
        /// Assigned at the top of Start. Both extensions read its Logger during their BeforeStart.
        /// </summary>
        internal static LoonaRailgunnerPlugin Instance { get; private set; }

        /// <summary>
        /// Uses null-conditional access, so it yields null until Start assigns Instance.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Each phase delegate collects one method per extension. DynamicSkinExtension is added
        /// first in every phase, so its method runs first.
        /// </summary>
        private static VoidDelegate BeforeStartDelegate;
        private static VoidDelegate AfterStartDelegate;

        private static VoidDelegate BeforeBodyCatalogDelegate;
        private static VoidDelegate AfterBodyCatalogDelegate;

        private void Start()
        {
            // Assigned before BeforeStart because both extensions read Instance.Logger there.
            Instance = this;
            BeforeStart();

            // Load assetbundle
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LoonaRailgunner.cylalinloonarailgunner"))
            {
                // The resource name in the using line must match the embedded resource's manifest
                // name. GetManifestResourceStream returns null when no resource has that name.
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // BodyCatalogInit runs once the body catalog is available, which can be after Start
            // has returned.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Add language tokens
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

            // Additional mod requests
            ReplaceShaders();

            // Runs last, so the extensions' AfterStart sees the loaded bundle and the replaced
            // shaders.
            AfterStart();
        }

        /// <summary>
        /// Adds both handlers and invokes them straight away. Because of +=, a second call would
        /// register and run each handler twice.
        /// </summary>
        private void BeforeStart()
        {
            BeforeStartDelegate += _DynamicSkinExtension.BeforeStart;
            BeforeStartDelegate += _CustomItemDisplayExtension.BeforeStart;
            BeforeStartDelegate?.Invoke();
        }

        private void AfterStart()
        {
            AfterStartDelegate += _DynamicSkinExtension.AfterStart;
            AfterStartDelegate += _CustomItemDisplayExtension.AfterStart;
            AfterStartDelegate?.Invoke();
        }

        private static void BeforeBodyCatalogInit()
        {
            BeforeBodyCatalogDelegate += _DynamicSkinExtension.BeforeBodyCatalogInit;
            BeforeBodyCatalogDelegate += _CustomItemDisplayExtension.BeforeBodyCatalogInit;
            BeforeBodyCatalogDelegate?.Invoke();
        }

        private static void AfterBodyCatalogInit()
        {
            AfterBodyCatalogDelegate += _DynamicSkinExtension.AfterBodyCatalogInit;
            AfterBodyCatalogDelegate += _CustomItemDisplayExtension.AfterBodyCatalogInit;
            AfterBodyCatalogDelegate?.Invoke();
        }

        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Mod Assets/LoonaRailGunner/Resources/RG_Loona.mat", "Assets/Mod Assets/LoonaRailGunner/Resources/RG_Loona_Hair.mat");
        }

        /// <summary>
        /// Loads the shader synchronously through Addressables, then assigns it to each listed
        /// bundle material. A path missing from the bundle gives a null material, and the
        /// assignment then throws out of Start.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            var standardShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var materialPath in materialPaths)
            {
                var matForReplace = assetBundle.LoadAsset<Material>(materialPath);
                matForReplace.shader = standardShader;
                materialsWithRoRShader.Add(matForReplace);
            }
        }

        // Language tokens
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original loading runs first and the token is set afterwards, so every language
            // load ends with the skin's name present.
            orig(self);
            self.SetStringByToken("CYLALIN_SKIN_RG_LOONA_NAME", "Loona");
        }

        // Skin functionality
        private static void Nothing(Action<SkinDef> orig, SkinDef self) { }

        /// <summary>
        /// Runs once, when the body catalog is ready. The extensions' before-catalog phase comes
        /// first, so the skin-added handler is attached before the skin is built.
        /// </summary>
        private static void BodyCatalogInit()
        {
            BeforeBodyCatalogInit();
            var awakeSkinMethod = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // While this hook is present, every SkinDef.Awake call does nothing.
            // ScriptableObject.CreateInstance invokes Awake, so the new skin skips it while its
            // fields are still unset.
            HookEndpointManager.Add(awakeSkinMethod, (Action<Action<SkinDef>, SkinDef>)Nothing);

            AddRailgunnerBodyRG_LoonaSkin();

            // Removed straight after the skin is built, so SkinDefs created later run Awake
            // normally.
            HookEndpointManager.Remove(awakeSkinMethod, (Action<Action<SkinDef>, SkinDef>)Nothing);
            AfterBodyCatalogInit();
        }

        private static event EventHandler<SkinAddedArgs> RailgunnerBodyRG_LoonaSkinAddedEvent;
        /// <summary>
        /// Raises the event directly. DynamicSkinExtension subscribes during BeforeBodyCatalogInit,
        /// which runs before this point.
        /// </summary>
        private static void RailgunnerBodyRG_LoonaSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            RailgunnerBodyRG_LoonaSkinAddedEvent(Instance, new SkinAddedArgs(skinDef, bodyPrefab));
        }

        public class SkinAddedArgs : EventArgs
        {
            public SkinDef skinDef { get; }
            public GameObject bodyPrefab { get; }
            public SkinAddedArgs(SkinDef newSkinDef, GameObject newGameObject)
            {
                skinDef = newSkinDef;
                bodyPrefab = newGameObject;
            }
        }
        /// <summary>
        /// Each failed lookup below logs a warning and returns before any skin list is changed.
        /// </summary>
        private static void AddRailgunnerBodyRG_LoonaSkin()
        {
            var characterBodyName = "RailgunnerBody";
            var skinName = "RG_Loona";

            try
            {
                var body = BodyCatalog.FindBodyPrefab(characterBodyName);

                if (!body)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{characterBodyName}\" doesn't exist");
                    return;
                }

                var modelLocator = body.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                var model = modelLocator.modelTransform.gameObject;
                var modelSkinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Passing true includes inactive renderers. The fixed indices 0 to 5 below depend
                // on this array's order. With fewer than six renderers an index throws, and the
                // error is reported under that field's label.
                var renderers = model.GetComponentsInChildren<Renderer>(true);

                // Created while the Awake hook is in place.
                var skin = ScriptableObject.CreateInstance<SkinDef>();

                TryCatchThrow("Icon", () => { skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\LoonaRailgunner\\Icons\\RG_LoonaIcon.png"); });
                skin.name = skinName;
                skin.nameToken = "CYLALIN_SKIN_RG_LOONA_NAME";
                skin.rootObject = model;
                // The base skin is index 1 of the existing list, so the controller must already
                // hold at least two skins.
                TryCatchThrow("Base Skins", () => { skin.baseSkins = new SkinDef[] { modelSkinController.skins[1] }; });
                TryCatchThrow("Unlockable Name", () => { skin.unlockableDef = null; });
                // When the skin is applied, the object of renderer 5 is turned off.
                TryCatchThrow("Game Object Activations", () => { skin.gameObjectActivations = new SkinDef.GameObjectActivation[] { new SkinDef.GameObjectActivation { gameObject = renderers[5].gameObject, shouldActivate = false } }; });
                TryCatchThrow("Renderer Infos", () => { skin.rendererInfos = new CharacterModel.RendererInfo[] { 
                    new CharacterModel.RendererInfo { defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Mod Assets/LoonaRailGunner/Resources/RG_Loona.mat"), defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false, renderer = renderers[2] },
                    new CharacterModel.RendererInfo { defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Mod Assets/LoonaRailGunner/Resources/RG_Loona_Hair.mat"), defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false, renderer = renderers[3] }};
                });
                TryCatchThrow("Mesh Replacements", () => { skin.meshReplacements = new SkinDef.MeshReplacement[] { 
                    new SkinDef.MeshReplacement { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\LoonaRailgunner\\Meshes\\LoonaBody.mesh"), renderer = renderers[2] },
                    new SkinDef.MeshReplacement { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\LoonaRailgunner\\Meshes\\LoonaHair.mesh"), renderer = renderers[3] },
                    new SkinDef.MeshReplacement { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\LoonaRailgunner\\Meshes\\mdlRailgunBackpackMesh.mesh"), renderer = renderers[0] },
                    new SkinDef.MeshReplacement { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\LoonaRailgunner\\Meshes\\mdlRailGunBackpackScreen.mesh"), renderer = renderers[1] }, 
                    new SkinDef.MeshReplacement { mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\LoonaRailgunner\\Meshes\\mdlRailgunProto.mesh"), renderer = renderers[4] }};
                });
                TryCatchThrow("Minion Skin Replacements", () => { skin.minionSkinReplacements = new SkinDef.MinionSkinReplacement[] { }; });
                TryCatchThrow("Projectile Ghost Replacements", () => { skin.projectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { }; });
                // Array.Resize allocates a new array and stores it back into skins. The catalog
                // entry still points at the old array, so the line after next replaces it.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)] = modelSkinController.skins;

                // Raised only after the skin is in both the controller and the catalog, so
                // handlers receive a fully registered SkinDef.
                RailgunnerBodyRG_LoonaSkinAdded(skin, body);
            }
            catch (FieldException e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{characterBodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Runs the action and rethrows any failure as a FieldException labelled with message. The
        /// first failing field therefore skips the rest, and no partly built skin is appended.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try { action?.Invoke(); }
            catch (Exception e) { throw new FieldException(message, e); }
        }
    }
}
