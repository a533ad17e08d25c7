/*
 * Registers where item models attach on one skin and routes skin application through a shared
 * display manager. BeforeStart gives the manager the plugin's logger and detours SkinDef.Apply so
 * that each call reaches the manager's SkinDefApply, which receives the original method as its
 * first argument. AfterStart runs once the plugin has loaded its asset bundle. It registers one
 * dictionary under the skin's name token, then fills that dictionary with ItemDisplayRule arrays
 * keyed by item name. The two catalog-phase methods are empty, so the plugin's catalog delegates
 * reach them with no effect.
 */
using MonoMod.RuntimeDetour;
using RoR2;
using BriteFenMods.CustomItemDisplays;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LoonaRailgunner
{
    /*
     *   This page is for masochists. Only edit here if you want to change the item displays.
     *   Assume you don't want to change the item displays.
     */
    public partial class LoonaRailgunnerPlugin
    {
        /// <summary>
        /// The plugin keeps one static instance of this class and calls its four phase methods
        /// through the delegate chains it builds in Start, BodyCatalogInit and their helpers.
        /// </summary>
        public class CustomItemDisplayExtension
        {
            /// <summary>
            /// The detour only covers SkinDef.Apply calls made after Apply() is called on the hook,
            /// so this must run before any skin is applied. The dynamic skin extension installs a
            /// second detour on the same method, and the plugin runs that extension's BeforeStart
            /// first.
            /// </summary>
            internal void BeforeStart()
            {
                // Reads LoonaRailgunnerPlugin.Instance, so Start must assign Instance before it
                // calls BeforeStart. A null Instance here would throw NullReferenceException.
                _CustomItemDisplayManager.InstanceLogger = LoonaRailgunnerPlugin.Instance.Logger;
                // GetMethod by name finds the public SkinDef.Apply. The cast gives the hook
                // delegate shape MonoMod expects: the original method first, then the SkinDef
                // instance and the GameObject argument. The Hook object is not stored in any
                // field.
                new Hook(
                    typeof(SkinDef).GetMethod(nameof(SkinDef.Apply)),
                    (Action<Action<SkinDef, GameObject>, SkinDef, GameObject>)_CustomItemDisplayManager.SkinDefApply
                    ).Apply();
            }

            /// <summary>
            /// The plugin calls this after the asset bundle has loaded and the two materials have
            /// had their shaders replaced.
            /// </summary>
            internal void AfterStart()
            {
                AddItemDisplays();
            }
            /// <summary>
            /// Empty. BodyCatalogInit reaches it just before the skin is built.
            /// </summary>
            internal void BeforeBodyCatalogInit()
            {

            }
            /// <summary>
            /// Empty. BodyCatalogInit reaches it after the skin has been appended and the Awake
            /// hook removed.
            /// </summary>
            internal void AfterBodyCatalogInit()
            {

            }

            /// <summary>
            /// Registration comes first and filling second. AddDisplays stores the dictionary
            /// object while it is still empty, and AddDisplayRules then adds entries to that same
            /// object.
            /// </summary>
            internal void AddItemDisplays()
            {
                AddDisplays();
                AddDisplayRules();
            }

            private void AddDisplays()
            {
                // The key must equal the skin's nameToken, set in AddRailgunnerBodyRG_LoonaSkin.
                // Dictionary.Add throws if this token is registered twice.
                _CustomItemDisplayManager.CustomDisplays.Add("CYLALIN_SKIN_RG_LOONA_NAME", RG_LoonaDisplays);
            }

            /// <summary>
            /// Maps an item name to the rules for this skin's model. An array holds one rule per
            /// attached copy, so the pairs below add two copies of one item. The field initializer
            /// creates the dictionary with the extension, so it already exists when AddDisplays
            /// registers it.
            /// </summary>
            private Dictionary<string, ItemDisplayRule[]> RG_LoonaDisplays = new Dictionary<string, ItemDisplayRule[]>();

            /// <summary>
            /// Each Dictionary.Add throws ArgumentException if an item name repeats, which stops
            /// the remaining entries and propagates out of AfterStart. localPos is measured from
            /// the named child transform and localAngles are Euler degrees. Every rule here is
            /// ParentedPrefab, with a null followerPrefab and LimbFlags.None.
            /// </summary>
            private void AddDisplayRules()
            {
                // Uniform scale 0.6 on the head child. Angles within a few degrees of zero keep
                // the prefab close to the child's own orientation.
                RG_LoonaDisplays.Add("AttackSpeedOnCrit", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.00649f, 0.10554f, -0.01457f),
                                localAngles = new Vector3(5.80575f, 4.37752f, 0.54561f),
                                localScale = new Vector3(0.6f, 0.6f, 0.6f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Chest child with uniform scale 0.34382. Large angles are ordinary Euler degrees,
                // so 315.072 is the same turn as -44.928.
                RG_LoonaDisplays.Add("BarrierOnKill", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Chest",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.06548f, 0.01819f, 0.07586f),
                                localAngles = new Vector3(71.66811f, 315.072f, 280.5885f),
                                localScale = new Vector3(0.34382f, 0.34382f, 0.34382f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // A non-uniform scale of 0.31495, 0.32147 and 0.36617 stretches the prefab most
                // along its own z axis. The roll near 180 turns it upside down relative to the
                // head child.
                RG_LoonaDisplays.Add("CritGlasses", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.00856f, 0.14195f, 0.03193f),
                                localAngles = new Vector3(349.9313f, 359.8542f, 180.8791f),
                                localScale = new Vector3(0.31495f, 0.32147f, 0.36617f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // The two rules mirror each other across the head's x axis. x is +0.06119 and
                // -0.06119 while y and z match, and the yaw 45.71769 pairs with 314.2823, which is
                // 360 - 45.71769. A change to one side needs the mirrored change on the other.
                RG_LoonaDisplays.Add("CritGlassesVoid", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.06119f, 0.12678f, 0.00784f),
                                localAngles = new Vector3(352.5063f, 45.71769f, 0.021f),
                                localScale = new Vector3(0.17186f, 0.24639f, 0.23815f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }, new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.06119f, 0.12678f, 0.00784f),
                                localAngles = new Vector3(352.5063f, 314.2823f, 0f),
                                localScale = new Vector3(0.17186f, 0.24639f, 0.23815f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Neck child with 0.01689 on every axis, the smallest scale in this table.
                RG_LoonaDisplays.Add("DeathMark", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Neck",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.00035f, 0.05472f, -0.01088f),
                                localAngles = new Vector3(270.693f, 266.7028f, 270.8625f),
                                localScale = new Vector3(0.01689f, 0.01689f, 0.01689f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Uniform scale 0.41685, placed high on the head child at y 0.23281 and offset to
                // positive x by 0.05995.
                RG_LoonaDisplays.Add("GhostOnKill", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.05995f, 0.23281f, -0.06088f),
                                localAngles = new Vector3(333.2233f, 57.08171f, 30.13529f),
                                localScale = new Vector3(0.41685f, 0.41685f, 0.41685f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Uniform scale 1.22792, the largest in this table. The z offset of -0.13943
                // places it on the negative z side of the head child's origin.
                RG_LoonaDisplays.Add("GoldOnHit", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.00039f, 0.11177f, -0.13943f),
                                localAngles = new Vector3(347.9012f, 359.8394f, 0.41238f),
                                localScale = new Vector3(1.22792f, 1.22792f, 1.22792f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // A flat non-uniform scale on the pelvis child: 0.46422 along x against 0.14677
                // and 0.08518. Swapping axes here changes which way the prefab is stretched.
                RG_LoonaDisplays.Add("HeadHunter", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Pelvis",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.00419f, 0.15297f, 0.10375f),
                                localAngles = new Vector3(342.0835f, 174.0312f, 181.7835f),
                                localScale = new Vector3(0.46422f, 0.14677f, 0.08518f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Pelvis child with uniform scale 0.05483, offset to negative x by 0.10764.
                RG_LoonaDisplays.Add("HealingPotion", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Pelvis",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.10764f, 0.16173f, 0.00817f),
                                localAngles = new Vector3(338.5215f, 39.00601f, 133.3233f),
                                localScale = new Vector3(0.05483f, 0.05483f, 0.05483f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }

                        });
                // Neck child with y scaled 0.75 against 0.6 on x and z, which lengthens the prefab
                // along its own y axis only.
                RG_LoonaDisplays.Add("ImmuneToDebuff", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Neck",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.01542f, 0.03232f, 0.0689f),
                                localAngles = new Vector3(338.3197f, 185.4555f, 357.6857f),
                                localScale = new Vector3(0.6f, 0.75f, 0.6f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // A head pair at x +0.065 and -0.065 that is not an exact mirror. The y values
                // differ (0.23087 against 0.25863), while the rolls 339.6196 and 20.3804 are equal
                // and opposite, since 360 - 339.6196 = 20.3804.
                RG_LoonaDisplays.Add("IncreaseHealing", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.065f, 0.23087f, -0.09599f),
                                localAngles = new Vector3(344.4548f, 93.88055f, 339.6196f),
                                localScale = new Vector3(0.25616f, 0.25616f, 0.25616f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }, new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.065f, 0.25863f, -0.07516f),
                                localAngles = new Vector3(344.4548f, 270f, 20.3804f),
                                localScale = new Vector3(0.25616f, 0.25616f, 0.25616f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Uniform scale 0.25 on the head child, centred near x 0 and behind the origin at
                // z -0.09912.
                RG_LoonaDisplays.Add("KillEliteFrenzy", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.00149f, 0.25807f, -0.09912f),
                                localAngles = new Vector3(339.3747f, 359.7741f, 0.43083f),
                                localScale = new Vector3(0.25f, 0.25f, 0.25f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Pelvis child with uniform scale 0.06727, offset to positive x by 0.16688.
                RG_LoonaDisplays.Add("MonstersOnShrineUse", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Pelvis",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.16688f, 0.24124f, 0.0405f),
                                localAngles = new Vector3(23.30691f, 223.5894f, 31.02169f),
                                localScale = new Vector3(0.06727f, 0.06727f, 0.06727f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // The second copy uses scale -0.6 on all three axes. Three negated axes give a
                // negative determinant, so that copy is a mirror image of the first and not only a
                // rotated one.
                RG_LoonaDisplays.Add("NovaOnHeal", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.08169f, 0.19934f, -0.07577f),
                                localAngles = new Vector3(336.2022f, 209.7239f, 188.3541f),
                                localScale = new Vector3(0.6f, 0.6f, 0.6f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }, new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.07895f, 0.20583f, -0.0481f),
                                localAngles = new Vector3(24.57465f, 326.1061f, 9.34887f),
                                localScale = new Vector3(-0.6f, -0.6f, -0.6f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Stomach child. The y offset of -0.17228 places the prefab below that child's
                // origin.
                RG_LoonaDisplays.Add("ParentEgg", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Stomach",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.03065f, -0.17228f, 0.15525f),
                                localAngles = new Vector3(340.3184f, 359.9198f, 339.8732f),
                                localScale = new Vector3(0.05173f, 0.05173f, 0.05173f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Right thigh child. A yaw of 269.0019 turns the prefab roughly a quarter turn
                // from the thigh's axes.
                RG_LoonaDisplays.Add("PrimarySkillShuriken", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "ThighR",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.09848f, 0.11149f, -0.10703f),
                                localAngles = new Vector3(1.73212f, 269.0019f, 188.9621f),
                                localScale = new Vector3(0.32358f, 0.32358f, 0.32358f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // Pelvis child with uniform scale 0.1685, on the negative x side and opposite the
                // MonstersOnShrineUse entry at positive x.
                RG_LoonaDisplays.Add("RandomEquipmentTrigger", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Pelvis",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.17507f, 0.25641f, 0.0197f),
                                localAngles = new Vector3(336.2262f, 47.67947f, 201.1643f),
                                localScale = new Vector3(0.1685f, 0.1685f, 0.1685f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // The second copy negates only its z scale, which makes it a mirror image of the
                // first across its own z axis. The pair sits at x 0.06513 and -0.0673 on the head
                // child.
                RG_LoonaDisplays.Add("ShieldOnly", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0.06513f, 0.28499f, -0.06265f),
                                localAngles = new Vector3(358.9187f, 269.7868f, 18.7714f),
                                localScale = new Vector3(0.24088f, 0.24088f, 0.24088f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }, new ItemDisplayRule
                            {
                                childName = "Head",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.0673f, 0.28694f, -0.06297f),
                                localAngles = new Vector3(1.63225f, 270.8086f, 18.77624f),
                                localScale = new Vector3(0.24088f, 0.24088f, -0.24088f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }

                        });
                // Right thigh child with uniform scale 0.13724. It sits below the child's origin
                // at y -0.02215.
                RG_LoonaDisplays.Add("Syringe", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "ThighR",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(-0.05892f, -0.02215f, -0.08565f),
                                localAngles = new Vector3(65.79836f, 165.069f, 246.1565f),
                                localScale = new Vector3(0.13724f, 0.13724f, 0.13724f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
                // x is exactly 0, and yaw and roll are exactly 180. This centres the prefab on the
                // pelvis child and turns it half a turn about two axes.
                RG_LoonaDisplays.Add("VoidMegaCrabItem", new ItemDisplayRule[] { new ItemDisplayRule
                            {
                                childName = "Pelvis",
                                followerPrefab = null,
                                limbMask = LimbFlags.None,
                                localPos = new Vector3(0f, 0.30491f, -0.02155f),
                                localAngles = new Vector3(346.9209f, 180f, 180f),
                                localScale = new Vector3(0.15297f, 0.15297f, 0.15297f),
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                            }
                        });
            }

        }
    }
}
