/*
 * Adds physics-driven ear, hair and tail pieces to one skin. AfterStart builds thirteen
 * Modification objects from prefabs in the plugin's asset bundle, each tied to a body name, the
 * skin's name token, a numeric ID and a parent transform name. It then attaches a DynamicBoneData
 * with spring settings and colliders to each one, and registers each with the shared manager under
 * the same token and ID. BeforeStart detours SkinDef.Apply through the manager.
 * BeforeBodyCatalogInit subscribes to the plugin's skin-added event, so the SkinDef built later is
 * also handed to the manager.
 */
using MonoMod.RuntimeDetour;
using RoR2;
using BriteFenMods.DynamicSkins;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using static BriteFenMods.DynamicSkins.DynamicBoneData;
using System.Reflection;

namespace LoonaRailgunner
{
    /*
     *   This page is for masochists. Only edit here if you want to change the dynamic bones.
     *   Assume you don't want to change the dynamic bones.
     */
    public partial class LoonaRailgunnerPlugin
    {
        /// <summary>
        /// The plugin keeps one static instance of this class and calls its phase methods through
        /// its delegate chains. The thirteen fields below stay null until AfterStart runs.
        /// </summary>
        public class DynamicSkinExtension
        {
            /// <summary>
            /// Left ear piece. It stays null until InitializeModifications runs, and
            /// InitializeDynamicBones throws NullReferenceException if it is called before that.
            /// </summary>
            private Modification RG_LoonaEarLModification;
            /// <summary>
            /// Right ear piece. It gets the same spring profile as the left ear and no colliders.
            /// </summary>
            private Modification RG_LoonaEarRModification;
            /// <summary>
            /// Hair strand 1, the first of eight strands (1 to 8) that share one profile and a
            /// single head collider.
            /// </summary>
            private Modification RG_LoonaHair1_1Modification;
            /// <summary>
            /// Hair strand 2. Its settings are identical to strand 1's apart from the names and the
            /// ID.
            /// </summary>
            private Modification RG_LoonaHair2_1Modification;
            /// <summary>
            /// Hair strand 3, with the same profile and head collider as strand 1.
            /// </summary>
            private Modification RG_LoonaHair3_1Modification;
            /// <summary>
            /// Hair strand 4, with the same profile and head collider as strand 1.
            /// </summary>
            private Modification RG_LoonaHair4_1Modification;
            /// <summary>
            /// Hair strand 5, with the same profile and head collider as strand 1.
            /// </summary>
            private Modification RG_LoonaHair5_1Modification;
            /// <summary>
            /// Hair strand 6, with the same profile and head collider as strand 1.
            /// </summary>
            private Modification RG_LoonaHair6_1Modification;
            /// <summary>
            /// Hair strand 7, with the same profile and head collider as strand 1.
            /// </summary>
            private Modification RG_LoonaHair7_1Modification;
            /// <summary>
            /// Hair strand 8, the last strand that uses only the head collider.
            /// </summary>
            private Modification RG_LoonaHair8_1Modification;
            /// <summary>
            /// Hair strand 9. It is one of two strands with a softer profile and five colliders
            /// covering the chest, head, pelvis and both thighs.
            /// </summary>
            private Modification RG_LoonaHair9_1Modification;
            /// <summary>
            /// Hair strand 10. It repeats strand 9's profile and colliders exactly.
            /// </summary>
            private Modification RG_LoonaHair10_1Modification;
            /// <summary>
            /// Tail piece. It is the only piece parented under the pelvis transform, and the only
            /// one with its own damping, radius and inertia settings.
            /// </summary>
            private Modification RG_LoonaTail_1Modification;

            /// <summary>
            /// This must run before any skin is applied. The item display extension installs a
            /// second detour on the same SkinDef.Apply, and the plugin adds this extension's
            /// BeforeStart to the delegate first, so it runs first.
            /// </summary>
            internal void BeforeStart()
            {
                // As in the item display extension, this reads LoonaRailgunnerPlugin.Instance, so
                // Start must assign Instance before calling BeforeStart.
                _DynamicSkinManager.InstanceLogger = LoonaRailgunnerPlugin.Instance.Logger;
                // The cast gives MonoMod's hook shape: the original Apply delegate first, then the
                // SkinDef and the GameObject it is applied to. The Hook object is not kept in any
                // field.
                new Hook(
                    typeof(SkinDef).GetMethod(nameof(SkinDef.Apply)),
                    (Action<Action<SkinDef, GameObject>, SkinDef, GameObject>)_DynamicSkinManager.SkinDefApply
                    ).Apply();
            }

