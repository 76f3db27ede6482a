namespace Garlatix
{
    public static class SerializationHelper
    {
        /// <summary>
        /// An independent copy made through the type's XML serialization, so only what it
        /// serializes is copied. Null when the object cannot be serialized.
        /// </summary>
        public static T DeepCopy<T>(T source) where T : class, IDeepCopieable
        {
            byte[] buffer;
            if (!XmlHelper.Serialize(source, out buffer))
            {
                return null;
            }

            return XmlHelper.Deserialize<T>(buffer);
        }
    }
}
