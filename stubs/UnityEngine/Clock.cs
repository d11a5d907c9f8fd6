// Stand-in for the phone's wall clock: DateTime.Now and UtcNow follow the engine's virtual clock, so
// that game time that the console device runs (wait, pause) passes for the game's timers too. The
// clock starts at the GAME_CLOCK setting (an ISO date and time) or the machine's time, never before
// where the last run on the same GAME_DATA folder left it. Not part of Unity's API.
using System;
using System.IO;
using HarmonyLib;

namespace UnityEngine
{
	public static class Clock
	{
		static readonly DateTime realAtLoad = DateTime.UtcNow;
		static readonly System.Diagnostics.Stopwatch sinceLoad = System.Diagnostics.Stopwatch.StartNew();
		static DateTime start;
		static double offset;
		static bool patched;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "clock.txt"); } }

		/// <summary>The virtual time, in UTC.</summary>
		public static DateTime UtcNow { get { return start.AddSeconds(Engine.time + offset); } }

		internal static void Start()
		{
			if (!patched)
			{
				patched = true;
				new Harmony("console-device-clock").Patch(AccessTools.PropertyGetter(typeof(DateTime), nameof(DateTime.UtcNow)),
					prefix: new HarmonyMethod(typeof(Clock), nameof(UtcNowPrefix)));
			}
			string setting = Environment.GetEnvironmentVariable("GAME_CLOCK");
			start = string.IsNullOrEmpty(setting) ? RealUtcNow() : DateTime.Parse(setting, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
			offset = 0;
			if (File.Exists(FilePath))
			{
				var saved = new DateTime(long.Parse(File.ReadAllText(FilePath)), DateTimeKind.Utc);
				if (saved > start) start = saved;
			}
		}

		/// <summary>Time that passes without frames, as while the phone is in the background.</summary>
		public static void Advance(double seconds) { offset += seconds; }

		internal static void Save() { File.WriteAllText(FilePath, UtcNow.Ticks.ToString()); }

		static DateTime RealUtcNow() { return realAtLoad + sinceLoad.Elapsed; }

		static bool UtcNowPrefix(ref DateTime __result)
		{
			__result = UtcNow;
			return false;
		}
	}
}
