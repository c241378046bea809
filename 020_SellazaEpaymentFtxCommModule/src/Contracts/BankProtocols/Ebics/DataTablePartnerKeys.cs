namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Class DataTable
    /// </summary>
    public class DataTablePartnerKeys
    {
        #region Xml Serializable Properties

        /// <summary>
        /// Gets or sets the host ID.
        /// </summary>
        /// <value>The host ID.</value>
        [XmlElement(ElementName = "HostID")]
        public string HostID { get; set; }

        /// <summary>
        /// Gets or sets the modulus authB64.
        /// </summary>
        /// <value>The modulus authB64.</value>
        [XmlElement(ElementName = "ModulusAuthB64")]
        public string ModulusAuthB64 { get; set; }

        /// <summary>
        /// Gets or sets the exponent authB64.
        /// </summary>
        /// <value>The exponent authB64.</value>
        [XmlElement(ElementName = "ExponentAuthB64")]
        public string ExponentAuthB64 { get; set; }

        /// <summary>
        /// Gets or sets the version auth.
        /// </summary>
        /// <value>The version auth.</value>
        [XmlElement(ElementName = "VersionAuth")]
        public string VersionAuth { get; set; }

        /// <summary>
        /// Gets or sets the modulus cryptB64.
        /// </summary>
        /// <value>The modulus cryptB64.</value>
        [XmlElement(ElementName = "ModulusCryptB64")]
        public string ModulusCryptB64 { get; set; }

        /// <summary>
        /// Gets or sets the exponent cryptB64.
        /// </summary>
        /// <value>The exponent cryptB64.</value>
        [XmlElement(ElementName = "ExponentCryptB64")]
        public string ExponentCryptB64 { get; set; }

        /// <summary>
        /// Gets or sets the version crypt.
        /// </summary>
        /// <value>The version crypt.</value>
        [XmlElement(ElementName = "VersionCrypt")]
        public string VersionCrypt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataTablePartnerKeys"/> is accepted.
        /// </summary>
        /// <value><c>true</c> if accepted; otherwise, <c>false</c>.</value>
        [XmlElement(ElementName = "Accepted")]
        public bool Accepted { get; set; }

        /// <summary>
        /// Gets or sets the ts received.
        /// </summary>
        /// <value>The ts received.</value>
        [XmlElement(ElementName = "TsReceived")]
        public System.DateTime TsReceived { get; set; }

        /// <summary>
        /// Gets or sets the ts accespted.
        /// </summary>
        /// <value>The ts accespted.</value>
        [XmlElement(ElementName = "TsAccespted")]
        public string TsAccespted { get; set; }


        #endregion
    }
}
