// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and the pointer events of
// the event system (UnityEngine.EventSystems). Components keep their values; Button, Toggle,
// InputField and EventTrigger raise their UnityEvents when the console device taps or types on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Listeners added while the host builds a scene or a prefab are the inspector's
	/// (persistent): Instantiate copies them, pointed at the copied objects. The others are runtime
	/// listeners, which a copy doesn't get.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<(Delegate call, bool persistent)> calls = new List<(Delegate, bool)>();

		protected void Add(Delegate call) { if (call != null) calls.Add((call, Engine.Building)); }
		protected void Remove(Delegate call) { int i = calls.FindLastIndex(c => c.call.Equals(call)); if (i >= 0) calls.RemoveAt(i); }
		protected void Run(params object[] args)
		{
			foreach (var c in calls.ToArray())
			{
				try { c.call.DynamicInvoke(args); }
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
		}

		internal object CloneFor(Dictionary<object, object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var c in calls)
			{
				if (!c.persistent) continue;
				var d = c.call;
				if (d.Target is Object o && map.TryGetValue(o, out var mapped)) d = Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
				else if (d.Target != null && d.Target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
				{
					// A lambda of the inspector's: its captured objects are pointed at the copies too.
					var closure = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d.Target, null);
					foreach (var f in closure.GetType().GetFields())
						if (f.GetValue(closure) is Object captured && map.TryGetValue(captured, out var m)) f.SetValue(closure, m);
					d = Delegate.CreateDelegate(d.GetType(), closure, d.Method);
				}
				copy.calls.Add((d, true));
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { Run(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { Run(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData
	{
		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
		public bool dragging { get; set; }
	}

	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnTransformParentChanged() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
		public bool IsDestroyed() { return this == null; }
	}

	/// <summary>
	/// Only PointerClick exists here, so its value is 0, unlike Unity, whose EventTriggerType also
	/// has enter, exit, down, up, drag and other types, all of which Unity's EventTrigger handles.
	/// </summary>
	public enum EventTriggerType { PointerClick }

	/// <summary>Calls the callbacks of its entries when the object is clicked.</summary>
	public class EventTrigger : MonoBehaviour, IPointerClickHandler
	{
		[Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
		[Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
		public List<Entry> triggers = new List<Entry>();
		public virtual void OnPointerClick(PointerEventData eventData) { foreach (var e in triggers) if (e.eventID == EventTriggerType.PointerClick) e.callback.Invoke(eventData); }
	}

	/// <summary>Sends a pointer event to the first object, from the target up its parents, that handles it.</summary>
	public static class ExecuteEvents
	{
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, Action<T, BaseEventData> handler) where T : IEventSystemHandler
		{
			for (Transform t = root.transform; t != null; t = t.parent)
			{
				var handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
				if (handlers.Length == 0) continue;
				foreach (var h in handlers)
				{
					try { handler(h, eventData); }
					catch (Exception ex) { Debug.LogException(ex); }
				}
				return t.gameObject;
			}
			return null;
		}
		public static readonly Action<IPointerDownHandler, BaseEventData> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static readonly Action<IPointerUpHandler, BaseEventData> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
		public static readonly Action<IPointerClickHandler, BaseEventData> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material((Shader)null) { name = "Default UI Material" }); } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] float m_FillAmount = 1f;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		/// <summary>
		/// With no sprite this stub gives null, unlike Unity, which falls back to the material's
		/// texture or a white texture.
		/// </summary>
		public Texture mainTexture { get { return m_Sprite == null ? null : m_Sprite.texture; } }
		/// <summary>
		/// This stub copies the sprite's pixel size as it is, unlike Unity, which divides it by the
		/// image's pixels per unit and first sets anchorMax to anchorMin.
		/// </summary>
		public override void SetNativeSize() { if (m_Sprite != null) rectTransform.sizeDelta = m_Sprite.rect.size; }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = "";
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] TextAnchor m_Alignment;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MaxSize = 40;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
		public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
		/// <summary>Half the font size a character on one line; the lines stacked by the font size.</summary>
		public float preferredWidth { get { return m_Text.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f; } }
	}

	public enum Transition { None, ColorTint, SpriteSwap, Animation }

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

		/// <summary>Interactable, and no CanvasGroup above says otherwise.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g == null || !g.enabled) continue;
				if (!g.interactable) return false;
				if (g.ignoreParentGroups) break;
			}
			return true;
		}
		/// <summary>
		/// Select and the pointer down and up handlers do nothing here, while in Unity Select makes
		/// this the event system's selected object and a press changes the selection and the
		/// transition state.
		/// </summary>
		public virtual void Select() { }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// The pressed mouse button is not checked here, while Unity's Button ignores any click
			// but a left one.
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : Events.UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public Graphic graphic;
		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
				if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
			}
		}

		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

		void Set(bool value, bool send)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			// Unity fades the graphic's alpha and leaves it enabled, while this stub turns the
			// graphic on with the toggle and, under Fade, off with it.
			if (graphic != null) graphic.enabled = m_IsOn || toggleTransition == ToggleTransition.None && graphic.enabled;
			if (send) onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable() { if (m_Group != null) m_Group.RegisterToggle(this); }
		protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// As with Button, a click of any mouse button toggles here, where Unity reacts to the
			// left one only.
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		readonly List<Toggle> toggles = new List<Toggle>();
		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }
		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
		public void NotifyToggleOn(Toggle toggle)
		{
			// This stub doesn't check that the toggle is registered, unlike Unity, which throws an
			// ArgumentException for a toggle not in the group.
			foreach (var t in toggles.ToArray()) if (t != toggle) t.isOn = false;
		}
		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
		public void SetAllTogglesOff()
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var t in toggles.ToArray()) t.isOn = false;
			m_AllowSwitchOff = old;
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : Events.UnityEvent<string> { }
		[Serializable] public class SubmitEvent : Events.UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		[SerializeField] int m_CharacterLimit;
		[SerializeField] Text m_TextComponent;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (m_TextComponent != null) m_TextComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value; } }
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public bool isFocused { get; private set; }
		/// <summary>
		/// Focus comes at once here, unlike Unity, which activates the field on its next update.
		/// </summary>
		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }

		/// <summary>What the console device's type command does: the player's text, then the end of editing.</summary>
		public void TypeText(string value)
		{
			ActivateInputField();
			text = value;
			DeactivateInputField();
			m_OnEndEdit.Invoke(m_Text);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : Events.UnityEvent<Vector2> { }
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] Scrollbar m_HorizontalScrollbar;
		[SerializeField] Scrollbar m_VerticalScrollbar;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
		/// <summary>
		/// Only stored; nothing moves the content by it, as Unity's inertia does.
		/// </summary>
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		RectTransform View { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }
		Vector2 Range { get { return m_Content == null ? Vector2.zero : Vector2.Max(Vector2.zero, m_Content.rect.size - View.rect.size); } }

		/// <summary>0 to 1 over the room the content has to move: 0 at the left and the bottom, as the engine counts.</summary>
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}
		public float horizontalNormalizedPosition
		{
			// Read from anchoredPosition and the rect sizes here, unlike Unity, which compares the
			// laid-out bounds of content and viewport and doesn't clamp the result.
			get { return Range.x <= 0 || m_Content == null ? 0f : Mathf.Clamp01(-m_Content.anchoredPosition.x / Range.x); }
			set { if (m_Content != null) m_Content.anchoredPosition = new Vector2(-value * Range.x, m_Content.anchoredPosition.y); m_OnValueChanged.Invoke(normalizedPosition); }
		}
		public float verticalNormalizedPosition
		{
			get { return Range.y <= 0 || m_Content == null ? 0f : Mathf.Clamp01(1f - m_Content.anchoredPosition.y / Range.y); }
			set { if (m_Content != null) m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * Range.y); m_OnValueChanged.Invoke(normalizedPosition); }
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class ScrollEvent : Events.UnityEvent<float> { }
		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;
		[SerializeField] Direction m_Direction;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
		public float value { get { return m_Value; } set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; m_OnValueChanged.Invoke(v); } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
	}

	/// <summary>
	/// No layout group here places its children, unlike Unity, which positions them by the group's
	/// settings; spacing, cell size and constraint are only stored.
	/// </summary>
	public abstract class LayoutGroup : UIBehaviour { }

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] float m_Spacing;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] Constraint m_Constraint;
		[SerializeField] int m_ConstraintCount = 2;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }
	}

	public class GraphicRaycaster : UIBehaviour { }

	/// <summary>
	/// Only stores its settings, while Unity's scaler sets the canvas's scale factor from them.
	/// </summary>
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		[SerializeField] ScaleMode m_UiScaleMode;
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] float m_MatchWidthOrHeight;
		public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}
}
