/*
 * Device models stored per device; None = 0 is an unset DeviceTag.Model.
 */
namespace lordaTra.Data
{
    public enum DeviceModel
    {
        None = 0,
        MV500T = 1,
        MV500R = 2,
    }
}
