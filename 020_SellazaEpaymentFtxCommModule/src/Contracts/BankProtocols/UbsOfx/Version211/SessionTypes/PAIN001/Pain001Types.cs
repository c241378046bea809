namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.PAIN001
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Message set wrapper for a pain.001 upload, holding a single upload transaction.
    /// </summary>
    public class UBS_PAINMSGSRQV1
    {
        #region Xml Serializable Properties
        [XmlElement(ElementName = "UBS.PAINULTRNRQ")]
        public UBS_PAINULTRNRQ UbsPainUploadRequest { get; set; }

        #endregion
    }

    /// <summary>
    /// Response message set for a pain.001 upload.
    /// </summary>
    public class UBS_PAINMSGSRSV1
    {
        #region Xml Serializable Properties
        [XmlElement(ElementName = "UBS.PAINULTRNRS")]
        public UBS_PAINULTRNRS UbsPainReturnResponse { get; set; }

        #endregion
    }

    /// <summary>
    /// Upload body. The payment file is carried inline as a string in UBS.PAIN001, beside its file
    /// name and order type.
    /// </summary>
    public class UBS_PAINULRQ
    {
        /// <summary>
        /// Gets or sets the ubs pain file name (up to 128 characters).
        /// </summary>
        /// <value>The ubs pain file name.</value>
        [XmlElement(ElementName = "UBS.PAINFILENAME")]
        public string UbsPainFileName { get; set; }

        /// <summary>
        /// Gets or sets the type of the ubs pain order (1 character).
        /// </summary>
        /// <value>The type of the ubs pain order.</value>
        [XmlElement(ElementName = "UBS.PAINORDERTYPE")]
        public string UbsPainOrderType { get; set; }

        /// <summary>
        /// Gets or sets the pain001 content.
        /// </summary>
        /// <value>The content of the pain001 transaction.</value>
        [XmlElement(ElementName = "UBS.PAIN001")]
        public string UbsPain001 { get; set; }
    }

    /// <summary>
    /// The bank's per-status instruction counts for an uploaded file. The counts are ints, so a
    /// missing or non-numeric element fails deserialization or reads as 0.
    /// </summary>
    public class UBS_PAININFO
    {
        /// <summary>
        /// Gets or sets the pain file name.
        /// </summary>
        /// <value>The pain file name.</value>
        [XmlElement(ElementName = "UBS.PAINFILENAME")]
        public string PainFileName { get; set; }

        /// <summary>
        /// Gets or sets the date posted.
        /// </summary>
        /// <value>The date posted.</value>
        [XmlElement(ElementName = "DTPOSTED")]
        public string DatePosted { get; set; }
        
        /// <summary>
        /// Gets or sets the num status ok.
        /// </summary>
        /// <value>The num status ok.</value>
        [XmlElement(ElementName = "UBS.NINSTS_OK")]
        public int NumStatusOk { get; set; }
        
        /// <summary>
        /// Gets or sets the num status unapproved.
        /// </summary>
        /// <value>The num status unapproved.</value>
        [XmlElement(ElementName = "UBS.NINSTS_UNAPPROVED")]
        public int NumStatusUnapproved { get; set; }
        
        /// <summary>
        /// Gets or sets the num status unsigned.
        /// </summary>
        /// <value>The num status unsigned.</value>
        [XmlElement(ElementName = "UBS.NINSTS_UNSIGNED")]
        public int NumStatusUnsigned { get; set; }

        /// <summary>
        /// Gets or sets the num status bad geoc.
        /// </summary>
        /// <value>The num status bad geoc.</value>
        [XmlElement(ElementName = "UBS.NINSTS_BAD_GEOC")]
        public int NumStatusBadGeoc { get; set; }

        /// <summary>
        /// Gets or sets the num status bad limit.
        /// </summary>
        /// <value>The num status bad limit.</value>
        [XmlElement(ElementName = "UBS.NINSTS_BAD_LIMIT")]
        public int NumStatusBadLimit  { get; set; }

        /// <summary>
        /// Gets or sets the num status changed.
        /// </summary>
        /// <value>The num status changed.</value>
        [XmlElement(ElementName = "UBS.NINSTS_CHANGED")]
        public int NumStatusChanged { get; set; }


        /// <summary>
        /// Gets or sets the num status bad.
        /// </summary>
        /// <value>The num status bad.</value>
        [XmlElement(ElementName = "UBS.NINSTS_BAD")]
        public int NumStatusBad { get; set; }
    }

    /// <summary>
    /// Response body wrapping the summary of the posted file.
    /// </summary>
    public class UBS_PAINULRS
    {
        [XmlElement(ElementName = "UBS.PAININFO")]
        public UBS_PAININFO PainInfo { get; set; }
    }

    #region Xml serializable Properties
    /// <summary>
    /// Upload transaction. TRNUID should be unique per request so the response can be matched to
    /// it.
    /// </summary>
    public class UBS_PAINULTRNRQ
    {
        /// <summary>
        /// Gets or sets the transaction UID.
        /// Unique id for this request
        /// </summary>
        /// <value>The transaction UID.</value>
        [XmlElement(ElementName = "TRNUID")]
        public string TransactionUID { get; set; }

        /// <summary>
        /// Gets or sets the pain upload request.
        /// </summary>
        /// <value>The pain upload request.</value>
        [XmlElement(ElementName = "UBS.PAINULRQ")]
        public UBS_PAINULRQ PainUploadRequest { get; set; }
    }

    /// <summary>
    /// Carries the same TRNUID as the request.
    /// </summary>
    public class UBS_PAINULTRNRS
    {
        /// <summary>
        /// Gets or sets the transaction UID.
        /// Unique id for this request
        /// </summary>
        /// <value>The transaction UID.</value>
        [XmlElement(ElementName = "TRNUID")]
        public string TransactionUID { get; set; }

        /// <summary>
        /// The element name "Status" is mixed case, unlike the other upper-case tags, and must
        /// match the bank's XML exactly.
        /// </summary>
        [XmlElement(ElementName = "Status")]
        public Status TransactionStatus { get; set; }

        /// <summary>
        /// File summary. It may be absent when the status reports an error.
        /// </summary>
        [XmlElement(ElementName = "UBS.PAINULRS")]
        public UBS_PAINULRS PainResponseContent { get; set; }
    }
    #endregion
}
