/*
 * Three group states, CurrentTX, OtherTX and NoGroup, numbered 0 to 2.
 */
namespace lordaTra.UI
{
    public enum GroupStatus
    {
        CurrentTX,
        OtherTX,
        NoGroup,
    }
}
