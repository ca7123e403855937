/*
 * Static entry point around a single AppTracker. StartTracking must run first: it stores the
 * backup path, resets the shared extra parameters, creates the tracker and reloads any hits queued
 * in the backup file. Each send method checks its input, builds a parameter set through
 * TrackFactory with the current extra parameters, and hands it to the tracker. Backup writes the
 * tracker's pending queue back to the same path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Linq;

namespace SimpleGAMeasurement
{
	public static class AppTrackingManager
	{
		private static AppTracker tracker;
		private static string backup;

		public static void StartTracking(string trackingId, string clientId, string appName, string appVersion, string backupPath, string ua = "")
		{
			backup = backupPath;
			// Until this runs, ExtraParameters is null, so StartExperimental, EndExperimental and
			// the factory-based sends need StartTracking first.
			ExtraParameters = new Dictionary<string, string>();
			tracker = new AppTracker(trackingId, clientId, appName, appVersion, ua);
			Trace.WriteLine($"Start Tracking: trackingId: {trackingId}, clientId: {clientId}");
			Restore();
		}

		public static void StartExperimental()
		{
			ExtraParameters["xvar"] = "1";
		}

		public static void EndExperimental()
		{
			if (ExtraParameters.ContainsKey("xvar")) ExtraParameters.Remove("xvar");
		}

		private static void Restore()
		{
			tracker.Restore(backup);
		}

		private static IDictionary<string, string> ExtraParameters { get; set; }

		public static void Backup()
		{
			// Write errors are swallowed, so a failed backup loses the queued hits silently.
			try
			{
				tracker.Serialize(backup);
			}
			catch { }
		}

		public static void SendEventTracking(string formattedName)
		{
			// Only the first two dot-separated parts are used, so "Menu.Open.Extra" sends category
			// "Menu" and action "Open". A null name becomes "", which gives one part and throws.
			var names = (formattedName ?? "").Split(".".ToArray());
			if (names.Length < 2)
			{
				throw new FormatException("イベントカテゴリーとイベントアクションは必ず設定しなければなりません。");
			}

			SendEventTracking(names[0], names[1]);
		}

		public static void SendEventTracking(string category, string action, string label = null, int? value = null)
		{
			CheckBlank(category, "イベントカテゴリーを設定してください。");
			CheckBlank(action, "イベントアクションを設定してください。");
			// Negative or null values become null, so the event carries no "ev" field; 0 is kept.
			value = (value >= 0) ? value : null;

			SendTracking(TrackFactory.CreateEventTrack(category, action, label, value, ExtraParameters));
		}

		public static void SendScreenTracking(string name)
		{
			CheckBlank(name, "画面名を設定してください。");

			SendTracking(TrackFactory.CreateScreenTrack(name, ExtraParameters));
		}

		public static void SendExceptionTracking(string description, bool fatal = false)
		{
			CheckBlank(description, "概要を設定してください。");

			SendTracking(TrackFactory.CreateExceptionTrack(description, fatal, ExtraParameters));
		}

		public static void SendStartTransaction()
		{
			// These hits carry only "sc" with the required parameters; no extra parameters or hit
			// type are added.
			SendTracking(new Dictionary<string, string> { { "sc", "start" } });
		}

		public static void SendEndTransaction()
		{
			SendTracking(new Dictionary<string, string> { { "sc", "end" } });
		}

		/// <summary>
		/// Throws ArgumentException for null, empty or whitespace-only text.
		/// </summary>
		private static void CheckBlank(this string value, string message = null)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new ArgumentException(message ?? "文字列が空白またはnullです。");
			}
		}

		private static void SendTracking(IEnumerable<KeyValuePair<string, string>> parameters)
		{
			if (tracker == null)
			{
				throw new InvalidOperationException("StartTrackingを呼び出してからトラッキングを送出してください。");
			}
			// TrackAsync is async void, so this returns without waiting, and send failures never
			// reach the caller.
			tracker.TrackAsync(parameters);
		}
	}

	
}
