/*
 * Reads and writes objects as XML with XmlSerializer, to and from files or byte arrays. Every
 * public method catches exceptions, writes them to the console and reports failure as a null
 * result or false, so callers cannot tell a missing file from a malformed one. Both Serialize
 * overloads go through SerializeImp, which fixes indentation, drops the default namespace
 * declarations and picks the writer from the output type.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using System.IO;

namespace Garlatix
{
    public static class XmlHelper
    {
        public static string GetAttributeName<T>()
        {
            // Reads the ElementName of an XmlRoot attribute declared on T itself, ignoring
            // inherited ones; without one FirstOrDefault yields null, and so does the result.
            return ((XmlRootAttribute[])typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), false))?.FirstOrDefault()?.ElementName;
        }
        public static T Deserialize<T>(String path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    return (T)(new XmlSerializer(typeof(T))).Deserialize(sr);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// A null buffer makes the MemoryStream constructor throw, which is caught and turned into
        /// a null result like any parse error.
        /// </summary>
        public static T Deserialize<T>(byte[] buffer) where T : class
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    return (T)(new XmlSerializer(typeof(T))).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// An output that is neither a Stream nor a TextWriter produces no writer, and the method
        /// then returns without writing anything or reporting it.
        /// </summary>
        private static void SerializeImp<T>(object output, T obj, bool isOmitXml)
        {
            // 不要なネームスペースを省く

            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = isOmitXml,
                Encoding = new UTF8Encoding(false),
            };

            XmlWriter writer = null;

            // Stream or TextWriter
            var stream = output as Stream;
            if (stream != null)
            {
                writer = XmlWriter.Create(stream, settings);
            }
            else
            {
                var textWriter = output as TextWriter;
                if (textWriter != null)
                {
                    // With a TextWriter the XmlWriter uses that writer's encoding, so
                    // settings.Encoding only takes effect in the Stream case.
                    writer = XmlWriter.Create(textWriter, settings);
                }
            }

            if (writer != null)
            {
                using (writer)
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj, ns);
                }
            }
        }

        public static bool Serialize<T>(T obj, string path)
        {
            try
            {
                using (var sw = new StreamWriter(path))
                {
                    SerializeImp(sw, obj, false);
                }
                return true;
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.Message);
                return false;
            }
        }

        public static bool Serialize<T>(T obj, out byte[] buffer)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    SerializeImp(stream, obj, true);
                    // Taken after SerializeImp returns, when its using block has disposed the
                    // XmlWriter and flushed all output into the stream; the byte form also omits
                    // the XML declaration.
                    buffer = stream.ToArray();
                }
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                buffer = null;
                return false;
            }
        }
    }
}
