// Stand-in for the DOTween tweening library (namespace DG.Tweening): tweens that advance on the
// engine's frame loop and change their targets' real values over their duration, with delays, eases,
// loops (Yoyo and Restart), speed-based durations, start and complete callbacks and killing by target.
// A tween never completes inside the call that creates it: its callbacks run in a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }
	/// <summary>
	/// Incremental loops run here as Restart: each loop goes from the start value to the end value
	/// again. In DOTween, each Incremental loop adds the change once more, so a move of +1 over
	/// three loops ends at +3 there but at +1 here.
	/// </summary>
	public enum LoopType { Restart, Yoyo, Incremental }

	public abstract class Tween
	{
		internal object target;
		internal float duration, delay, elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool speedBased, started, active = true, complete;
		internal TweenCallback onStart, onComplete;

		internal abstract void Begin();
		internal abstract void Apply(float t);
		internal abstract float Distance();

		/// <summary>Advances by one frame's time; true when the tween has ended.</summary>
		internal bool Step(float dt)
		{
			if (!active) return true;
			if (target is UnityEngine.Object o && o == null) { active = false; return true; }
			if (!started)
			{
				delay -= dt;
				if (delay > 0) return false;
				dt = -delay;
				started = true;
				Begin();
				if (speedBased) duration = duration > 0 ? Distance() / duration : 0;
				onStart?.Invoke();
				if (!active) return true;
			}
			elapsed += dt;
			if (loops >= 0 && (duration <= 0 || elapsed >= duration * loops))
			{
				Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
				complete = true;
				active = false;
				onComplete?.Invoke();
				return true;
			}
			int loop = duration <= 0 ? 0 : (int)(elapsed / duration);
			float t = duration <= 0 ? 1f : (elapsed - loop * duration) / duration;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
			Apply(Eases.Evaluate(ease, t));
			return false;
		}

		public void Kill(bool complete = false)
		{
			if (!active) return;
			if (complete)
			{
				if (!started) { started = true; Begin(); }
				Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
				this.complete = true;
				active = false;
				onComplete?.Invoke();
			}
			active = false;
		}
		public bool IsActive() { return active; }
		public bool IsPlaying() { return active && started; }
		public float Duration(bool includeLoops = true) { return includeLoops && loops > 0 ? duration * loops : duration; }
		public float ElapsedPercentage(bool includeLoops = true)
		{
			if (duration <= 0) return complete ? 1f : 0f;
			if (includeLoops && loops > 0) return Mathf.Clamp01(elapsed / (duration * loops));
			return complete ? 1f : (elapsed % duration) / duration;
		}
	}

	public abstract class Tweener : Tween { }

	internal sealed class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		readonly Func<T, T, float, T> lerp;
		readonly Func<T, T, float> distance;
		readonly T endValue;
		T startValue;
		readonly bool fixedStart;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance)
		{
			this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp; this.distance = distance;
		}
		internal TweenerCore(DOSetter<T> setter, T startValue, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance)
			: this(null, setter, endValue, duration, lerp, distance)
		{
			this.startValue = startValue;
			fixedStart = true;
		}
		internal override void Begin() { if (!fixedStart) startValue = getter(); }
		internal override void Apply(float t) { setter(lerp(startValue, endValue, t)); }
		internal override float Distance() { return distance(startValue, endValue); }
	}

	static class Eases
	{
		const float Overshoot = 1.70158f;
		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
				case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
				case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
				case Ease.OutBack: { float u = t - 1f; return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f; }
				case Ease.InOutBack:
					{
						float s = Overshoot * 1.525f, u = t * 2f;
						if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
						u -= 2f;
						return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
					}
				default: return t * (2f - t);
			}
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static bool hooked;

		static DOTween() { Engine.OnReset += () => { tweens.Clear(); hooked = false; }; }

		internal static T Add<T>(T tween, object target) where T : Tween
		{
			tween.target = target;
			tweens.Add(tween);
			if (!hooked)
			{
				hooked = true;
				Engine.FrameHooks.Add(Update);
			}
			return tween;
		}

		static void Update()
		{
			foreach (var t in tweens.ToArray())
			{
				bool ended = true;
				try { ended = t.Step(Engine.FrameTime); }
				catch (Exception ex) { Debug.LogException(ex); }
				if (ended) tweens.Remove(t);
			}
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(new TweenerCore<float>(getter, setter, endValue, duration, Lerp.Float, Lerp.FloatDistance), null);
		}
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return Add(new TweenerCore<float>(setter, startValue, endValue, duration, Lerp.Float, Lerp.FloatDistance), null);
		}

		/// <summary>Kills the tweens of that target; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			// Only the target is compared, by reference, whether it was set with SetTarget or by a
			// shortcut. DOTween's Kill also matches tweens by an id given with SetId, which this
			// stub does not have.
			var list = tweens.Where(t => t.active && ReferenceEquals(t.target, targetOrId)).ToList();
			foreach (var t in list) t.Kill(complete);
			return list.Count;
		}
	}

	static class Lerp
	{
		internal static float Float(float a, float b, float t) { return a + (b - a) * t; }
		internal static float FloatDistance(float a, float b) { return Math.Abs(b - a); }
		internal static Vector2 V2(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
		internal static Vector3 V3(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		internal static Color C(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
		/// <summary>The end text appears a character at a time over the start text.</summary>
		internal static string Text(string a, string b, float t)
		{
			int n = (int)Math.Round(b.Length * t);
			return t >= 1f ? b : b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
		public static T SetSpeedBased<T>(this T t) where T : Tween { t.speedBased = true; return t; }
		public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween { t.speedBased = isSpeedBased; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		static Tweener V3(Component target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
		{
			return DOTween.Add(new TweenerCore<Vector3>(get, set, end, duration, Lerp.V3, (a, b) => (b - a).magnitude), target);
		}
		/// <summary>
		/// The snapping argument is ignored here and in DOLocalMove and DOAnchorPos, so positions
		/// stay fractional. DOTween rounds each value it sets to whole numbers when snapping is
		/// true.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.position, v => target.position = v, endValue, duration);
		}
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Add(new TweenerCore<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp.V2, (a, b) => (b - a).magnitude), target);
		}
		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration, Lerp.C, (a, b) => Math.Abs(b.a - a.a)), target);
		}
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float>(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp.Float, Lerp.FloatDistance), target);
		}
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float>(() => target.alpha, a => target.alpha = a, endValue, duration, Lerp.Float, Lerp.FloatDistance), target);
		}
		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float>(() => target.volume, v => target.volume = v, endValue, duration, Lerp.Float, Lerp.FloatDistance), target);
		}
		/// <summary>
		/// richTextEnabled is ignored, because Lerp.Text cuts the end text by plain characters. A
		/// tag such as a color can therefore show half written midway. With it true, DOTween
		/// interprets rich-text tags while typing instead of showing them as plain text.
		/// </summary>
		public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
		{
			return DOTween.Add(new TweenerCore<string>(() => target.text, s => target.text = s, endValue ?? "", duration, Lerp.Text, (a, b) => b.Length), target);
		}
		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
	}
}
