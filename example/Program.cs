/*
 * Runs the example host from start to end: it builds a RailgunnerWorld, loads the plug-in assembly
 * into it, then makes the body catalog available and loads the language, in that order. It then
 * prints what the plug-in left in the world: one skin name token, the skin lists of the skin
 * controller and of the body catalog, and the parts of the RG_Loona skin. Last it applies RG_Loona
 * and then the default skin to the same model, and after each it prints the renderers, three
 * items' display rules and the objects under the head and pelvis bones.
 */
using System;
using System.Linq;
using LoonaRailgunner;
using RoR2;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the plug-in in the example host and prints what each step produced.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var world = new RailgunnerWorld();
            Console.WriteLine("== BepInEx loads the plug-in and Unity runs its Start");
            world.LoadPlugins(typeof(LoonaRailgunnerPlugin).Assembly);
            Console.WriteLine("== The body catalog becomes available and the language loads");
            world.LoadGame();

            Console.WriteLine($"CYLALIN_SKIN_RG_LOONA_NAME: {world.Language.GetLocalizedStringByToken("CYLALIN_SKIN_RG_LOONA_NAME")}");
            Console.WriteLine($"ModelSkinController.skins: {string.Join(", ", world.SkinController.skins.Select(skin => skin.name))}");
            // FindBodyIndex is the body's position in the array given to SetBodyPrefabs, here 0. A
            // body that is not in the catalog gives -1, and indexing with it throws.
            Console.WriteLine($"BodyCatalog.skins[RailgunnerBody]: {string.Join(", ", BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(world.Body)].Select(skin => skin.name))}");

            // First throws InvalidOperationException when the controller has no skin of this name,
            // so the lines below run only if the plug-in added RG_Loona.
            var loona = world.Skin("RG_Loona");
            Console.WriteLine($"RG_Loona: icon {loona.icon.name}, base skin {loona.baseSkins[0].name}");
            foreach (var rendererInfo in loona.rendererInfos)
            {
                // IndexOf maps each renderer back to its place in world.Renderers, 0 to 5. A
                // renderer that is not one of the world's own gives -1.
                Console.WriteLine($"  renderer {Array.IndexOf(world.Renderers, rendererInfo.renderer)}: material {rendererInfo.defaultMaterial.name}, shader {rendererInfo.defaultMaterial.shader.name}");
            }
            foreach (var meshReplacement in loona.meshReplacements)
            {
                Console.WriteLine($"  renderer {Array.IndexOf(world.Renderers, meshReplacement.renderer)}: mesh {meshReplacement.mesh.name}");
            }
            foreach (var activation in loona.gameObjectActivations)
            {
                Console.WriteLine($"  object {activation.gameObject.name}: active {activation.shouldActivate}");
            }

            Console.WriteLine("== RG_Loona is applied to the model");
            loona.Apply(world.Model);
            PrintModel(world);
            Console.WriteLine("== skinRailgunnerDefault is applied to the model");
            // The second printout shows what applying the default skin again leaves on a model
            // that had RG_Loona.
            world.Skin("skinRailgunnerDefault").Apply(world.Model);
            PrintModel(world);
        }

        private static void PrintModel(RailgunnerWorld world)
        {
            foreach (var renderer in world.Renderers)
            {
                // The cast holds because the world makes every one of its renderers a
                // SkinnedMeshRenderer.
                Console.WriteLine($"  {renderer.name}: active {renderer.gameObject.activeSelf}, material {renderer.sharedMaterial.name}, mesh {((SkinnedMeshRenderer)renderer).sharedMesh.name}");
            }
            foreach (var item in new[] { "CritGlasses", "CritGlassesVoid", "Bear" })
            {
                foreach (var rule in world.DisplayRules(item))
                {
                    Console.WriteLine($"  {item}: {rule.childName} position {rule.localPos} angles {rule.localAngles} scale {rule.localScale}, follower {rule.followerPrefab.name}");
                }
            }
            // With true, the search also finds inactive objects. Only the bones named head and
            // pelvis are listed, with every child they hold at that moment.
            foreach (var bone in world.Model.GetComponentsInChildren<Transform>(true).Where(transform => transform.name == "head" || transform.name == "pelvis"))
            {
                Console.WriteLine($"  under {bone.name}: {bone.childCount} children");
                for (var i = 0; i < bone.childCount; i++)
                {
                    var dynamicBone = bone.GetChild(i).GetComponent<DynamicBone>();
                    // The component's bool conversion is false both when the child has no
                    // DynamicBone and when the component has been destroyed.
                    if (dynamicBone)
                    {
                        Console.WriteLine($"    {bone.GetChild(i).name}: root {dynamicBone.m_Root.name}, damping {dynamicBone.m_Damping}, colliders on [{string.Join(", ", dynamicBone.m_Colliders.Select(collider => collider.gameObject.name))}]");
                    }
                }
            }
        }
    }
}
