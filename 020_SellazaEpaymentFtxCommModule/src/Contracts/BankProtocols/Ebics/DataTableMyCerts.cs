namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Xml.Serialization;
    /// <summary>
    /// Class DataTable
    /// </summary>
    public class DataTableMyCerts
    {
        #region Xml Serializable Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the bazooga.
        /// </summary>
        /// <value>The bazooga.</value>
        [XmlElement(ElementName = "Bazooga")]
        public string Bazooga { get; set; }

        /// <summary>
        /// Gets or sets the filename public.
        /// </summary>
        /// <value>The filename public.</value>
        [XmlElement(ElementName = "FilenamePublic")]
        public string FilenamePublic { get; set; }

        /// <summary>
        /// Gets or sets the filename private.
        /// </summary>
        /// <value>The filename private.</value>
        [XmlElement(ElementName = "FilenamePrivate")]
        public string FilenamePrivate { get; set; }

        /// <summary>
        /// Gets or sets the PWD private.
        /// </summary>
        /// <value>The PWD private.</value>
        [XmlElement(ElementName = "PwdPrivate")]
        public string PwdPrivate { get; set; }


        #endregion
    }
}
