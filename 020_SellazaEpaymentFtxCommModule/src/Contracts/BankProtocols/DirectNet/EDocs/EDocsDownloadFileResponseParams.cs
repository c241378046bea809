/*
 * Holds the parameter block of a file-download reply as read by XmlSerializer: a file count kept
 * as raw text, and a list with one name-and-content pair per file.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
    public class EDocsDownloadFileResponseParams
    {
        [XmlElement(ElementName = "NumberOfFiles")]
        public string NumberOfFiles { get; set; }

        /// <summary>
        /// Because XmlElement is on a list, each item is its own sibling EDocsFile element, with no
        /// wrapping element around the group.
        /// </summary>
        [XmlElement(ElementName = "EDocsFile")]
        public List<EDocsFileType> EDocsFiles { get; set; }
    }

    public class EDocsFileType
    {

        [XmlElement(ElementName = "Filename")]
        public string FileName { get; set; }

        [XmlElement(ElementName = "FileContent")]
        public string FileContent { get; set; }
    }

}
