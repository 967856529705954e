using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Core
{
    public static class ObjectCopier
    {
        /// <summary>
        /// A deep copy, made by serializing the object and reading it back.
        /// </summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
            {
                return default(T);
            }

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
