/*
 * Converts objects to and from XML strings using XmlSerializer, with a UTF-8 MemoryStream between
 * the string and the serializer.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaroLor
{
    public static class Utils
    {
        public static String serializeObject2XmlString(Object o)
        {
            MemoryStream ms = new MemoryStream();
            // The serializer is built from the runtime type of o, so derived types serialize with
            // their own members; a null o fails at this point.
            XmlSerializer xs = new XmlSerializer(o.GetType() );
            UTF8Encoding uTF8Encoding = new UTF8Encoding();

            xs.Serialize(ms, o);
            Byte[] b = ms.ToArray();
            ms.Close();

            return uTF8Encoding.GetString(b);
        }

        public static T deserializeXmlString2Object<T>(String s)
        {
            T o;

            XmlSerializer xs = new XmlSerializer(typeof(T));
            UTF8Encoding uTF8Encoding = new UTF8Encoding();
            // The string is encoded to UTF-8 bytes before deserializing, mirroring how
            // serializeObject2XmlString decodes them.
            MemoryStream ms = new MemoryStream(uTF8Encoding.GetBytes(s)); 
                                            
            o = (T)xs.Deserialize(ms);
            ms.Close();
            return o;
        }
    }
}
