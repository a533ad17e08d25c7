/*
 * Keeps prefab modifications under a skin's name token and ID, and the SkinDefs that may use them.
 * SkinDefApply wraps the skin's own Apply: first the skin applies, then everything that an earlier
 * call attached to the same model is destroyed, then the modifications of a registered skin are
 * attached anew. Attach copies each prefab under its bone, can give the copy a DynamicBone built
 * from DynamicBoneData, and adds that bone's colliders to the model's own bones. Each copy and
 * collider goes into the model's list in attachedByModel, so the next skin applied to that model
 * removes all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BriteFenMods.DynamicSkins
{
    /// <summary>
    /// Attaches the Modifications registered under a skin's name token to a model when that skin is applied,
    /// and takes them off again when the model gets another skin.
    /// </summary>
    public class DynamicSkinManager
    {
        /// <summary>
        /// Must be set before any bone is found missing, because WarnMissingBone calls it without a
        /// null check.
        /// </summary>
        public ManualLogSource InstanceLogger { get; set; }

        /// <summary>
        /// Maps skin name token, then modification ID, to the modification.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Modification>> modificationsByToken = new Dictionary<string, Dictionary<int, Modification>>();
        private readonly HashSet<SkinDef> skinDefs = new HashSet<SkinDef>();

        /// <summary>
        /// What was attached to each model: the prefab copies and the colliders added on its bones for them.
        /// </summary>
        private readonly Dictionary<GameObject, List<Object>> attachedByModel = new Dictionary<GameObject, List<Object>>();

        public void AddModification(string skinNameToken, int modificationID, Modification modification)
        {
            if (!modificationsByToken.TryGetValue(skinNameToken, out var modifications))
            {
                modifications = modificationsByToken[skinNameToken] = new Dictionary<int, Modification>();
            }
            // Dictionary.Add throws ArgumentException if this token already has a modification
            // with this ID.
            modifications.Add(modificationID, modification);
        }

        /// <summary>
        /// Only a SkinDef given here gets its Modifications attached when it is applied.
        /// </summary>
        public void AddSkinDef(SkinDef skinDef)
        {
            skinDefs.Add(skinDef);
        }

        public void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            // This runs for every skin, registered or not, so applying a plain skin afterwards
            // strips what an earlier skin attached.
            if (attachedByModel.Remove(modelObject, out var attachedBefore))
            {
                attachedBefore.ForEach(Object.Destroy);
            }
            // Both checks are needed. A registered skin with no modifications under its token
            // attaches nothing and leaves the model without an entry.
            if (!skinDefs.Contains(self) || !modificationsByToken.TryGetValue(self.nameToken, out var modifications))
            {
                return;
            }
            // The entry is made before attaching, so even copies made before a later bone goes
            // missing are tracked. When every part is skipped, the list stays empty.
            var attached = attachedByModel[modelObject] = new List<Object>();
            foreach (var modification in modifications.Values)
            {
                Attach(modelObject, modification, attached);
            }
        }

        /// <summary>
        /// A missing bone skips just its part: the copy, the copy's DynamicBone, or one collider.
        /// </summary>
        private void Attach(GameObject modelObject, Modification modification, List<Object> attached)
        {
            var underTransform = FindTransform(modelObject, modification.underTransformName);
            if (!underTransform)
            {
                WarnMissingBone(modification, modification.underTransformName);
                return;
            }
            var prefab = modification.assetBundle.LoadAsset<GameObject>(modification.prefabName);
            var copy = Object.Instantiate(prefab, underTransform);
            // Instantiate appends "(Clone)" to the name, so this restores the prefab's name.
            copy.name = prefab.name;
            // The copy is tracked before its DynamicBone is set up, so it is still destroyed later
            // if its root bone turns out to be missing.
            attached.Add(copy);

            var data = modification.dynamicBoneData;
            if (data == null)
            {
                return;
            }
            // The root bone is searched for inside the copy, not the model, while collider bones
            // below are searched for in the model.
            var root = FindTransform(copy, data.m_Root);
            if (!root)
            {
                WarnMissingBone(modification, data.m_Root);
                return;
            }
            var dynamicBone = copy.AddComponent<DynamicBone>();
            dynamicBone.m_Root = root;
            dynamicBone.m_Damping = data.m_Damping;
            dynamicBone.m_DampingDistrib = data.m_DampingDistrib;
            dynamicBone.m_Elasticity = data.m_Elasticity;
            dynamicBone.m_ElasticityDistrib = data.m_ElasticityDistrib;
            dynamicBone.m_Stiffness = data.m_Stiffness;
            dynamicBone.m_StiffnessDistrib = data.m_StiffnessDistrib;
            dynamicBone.m_Inert = data.m_Inert;
            dynamicBone.m_InertDistrib = data.m_InertDistrib;
            dynamicBone.m_Radius = data.m_Radius;
            dynamicBone.m_RadiusDistrib = data.m_RadiusDistrib;
            dynamicBone.m_EndLength = data.m_EndLength;
            dynamicBone.m_EndOffset = data.m_EndOffset;
            dynamicBone.m_Gravity = data.m_Gravity;
            dynamicBone.m_Force = data.m_Force;
            dynamicBone.m_FreezeAxis = data.m_FreezeAxis;
            // Exclusion names that match no bone in the copy are dropped without a warning, unlike
            // a missing root or collider bone.
            dynamicBone.m_Exclusions = data.m_Exclusions.Select(name => FindTransform(copy, name)).Where(exclusion => exclusion).ToList();
            dynamicBone.m_Colliders = new List<DynamicBoneCollider>();
            foreach (var colliderData in data.dynamicBoneCollidersData)
            {
                var colliderBone = FindTransform(modelObject, colliderData.m_BoneName);
                if (!colliderBone)
                {
                    WarnMissingBone(modification, colliderData.m_BoneName);
                    continue;
                }
                // The collider lives on the model's own bone, not on the copy, so destroying the
                // copy would not remove it. Tracking it in attached is what takes it off at the
                // next skin change.
                var collider = colliderBone.gameObject.AddComponent<DynamicBoneCollider>();
                collider.m_Direction = colliderData.m_Direction;
                collider.m_Center = colliderData.m_Center;
                collider.m_Bound = colliderData.m_Bound;
                collider.m_Radius = colliderData.m_Radius;
                collider.m_Height = colliderData.m_Height;
                attached.Add(collider);
                dynamicBone.m_Colliders.Add(collider);
            }
        }

        /// <summary>
        /// Searches the whole hierarchy, the object itself included.
        /// </summary>
        private static Transform FindTransform(GameObject gameObject, string transformName)
        {
            // Inactive objects are searched too. When several objects share the name, the first
            // one returned wins.
            return gameObject.GetComponentsInChildren<Transform>(true).FirstOrDefault(transform => transform.name == transformName);
        }

        private void WarnMissingBone(Modification modification, string boneName)
        {
            InstanceLogger.LogWarning($"Skipped part of \"{modification.prefabName}\" on \"{modification.characterBodyName}\" because bone \"{boneName}\" doesn't exist");
        }
    }
}
