// Stand-in for the plain parts of the Unity engine (UnityEngine): Time, Debug, Application, Resources, Input,
// Camera, Animator, Animation, AudioSource, assets, attributes, coroutine yields, GUILayout and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float fixedTime;
        public static float deltaTime;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static bool quitRequested;
        public static string absoluteURL { get { return ""; } }
        /// <summary>
        /// Always LinuxPlayer here, whatever the host; Unity reports the platform the player runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static void Quit()
        {
            // Only sets a flag for the start to read; Unity's Quit shuts the player down.
            quitRequested = true;
        }
    }

    // Assets by name: the start registers its prefabs here; a registered prefab is outside the scene.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static GameObject Register(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            assets[path] = prefab;
            return prefab;
        }

        internal static void Clear()
        {
            assets.Clear();
        }

        public static Object Load(string path)
        {
            return assets.TryGetValue(path, out Object asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset = Load(path);
            return asset as T ?? (asset as GameObject)?.GetComponent<T>();
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            // Newtonsoft also writes public properties and skips private [SerializeField] fields,
            // unlike Unity's JsonUtility.
            return JsonConvert.SerializeObject(obj);
        }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    // Records what is drawn each frame; a click asked for by the start makes that Button return true next frame.
    public static class GUILayout
    {
        static readonly List<string> clicks = new List<string>();
        public static readonly List<string> drawn = new List<string>();

        public static void Click(string text)
        {
            clicks.Add(text);
        }

        internal static void BeginFrame()
        {
            drawn.Clear();
        }

        internal static void Clear()
        {
            drawn.Clear();
            clicks.Clear();
        }

        public static bool Button(string text)
        {
            drawn.Add(text);
            return clicks.Remove(text);
        }

        public static void Label(string text) { drawn.Add(text); }
        public static void Box(string text) { drawn.Add(text); }
        /// <summary>
        /// Returns the text unchanged, so no typing ever reaches the caller, unlike Unity's field.
        /// </summary>
        public static string TextField(string text) { drawn.Add(text); return text; }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
    }

    public class Camera : MonoBehaviour
    {
        /// <summary>
        /// Takes the first Camera found on an active object, whatever its tag; Unity picks the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(); } }

        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Animator : MonoBehaviour
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// A trigger stays set here, as no state machine consumes it the way Unity's Animator does.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
    }

    public class AnimationState
    {
        public float speed = 1;
    }

    public class Animation : MonoBehaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;

        public AnimationState this[string name]
        {
            get
            {
                if (!states.ContainsKey(name))
                    states[name] = new AnimationState();
                return states[name];
            }
        }

        public bool isPlaying { get { return playing != null; } }
        /// <summary>
        /// Always true here, and isPlaying stays true until Stop; Unity fails for an unknown clip
        /// and ends a non-looping clip on its own.
        /// </summary>
        public bool Play(string name) { playing = name; return true; }
        public void Stop() { playing = null; }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioSource : MonoBehaviour
    {
        public bool mute;

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class MeshCollider : MonoBehaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public struct AnimatorStateInfo
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class YieldInstruction
    {
    }

    public class Coroutine : YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call) { listeners.Add(call); }
        public void Invoke(T arg) { foreach (Action<T> call in listeners.ToList()) call(arg); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
