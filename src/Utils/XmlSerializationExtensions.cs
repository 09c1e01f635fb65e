/*
 * Extension methods that write any object to an XML file and read one back, using XmlSerializer
 * for the compile-time type T.
 */
using System.IO;
using System.Xml.Serialization;

namespace VPN_Base.Utils
{
    public static class XmlSerializationExtensions
    {
        public static void Serialize<T>(this T value, string path)
        {
            // StreamWriter creates the file or overwrites an existing one.
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
        }

        /// <summary>
        /// value only selects T and is left unchanged, even when null; the result is a new object
        /// read from path.
        /// </summary>
        public static T DeserializeFrom<T>(this T value, string path)
        {
            using (var reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
