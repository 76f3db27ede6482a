/*
 * Bit flags for window control boxes; All sets all five bits, value 31.
 */
namespace Garlatix
{
	[System.Flags]
	public enum ControlBoxes
	{
		None = 0,
		Maximize = 1 << 0,
		Minimize = 1 << 1,
		Control = 1 << 2,
		Icon = 1 << 3,
		Resize = 1 << 4,
		All = Maximize | Minimize | Control | Icon | Resize
	}
}
