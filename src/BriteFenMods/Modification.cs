using UnityEngine;

namespace BriteFenMods.DynamicSkins
{
    /// <summary>
    /// One prefab that a skin attaches under a bone of its body's model, with the DynamicBone settings that
    /// move it.
    /// </summary>
    public class Modification
    {
        public string prefabName;
        public string underTransformName;
        public string characterBodyName;
        public string skinNameToken;
        public int modificationID;
        public bool alwaysActive;
        public AssetBundle assetBundle;

        /// <summary>
        /// Null leaves the attached copy without physics.
        /// </summary>
        public DynamicBoneData dynamicBoneData;

        public Modification(string prefabName, string underTransformName, string characterBodyName, string skinNameToken, int modificationID, bool alwaysActive, AssetBundle assetBundle)
        {
            this.prefabName = prefabName;
            this.underTransformName = underTransformName;
            this.characterBodyName = characterBodyName;
            this.skinNameToken = skinNameToken;
            this.modificationID = modificationID;
            this.alwaysActive = alwaysActive;
            this.assetBundle = assetBundle;
        }
    }
}
