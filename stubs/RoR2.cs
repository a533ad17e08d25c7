// Stand-in for the game (namespace RoR2, and the DynamicBone component it ships), which can't be had here. Its
// classes hold and apply what they are given; no rendering, physics or item-display spawning happens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        public SkinDef[] baseSkins = new SkinDef[0];
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];

        /// <summary>
        /// The game prepares the skin here; the stand-in has nothing to prepare.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
        }

        /// <summary>
        /// Applies the base skins, then this skin's renderer infos, mesh replacements and object activations, to the
        /// renderers and objects that they name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
            // This stub ignores modelObject and rootObject and writes straight to the renderers
            // and objects the skin holds, so a skin only ever changes the model it was built on.
            // The game's SkinDef instead bakes the skin and applies it to the model passed in,
            // finding each renderer and object by its path under rootObject.
            ApplyWithBaseSkins();
        }

        private void ApplyWithBaseSkins()
        {
            foreach (var baseSkin in baseSkins)
            {
                baseSkin.ApplyWithBaseSkins();
            }
            foreach (var rendererInfo in rendererInfos)
            {
                rendererInfo.renderer.sharedMaterial = rendererInfo.defaultMaterial;
                rendererInfo.renderer.shadowCastingMode = rendererInfo.defaultShadowCastingMode;
            }
            foreach (var meshReplacement in meshReplacements)
            {
                ((SkinnedMeshRenderer)meshReplacement.renderer).sharedMesh = meshReplacement.mesh;
            }
            foreach (var activation in gameObjectActivations)
            {
                activation.gameObject.SetActive(activation.shouldActivate);
            }
        }
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class ItemDef : ScriptableObject
    {
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public enum ItemDisplayRuleType
    {
        ParentedPrefab
    }

    public enum LimbFlags
    {
        None
    }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public enum BodyIndex
    {
        None = -1
    }

    public class ResourceAvailability
    {
        private Action onAvailable;
        private bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
                return;
            }
            onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = new GameObject[0];

        public static readonly ResourceAvailability availability = new ResourceAvailability();

        public static SkinDef[][] skins = new SkinDef[0][];

        /// <summary>
        /// The host's part: the bodies, and with them each body's skins, as the game's catalog reads them.
        /// </summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform.GetComponent<ModelSkinController>()?.skins ?? new SkinDef[0]).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return bodyPrefabs.FirstOrDefault(body => body.name == bodyName);
        }

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
        {
            return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> baseStrings;
        private Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(Dictionary<string, string> baseStrings)
        {
            this.baseStrings = baseStrings;
        }

        /// <summary>
        /// Sets every token anew from the language's base strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken = new Dictionary<string, string>(baseStrings);
        }

        public void SetStringByToken(string token, string localizedString)
        {
            stringsByToken[token] = localizedString;
        }

        public string GetLocalizedStringByToken(string token)
        {
            return stringsByToken.TryGetValue(token, out var localizedString) ? localizedString : token;
        }
    }
}

public class DynamicBone : MonoBehaviour
{
    public enum FreezeAxis
    {
        None
    }

    public Transform m_Root;
    public float m_Damping;
    public AnimationCurve m_DampingDistrib;
    public float m_Elasticity;
    public AnimationCurve m_ElasticityDistrib;
    public float m_Stiffness;
    public AnimationCurve m_StiffnessDistrib;
    public float m_Inert;
    public AnimationCurve m_InertDistrib;
    public float m_Radius;
    public AnimationCurve m_RadiusDistrib;
    public float m_EndLength;
    public Vector3 m_EndOffset;
    public Vector3 m_Gravity;
    public Vector3 m_Force;
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();
    public List<Transform> m_Exclusions = new List<Transform>();
    public FreezeAxis m_FreezeAxis;
}

public class DynamicBoneCollider : MonoBehaviour
{
    public enum Direction
    {
        Y = 1
    }

    public enum Bound
    {
        Outside
    }

    public Direction m_Direction;
    public Vector3 m_Center;
    public Bound m_Bound;
    public float m_Radius;
    public float m_Height;
}
