namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Xml.Serialization;
    /// <summary>
    /// Class DataTable
    /// </summary>
    public class DataTableOrderId
    {
        #region Xml Serializable Properties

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
        /// Gets or sets the type of the order.
        /// </summary>
        /// <value>The type of the order.</value>
        [XmlElement(ElementName = "OrderType")]
        public string OrderType { get; set; }

        /// <summary>
        /// Gets or sets the last ID.
        /// </summary>
        /// <value>The last ID.</value>
        [XmlElement(ElementName = "LastID")]
        public int LastID { get; set; }

        #endregion
    }
}
