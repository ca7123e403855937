/*
 * Dictionary exposing its "ua" entry as UserAgent; a missing entry reads null, and assigning null
 * is ignored.
 */
using System.Collections.Generic;

namespace SimpleGAMeasurement
{
	public class ExtraTrackingParameters : Dictionary<string, string>
	{
		public string UserAgent
		{
			get
			{
				string result = "";
				TryGetValue("ua", out result);
				return result;
			}
			set
			{
				if(value != null) this["ua"] = value;
			}
		}
	}
}
