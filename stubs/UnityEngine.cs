// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets), which
// can't be had here. It holds objects, components and the transform hierarchy, and reads the placeholder asset
// bundle; it renders nothing and runs no physics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }

        /// <summary>
        /// Copies the object with its children and components under the parent, named as Unity names a copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = (GameObject)original.MemberwiseClone();
            copy.components = original.components.Select(component =>
            {
                var componentCopy = (Component)component.MemberwiseClone();
                componentCopy.gameObject = copy;
                return componentCopy;
            }).ToList();
            copy.transform.children = new List<Transform>();
            foreach (var child in original.transform.children)
            {
                Instantiate(child.gameObject, copy.transform).name = child.name;
            }
            copy.transform.parent = parent;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Destroys at once: a GameObject leaves its parent, a Component its GameObject.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity delays actual destruction until after the current frame's Update loop; here
            // the object reads as false and is detached before Destroy returns.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent = null;
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            // Only the flag is stored; Unity also runs OnEnable or OnDisable on the object's
            // scripts when this changes.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object's and its children's components in hierarchy order; inactive ones only when asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!activeSelf && !includeInactive)
            {
                return new T[0];
            }
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;

        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Runs the instance's private Awake, as Unity does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            // Unity runs Awake whatever its access and then OnEnable; this stub runs only a
            // non-public Awake, so a public Awake or an OnEnable never runs.
            typeof(T).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(instance, null);
            return instance;
        }
    }

    /// <summary>
    /// The placeholder bundle is a text file naming its assets, one a line; each loads as one blank asset.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly HashSet<string> assetNames;
        private readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();

        private AssetBundle(IEnumerable<string> names)
        {
            assetNames = new HashSet<string>(names);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            var reader = new StreamReader(stream);
            return new AssetBundle(reader.ReadToEnd().Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assetNames.Contains(name))
            {
                return null;
            }
            if (!loadedAssets.TryGetValue(name, out var asset))
            {
                asset = (Object)Activator.CreateInstance(typeof(T));
                asset.name = Path.GetFileNameWithoutExtension(name.Split('/', '\\').Last());
                loadedAssets[name] = asset;
            }
            return (T)asset;
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:0.#####}, {y:0.#####}, {z:0.#####})");
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public enum WrapMode
    {
        ClampForever = 8
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode;
        public WrapMode postWrapMode;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Answers with the asset that the host registered under a key; the game's catalog isn't here.
    /// </summary>
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        public static void Register(object key, Object asset)
        {
            assets[key] = asset;
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            // An unregistered key gives a handle whose result is null with no error, while
            // Addressables fails the operation with an invalid-key exception; the handle here is
            // complete at once.
            assets.TryGetValue(key, out var asset);
            return new AsyncOperationHandle<T>((T)asset);
        }
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result)
        {
            this.result = result;
        }

        public T WaitForCompletion()
        {
            return result;
        }
    }
}
