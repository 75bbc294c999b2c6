/*
 * Serializes any object with the framework XmlSerializer into a string through a StringWriter,
 * whose XML declaration therefore reports UTF-16.
 */
using System.IO;

namespace BikeGuard.Core
{
    public static class XmlSerializer
    {
        public static string Serialize<T>(T data)
        {
            using (var writer = new StringWriter())
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
