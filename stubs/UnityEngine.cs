// Stand-in for the Unity engine, which cannot be had here and is not rebuilt. It holds only what the
// game's scripts call: objects and components with their life cycle (Awake when added, Start before the
// first frame, OnDestroy when destroyed; a destroyed object compares equal to null, as in the engine),
// coroutines resumed on a simulated clock that EngineLoop.Tick advances, logging to the console,
// PlayerPrefs in memory, the active scene's name, the device's screen, audio and network, and the
// Android bridge, which logs each native call and returns the default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o && this == o;
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Unlike Unity, the copy gets a new transform, so the position and children are not
		/// carried over, and its components are shallow copies of the originals.
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			var copy = new GameObject(original.name + "(Clone)");
			foreach (var component in original.components) {
				copy.Add((Component) component.MemberwiseClone());
			}
			return copy;
		}

		/// <summary>
		/// Unity destroys an object at the end of the frame; this stub destroys it at once.
		/// </summary>
		public static void Destroy(Object obj)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null) {
				return;
			}
			obj.destroyed = true;
			if (obj is GameObject gameObject) {
				EngineLoop.objects.Remove(gameObject);
				gameObject.components.ForEach(DestroyImmediate);
			} else {
				EngineLoop.Call(obj, "OnDestroy");
			}
		}

		// Loading a scene here changes only its name, so nothing needs keeping.
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform = new Transform();

		public GameObject(string name)
		{
			this.name = name;
			EngineLoop.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T) Add(new T());
		}

		internal Component Add(Component component)
		{
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			EngineLoop.Call(component, "Awake");
			EngineLoop.starting.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// This only logs; Unity also changes the object's active state and calls OnEnable or
		/// OnDisable.
		/// </summary>
		public void SetActive(bool value)
		{
			Debug.Log(name + ".SetActive(" + value + ")");
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
	}

	public class MonoBehaviour : Component
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			EngineLoop.coroutines.Add(coroutine);
			EngineLoop.Step(coroutine);
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			EngineLoop.coroutines.RemoveAll(coroutine => coroutine.owner == this);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// The engine's frame loop, driven by the host: each tick runs the pending Start calls, moves the
	/// clock on and resumes the coroutines that are due.
	/// </summary>
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> starting = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static float time;

		/// <summary>
		/// No Update is called here, unlike in Unity's frame loop.
		/// </summary>
		public static void Tick(float deltaTime)
		{
			var starters = starting.ToList();
			starting.Clear();
			foreach (var component in starters.Where(component => !component.destroyed)) {
				Call(component, "Start");
			}
			time += deltaTime;
			foreach (var coroutine in coroutines.ToList()) {
				if (coroutines.Contains(coroutine) && coroutine.resumeAt <= time) {
					Step(coroutine);
				}
			}
		}

		internal static void Step(Coroutine coroutine)
		{
			bool running = false;
			try {
				running = !coroutine.owner.destroyed && coroutine.routine.MoveNext();
			} catch (Exception exception) {
				Debug.LogException(exception);
			}
			if (!running) {
				coroutines.Remove(coroutine);
			}
			// Any yield other than WaitForSeconds resumes on the next tick, whereas Unity waits
			// for a yielded coroutine to finish.
			coroutine.resumeAt = time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0);
		}

		internal static void Call(Object target, string method)
		{
			try {
				target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
			} catch (TargetInvocationException exception) {
				Debug.LogException(exception.InnerException);
			}
		}
	}

	public static class Application
	{
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// This destroys every object and returns, whereas a Unity player ends the application.
		/// </summary>
		public static void Quit()
		{
			EngineLoop.objects.ToList().ForEach(Object.Destroy);
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
		public static void LogError(object message) => Console.WriteLine("ERROR " + message);
		public static void LogException(Exception exception) => Console.WriteLine("EXCEPTION " + exception.GetType().Name + ": " + exception.Message);
	}

	public static class Mathf
	{
		public static int FloorToInt(float f) => (int) Math.Floor(f);
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var value) ? value : defaultValue;
		public static void SetInt(string key, int value) => ints[key] = value;
		public static void DeleteAll() => ints.Clear();
	}

	public static class Screen
	{
		/// <summary>
		/// These values are fixed here, whereas Unity reports the device's. 1080 by 1920 at 420 dpi
		/// is about 5.2 inches across, so isSmartphone gives true.
		/// </summary>
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 420;
	}

	public class AudioListener
	{
		public static float volume = 1;
	}

	public class Transform
	{
		public Transform parent;
		public Vector3 localPosition;
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	public class SerializeField : Attribute
	{
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Log("new", args);
		}

		public void Call(string methodName, params object[] args) => Log(methodName, args);

		public T Call<T>(string methodName, params object[] args)
		{
			Log(methodName, args);
			return default;
		}

		public void Dispose()
		{
		}

		protected void Log(string member, object[] args)
		{
			Debug.Log("native " + className + "." + member + "(" + string.Join(", ", args.Select(arg => arg ?? "null")) + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			Log(fieldName, new object[0]);
			return default;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		static Scene active;

		public static Scene GetActiveScene() => active;

		/// <summary>
		/// Unity completes a load in the next frame; here the name changes at once.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			active.name = sceneName;
			Debug.Log("scene " + sceneName + " loaded");
		}
	}
}
