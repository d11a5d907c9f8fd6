// Stand-in for the phone's touch screen and speaker: the console device. It reads one command a line (tap, type,
// wait, screen, quit) and runs the engine's frames; every command is followed by one second of game
// time. Not part of Unity's API: the host (start/) and the tests drive the game through it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public class Device
	{
		readonly TextWriter output;

		public Device(TextWriter output) { this.output = output; }

		/// <summary>Runs the commands until quit, Application.Quit or the end of input.</summary>
		public void Run(TextReader input)
		{
			string line;
			while (!Engine.quitRequested && (line = input.ReadLine()) != null)
				if (!Execute(line)) break;
			Engine.Shutdown();
		}

		/// <summary>Runs one command and the second of game time after it; false on quit.</summary>
		public bool Execute(string line)
		{
			bool go = true;
			Engine.RunInEngine(() => go = ExecuteCommand(line));
			return go;
		}

		bool ExecuteCommand(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			output.WriteLine("> " + line);
			string[] parts = line.Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "quit":
					Engine.quitRequested = true;
					return false;
				case "pause":
				case "wait":
					float seconds;
					if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
					{
						output.WriteLine(parts[0] + ": give the seconds");
						return true;
					}
					if (parts[0] == "wait") Engine.Run(seconds);
					else
					{
						Engine.Pause(true);
						Clock.Advance(seconds);
						Engine.Pause(false);
					}
					break;
				case "tap": Tap(arg); break;
				case "type":
					string[] p = arg.Split(new[] { ' ' }, 2);
					Type(p[0], p.Length > 1 ? p[1] : "");
					break;
				case "screen": output.Write(Screen()); return true;
				default:
					output.WriteLine("unknown command: " + parts[0] + " (tap NAME, type NAME TEXT, wait SECONDS, pause SECONDS, screen, quit)");
					return true;
			}
			Engine.Run(1f);
			return !Engine.quitRequested;
		}

		/// <summary>The active object named so, or at the path A/B/NAME: the last one (drawn on top),
		/// or with NAME#N the Nth in hierarchy order (rows of a list share a name).</summary>
		static GameObject Target(string name)
		{
			int hash = name.LastIndexOf('#');
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
				return Engine.FindAll(name.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
			return Engine.Find(name);
		}

		/// <summary>Presses the target object: pointer down, up and click.</summary>
		public void Tap(string name)
		{
			var target = Target(name);
			if (target == null) { output.WriteLine("tap: no active object " + name); return; }
			var selectable = target.GetComponent<Selectable>();
			if (selectable != null && !selectable.IsInteractable()) { output.WriteLine("tap: " + name + " is not interactable"); return; }
			var data = new PointerEventData { pointerPress = target, rawPointerPress = target, position = target.transform.position };
			Engine.Guard(() => ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler));
			Engine.Guard(() => ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler));
			Engine.Guard(() => ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler));
		}

		/// <summary>Types into the active InputField named so: its text, onValueChanged, then onEndEdit.</summary>
		public void Type(string name, string text)
		{
			var target = Target(name);
			var field = target == null ? null : target.GetComponent<InputField>();
			if (field == null) { output.WriteLine("type: no active input field named " + name); return; }
			if (!field.IsInteractable()) { output.WriteLine("type: " + name + " is not interactable"); return; }
			Engine.Guard(() => field.TypeText(text));
		}

		/// <summary>The active objects under each root Canvas, indented, with their texts and controls;
		/// what the player can't see (a CanvasGroup faded out, a zero scale) is left out; then a line
		/// "Sound CLIP" for each clip that is heard.</summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			foreach (var canvas in Object.FindObjectsOfType<Canvas>())
			{
				var parent = canvas.transform.parent;
				if (parent != null && parent.GetComponentInParent<Canvas>() != null) continue;
				Describe(canvas.transform, 0, sb);
			}
			// The speaker: each clip that plays loud enough to be heard.
			foreach (var source in Object.FindObjectsOfType<AudioSource>())
				if (source.isActiveAndEnabled && source.isPlaying && !source.mute && source.volume > 0f)
					sb.Append("Sound ").Append(source.clip.name).Append('\n');
			return sb.ToString();
		}

		static void Describe(Transform t, int depth, StringBuilder sb)
		{
			var g = t.gameObject;
			sb.Append(' ', depth * 2).Append(g.name);
			var text = g.GetComponent<Text>();
			if (text != null && text.enabled) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
			var image = g.GetComponent<Image>();
			if (image != null && image.enabled && image.sprite != null) sb.Append(" (picture ").Append(image.sprite.name).Append(')');
			var input = g.GetComponent<InputField>();
			if (input != null) sb.Append(" [input \"").Append(input.text).Append("\"]");
			var toggle = g.GetComponent<Toggle>();
			if (toggle != null) sb.Append(toggle.isOn ? " [toggle on" : " [toggle off").Append(toggle.IsInteractable() ? "]" : ", disabled]");
			else
			{
				var button = g.GetComponent<Button>();
				if (button != null) sb.Append(button.IsInteractable() ? " [button]" : " [button, disabled]");
			}
			sb.Append('\n');
			foreach (Transform child in t)
				if (child.gameObject.activeSelf && Visible(child)) Describe(child, depth + 1, sb);
		}

		static bool Visible(Transform t)
		{
			var group = t.GetComponent<CanvasGroup>();
			return (group == null || group.alpha > 0f) && t.localScale.x != 0f && t.localScale.y != 0f;
		}
	}
}
