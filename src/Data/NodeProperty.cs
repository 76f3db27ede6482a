/*
 * Four node property values, Name through GroupNumber, numbered 0 to 3.
 */
namespace lordaTra.Data
{
    public enum NodeProperty
    {
        Name,
        IPAddress,
        IsOnline,
        GroupNumber,
    }
}
