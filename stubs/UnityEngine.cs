// Stand-in for the Unity engine (UnityEngine): only what the scripts call, enough to run them in a console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones the object with its children and components; fields that point inside the original point at the clone's copies.
        public static T Instantiate<T>(T original) where T : Object
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // Only a GameObject can be cloned here, and a component passed in throws, unlike
            // Unity, which clones the component's object and returns the copied component.
            GameObject clone = copy(original as GameObject, map);
            clone.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component) || pair.Key is Transform) continue;
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        object value = field.GetValue(pair.Key);
                        field.SetValue(pair.Value, value is Object inside && map.TryGetValue(inside, out Object own) ? own : value);
                    }
                }
            }
            return (T)(Object)clone;
        }

        static GameObject copy(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component component in original.GetComponents<Component>().Skip(1))
                map[component] = clone.AddComponent(component.GetType());
            foreach (Transform child in original.transform)
                copy(child.gameObject, map).transform.SetParent(clone.transform);
            return clone;
        }

        // Takes the object out of its parent and out of the scene at once.
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).transform.SetParent(null);
            // Unity destroys at the end of the frame and then makes references compare equal to
            // null, but here the object stays usable and non-null.
            GameObject.forget((GameObject)obj);
        }
    }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            all.Add(this);
        }

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal static void forget(GameObject gameObject)
        {
            all.Remove(gameObject);
            foreach (Transform child in gameObject.transform) forget(child.gameObject);
        }

        /// <summary>
        /// Only the flag changes here, unlike Unity, which also runs OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unlike Unity, no Awake, OnEnable or Start is called for the new component.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the whole routine before returning, unlike Unity, which stops at each yield and
        /// resumes on a later frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner) StartCoroutine(inner);
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale;

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        // A copy, so that a child can be destroyed while its parent's children are enumerated.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform { public Vector2 sizeDelta; }

    public record struct Vector2(float x, float y) { public static Vector2 zero => new(0, 0); }
    public record struct Vector3(float x, float y, float z) { public static Vector3 one => new(1, 1, 1); }
    public record struct Rect(float x, float y, float width, float height);

    public class Texture2D(int width, int height)
    {
        byte[] data = new byte[0];
        public int width { get; } = width;
        public int height { get; } = height;

        /// <summary>
        /// Keeps the bytes undecoded and succeeds on any non-empty array, unlike Unity, which
        /// decodes PNG or JPG, resizes the texture and fails on other data.
        /// </summary>
        public bool LoadImage(byte[] data) => (this.data = data).Length > 0;

        public void Apply() { }
        public byte[] EncodeToPNG() => data;
    }

    public class Sprite { public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(); }

    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();
        public void AddField(string fieldName, string value) => content.Add(new StringContent(value), fieldName);
        public void AddBinaryData(string fieldName, byte[] contents) => content.Add(new ByteArrayContent(contents), fieldName, fieldName);
    }

    // The request is made at once, so it is done before the coroutine asks.
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        byte[] bytes = new byte[0];
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text => Encoding.UTF8.GetString(bytes);

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = (form == null ? client.GetAsync(url) : client.PostAsync(url, form.content)).GetAwaiter().GetResult();
                bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        public Texture2D texture
        {
            get { Texture2D texture = new Texture2D(8, 8); texture.LoadImage(bytes); return texture; }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    /// <summary>
    /// A fixed step, unlike Unity's measured frame time.
    /// </summary>
    public static class Time { public static float deltaTime => 0.02f; }
    public static class Debug { public static void Log(object message) => Console.Error.WriteLine(message); }
    public static class Application { public static void OpenURL(string url) => Console.WriteLine("[open url] " + url); }

    // Kept in a file, so that what is set survives a restart.
    public static class PlayerPrefs
    {
        public static string path = "playerprefs.json";

        static Dictionary<string, string> load() =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => load().TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = load();
            prefs[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(prefs));
        }
    }
}
