// Stand-in for the rest of the Unity engine the game's scripts call: Debug, Gizmos, Application,
// Screen, PlayerPrefs, Resources, the 2D physics query, renderers, particles, text and audio
// components, and the Android bridge. Settings come from environment variables (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        /// <summary>
        /// Draws nothing; Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    /// <summary>Editor drawing is not rebuilt: lines go nowhere.</summary>
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, LinuxEditor, Android, IPhonePlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Application
    {
        static string Setting(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        static T EnumSetting<T>(string name, T fallback) where T : struct
        {
            T value;
            return Enum.TryParse(Setting(name, ""), true, out value) ? value : fallback;
        }

        /// <summary>
        /// Read from the UNITY_PLATFORM setting, case ignored, with OSXEditor when unset or
        /// unrecognized; Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return EnumSetting("UNITY_PLATFORM", RuntimePlatform.OSXEditor); } }
        public static string dataPath { get { return Path.GetFullPath(Setting("UNITY_DATA_PATH", "OBTEDOR/Assets")); } }
        /// <summary>
        /// Without the setting this is a PersistentData folder under the working directory; Unity
        /// gives a per-user, per-application folder chosen by the platform.
        /// </summary>
        public static string persistentDataPath { get { return Path.GetFullPath(Setting("UNITY_PERSISTENT_DATA_PATH", "PersistentData")); } }
        public static NetworkReachability internetReachability { get { return EnumSetting("UNITY_INTERNET_REACHABILITY", NetworkReachability.ReachableViaLocalAreaNetwork); } }

        /// <summary>The level last asked for by LoadLevel.</summary>
        public static string loadedLevelName { get; private set; }
        /// <summary>
        /// Only records and logs the name: no scene is loaded and every existing object stays,
        /// unlike Unity, which replaces the scene.
        /// </summary>
        public static void LoadLevel(string name) { loadedLevelName = name; Debug.Log("LoadLevel: " + name); }
    }

    public static class Screen
    {
        /// <summary>
        /// A plain field: setting it changes nothing, whereas in Unity it rotates the screen on a
        /// device.
        /// </summary>
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait;
        public static bool autorotateToPortraitUpsideDown;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static void SetString(string key, string value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { string v; return values.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Writes nothing, so values live only in memory for this run; Unity's Save writes them to
        /// disk.
        /// </summary>
        public static void Save() { }
    }

    /// <summary>Engine assets are not written: Load gives a blank object named after the path,
    /// outside the scene, as a prefab asset is.</summary>
    public static class Resources
    {
        /// <summary>
        /// Never fails: unlike Unity, which returns null when no asset is at the path, any path
        /// gives an object here.
        /// </summary>
        public static Object Load(string path)
        {
            GameObject asset = new GameObject(path);
            Host.objects.Remove(asset);
            return asset;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Collider2D : Behaviour
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset = Vector2.zero;
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                // Rotation is ignored here; Unity's bounds enclose the box as rotated.
                Vector3 s = transform.lossyScale;
                Vector3 center = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0);
                return new Bounds(center, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "Wall", "Solid", "Climbable" };
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames) { return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l); }
    }

    public static class Physics2D
    {
        /// <summary>The nearest enabled BoxCollider2D on a masked layer that the ray meets within
        /// distance; a ray that starts inside a box hits it at its origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            RaycastHit2D best = new RaycastHit2D();
            float bestT = float.MaxValue;
            foreach (GameObject g in Host.Live().Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0))
            {
                foreach (BoxCollider2D box in g.components.OfType<BoxCollider2D>().Where(b => b.enabled))
                {
                    Bounds b = box.bounds;
                    float tMin = 0, tMax = distance;
                    if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref tMin, ref tMax) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref tMin, ref tMax)) continue;
                    if (tMin < bestT)
                    {
                        bestT = tMin;
                        best = new RaycastHit2D { collider = box, point = origin + d * tMin, distance = tMin };
                    }
                }
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return tMin <= tMax;
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float startRotation;
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class GUIText : Behaviour
    {
        public string text = string.Empty;
    }

    public class AudioClip : Object { }

    /// <summary>Sound is a device and is not rebuilt: a played clip is only logged.</summary>
    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Debug.Log("Playing sound: " + clip.name); }
    }

    /// <summary>The Java side of the Android bridge. The native capture UI is a device and is not
    /// rebuilt: the activity answers UnityBridge__CaptureSheet with the base64 of the glyph-grid file
    /// that OBTEDOR_GLYPH_GRID_FILE names ("" when none), and UnityBridge__HideCaptureUI with
    /// HANU__hideCompleted, each sent to the game by name on the next frame.</summary>
    public class AndroidJavaObject
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName)
        {
            if (methodName == "UnityBridge__CaptureSheet")
            {
                string file = Environment.GetEnvironmentVariable("OBTEDOR_GLYPH_GRID_FILE");
                string data = string.IsNullOrEmpty(file) ? string.Empty : Convert.ToBase64String(File.ReadAllBytes(file));
                Host.QueueMessage("HANU__glyphCaptureCompleted", data);
            }
            else if (methodName == "UnityBridge__HideCaptureUI")
            {
                Host.QueueMessage("HANU__hideCompleted", null);
            }
            else
            {
                throw new InvalidOperationException("No Java method " + className + "." + methodName);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) where T : class
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return new AndroidJavaObject("currentActivity") as T;
            throw new InvalidOperationException("No Java field " + className + "." + fieldName);
        }
    }
}
