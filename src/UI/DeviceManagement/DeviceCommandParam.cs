/*
 * Five device command values, numbered from Add = 0 to Export = 4.
 */
namespace lordaTra.UI.DeviceManagement
{
	/// <summary>
	/// デバイスのCommand操作用のEnum
	/// </summary>
	public enum DeviceCommandParam
	{
		Add,
		Remove,
		Sync,
		Property,
		Export,
	}
}
