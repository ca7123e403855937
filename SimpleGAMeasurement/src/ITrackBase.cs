/*
 * Contract for objects that turn themselves into request parameters.
 */
using System.Collections.Generic;

namespace SimpleGAMeasurement
{
	public interface ITrackBase
	{
		 IEnumerable<KeyValuePair<string, string>> ToParameter();
	}
}
