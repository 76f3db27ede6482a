/*
 * Four button placements, None = 0 through Management = 3, by default numbering.
 */
namespace lordaTra.UI.Common
{
	public enum DeviceButtonPlace
	{
		None,

		RealTime,
		MonitorControl,
		Management,
	}
}
