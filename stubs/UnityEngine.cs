// Stand-in for the Unity engine: only the members that src/, the example and the tests call, doing
// the work plainly so the scripts can run outside Unity. It is not Unity and draws or plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        // False once destroyed, as Unity's objects are
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

        /// <summary>
        /// Destruction here happens at once, within this call, whereas Unity delays it until after
        /// the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.transform.parent = null;
                GameObject.scene.Remove(go);
                go.components.ForEach(c => c.destroyed = true);
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
            }
        }

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).keep = true;

        public static T FindObjectOfType<T>() where T : Object => GameObject.scene.SelectMany(go => go.components).OfType<T>().FirstOrDefault();

        internal virtual Object Clone() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        // A copy in the scene with copies of the components; the hierarchy below is not copied
        internal override Object Clone()
        {
            GameObject copy = new GameObject(name + "(Clone)");
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Only direct children whose name matches exactly are found; unlike Unity's Find, a path
        /// such as "a/b" is not followed.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Time
    {
        // Set by the loop at the start of each frame
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public enum KeyCode { None, Space, Return, Escape, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0, 1);
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class SerializeField : Attribute { }

    public static class Resources
    {
        // Reads path.prefab from the Resources folder beside the program: a GameObject outside the scene with
        // the file's name and the components whose m_EditorClassIdentifier names a type here
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            if (!File.Exists(file))
            {
                return null;
            }
            GameObject go = new GameObject(Path.GetFileName(path));
            GameObject.scene.Remove(go);
            foreach (string line in File.ReadLines(file).Select(l => l.Trim()).Where(l => l.StartsWith("m_EditorClassIdentifier:") && l.Contains("::")))
            {
                Type type = typeof(Resources).Assembly.GetType(line.Substring(line.IndexOf("::") + 2));
                if (type != null && type.IsSubclassOf(typeof(Component)))
                {
                    go.AddComponent(type);
                }
            }
            return go;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "SampleScene" };

        public static Scene GetActiveScene() => active;

        // Scenes are not written, so the loaded scene starts empty but for the objects kept by DontDestroyOnLoad
        public static void LoadScene(string sceneName)
        {
            // The old objects are destroyed and the active scene changes within this call, whereas
            // Unity completes a LoadScene in the next frame.
            foreach (GameObject go in GameObject.scene.Where(go => go.transform.parent == null && !go.keep).ToArray())
            {
                Object.Destroy(go);
            }
            active = new Scene { name = sceneName };
        }
    }
}
