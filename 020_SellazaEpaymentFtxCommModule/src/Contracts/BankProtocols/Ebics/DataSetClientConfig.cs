namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The DataSet object contains the client configuration: keys, order ids, partner keys, institutes and certificates.
    /// </summary>
    [XmlRoot(ElementName = "DataSetClientConfig")]
    public class DataSetClientConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSetClientConfig"/> class.
        /// </summary>
        public DataSetClientConfig()
        {
            // Every table list is created up front, so callers can add rows straight away and
            // empty tables serialize as no elements instead of failing on null.
            DataTableMyKeys = new List<DataTableMyKeys>();
            DataTableOrderId = new List<DataTableOrderId>();
            DataTablePartnerKeys = new List<DataTablePartnerKeys>();
            DataTableInstitute = new List<DataTableInstitute>();
            DataTableMyCerts = new List<DataTableMyCerts>();
        }

        #region Serializable Properties
        /// <summary>
        /// Each list is serialized as repeated elements with no wrapper element, one per row.
        /// </summary>
        [XmlElement(ElementName = "DataTableMyKeys")]
        public List<DataTableMyKeys> DataTableMyKeys { get; set; }


        /// <summary>
        /// Gets or sets the order id table.
        /// </summary>
        /// <value>The order id table.</value>
        [XmlElement(ElementName = "DataTableOrderId")]
        public List<DataTableOrderId> DataTableOrderId { get; set; }

        /// <summary>
        /// Gets or sets the partner keys table.
        /// </summary>
        /// <value>The partner keys table.</value>
        [XmlElement(ElementName = "DataTablePartnerKeys")]
        public List<DataTablePartnerKeys> DataTablePartnerKeys { get; set; }

        /// <summary>
        /// One row per bank connection: its endpoint, the EBICS ids and the initialization state.
        /// </summary>
        [XmlElement(ElementName = "DataTableInstitute")]
        public List<DataTableInstitute> DataTableInstitute { get; set; }

        /// <summary>
        /// Certificate rows, linked from the institute rows by the MyAuthCertId, MyCryptCertId and
        /// MySignCertId values.
        /// </summary>
        [XmlElement(ElementName = "DataTableMyCerts")]
        public List<DataTableMyCerts> DataTableMyCerts { get; set; }

        #endregion
    }
}
