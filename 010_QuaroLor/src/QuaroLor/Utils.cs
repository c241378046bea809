using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace QuaroLor
{
    public static class Utils
    {
        /// <summary>
        /// Serialisiert ein Objekt als XML in einen String
        /// </summary>
        /// <param name="o"></param>
        /// <returns>XML als String</returns>
        public static String serializeObject2XmlString(Object o)
        {
            // XmlSerializer writes UTF-8 when given a stream, so the bytes are decoded back with
            // UTF-8.
            MemoryStream ms = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(o.GetType());
            UTF8Encoding ut8 = new System.Text.UTF8Encoding();
            xs.Serialize(ms, o);
            byte[] b = ms.ToArray();
            ms.Close();
            return ut8.GetString(b);
        }


        /// <summary>
        /// Deserialisiert ein XML aus einem String
        /// </summary>
        /// <typeparam name="T">Ziel Type fürs deserializing</typeparam>
        /// <param name="s">XML als String</param>
        /// <returns>Das deserialisierte Objekt</returns>
        public static T deserializeXmlString2Object<T>(String s)
        {
            T o;
            XmlSerializer xs = new XmlSerializer(typeof(T));
            UTF8Encoding ut8 = new System.Text.UTF8Encoding();
            // The string is encoded as UTF-8 bytes, so the serializer reads the same text that was
            // passed in.
            MemoryStream b = new MemoryStream(ut8.GetBytes(s));
            o = (T) xs.Deserialize(b);
            b.Close();
            return o;
        }
    }
}
