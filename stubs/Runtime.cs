// Stand-in for UnityEngine's runtime services: Time, Input (with the host's Press and Release),
// Cursor, Application, PlayerPrefs kept in memory, LayerMask with the built-in layers, Camera,
// Rigidbody and its physics step, Renderer, Physics with one ground plane, and AssetBundle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s here, so every frame lasts the same; in Unity, deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }

        public static float time { get; internal set; }
    }

    public enum KeyCode { Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return _pressed.Contains(key); }

        /// <summary>
        /// Host control: the key goes down and stays held until Release.
        /// </summary>
        public static void Press(KeyCode key)
        {
            if (_held.Add(key))
                _pressed.Add(key);
        }

        public static void Release(KeyCode key) { _held.Remove(key); }

        internal static void EndFrame() { _pressed.Clear(); }

        internal static void ReleaseAll()
        {
            _held.Clear();
            _pressed.Clear();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Only prints the address to the console here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary while the process runs; Unity writes PlayerPrefs to
        /// storage that lasts between runs.
        /// </summary>
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return _values.ContainsKey(key); }

        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

        public static void SetFloat(string key, float value) { _values[key] = value; }

        public static void SetInt(string key, int value) { _values[key] = value; }

        public static void SetString(string key, string value) { _values[key] = value; }

        private static T Get<T>(string key, T defaultValue)
        {
            return _values.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }

        public static string LayerToName(int layer) { return layer >= 0 && layer < _names.Length ? _names[layer] : ""; }

        public static LayerMask GetMask(params string[] layerNames)
        {
            LayerMask mask = new LayerMask();
            foreach (string layerName in layerNames)
            {
                int layer = Array.IndexOf(_names, layerName);
                if (layerName.Length > 0 && layer >= 0)
                    mask.value |= 1 << layer;
            }
            return mask;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>
        /// Always 16:9 here; in Unity the aspect follows the width and height of the camera's
        /// viewport.
        /// </summary>
        public float aspect { get { return 16f / 9f; } }

        public static float HorizontalToVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
        {
            return 2f * (float)Math.Atan(Math.Tan(horizontalFieldOfView * Mathf.Deg2Rad / 2f) / aspectRatio) * Mathf.Rad2Deg;
        }

        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio)
        {
            return 2f * (float)Math.Atan(Math.Tan(verticalFieldOfView * Mathf.Deg2Rad / 2f) * aspectRatio) * Mathf.Rad2Deg;
        }
    }

    public enum ForceMode { Force = 0, Acceleration = 5 }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    /// <summary>
    /// Integrates its forces and relative torques once a frame, with no gravity of its own, and
    /// does not sink below the ground plane.
    /// </summary>
    public class Rigidbody : Component
    {
        private Vector3 _force;
        private Vector3 _acceleration;
        private Vector3 _torque;

        public float mass { get; set; } = 1f;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public float maxAngularVelocity { get; set; } = 7f;

        public RigidbodyInterpolation interpolation { get; set; }

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force)
                _force += force;
            else
                _acceleration += force;
        }

        /// <summary>
        /// Taken as an angular acceleration in the body's axes.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { _torque += torque; }

        internal void Step(float deltaTime)
        {
            velocity += (_force / mass + _acceleration) * deltaTime;
            angularVelocity += rotation * _torque * deltaTime;
            if (angularVelocity.magnitude > maxAngularVelocity)
                angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            _force = _acceleration = _torque = Vector3.zero;

            Vector3 position = transform.position + velocity * deltaTime;
            if (position.y < 0f)
            {
                position.y = 0f;
                velocity = new Vector3(velocity.x, Math.Max(velocity.y, 0f), velocity.z);
            }
            transform.position = position;
            float speed = angularVelocity.magnitude;
            if (speed > 0f)
                transform.rotation = Quaternion.AngleAxis(speed * deltaTime * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public class Renderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// The level is one ground plane at height 0 on the Default layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 unit = direction.normalized;
            if ((layerMask & 1) == 0 || origin.y < 0f || unit.y >= 0f)
                return false;
            float distance = origin.y / -unit.y;
            if (distance > maxDistance)
                return false;
            hitInfo.point = origin + unit * distance;
            hitInfo.distance = distance;
            return true;
        }
    }

    /// <summary>
    /// Reads the plain text bundle: its name on the first line, then one object a line, its depth
    /// by leading spaces, as "Name" or "Name: Component Component ..."; depth 0 starts a prefab.
    /// </summary>
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        private readonly List<GameObject> _assets = new List<GameObject>();

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return Loaded.ToArray(); }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] lines = Encoding.UTF8.GetString(binary).Replace("\r", "").Split('\n');
            AssetBundle bundle = new AssetBundle { name = lines[0].Trim() };
            // Unity refuses a second bundle of the same name.
            if (Loaded.Any(b => b.name == bundle.name))
                return null;

            List<Transform> path = new List<Transform>();
            foreach (string line in lines.Skip(1).Where(l => l.Trim().Length > 0))
            {
                int depth = line.Length - line.TrimStart(' ').Length;
                string[] parts = line.Split(':');
                GameObject gameObject = new GameObject(parts[0].Trim(), true);
                string[] components = parts.Length > 1 ? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i] == "RectTransform")
                    {
                        gameObject.ReplaceTransform(new RectTransform { sizeDelta = new Vector2(float.Parse(components[i + 1], CultureInfo.InvariantCulture), float.Parse(components[i + 2], CultureInfo.InvariantCulture)) });
                        i += 2;
                    }
                    else
                    {
                        gameObject.AddComponent(typeof(AssetBundle).Assembly.GetTypes().Single(t => t.Name == components[i] && typeof(Component).IsAssignableFrom(t)));
                    }
                }
                path.RemoveRange(depth, path.Count - depth);
                if (depth == 0)
                    bundle._assets.Add(gameObject);
                else
                    gameObject.transform.SetParent(path[depth - 1]);
                path.Add(gameObject.transform);
            }
            Loaded.Add(bundle);
            return bundle;
        }

        public string[] GetAllAssetNames() { return _assets.Select(a => a.name).ToArray(); }

        public T LoadAsset<T>(string name) where T : Object { return _assets.FirstOrDefault(a => a.name == name) as T; }

        /// <summary>
        /// Only drops the bundle from the loaded list and ignores the argument; in Unity, true also
        /// destroys the objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { Loaded.Remove(this); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
