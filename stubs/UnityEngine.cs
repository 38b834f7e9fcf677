// Stand-in for the Unity engine: plain objects with the members that the plug-in and the example
// call. No rendering, physics or matrix maths; a bundle is XML (see AssetBundle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original) =>
            Instantiate(original, original.transform.position, original.transform.rotation);

        // Copies the object with its child tree and components, then calls Awake on each copy.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) {
            var copied = new List<Component>();
            var copy = Copy(original, parent, copied);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var component in copied) {
                // Awake runs here on every copied component, inactive objects included; Unity
                // calls Awake only on objects that are active.
                Call(component, "Awake");
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, List<Component> copied) {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach (var component in original.components) {
                // MemberwiseClone is shallow, so a copy's arrays and references, such as bones,
                // still point at the original's objects; Unity remaps references inside the copied
                // hierarchy to the copies.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copied.Add(clone);
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parent = parent;
            foreach (var child in original.transform.children) {
                Copy(child.gameObject, copy.transform, copied);
            }
            return copy;
        }

        // Calls the parameterless method of that name, of any access level, as the engine does.
        internal static void Call(object target, string method) {
            for (var type = target.GetType(); type != null; type = type.BaseType) {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) {
                    found.Invoke(target, null);
                    return;
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; internal set; } = true;
        internal bool asset;

        /// <summary>
        /// Only sets the flag, with no OnEnable or OnDisable call, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T), true);

        internal Component AddComponent(Type type, bool awake) {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (awake) {
                Call(component, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // This object first, then its children depth-first, in order; inactive ones only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(o => o.components.OfType<T>()).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        IEnumerable<GameObject> Tree(bool all) => all || activeSelf ? transform.children.SelectMany(child => child.gameObject.Tree(all)).Prepend(this) : [];

        /// <summary>
        /// A message that no component handles is skipped silently; Unity's SendMessage by default
        /// logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string method) {
            foreach (var component in components.ToArray()) {
                Call(component, method);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>
        /// Plain fields holding world values: moving a parent leaves its children where they were,
        /// unlike Unity, where children follow their parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent {
            get => parentTransform;
            set {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Follows a path of child names such as "a/b"; null when a name is missing.
        public Transform Find(string path) {
            Transform found = this;
            foreach (var part in path.Split('/')) {
                found = found?.children.Find(child => child.name == part);
            }
            return found;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);

        /// <summary>
        /// Prints each float in full, where Unity rounds to a fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public override string ToString() => $"({x}, {y}, {z}, {w})";
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) => (this.center, this.size) = (center, size);
    }

    public class Mesh : Object { }
    public class Shader : Object { }
    public class Texture2D : Object { }
    public class Avatar : Object { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Animator : Behaviour
    {
        public Avatar avatar;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials;

        // A prefab asset gives copies, which it does not keep.
        public Material[] materials {
            // On an instantiated object this gives the shared array itself, while Unity copies the
            // materials on first access and gives that renderer its own.
            get => gameObject.asset ? Array.ConvertAll(sharedMaterials, material => new Material { name = material.name, shader = material.shader }) : sharedMaterials;
            set => sharedMaterials = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones;
        public Bounds localBounds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// A bundle in XML: each GameObject element under the root is a prefab and nested ones are its
    /// children. Any other element in a GameObject adds the component of that type name, and its
    /// attributes set that component's fields or properties. Any other element under the root is an
    /// asset of that type, named by its name attribute.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream) {
            var bundle = new AssetBundle();
            foreach (var element in XElement.Load(stream).Elements()) {
                var type = TypeNamed(element.Name.LocalName);
                bundle.assets.Add(type == typeof(GameObject) ? Prefab(element) : Asset(type, element.Attribute("name").Value));
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(asset => asset.name == name);

        static Type TypeNamed(string name) => typeof(Object).Assembly.GetTypes().First(type => type.Name == name);

        static Object Asset(Type type, string name) {
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        static GameObject Prefab(XElement element) {
            var settings = new List<Action<GameObject>>();
            var prefab = Build(element, null, settings);
            // Transform references are looked up once the whole tree is there.
            foreach (var setting in settings) {
                setting(prefab);
            }
            return prefab;
        }

        static GameObject Build(XElement element, Transform parent, List<Action<GameObject>> settings) {
            var gameObject = new GameObject(element.Attribute("name").Value) { asset = true };
            gameObject.transform.parent = parent;
            foreach (var child in element.Elements()) {
                if (child.Name.LocalName == "GameObject") {
                    Build(child, gameObject.transform, settings);
                    continue;
                }
                var component = gameObject.AddComponent(TypeNamed(child.Name.LocalName), false);
                foreach (var attribute in child.Attributes()) {
                    settings.Add(prefab => Set(component, attribute.Name.LocalName, attribute.Value, prefab));
                }
            }
            return gameObject;
        }

        static void Set(Component component, string member, string value, GameObject prefab) {
            var field = component.GetType().GetField(member);
            var property = component.GetType().GetProperty(member);
            var type = field?.FieldType ?? property.PropertyType;
            object result = value;
            if (type.IsArray) {
                var names = value.Split(' ');
                var array = Array.CreateInstance(type.GetElementType(), names.Length);
                for (var i = 0; i < names.Length; i++) {
                    array.SetValue(Reference(type.GetElementType(), names[i], prefab), i);
                }
                result = array;
            } else if (type != typeof(string)) {
                result = Reference(type, value, prefab);
            }
            if (field != null) {
                field.SetValue(component, result);
            } else {
                property.SetValue(component, result);
            }
        }

        static Object Reference(Type type, string name, GameObject prefab) {
            if (type == typeof(Transform)) {
                return prefab.GetComponentsInChildren<Transform>().First(transform => transform.name == name);
            }
            return Asset(type, name);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
