/*
 * Checks the Loona Railgunner skin plug-in end to end against one world, built and started once
 * through an xUnit class fixture and shared by every test. Because all tests change the same model
 * and skins, each one applies the skin state it needs before it asserts, so the result does not
 * depend on test order. Assertions read the skin definition, the body's skin controller, the item
 * display rules and the bones and colliders left under the model. Warnings are checked through
 * Log, which captures console output while an action runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using LoonaRailgunner;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The world with the plug-in started in it. Start runs once a process, so every test shares this one.
    /// </summary>
    public class StartedWorld
    {
        public readonly RailgunnerWorld World = new RailgunnerWorld();

        public StartedWorld()
        {
            World.LoadPlugins(typeof(LoonaRailgunnerPlugin).Assembly);
            World.LoadGame();
        }
    }

    public class LoonaRailgunnerTests : IClassFixture<StartedWorld>
    {
        /// <summary>
        /// The twelve children expected under the head bone once Loona is applied, in attach order;
        /// two tests compare against it.
        /// </summary>
        private static readonly string[] HeadPrefabs = { "EarL", "EarR", "Hair1_1", "Hair2_1", "Hair3_1", "Hair4_1", "Hair5_1", "Hair6_1", "Hair7_1", "Hair8_1", "Hair9_1", "Hair10_1" };

        private readonly RailgunnerWorld world;
        private readonly SkinDef loona;
        private readonly SkinDef defaultSkin;

        /// <summary>
        /// xUnit builds a new instance of this class for each test but passes the same fixture, so
        /// these fields always point at the shared world's skins.
        /// </summary>
        public LoonaRailgunnerTests(StartedWorld startedWorld)
        {
            world = startedWorld.World;
            loona = world.Skin("RG_Loona");
            defaultSkin = world.Skin("skinRailgunnerDefault");
        }

        [Fact]
        public void StartGivesBothBundleMaterialsTheGameShader()
        {
            // The stub bundle gives blank materials with no shader, so finding the world's
            // StandardShader instance on both materials shows that starting the plug-in set it.
            var materials = loona.rendererInfos.Select(rendererInfo => rendererInfo.defaultMaterial).ToArray();
            Assert.Equal(new[] { "RG_Loona", "RG_Loona_Hair" }, materials.Select(material => material.name));
            Assert.All(materials, material => Assert.Same(world.StandardShader, material.shader));
        }

        [Fact]
        public void SkinNameReadsLoonaAfterEachLanguageLoad()
        {
            // Reloading the strings first shows that the skin's token still resolves after a later
            // language load, while the body's own name stays unchanged.
            world.Language.LoadStrings();
            Assert.Equal("Loona", world.Language.GetLocalizedStringByToken("CYLALIN_SKIN_RG_LOONA_NAME"));
            Assert.Equal("Railgunner", world.Language.GetLocalizedStringByToken("RAILGUNNER_BODY_NAME"));
        }

        [Fact]
        public void SkinIsRegisteredWithTheBodyAndChangesTheModelWhenApplied()
        {
            var skins = world.SkinController.skins;
            // Loona comes after the two game skins; the body catalog must hold the very same
            // array, so both places see the added skin.
            Assert.Equal(new[] { "skinRailgunnerDefault", "skinRailgunnerAlt", "RG_Loona" }, skins.Select(skin => skin.name));
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(world.Body)]);
            Assert.Equal("RG_LoonaIcon", loona.icon.name);
            // The single base skin is the alt skin at index 1, which is why renderer 0 later
            // carries the alt backpack material.
            Assert.Same(skins[1], Assert.Single(loona.baseSkins));
            Assert.Equal(new[] { world.Renderers[2], world.Renderers[3] }, loona.rendererInfos.Select(rendererInfo => rendererInfo.renderer));
            // Each mesh replacement's renderer is mapped to its index in world.Renderers, so the
            // expected order is 2, 3, 0, 1, 4.
            Assert.Equal(new[] { 2, 3, 0, 1, 4 }, loona.meshReplacements.Select(meshReplacement => Array.IndexOf(world.Renderers, meshReplacement.renderer)));
            var activation = Assert.Single(loona.gameObjectActivations);
            Assert.Same(world.Renderers[5].gameObject, activation.gameObject);
            Assert.False(activation.shouldActivate);

            // After Apply, renderer 3 takes Loona's hair material and mesh, renderer 0 keeps the
            // material set by the alt base skin, and renderer 5's object is switched off.
            loona.Apply(world.Model);
            Assert.Equal("RG_Loona_Hair", world.Renderers[3].sharedMaterial.name);
            Assert.Equal("LoonaHair", ((SkinnedMeshRenderer)world.Renderers[3]).sharedMesh.name);
            Assert.Equal("skinRailgunnerAlt/mdlRailgunBackpack", world.Renderers[0].sharedMaterial.name);
            Assert.False(world.Renderers[5].gameObject.activeSelf);
        }

        [Fact]
        public void MissingBodyModelLocatorOrSkinControllerLogsItsWarning()
        {
            // The private method is called by reflection against three body catalogs: no body at
            // all, a body with no ModelLocator, and a body with a locator but no
            // ModelSkinController; each must write its own warning.
            var addSkin = typeof(LoonaRailgunnerPlugin).GetMethod("AddRailgunnerBodyRG_LoonaSkin", BindingFlags.NonPublic | BindingFlags.Static);
            var withoutController = new GameObject("RailgunnerBody");
            withoutController.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlRailGunner").transform;
            var cases = new[]
            {
                (new GameObject[0], "because \"RailgunnerBody\" doesn't exist"),
                (new[] { new GameObject("RailgunnerBody") }, "because it doesn't have \"ModelLocator\" component"),
                (new[] { withoutController }, "because it doesn't have \"ModelSkinController\" component"),
            };
            try
            {
                foreach (var (bodies, warning) in cases)
                {
                    BodyCatalog.SetBodyPrefabs(bodies);
                    Assert.Contains(warning, Log(() => addSkin.Invoke(null, null)));
                }
            }
            finally
            {
                // Done in finally, so the shared world gets its body back even when an assertion
                // fails, and later tests still find it.
                BodyCatalog.SetBodyPrefabs(new[] { world.Body });
            }
            // Still three skins: none of the failed calls added anything to the real controller.
            Assert.Equal(3, world.SkinController.skins.Length);
        }

        [Fact]
        public void LoonaShowsItsItemDisplayRulesWithTheDefaultFollowerPrefabs()
        {
            // The default skin is applied first, so the follower prefab and the Bear rules
            // captured here are the default ones.
            defaultSkin.Apply(world.Model);
            var defaultFollowerPrefab = world.DisplayRules("CritGlassesVoid")[0].followerPrefab;
            var bearRules = world.DisplayRules("Bear");

            loona.Apply(world.Model);
            var rules = world.DisplayRules("CritGlassesVoid");
            Assert.Equal(2, rules.Length);
            Assert.Equal("Head", rules[1].childName);
            // Vector3 has no Equals override, so these positions are compared field by field and
            // must match exactly.
            Assert.Equal(new Vector3(-0.06119f, 0.12678f, 0.00784f), rules[1].localPos);
            Assert.Equal(new Vector3(352.5063f, 314.2823f, 0f), rules[1].localAngles);
            Assert.Equal(new Vector3(0.17186f, 0.24639f, 0.23815f), rules[1].localScale);
            Assert.All(rules, rule => Assert.Same(defaultFollowerPrefab, rule.followerPrefab));
            // Loona adds one CritGlassesVoid rule but leaves other items' rules equal to the
            // defaults.
            Assert.Equal(bearRules, world.DisplayRules("Bear"));
        }

        [Fact]
        public void AnotherSkinBringsTheDefaultItemDisplayRulesBack()
        {
            defaultSkin.Apply(world.Model);
            // The rule-set instance is kept so the test can check that switching away from Loona
            // restores that same object, not an equal copy.
            var defaultRuleSet = world.CharacterModel.itemDisplayRuleSet;
            var defaultRules = world.DisplayRules("CritGlasses").ToArray();

            loona.Apply(world.Model);
            Assert.NotSame(defaultRuleSet, world.CharacterModel.itemDisplayRuleSet);
            world.Skin("skinRailgunnerAlt").Apply(world.Model);
            Assert.Same(defaultRuleSet, world.CharacterModel.itemDisplayRuleSet);
            Assert.Equal(defaultRules, world.DisplayRules("CritGlasses"));
        }

        [Fact]
        public void LoonaAttachesOneSetOfDynamicBones()
        {
            // Applying twice checks that a second Apply doesn't attach a second set of bones.
            loona.Apply(world.Model);
            loona.Apply(world.Model);

            Assert.Equal(HeadPrefabs, ChildNames(Bone(world.Model, "head")));
            // Tail_1 is added under pelvis after the three bones the model already has.
            Assert.Equal(new[] { "thigh.l", "thigh.r", "chest", "Tail_1" }, ChildNames(Bone(world.Model, "pelvis")));
            Assert.Empty(DynamicBoneOf(world.Model, "EarL").m_Colliders);
            Assert.Equal(new[] { "head" }, ColliderBones(DynamicBoneOf(world.Model, "Hair1_1")));
            // Collider lists differ per prefab: EarL has none, Hair1_1 only the head, and Hair10_1
            // five bones.
            Assert.Equal(new[] { "chest", "head", "pelvis", "thigh.l", "thigh.r" }, ColliderBones(DynamicBoneOf(world.Model, "Hair10_1")));

            var tail = DynamicBoneOf(world.Model, "Tail_1");
            // The tail bone is its own root, with its own damping and radius and a collider offset
            // from pelvis.
            Assert.Same(tail.transform, tail.m_Root);
            Assert.Equal(0.65f, tail.m_Damping);
            Assert.Equal(0.15f, tail.m_Radius);
            Assert.Equal(new[] { "pelvis", "thigh.l", "thigh.r" }, ColliderBones(tail));
            Assert.Equal(new Vector3(0f, 0.12f, 0.075f), tail.m_Colliders[0].m_Center);
            Assert.Equal(0.15f, tail.m_Colliders[0].m_Radius);
            // Counts colliders anywhere under head, inactive ones included, so duplicates from the
            // second Apply would raise the count.
            Assert.Equal(10, Bone(world.Model, "head").gameObject.GetComponentsInChildren<DynamicBoneCollider>(true).Length);
        }

        [Fact]
        public void AnotherSkinRemovesTheDynamicBonesAndTheirColliders()
        {
            loona.Apply(world.Model);
            // Applying the default skin after Loona must leave the head with no children, pelvis
            // without the tail, and no collider anywhere in the model.
            defaultSkin.Apply(world.Model);

            Assert.Equal(0, Bone(world.Model, "head").childCount);
            Assert.Equal(new[] { "thigh.l", "thigh.r", "chest" }, ChildNames(Bone(world.Model, "pelvis")));
            Assert.Empty(world.Model.GetComponentsInChildren<DynamicBoneCollider>(true));
        }

        [Fact]
        public void MissingBoneSkipsJustItsPartWithAWarning()
        {
            // The bare model has head, chest and thigh.r but neither pelvis nor thigh.l.
            var model = new GameObject("mdlWithoutPelvis");
            foreach (var boneName in new[] { "head", "chest", "thigh.r" })
            {
                new GameObject(boneName).transform.parent = model.transform;
            }

            // Without pelvis the whole tail is skipped, while Hair9_1 still attaches and just
            // loses its thigh.l collider; every head prefab still attaches.
            var log = Log(() => loona.Apply(model));
            Assert.Contains("\"Tail_1.prefab\" on \"RailgunnerBody\" because bone \"pelvis\" doesn't exist", log);
            Assert.Contains("\"Hair9_1.prefab\" on \"RailgunnerBody\" because bone \"thigh.l\" doesn't exist", log);
            Assert.Equal(HeadPrefabs, ChildNames(Bone(model, "head")));
            Assert.Equal(new[] { "chest", "head", "thigh.r" }, ColliderBones(DynamicBoneOf(model, "Hair9_1")));
        }

        private static Transform Bone(GameObject model, string name)
        {
            // Single throws when no transform or more than one transform has the name, so a
            // missing or duplicated bone fails the test here.
            return model.GetComponentsInChildren<Transform>(true).Single(transform => transform.name == name);
        }

        private static string[] ChildNames(Transform bone)
        {
            // Names in child index order, which is the order in which they were attached.
            return Enumerable.Range(0, bone.childCount).Select(i => bone.GetChild(i).name).ToArray();
        }

        private static DynamicBone DynamicBoneOf(GameObject model, string name)
        {
            return Bone(model, name).GetComponent<DynamicBone>();
        }

        private static string[] ColliderBones(DynamicBone dynamicBone)
        {
            // Names of the objects holding each collider, in the order of the bone's collider
            // list.
            return dynamicBone.m_Colliders.Select(collider => collider.gameObject.name).ToArray();
        }

        private static string Log(Action action)
        {
            // The previous writer is restored in finally, so an exception from the action can't
            // leave console output redirected for other tests.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
