using System;
using System.IO;
using System.Xml.Serialization;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterObjectSerialize {
        /// <summary>
        /// Serializes an object into the log folder, naming the file after its ToString result, and
        /// returns the path.
        /// </summary>
        public static string ObjectXMLSerialize(object loObject) {
            //initializing an object that will take an object type as constructor parameter
            XmlSerializer serializer = new XmlSerializer(loObject.GetType());

            //define the XML file name which will be written
            string lcObjectName = loObject.ToString().Trim();
            string lcXMLFileName = GetXMLFileName(lcObjectName);

            //creating and writing the XML file
            StreamWriter writer = new StreamWriter(lcXMLFileName);
            try {
                serializer.Serialize(writer, loObject);
            }
            catch (Exception e) {
                // Serialization errors are only traced, so the returned path may point to an empty
                // or partial file.
                Trace.WriteTrace1("Error", "Brirelio Object serialization", "Unable to serialize the object : " + e.Message.ToString());
            }

            writer.Close();
            return lcXMLFileName;
        }

        public static String GetXMLFileName(string lcObjectName) {
            //get full path name for the XML file in the log folder
            string lcXMLFileName = Path.GetDirectoryName(Trace.lcLogFilePath) + "\\" + lcObjectName + ".xml";

            //how to Overwrite a file
            if (File.Exists(lcXMLFileName)) File.Delete(lcXMLFileName);

            return lcXMLFileName;
        }
    }
}
