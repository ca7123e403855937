using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SimpleGAMeasurement
{
	/// <summary>
	/// A hit that was not sent, with the local time it was first raised.
	/// </summary>
	internal class FailedTrack
	{
		IEnumerable<KeyValuePair<string, string>> param;
		DateTime raisedAt;

		internal FailedTrack(IEnumerable<KeyValuePair<string, string>> track)
		{
			this.param = track;
			raisedAt = DateTime.Now;
		}

		/// <summary>
		/// 記録時間を付与する
		/// </summary>
		internal IEnumerable<KeyValuePair<string, string>> ToResendParams()
		{
			foreach (var p in param)
			{
				yield return p;
			}

			// Queue time is the delay since the hit was raised, e.g. 1500.4 ms sent as "1500".
			var qt = DateTime.Now - raisedAt;
			yield return new KeyValuePair<string, string>("qt", qt.TotalMilliseconds.ToString("f0"));
		}

		public override string ToString()
		{
			// Tab-separated "key:value" pairs after a "raisedAt:" field; backslashes, tabs and line
			// breaks in values are escaped, so each hit stays on one line.
			return $"raisedAt:{raisedAt.ToString()}" + "\t"
				+ string.Join("\t", param.Select(p => string.Join(":", new[] { p.Key, p.Value?.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n") })));
		}

		internal static FailedTrack FromString(string line)
		{
			var data = line.Split('\t');
			// Splits on the first colon only, so values may contain colons; duplicate keys throw.
			// The escapes written by ToString are turned back into backslashes, tabs and line breaks.
			var track = data.Skip(1).Select(s => s.Split(new[] { ':' }, 2))
				.ToDictionary(p => p[0], p => Regex.Replace(p[1], @"\\([\\trn])", m => "\\\t\r\n"["\\trn".IndexOf(m.Groups[1].Value[0])].ToString()));
			// The time is read back with the current culture, matching how it was written.
			return new FailedTrack(track) { raisedAt = DateTime.Parse(data.First().Substring(data.First().IndexOf(':') + 1)) };
		}
	}
}
