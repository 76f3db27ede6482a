/*
 * Contract for objects that expose a readable and writable long Id.
 */
namespace lordaTra.Data
{
    public interface IIdentifiable
    {
        long Id { get; set; }
    }
}
