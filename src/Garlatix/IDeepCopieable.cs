namespace Garlatix
{
    /// <summary>
    /// Marks a type that SerializationHelper.DeepCopy may copy.
    /// </summary>
    public interface IDeepCopieable
    {
    }
}
