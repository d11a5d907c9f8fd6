using System;
using System.Linq;
using System.Reflection;
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the scene's inspector did: objects, components and their wiring. Fill gives every
/// still-null engine field of a component (Text, Image, Button, RectTransform, GameObject...) a
/// child object with that component, named after the field, and every still-null picture, sound or
/// material a blank placeholder; [HideInInspector] fields are left to the code.
/// </summary>
public static class Ui
{
	public static GameObject Go(string name, Transform parent)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>A child object with the component, its fields filled after setup runs.</summary>
	public static T Add<T>(Transform parent, string name, Action<T> setup = null) where T : Component
	{
		return Add(Go(name, parent), setup);
	}

	public static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
	{
		var c = go.GetComponent<T>() ?? (T)Dress(go, typeof(T));
		setup?.Invoke(c);
		Fill(c);
		return c;
	}

	public static Canvas Canvas(string name, int sortingOrder = 0)
	{
		var canvas = Add<Canvas>((Transform)null, name, c => c.sortingOrder = sortingOrder);
		canvas.gameObject.AddComponent<GraphicRaycaster>();
		return canvas;
	}

	/// <summary>A label; with a string id it is localized when the tables load.</summary>
	public static Text Label(Transform parent, string name, string text, string stringId = null)
	{
		var label = Add<Text>(parent, name, t => t.text = text);
		if (stringId != null) label.gameObject.AddComponent<LocalizedText>().StringId = stringId;
		return label;
	}

	/// <summary>A button with a caption, its click bound as the inspector would.</summary>
	public static Button Button(Transform parent, string name, string caption, UnityAction onClick, string stringId = null)
	{
		var button = Add<Button>(parent, name);
		if (caption != null) Label(button.transform, "Label", caption, stringId);
		if (onClick != null) button.onClick.AddListener(onClick);
		return button;
	}

	public static void Bind(Button button, UnityAction onClick) { button.onClick.AddListener(onClick); }

	/// <summary>A prefab: built outside the scene, it gets no messages until instantiated.</summary>
	public static GameObject Prefab(string name, Action<GameObject> build)
	{
		return Engine.BuildPrefab(() =>
		{
			var go = new GameObject(name);
			build(go);
			return go;
		});
	}

	public static Sprite Sprite(string name) { return UnityEngine.Sprite.Blank(name); }

	public static Sprite[] Sprites(params string[] names) { return names.Select(Sprite).ToArray(); }

	static bool IsEngineType(Type t)
	{
		return t.Assembly == typeof(GameObject).Assembly && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t));
	}

	/// <summary>Gives the still-null inspector fields children and placeholders, as described above.</summary>
	public static void Fill(Component c)
	{
		for (var type = c.GetType(); type != null && type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
		{
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				if (f.IsDefined(typeof(HideInInspector), false) || f.IsInitOnly) continue;
				var value = f.GetValue(c) as UnityEngine.Object;
				if (value != null) continue;
				object made = Make(f.FieldType, f.Name, c.transform);
				if (made != null) f.SetValue(c, made);
			}
		}
	}

	static object Make(Type t, string name, Transform parent)
	{
		if (t == typeof(Sprite)) return Sprite(name);
		if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(4, 4) { name = name };
		if (t == typeof(Material)) return new Material((Shader)null) { name = name };
		if (t == typeof(AudioClip)) return new AudioClip { name = name };
		if (!IsEngineType(t) || t.IsAbstract || t == typeof(Camera) || t == typeof(Canvas)) return null;
		var go = Go(name, parent);
		if (t == typeof(GameObject)) return go;
		return Dress(go, t);
	}

	/// <summary>Adds an engine component with the parts it needs: a Selectable's graphic, an input
	/// field's texts, a scroll view's content.</summary>
	static Component Dress(GameObject go, Type t)
	{
		if (typeof(Selectable).IsAssignableFrom(t) && go.GetComponent<Image>() == null) go.AddComponent<Image>();
		var component = go.GetComponent(t) ?? go.AddComponent(t);
		if (component is Selectable s) s.targetGraphic = go.GetComponent<Image>();
		if (component is InputField input)
		{
			input.textComponent = Add<Text>(go.transform, "Text");
			input.placeholder = Add<Text>(go.transform, "Placeholder");
		}
		if (component is ScrollRect scroll) scroll.content = Go("Content", go.transform).transform as RectTransform;
		return component;
	}
}