            /// <summary>
            /// The plugin's AfterStart calls this after the asset bundle has loaded.
            /// InitializeModifications passes that bundle to every Modification constructor.
            /// </summary>
            internal void AfterStart()
            {
                // The order of these three calls is fixed. The first creates the objects that the
                // second writes dynamicBoneData into and the third registers. Any other order
                // dereferences null fields.
                InitializeModifications();
                InitializeDynamicBones();
                // Registration comes last, so each object handed to the manager already carries
                // its dynamicBoneData.
                AddModificationsToList();
            }
            /// <summary>
            /// BodyCatalogInit calls this just before the skin is created. That timing is early
            /// enough, because AddRailgunnerBodyRG_LoonaSkin raises the event right after it
            /// appends the skin.
            /// </summary>
            internal void BeforeBodyCatalogInit()
            { 
                // The plugin raises this static event without a null check, so a handler has to be
                // attached before the skin is added. Each call to this method adds another copy of
                // the handler.
                RailgunnerBodyRG_LoonaSkinAddedEvent += onSkinAdded; 
            }
            /// <summary>
            /// Empty. It is reached after the skin has been added and the Awake hook removed.
            /// </summary>
            internal void AfterBodyCatalogInit()
            {

            }

            /// <summary>
            /// These strings repeat values the plugin uses when it builds the skin: the body name
            /// RailgunnerBody and the skin's nameToken. A rename there needs the same rename here.
            /// All thirteen pieces pass alwaysActive true, and the ears and hair go under the
            /// transform named head.
            /// </summary>
            private void InitializeModifications()
            {
                // Primary
                RG_LoonaEarLModification = new Modification(
                    prefabName:                    "EarL.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                68,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // The right ear matches the left except for its prefab and ID 67 against 68.
                // AddModificationsToList repeats each ID, so a change here must also be made
                // there.
                RG_LoonaEarRModification = new Modification(
                    prefabName:                    "EarR.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                67,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // The prefab name, this piece's m_Root string and its field name all follow the
                // Hair1_1 pattern. Its ID is 56.
                RG_LoonaHair1_1Modification = new Modification(
                    prefabName:                    "Hair1_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                56,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // The IDs do not follow the strand numbers: strand 2 uses 59 while strand 3 uses
                // 54. Nothing derives one from the other, so each ID has to be copied by hand into
                // AddModificationsToList.
                RG_LoonaHair2_1Modification = new Modification(
                    prefabName:                    "Hair2_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                59,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 3, ID 54. It is parented under head like the other strands.
                RG_LoonaHair3_1Modification = new Modification(
                    prefabName:                    "Hair3_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                54,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 4, ID 45. It is the same as the strands around it apart from names and
                // ID.
                RG_LoonaHair4_1Modification = new Modification(
                    prefabName:                    "Hair4_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                45,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 5, ID 51.
                RG_LoonaHair5_1Modification = new Modification(
                    prefabName:                    "Hair5_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                51,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 6, ID 42.
                RG_LoonaHair6_1Modification = new Modification(
                    prefabName:                    "Hair6_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                42,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 7, ID 48.
                RG_LoonaHair7_1Modification = new Modification(
                    prefabName:                    "Hair7_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                48,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 8, ID 39. It is the last piece that later gets only the head collider.
                RG_LoonaHair8_1Modification = new Modification(
                    prefabName:                    "Hair8_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                39,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 9, ID 32, the smallest ID in the set. It later receives the softer
                // five-collider profile.
                RG_LoonaHair9_1Modification = new Modification(
                    prefabName:                    "Hair9_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                32,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // Strand 10, ID 63. It is set up like strand 9.
                RG_LoonaHair10_1Modification = new Modification(
                    prefabName:                    "Hair10_1.prefab",
                    underTransformName:            "head",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                63,
                    alwaysActive:                  true,
                    assetBundle
                    );
                // The tail goes under the pelvis transform, which matches the pelvis and thigh
                // colliders it is given later. ID 137 is the largest in the set.
                RG_LoonaTail_1Modification = new Modification(
                    prefabName:                    "Tail_1.prefab",
                    underTransformName:            "pelvis",
                    characterBodyName:             "RailgunnerBody",
                    skinNameToken:                 "CYLALIN_SKIN_RG_LOONA_NAME",
                    modificationID:                137,
                    alwaysActive:                  true,
                    assetBundle
                );
            }

            /// <summary>
            /// Each Modification's m_Root must name the root bone inside its own prefab. A mismatch
            /// means that chain gets no physics. Unless noted, the strands share one profile:
            /// damping 0.2, elasticity 0.1, inertia 0.2, no gravity or force, and no axis
            /// freeze.
            /// </summary>
            private void InitializeDynamicBones()
            {
                /*  DynamicBone items come have a multitude of variables allowing for complex, intimidating behaviour
                 *  Look up the parameters by hovering over DynamicBoneData and pressing Ctrl+Space 
                 */
                RG_LoonaEarLModification.dynamicBoneData = new DynamicBoneData(
                    "EarL",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>(),                                                        // dynamicBoneCollidersData
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as EarL. A null distribution curve leaves that value unscaled along
                // the chain. The stiffness curve built with Keyframe(time, value) has zero
                // tangents and eases from 1 at the root to 0.5 at the tip. At the midpoint it
                // evaluates to 0.75, giving stiffness 1 × 0.75 = 0.75. ClampForever holds the end
                // values outside 0 to 1. The empty collider list means the ears collide with
                // nothing.
                RG_LoonaEarRModification.dynamicBoneData = new DynamicBoneData(
                    "EarR",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>(),                                                        // dynamicBoneCollidersData
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // This is the first strand with a collider: a Y-axis capsule on the head bone,
                // centred at (0, 0.14, -0.065), with radius 0.125 and height 0.33. Half the height
                // minus the radius is 0.165 - 0.125 = 0.04, so the capsule has only a short
                // straight section. Bound.Outside pushes particles out of it, and because m_Radius
                // is 0 the strand's particles are tested against it as points.
                RG_LoonaHair1_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair1_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Identical to Hair1_1 apart from m_Root. Each strand builds its own
                // DynamicBoneColliderData, so moving the head capsule means editing strands 1 to
                // 10 one by one.
                RG_LoonaHair2_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair2_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. Elasticity 0.1 has no distribution curve, so the same
                // pull back toward the animated pose applies at every bone in the chain.
                RG_LoonaHair3_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair3_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. Damping 0.2 and inertia 0.2 have null curves, so they
                // also stay constant from root to tip.
                RG_LoonaHair4_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair4_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. Gravity and force are both zero vectors, so only the
                // character's own motion and the spring terms move this strand.
                RG_LoonaHair5_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair5_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. m_EndLength 0 and a zero m_EndOffset add no extra
                // particle past the last bone, so the simulated chain ends at the prefab's final
                // bone.
                RG_LoonaHair6_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair6_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. The empty exclusion list keeps every child bone under
                // m_Root in the simulation.
                RG_LoonaHair7_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair7_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Same profile as strand 1. FreezeAxis.None lets the strand move on all three
                // axes.
                RG_LoonaHair8_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair8_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.1f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // Softer than strands 1 to 8. Elasticity 0.05 scaled by a curve from 1 to 0.5 runs
                // from 0.05 at the root to 0.025 at the tip. Stiffness 1 scaled by a curve from
                // 0.65 to 0.15 runs from 0.65 down to 0.15. Five colliders keep the strand off the
                // chest, head, pelvis and both thighs.
                RG_LoonaHair9_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair9_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.05f,                                               // m_Elasticity
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 0.65f),
                            new Keyframe(1f, 0.15f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "chest",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0f, 0f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.15f,                                                // Radius
                    0.45f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "pelvis",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.12f, 0.075f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.15f,                                                // Radius
                    0f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.l",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(-0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.r",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // A copy of strand 9's settings. The pelvis collider's height of 0 is below twice
                // its radius, so it acts as a sphere of radius 0.15. The thigh capsules mirror
                // each other, centred at x -0.02 for thigh.l and 0.02 for thigh.r. The chest
                // capsule sits at the chest bone's origin, with 0.225 - 0.15 = 0.075 of straight
                // section.
                RG_LoonaHair10_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Hair10_1",                                             // m_Root
                    0.2f,                                               // m_Damping
                    null,                                               // m_DampingDistrib
                    0.05f,                                               // m_Elasticity
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_ElasticityDistrib
                    1f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 0.65f),
                            new Keyframe(1f, 0.15f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0.2f,                                               // m_Inert
                    null,                                               // m_InertDistrib
                    0f,                                                 // m_Radius
                    null,                                               // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "chest",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0f, 0f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.15f,                                                // Radius
                    0.45f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "head",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.14f, -0.065f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.33f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "pelvis",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.12f, 0.075f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.15f,                                                // Radius
                    0f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.l",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(-0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.r",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
                // The tail uses its own profile. A damping of 0.65 is higher than the
                // strands' 0.2. Stiffness 0.25 falls to 0.125 at the tip. Inertia is 0, and a
                // constant curve at 1 keeps the 0.15 particle radius along the whole chain. It
                // collides only with pelvis and thighs, since it hangs from the pelvis.
                RG_LoonaTail_1Modification.dynamicBoneData = new DynamicBoneData(
                    "Tail_1",                                             // m_Root
                    0.65f,                                               // m_Damping
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 1f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_DampingDistrib
                    0.15f,                                               // m_Elasticity
                    null,                                               // m_ElasticityDistrib
                    0.25f,                                                 // m_Stiffness
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 0.5f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_StiffnessDistrib
                    0f,                                                 // m_Inert
                    null,                                               // m_InertDistrib
                    0.15f,                                              // m_Radius
                    new AnimationCurve
                    {
                        keys = new Keyframe[]
                        {
                            new Keyframe(0f, 1f),
                            new Keyframe(1f, 1f)
                        },
                        postWrapMode = WrapMode.ClampForever,
                        preWrapMode = WrapMode.ClampForever,
                    },                                                  // m_RadiusDistrib
                    0f,                                                 // m_EndLength
                    new Vector3(0f, 0f, 0f),                            // m_EndOffset
                    new Vector3(0f, 0f, 0f),                            // m_Gravity
                    new Vector3(0f, 0f, 0f),                            // m_Force
                    new List<DynamicBoneColliderData>()                                                        // dynamicBoneCollidersData
                    {
                        new DynamicBoneColliderData
                        (
                            "pelvis",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0f, 0.12f, 0.075f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.15f,                                                // Radius
                    0f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.l",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(-0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        ),
                        new DynamicBoneColliderData
                        (
                            "thigh.r",                                                 // Bone Name
                            DynamicBoneCollider.Direction.Y,                        // Collider Direction
                            new Vector3(0.02f, 0.12f, -0.12f),        // Center
                            DynamicBoneCollider.Bound.Outside,                      // Collider Bounds
                            0.125f,                                                // Radius
                    0.45f                                                   // Height
                        )
                    },
                    new List<string>(),                                 // m_Exclusions
                    DynamicBone.FreezeAxis.None                         // m_FreezeAxis
                    );
            }

            /// <summary>
            /// Each call repeats the modificationID given to that piece's constructor, pair by pair
            /// from EarL's 68 to Tail's 137, and all use the same skin token as the constructors.
            /// </summary>
            private void AddModificationsToList()
            {
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 68, RG_LoonaEarLModification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 67, RG_LoonaEarRModification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 56, RG_LoonaHair1_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 59, RG_LoonaHair2_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 54, RG_LoonaHair3_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 45, RG_LoonaHair4_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 51, RG_LoonaHair5_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 42, RG_LoonaHair6_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 48, RG_LoonaHair7_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 39, RG_LoonaHair8_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 32, RG_LoonaHair9_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 63, RG_LoonaHair10_1Modification);
                _DynamicSkinManager.AddModification("CYLALIN_SKIN_RG_LOONA_NAME", 137, RG_LoonaTail_1Modification);
            }
            // Internal
            private static void onSkinAdded(object sender, SkinAddedArgs e)
            {
                // Forwards the SkinDef that the plugin raises after appending the skin. The body
                // prefab carried in the args is not used here.
                _DynamicSkinManager.AddSkinDef(e.skinDef);
            }
        }
    }
}
