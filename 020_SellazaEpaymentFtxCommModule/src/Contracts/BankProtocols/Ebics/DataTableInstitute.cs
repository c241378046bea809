namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Class DataTable
    /// </summary>
    public class DataTableInstitute
    {
        #region Xml Serializable Properties

        /// <summary>
        /// Gets or sets the BIC.
        /// </summary>
        /// <value>The BIC.</value>
        [XmlElement(ElementName = "BIC")]
        public string BIC { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ort.
        /// </summary>
        /// <value>The ort.</value>
        [XmlElement(ElementName = "Ort")]
        public string Ort { get; set; }

        /// <summary>
        /// Gets or sets the protokoll.
        /// </summary>
        /// <value>The protokoll.</value>
        [XmlElement(ElementName = "Protokoll")]
        public string Protokoll { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [XmlElement(ElementName = "Port")]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the DNS.
        /// </summary>
        /// <value>The DNS.</value>
        [XmlElement(ElementName = "DNS")]
        public string DNS { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [XmlElement(ElementName = "Path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the host ID.
        /// </summary>
        /// <value>The host ID.</value>
        [XmlElement(ElementName = "HostID")]
        public string HostID { get; set; }

        /// <summary>
        /// Gets or sets the partner ID.
        /// </summary>
        /// <value>The partner ID.</value>
        [XmlElement(ElementName = "PartnerID")]
        public string PartnerID { get; set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>The user ID.</value>
        [XmlElement(ElementName = "UserID")]
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the state of the init.
        /// </summary>
        /// <value>The state of the init.</value>
        [XmlElement(ElementName = "InitState")]
        public int InitState { get; set; }

        /// <summary>
        /// Gets or sets the ebics version.
        /// </summary>
        /// <value>The ebics version.</value>
        [XmlElement(ElementName = "EbicsVersion")]
        public string EbicsVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use certs as keys].
        /// </summary>
        /// <value><c>true</c> if [use certs as keys]; otherwise, <c>false</c>.</value>
        [XmlElement(ElementName = "UseCertsAsKeys")]
        public Nullable<bool> UseCertsAsKeys { get; set; }

        /// <summary>
        /// Gets or sets my auth cert id.
        /// </summary>
        /// <value>My auth cert id.</value>
        [XmlElement(ElementName = "MyAuthCertId")]
        public string MyAuthCertId { get; set; }

        /// <summary>
        /// Gets or sets my crypt cert id.
        /// </summary>
        /// <value>My crypt cert id.</value>
        [XmlElement(ElementName = "MyCryptCertId")]
        public string MyCryptCertId { get; set; }

        /// <summary>
        /// Gets or sets my sign cert id.
        /// </summary>
        /// <value>My sign cert id.</value>
        [XmlElement(ElementName = "MySignCertId")]
        public string MySignCertId { get; set; }

    #endregion


    }
}
