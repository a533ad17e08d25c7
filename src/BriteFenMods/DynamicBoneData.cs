using System.Collections.Generic;
using UnityEngine;

namespace BriteFenMods.DynamicSkins
{
    /// <summary>
    /// The settings of one DynamicBone, with its bones given by name, so that they can be set on each copy of a
    /// prefab.
    /// </summary>
    public class DynamicBoneData
    {
        /// <summary>
        /// A collider that goes on the model's bone of this name.
        /// </summary>
        public class DynamicBoneColliderData
        {
            public string m_BoneName;
            public DynamicBoneCollider.Direction m_Direction;
            public Vector3 m_Center;
            public DynamicBoneCollider.Bound m_Bound;
            public float m_Radius;
            public float m_Height;

            public DynamicBoneColliderData(string m_BoneName, DynamicBoneCollider.Direction m_Direction, Vector3 m_Center, DynamicBoneCollider.Bound m_Bound, float m_Radius, float m_Height)
            {
                this.m_BoneName = m_BoneName;
                this.m_Direction = m_Direction;
                this.m_Center = m_Center;
                this.m_Bound = m_Bound;
                this.m_Radius = m_Radius;
                this.m_Height = m_Height;
            }
        }

        /// <summary>
        /// The name of the bone in the prefab where the chain starts.
        /// </summary>
        public string m_Root;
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
        public List<DynamicBoneColliderData> dynamicBoneCollidersData;

        /// <summary>
        /// The names of the prefab's bones that the chain leaves out.
        /// </summary>
        public List<string> m_Exclusions;
        public DynamicBone.FreezeAxis m_FreezeAxis;

        public DynamicBoneData(string m_Root, float m_Damping, AnimationCurve m_DampingDistrib, float m_Elasticity, AnimationCurve m_ElasticityDistrib, float m_Stiffness, AnimationCurve m_StiffnessDistrib, float m_Inert, AnimationCurve m_InertDistrib, float m_Radius, AnimationCurve m_RadiusDistrib, float m_EndLength, Vector3 m_EndOffset, Vector3 m_Gravity, Vector3 m_Force, List<DynamicBoneColliderData> dynamicBoneCollidersData, List<string> m_Exclusions, DynamicBone.FreezeAxis m_FreezeAxis)
        {
            this.m_Root = m_Root;
            this.m_Damping = m_Damping;
            this.m_DampingDistrib = m_DampingDistrib;
            this.m_Elasticity = m_Elasticity;
            this.m_ElasticityDistrib = m_ElasticityDistrib;
            this.m_Stiffness = m_Stiffness;
            this.m_StiffnessDistrib = m_StiffnessDistrib;
            this.m_Inert = m_Inert;
            this.m_InertDistrib = m_InertDistrib;
            this.m_Radius = m_Radius;
            this.m_RadiusDistrib = m_RadiusDistrib;
            this.m_EndLength = m_EndLength;
            this.m_EndOffset = m_EndOffset;
            this.m_Gravity = m_Gravity;
            this.m_Force = m_Force;
            this.dynamicBoneCollidersData = dynamicBoneCollidersData;
            this.m_Exclusions = m_Exclusions;
            this.m_FreezeAxis = m_FreezeAxis;
        }
    }
}
