// Stand-in for Unity's static services: Time (the virtual clock), Application, Screen, SystemInfo,
// Input, Debug (one line each on standard output), PlayerPrefs (a file in the game's data folder),
// Resources (data/Resources and the host's prefabs), the coroutine yield instructions and the
// inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return Engine.time; } }
		public static float deltaTime { get { return Engine.FrameTime; } }
		public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
		/// <summary>
		/// Reads the same virtual clock as Time.time, whereas Unity returns real seconds since
		/// startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return Engine.time; } }
		public static int frameCount { get { return Engine.frameCount; } }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

	public static class Application
	{
		/// <summary>The game's data folder: the GAME_DATA setting, else a folder in the user's home.</summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".trivia-game");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		/// <summary>What the game ships with: the data folder copied beside the program.</summary>
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }
		public static int loadedLevel { get { return Engine.loadedScene; } }
		/// <summary>
		/// The platform, version, identifiers and isPlaying below are fixed values in this stub
		/// rather than read from the build and the running player.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier { get { return "com.example.trivia"; } }
		public static string identifier { get { return bundleIdentifier; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Only prints the link; unlike Unity, nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		public static void ExternalCall(string functionName, params object[] args) { Console.WriteLine("ExternalCall: " + functionName); }
		public static void Quit() { Engine.quitRequested = true; }
		[Obsolete] public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
		[Obsolete] public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
	}

	/// <summary>
	/// Fixed portrait size and density, where Unity reports the actual display.
	/// </summary>
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static float dpi { get { return 320f; } }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed identifier that is the same on every run and every machine, unlike Unity's
		/// per-device value.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "console-device-0001"; } }
		public static string deviceModel { get { return "Console Device"; } }
		public static string deviceName { get { return "console"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.OpenGLES3; } }
	}

	public static class QualitySettings
	{
		static int level = 2;
		/// <summary>
		/// Only stores the index, which nothing in this stub reads, so quality never changes.
		/// </summary>
		public static void SetQualityLevel(int index) { level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}

	public enum KeyCode { None, Escape, Space, Return, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct LocationInfo
	{
		public float latitude { get; internal set; }
		public float longitude { get; internal set; }
		public double timestamp { get; internal set; }
	}

	/// <summary>The console device has no location service: it is off, as the player left it.</summary>
	public class LocationService
	{
		public bool isEnabledByUser { get { return false; } }
		public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;
		public LocationInfo lastData { get { return new LocationInfo(); } }
		public void Start() { status = LocationServiceStatus.Failed; }
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { Start(); }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public static class Input
	{
		public static readonly LocationService location = new LocationService();
		/// <summary>Keys the console device presses this frame.</summary>
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message); }
		public static void Log(object message, Object context) { Write(message); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: " + message); }
		static void Write(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
	}

	/// <summary>Saved as one JSON file in the game's data folder; written at the end of a frame after a change.</summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store store;
		static bool dirty;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Store S
		{
			get
			{
				if (store == null)
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return store;
			}
		}
		internal static void Reload() { store = null; dirty = false; }
		internal static void Flush() { if (dirty) Save(); }

		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { dirty |= S.ints.Remove(key) | S.floats.Remove(key) | S.strings.Remove(key); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(S)); dirty = false; }
		public static void SetInt(string key, int value) { DeleteKey(key); S.ints[key] = value; dirty = true; }
		public static void SetFloat(string key, float value) { DeleteKey(key); S.floats[key] = value; dirty = true; }
		public static void SetString(string key, string value) { DeleteKey(key); S.strings[key] = value ?? ""; dirty = true; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return S.ints.TryGetValue(key, out var v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return S.floats.TryGetValue(key, out var v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return S.strings.TryGetValue(key, out var v) ? v : defaultValue; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Starts out done, so every operation here reports finished with progress 1 at once,
		/// whereas Unity's asynchronous operations complete over later frames.
		/// </summary>
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
	}

	public static class Resources
	{
		/// <summary>Text from data/Resources/PATH.txt or .json; a GameObject the host registered under PATH;
		/// for pictures, sounds and materials a blank placeholder named after PATH.</summary>
		public static Object Load(string path, Type type)
		{
			if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
				{
					string file = Path.Combine(Application.dataPath, "Resources", path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
				if (typeof(TextAsset).IsAssignableFrom(type)) return null;
			}
			var prefab = Engine.GetPrefab(path);
			if (!ReferenceEquals(prefab, null))
			{
				if (type.IsInstanceOfType(prefab)) return prefab;
				if (prefab is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
				return null;
			}
			// A missing picture, texture, sound or material yields a blank placeholder here, where
			// Unity's Load returns null.
			if (type == typeof(Sprite)) return Sprite.Blank(Path.GetFileName(path));
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = Path.GetFileName(path) };
			if (type == typeof(AudioClip)) return new AudioClip { name = Path.GetFileName(path) };
			if (type == typeof(Material)) return new Material((Shader)null) { name = Path.GetFileName(path) };
			return null;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		/// <summary>
		/// Returns at most one asset, the one at path itself, while Unity's LoadAll returns every
		/// asset in that folder.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object { var o = Load<T>(path); return o == null ? new T[0] : new[] { o }; }
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path) }; }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }
		/// <summary>
		/// Does nothing in this stub.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.AllObjects(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.AllObjects(type).ToArray(); }
	}

	// ---- coroutines ----

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly string methodName;
		readonly IEnumerator root;
		internal bool done;
		internal object wait;
		internal int startedFrame;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			root = routine;
			stack.Push(routine);
		}
		internal bool Started(IEnumerator routine) { return ReferenceEquals(root, routine); }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		internal readonly float seconds;
		internal float until;
		/// <summary>
		/// The deadline is on the engine's virtual clock, not real time as in Unity.
		/// </summary>
		public WaitForSecondsRealtime(float time) { seconds = time; until = Engine.time + time; }
		public override bool keepWaiting { get { return Engine.time < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	// ---- attributes ----

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field)]
	public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { OpenGL2, Direct3D9, Direct3D11, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { string id { get; } bool authenticated { get; } }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
		public string name { get; internal set; }
		public bool isLoaded { get { return true; } }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
		public static void LoadScene(string sceneName) { Engine.LoadScene(Engine.SceneIndex(sceneName)); }
		/// <summary>
		/// mode is ignored, so an Additive load replaces the scene just as Single does.
		/// </summary>
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
		/// <summary>
		/// Loads at the call and returns an operation that is already finished, with no activation
		/// step.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return new AsyncOperation(); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }
		public static Scene GetActiveScene() { return new Scene { buildIndex = Engine.loadedScene, name = Engine.loadedSceneName }; }
	}
}
