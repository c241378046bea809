/*
 * Serialisation model for an XML result that holds two lists of validation messages, errors and
 * warnings, each an ID paired with a Message text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalviRia.Ebics {

    [XmlRoot(ElementName = "DataSetTestXml1")]
    public class DataSetTestXml1 {
        /// <summary>
        /// With XmlElement on a list, each item is written as its own repeated
        /// DataTableValidationErrors element directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement(ElementName = "DataTableValidationErrors")]
        public List<TableValidationErrors> TableValidationErrors { get; set; }
        [XmlElement(ElementName = "DataTableValidationWarnings")]
        public List<TableValidationWarnings> TableValidationWarnings { get; set; }
        /// <summary>
        /// Both lists start empty, so callers can call Add at once without a null check.
        /// </summary>
        public DataSetTestXml1() {
            TableValidationErrors = new List<TableValidationErrors>();
            TableValidationWarnings = new List<TableValidationWarnings>();
        }
    }

    public class TableValidationErrors {
        [XmlElement(ElementName = "ID")]
        public int ID { get; set; }
        [XmlElement(ElementName = "Message")]
        public string Message { get; set; }
    }

    public class TableValidationWarnings {
        [XmlElement(ElementName = "ID")]
        public int ID { get; set; }
        [XmlElement(ElementName = "Message")]
        public string Message { get; set; }
    }
}
