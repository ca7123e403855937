/*
 * Builds one parameter dictionary per hit kind. Each builder starts from a copy of the extra
 * parameters, so the caller's dictionary is never changed, and then adds the kind's fields and the
 * lowercase "t" hit type. Because Add throws on a duplicate key, an extra parameter that repeats
 * one of these fields raises ArgumentException, except in CreateScreenTrack, which keeps the extra
 * "cd" and "t".
 */
using System;
using System.Collections.Generic;

namespace SimpleGAMeasurement
{
	/// <summary>
	/// Simple GA Measurement 上で使用する計測パラメータを作成するクラス
	/// </summary>
	internal static class TrackFactory
	{
		internal static IDictionary<string, string> CreatePageTrack(Uri uri, string title, IDictionary<string, string> extraParameters = null)
		{
			IDictionary<string, string> result = extraParameters != null ? new Dictionary<string, string>(extraParameters) : new Dictionary<string, string>();
			// Only the host and path are taken; the query and fragment of the URI are not sent.
			result.Add("dh", uri.Host);
			result.Add("dp", uri.AbsolutePath);
			result.Add("dt", title);
			result.Add(HitType.PageView.ToHitTypeParameter());
			return result;
		}

		internal static IDictionary<string, string> CreateScreenTrack(string screenName, IDictionary<string, string> extraParameters = null)
		{
			// Unlike the other builders, this copy needs a non-null dictionary.
			IDictionary<string, string> result = new Dictionary<string, string>(extraParameters);

			// 画面名が追加パラメータで指定されていないなら
			if (!result.ContainsKey("cd")) result.Add("cd", screenName);

			// タイプが追加パラメータで指定されていなければ
			if (!result.ContainsKey("t")) result.Add(HitType.ScreenView.ToHitTypeParameter());

			return result;
		}

		internal static IDictionary<string, string> CreateEventTrack(string category, string action, string label = null, int? value = null, IDictionary<string, string> extraParameters = null)
		{
			IDictionary<string, string> result = extraParameters != null ? new Dictionary<string, string>(extraParameters) : new Dictionary<string, string>();
			result.Add("ec", category);
			result.Add("ea", action);

			if (!string.IsNullOrWhiteSpace(label))
			{
				result.Add("el", label);
			}

			// Zero is kept and sent as "0"; only a missing value omits "ev".
			if (value != null && value.HasValue)
			{
				result.Add("ev", value.Value.ToString());
			}
			result.Add(HitType.Event.ToHitTypeParameter());
			return result;
		}

		internal static IDictionary<string, string> CreateExceptionTrack(string description, bool isFatal, IDictionary<string, string> extraParameters = null)
		{
			IDictionary<string, string> result = extraParameters != null ? new Dictionary<string, string>(extraParameters) : new Dictionary<string, string>();
			result.Add("exd", description);
			// The fatal flag is sent as "1" or "0".
			result.Add("exf", isFatal ? "1" : "0");
			result.Add(HitType.Exception.ToHitTypeParameter());
			return result;
		}

		private static KeyValuePair<string, string> ToHitTypeParameter(this HitType type)
		{
			// For example, PageView becomes "pageview" and ScreenView becomes "screenview".
			return new KeyValuePair<string, string>("t", type.ToString().ToLower());
		}
	}
}
