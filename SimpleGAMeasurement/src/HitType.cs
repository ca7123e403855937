/*
 * Hit kinds; a lowercased name fills the "t" parameter.
 */
namespace SimpleGAMeasurement
{
	public enum HitType
	{
		None = 0,
		PageView = 1,
		Event = 2,
		Transaction = 3,
		Item = 4,
		Social = 5,
		Exception = 6,
		Timing = 7,
		ScreenView = 8
	}
}
