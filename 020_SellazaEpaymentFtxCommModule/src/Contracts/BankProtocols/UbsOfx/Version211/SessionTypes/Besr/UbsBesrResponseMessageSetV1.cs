/*
 * Deserialization holder for either kind of BESR response; only the element that appears in the
 * XML is set, and the other remains null.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The listing response.
    /// </summary>
    public class UbsBesrResponseMessageSetV1
    {


    #region Xml Serializable Properties

        [XmlElement(ElementName = "UBS.BESRLISTTRNRS")]
        public UbsBesrListTransactionResponse UbsBesrListTrnRs { get; set; }

        [XmlElement(ElementName = "UBS.BESRDLTRNRS")]
        public UbsBesrDownloadTransactionResponse UbsBesrDlTrnRs { get; set; }

    #endregion
    }
}
