/*
 * Builds the game's half of the example: a RailgunnerBody whose model has six skinned renderers, a
 * small bone tree, two skins and display rules for four items, with the HGStandard shader and a
 * one-token language. LoadPlugins then plays the part of BepInEx and Unity by adding each plug-in
 * class to a new GameObject and calling its Start. LoadGame must come after it, so that whatever
 * the plug-ins queued for the body catalog or hooked on the language runs. Skin and DisplayRules
 * look up what Program prints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Example
{
    /// <summary>
    /// The game's and BepInEx's part: a RailgunnerBody with two skins, the game's shader and language, and the
    /// plug-in loaded and started as BepInEx and Unity do.
    /// </summary>
    public class RailgunnerWorld
    {
        /// <summary>
        /// Registered in the constructor under the game's HGStandard address, so code that loads
        /// that address gets this instance.
        /// </summary>
        public readonly Shader StandardShader = new Shader { name = "HGStandard" };
        public readonly GameObject Body = new GameObject("RailgunnerBody");
        public readonly GameObject Model = new GameObject("mdlRailGunner");
        public readonly Renderer[] Renderers;
        public readonly ModelSkinController SkinController;
        public readonly CharacterModel CharacterModel;
        public readonly Language Language = new Language(new Dictionary<string, string> { ["RAILGUNNER_BODY_NAME"] = "Railgunner" });

        public RailgunnerWorld()
        {
            Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", StandardShader);
            Model.transform.parent = Body.transform;
            // SetBodyPrefabs follows this link from the body to the model's ModelSkinController to
            // fill BodyCatalog.skins.
            Body.AddComponent<ModelLocator>().modelTransform = Model.transform;

            // Six renderers in the order the skin builder indexes them, then the armature.
            Renderers = new[] { "mdlRailgunBackpack", "mdlRailgunBackpackScreen", "mdlRailgunner", "mdlRailgunnerHair", "mdlRailgunProto", "mdlRailgunnerVisor" }
                .Select(name => AddChild(Model, name).AddComponent<SkinnedMeshRenderer>())
                .ToArray<Renderer>();
            // FindTransform-style lookups go by name, so these bone names are the ones
            // modifications and collider data must use. The tree is ROOT, then pelvis with
            // thigh.l, thigh.r and chest, then head under chest.
            var pelvis = AddChild(AddChild(Model, "ROOT"), "pelvis");
            AddChild(pelvis, "thigh.l");
            AddChild(pelvis, "thigh.r");
            AddChild(AddChild(pelvis, "chest"), "head");

            SkinController = Model.AddComponent<ModelSkinController>();
            // The default skin is at index 0 and the alt skin at index 1. Skin() finds them by
            // name, not by index.
            SkinController.skins = new[] { MakeSkin("skinRailgunnerDefault"), MakeSkin("skinRailgunnerAlt") };

            CharacterModel = Model.AddComponent<CharacterModel>();
            CharacterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // CritGlassesVoid gets two Head rules and every other item gets one. The child names
            // are only stored, and no bone named UpperArmR exists in the tree above.
            CharacterModel.itemDisplayRuleSet.keyAssetRuleGroups = new[]
            {
                DefaultDisplay("CritGlasses", "Head"),
                DefaultDisplay("CritGlassesVoid", "Head", "Head"),
                DefaultDisplay("Syringe", "UpperArmR"),
                DefaultDisplay("Bear", "Chest"),
            };
        }

        /// <summary>
        /// Does BepInEx's part: adds each plug-in of the assembly to a GameObject, then runs its Start as Unity does.
        /// </summary>
        public void LoadPlugins(Assembly assembly)
        {
            // AddComponent runs the plug-in's constructor, where BaseUnityPlugin builds its logger
            // from the attribute's Name. Each plug-in class must declare a non-public instance
            // Start; otherwise GetMethod gives null and the Invoke call throws.
            foreach (var type in assembly.GetTypes().Where(type => type.GetCustomAttribute<BepInPlugin>() != null))
            {
                var plugin = new GameObject(type.Name).AddComponent(type);
                type.GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
            }
        }

        /// <summary>
        /// Does the game's part after the plug-ins are loaded: the body catalog becomes available, then the
        /// language loads.
        /// </summary>
        public void LoadGame()
        {
            // The catalog takes each controller's skins array as it is now. If a callback run by
            // MakeAvailable replaces the controller's array, BodyCatalog.skins keeps the old one
            // unless that callback writes there too.
            BodyCatalog.SetBodyPrefabs(new[] { Body });
            BodyCatalog.availability.MakeAvailable();
            Language.LoadStrings();
        }

        public SkinDef Skin(string name)
        {
            // Throws InvalidOperationException when no skin has this name.
            return SkinController.skins.First(skin => skin.name == name);
        }

        public ItemDisplayRule[] DisplayRules(string itemName)
        {
            // Matches the first group whose key item has this name. A missing item throws
            // InvalidOperationException.
            return CharacterModel.itemDisplayRuleSet.keyAssetRuleGroups.First(group => group.keyAsset.name == itemName).displayRuleGroup.rules;
        }

        private static GameObject AddChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private SkinDef MakeSkin(string name)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = name;
            // For example, skinRailgunnerDefault gives the token RAILGUNNER_SKINRAILGUNNERDEFAULT.
            skin.nameToken = "RAILGUNNER_" + name.ToUpperInvariant();
            skin.rootObject = Model;
            // Each material is named after its skin and renderer, for example
            // skinRailgunnerAlt/mdlRailgunner, so the printout shows which skin set it.
            skin.rendererInfos = Renderers.Select(renderer => new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = new Material { name = name + "/" + renderer.name } }).ToArray();
            // Both skins use the same mesh names, such as mdlRailgunnerMesh, but each gets its own
            // Mesh objects.
            skin.meshReplacements = Renderers.Select(renderer => new SkinDef.MeshReplacement { renderer = renderer, mesh = new Mesh { name = renderer.name + "Mesh" } }).ToArray();
            // Renderers[5] is mdlRailgunnerVisor, which each of these skins turns on.
            skin.gameObjectActivations = new[] { new SkinDef.GameObjectActivation { gameObject = Renderers[5].gameObject, shouldActivate = true } };
            return skin;
        }

        /// <summary>
        /// This makes one ParentedPrefab rule per child name, and all of them share one follower
        /// prefab named "Display" plus the item name. Scale is set to one because a default Vector3
        /// would be zero; position and angles stay zero. With no child names the rule array is
        /// empty.
        /// </summary>
        private static ItemDisplayRuleSet.KeyAssetRuleGroup DefaultDisplay(string itemName, params string[] childNames)
        {
            var item = ScriptableObject.CreateInstance<ItemDef>();
            item.name = itemName;
            var followerPrefab = new GameObject("Display" + itemName);
            return new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = item,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = childNames.Select(childName => new ItemDisplayRule { ruleType = ItemDisplayRuleType.ParentedPrefab, childName = childName, followerPrefab = followerPrefab, localScale = new Vector3(1f, 1f, 1f) }).ToArray()
                }
            };
        }
    }
}
