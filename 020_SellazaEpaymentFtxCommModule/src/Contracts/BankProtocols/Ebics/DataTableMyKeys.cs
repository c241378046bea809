namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Class DataTable
    /// </summary>
    public class DataTableMyKeys
    {
        #region Xml Serializable Properties
        /// <summary>Gets or sets the id.</summary>
        /// <value>The id.</value>
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }


        /// <summary>
        /// Stored as a string alongside Id.
        /// </summary>
        [XmlElement(ElementName = "Bazooga")]
        public string Bazooga { get; set; }

        #endregion
    }
}
