/*
 * Two-valued choice for ending a dialog: Hide is 0, Close is 1.
 */
namespace Garlatix
{
	public enum DialogClosingMode
	{
		Hide = 0,
		Close = 1
	}
}
