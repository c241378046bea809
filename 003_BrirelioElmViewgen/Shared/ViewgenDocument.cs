using System;
using System.Xml;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// An ELM salary declaration loaded from a file.
    /// </summary>
    public class ViewgenDocument : XmlDocument
    {
        public ViewgenDocument(string fileName)
        {
            Load(fileName);
        }

        /// <summary>
        /// The ELM version whose salary declaration namespace the root element has, else NULL_VERSION.
        /// </summary>
        public Version GetVersion
        {
            get
            {
                foreach (Version version in Enum.GetValues(typeof(Version)))
                {
                    if (version != Version.NULL_VERSION && StringEnum.GetStringValue(version) == DocumentElement.NamespaceURI)
                    {
                        return version;
                    }
                }
                return Version.NULL_VERSION;
            }
        }
    }
}
