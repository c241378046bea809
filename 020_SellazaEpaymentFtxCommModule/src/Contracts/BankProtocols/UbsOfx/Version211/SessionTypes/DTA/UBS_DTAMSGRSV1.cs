/*
 * XML mappings for a UBS DTA file upload. On the request side, UBS.DTAULTRNRQ carries TRNUID and a
 * UBS.DTAULRQ holding the notification, the file name and the file content. On the reply side,
 * UBS.DTAMSGSRSV1 leads to UBS.DTAULTRNRS, which adds STATUS, and then to UBS.DTAULRS and
 * UBS.DTAINFO. These classes do not derive from the abstract transaction bases, so they have no
 * CLTCOOKIE.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA
{
    public class UBS_DTAINFO
    {
        [XmlElement(ElementName = "UBS.DTAFILENAME")]
        public string DtaFileName { get; set; }

        [XmlElement(ElementName = "DTPOSTED")]
        public string DtPosted { get; set; }

        /// <summary>
        /// All UBS.NINSTS_ values are kept as raw strings, so any numeric use needs parsing by the
        /// caller.
        /// </summary>
        [XmlElement(ElementName = "UBS.NINSTS_OK")]
        public string IsOk { get; set; }

        [XmlElement(ElementName = "UBS.NINSTS_UNAPPROVED")]
        public string Unapproved { get; set; }

        [XmlElement(ElementName = "UBS.NINSTS_UNSIGNED")]
        public string Unsigned { get; set; }

        [XmlElement(ElementName = "UBS.NINSTS_CHANGED")]
        public string Changed { get; set; }

        [XmlElement(ElementName = "UBS.NINSTS_BAD")]
        public string Bad { get; set; }
    }

    //REQUEST

    public class UBS_DTAULTRNRQ
    {
        /// <summary>
        /// This TRNUID is declared here directly rather than inherited.
        /// </summary>
        [XmlElement(ElementName = "TRNUID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "UBS.DTAULRQ")]
        public UBS_DTAULRQ DtaUlRq { get; set; }
    }

    public class UBS_DTAULRQ
    {
        [XmlElement(ElementName = "UBS.NOTIFICATION")]
        public string PmtNotification { get; set; }

        [XmlElement(ElementName = "UBS.DTAFILENAME")]
        public string DtaFileName { get; set; }

        /// <summary>
        /// The file content goes into the element as one string. XmlSerializer escapes markup
        /// characters but applies no other encoding.
        /// </summary>
        [XmlElement(ElementName = "UBS.DTA")]
        public string DtaFileContent { get; set; }
    }

    public class UBS_DTAMSGSRQV1
    {
        [XmlElement(ElementName = "UBS.DTAULTRNRQ")]
        public UBS_DTAULTRNRQ DtaUlTrnRq { get; set; }
    }
    
    // RESPONSE

    public class UBS_DTAMSGSRSV1
    {
        /// <summary>
        /// The reply mirrors the request nesting, with STATUS added at the transaction level.
        /// </summary>
        [XmlElement(ElementName = "UBS.DTAULTRNRS")]
        public UBS_DTAULTRNRS UbsDtaUlTrnRs { get; set; }
    }

    public class UBS_DTAULRS
    {
        [XmlElement(ElementName = "UBS.DTAINFO")]
        public UBS_DTAINFO UbsDtaInfo { get; set; }
    }

    public class UBS_DTAULTRNRS
    {
        [XmlElement(ElementName = "TRNUID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "STATUS")]
        public Status Status { get; set; }

        [XmlElement(ElementName = "UBS.DTAULRS")]
        public UBS_DTAULRS DtaUlRs { get; set; }
    }
}
