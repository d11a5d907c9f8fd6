// Stand-in for Unity's built-in components: Canvas, CanvasGroup, Camera, AudioSource, Animator,
// renderers, TextMesh, ParticleSystem, colliders, and the immediate-mode GUI (which is not drawn).
// They keep their values; nothing is drawn or played. An Animator calls the animation events that
// the host declares for a state (method name and delay), as its clip would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Settings live in serialized m_ fields behind Unity-named properties, and time enters through
	/// AudioSource.isPlaying, which compares Engine.time with the clip's end, and through Animator,
	/// whose events are scheduled with MonoBehaviour.Invoke.
	/// </summary>
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour
	{
		[SerializeField] int m_SortingOrder;
		[SerializeField] RenderMode m_RenderMode;
		[SerializeField] Camera m_Camera;
		[SerializeField] bool m_OverrideSorting;
		[SerializeField] float m_ScaleFactor = 1f;
		[SerializeField] float m_PlaneDistance = 100f;
		[SerializeField] string m_SortingLayerName = "Default";
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public float referencePixelsPerUnit { get; set; } = 100f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}

	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] bool m_Orthographic = true;
		[SerializeField] Color m_BackgroundColor = Color.black;
		[SerializeField] RenderTexture m_TargetTexture;
		[SerializeField] float m_Depth;
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		float? m_Aspect;
		public float aspect { get { return m_Aspect ?? (float)pixelWidth / pixelHeight; } set { m_Aspect = value; } }
		public int pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
		public int pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }
		/// <summary>
		/// Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this falls
		/// back to any Camera it finds.
		/// </summary>
		public static Camera main { get { foreach (var g in GameObject.FindGameObjectsWithTag("MainCamera")) { var c = g.GetComponent<Camera>(); if (c != null) return c; } return FindObjectOfType<Camera>(); } }
		public static Camera current { get { return main; } }
		/// <summary>Renders nothing: the target texture stays blank.</summary>
		public void Render() { }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_Mute;
		[SerializeField] bool m_PlayOnAwake = true;
		bool playing;
		float endTime;
		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public float time { get; set; }
		/// <summary>Playing until the clip's length has passed on the clock, or for ever when looping.</summary>
		public bool isPlaying { get { return playing && (m_Loop || Engine.time < endTime); } }
		public void Play() { playing = m_Clip != null; endTime = Engine.time + (m_Clip == null ? 0 : m_Clip.length); }
		/// <summary>
		/// Unlike Unity, where the delay counts samples, the delay is ignored and the clip starts
		/// at once.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); endTime += delay; }
		/// <summary>
		/// Unlike Unity, PlayOneShot plays nothing and leaves isPlaying unchanged.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		internal override void OnEnableInternal() { if (m_PlayOnAwake && m_Clip != null && !playing) Play(); }
		internal override void OnDisableInternal() { playing = false; }
	}

	/// <summary>Keeps its triggers, bools and state. A state or trigger that the host declared with
	/// AddEvent calls that method on the object's behaviours after the given delay, as its clip would.</summary>
	public sealed class Animator : Behaviour
	{
		[SerializeField] List<string> m_EventKeys = new List<string>();
		[SerializeField] List<string> m_EventMethods = new List<string>();
		[SerializeField] List<float> m_EventDelays = new List<float>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly HashSet<string> triggers = new HashSet<string>();

		/// <summary>For the host: when the state or trigger KEY starts, METHOD is called after DELAY seconds.</summary>
		public void AddEvent(string key, string method, float delay)
		{
			m_EventKeys.Add(key); m_EventMethods.Add(method); m_EventDelays.Add(delay);
		}

		void Fire(string key)
		{
			for (int i = 0; i < m_EventKeys.Count; i++)
			{
				if (m_EventKeys[i] != key) continue;
				foreach (var mb in GetComponents<MonoBehaviour>())
					if (Engine.FindMethod(mb.GetType(), m_EventMethods[i]) != null) mb.Invoke(m_EventMethods[i], m_EventDelays[i]);
			}
		}

		public void SetTrigger(string name) { triggers.Add(name); Fire(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }
		/// <summary>
		/// Unlike Unity, where a bool can drive transitions, the value is only stored and fires no
		/// event.
		/// </summary>
		public void SetBool(string name, bool value) { bools[name] = value; }
		public void Play(string stateName) { Fire(stateName); }
	}

	public class Renderer : Component
	{
		[SerializeField] Material m_Material;
		[SerializeField] bool m_Enabled = true;
		[SerializeField] int m_SortingOrder;
		[SerializeField] string m_SortingLayerName = "Default";
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material { get { return m_Material; } set { m_Material = value; } }
		/// <summary>
		/// Unlike Unity, which returns every material, this gives an array holding just m_Material,
		/// and setting it keeps only the first entry.
		/// </summary>
		public Material[] materials { get { return new[] { m_Material }; } set { m_Material = value.Length > 0 ? value[0] : null; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		/// <summary>
		/// Unlike Unity, which measures the mesh or sprite, the bounds are a unit box at the
		/// transform's position.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_FlipX, m_FlipY;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public sealed class MeshRenderer : Renderer { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public sealed class TextMesh : Component
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] int m_FontSize;
		[SerializeField] float m_CharacterSize = 1f;
		[SerializeField] TextAnchor m_Anchor;
		[SerializeField] TextAlignment m_Alignment;
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public TextAnchor anchor { get { return m_Anchor; } set { m_Anchor = value; } }
		public TextAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public FontStyle fontStyle { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }
		/// <summary>
		/// Unlike Unity, which reads it from the system's main settings, the duration is fixed at 1
		/// second.
		/// </summary>
		public float duration { get { return 1f; } }
		public void Play() { playing = true; }
		public void Play(bool withChildren) { playing = true; }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { playing = false; }
		public void Pause() { playing = false; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}

	public class Collider : Component { public bool enabled { get; set; } = true; }

	// ---- the immediate-mode GUI: OnGUI is not called, so nothing here draws ----

	public sealed class GUISkin : Object { }
	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
	}

	public static class RectTransformUtility
	{
		/// <summary>The bounds of child's rect and every active RectTransform under it, in root's local space.</summary>
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			var corners = new Vector3[4];
			bool first = true;
			var bounds = new Bounds();
			foreach (var rt in child.GetComponentsInChildren<RectTransform>())
			{
				rt.GetWorldCorners(corners);
				foreach (var c in corners)
				{
					var p = root.InverseTransformPoint(c);
					if (first) { bounds = new Bounds(p, Vector3.zero); first = false; }
					else bounds.Encapsulate(p);
				}
			}
			return bounds;
		}
	}
}
