/*
 * Extends the base tracker so that every hit also sends the app version as "av" and the app name
 * as "an", appended after the base's required parameters.
 */
using System.Collections.Generic;
using System.Linq;

namespace SimpleGAMeasurement
{
	public class AppTracker : Tracker
	{
		private string appName;
		private string appVersion;

		public AppTracker(string trackingId, string clientId, string appName, string appVersion, string ua = "", int version = 1) : base(trackingId, clientId, ua, version)
		{
			this.appName = appName;
			this.appVersion = appVersion;
		}

		protected override IEnumerable<KeyValuePair<string, string>> RequiredParams
			=> base.RequiredParams.Concat(new Dictionary<string, string>
			{
				{ "av", appVersion },
				{ "an", appName }
			});
	}
}
