/*
 * Five group command values, numbered from Add = 0 to Down = 4.
 */
namespace lordaTra.UI.DeviceManagement
{
	public enum GroupCommandParam
	{
		Add,
		Edit,
		Remove,
		Up,
		Down,
	}
}
