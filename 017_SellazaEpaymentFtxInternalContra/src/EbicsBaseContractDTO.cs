namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Common data of all EBICS contracts
    /// </summary>
    [DataContract]
    public abstract class EbicsBaseContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets the EBICS protocol version
        /// </summary>
        [DataMember]
        public EbicsVersionDTO EbicsVersion { get; set; }

        /// <summary>
        /// Gets or sets the bank server address
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the EBICS host identifier
        /// </summary>
        [DataMember]
        public string HostId { get; set; }

        /// <summary>
        /// Gets or sets the EBICS partner identifier
        /// </summary>
        [DataMember]
        public string PartnerId { get; set; }

        /// <summary>
        /// Gets or sets the EBICS user identifier
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the authentication version
        /// </summary>
        [DataMember]
        public AuthenticationVersionDTO AuthVersion { get; set; }

        /// <summary>
        /// Gets or sets the bank public authentication key
        /// </summary>
        [DataMember]
        public string AuthBankPublicKey { get; set; }

        /// <summary>
        /// Gets or sets the hash of the bank public authentication key
        /// </summary>
        [DataMember]
        public string AuthBankPublicKeyHash { get; set; }

        /// <summary>
        /// Gets or sets the encryption version
        /// </summary>
        [DataMember]
        public CryptoVersionDTO CryptoVersion { get; set; }

        /// <summary>
        /// Gets or sets the bank public encryption key
        /// </summary>
        [DataMember]
        public string CryptoBankPublicKey { get; set; }

        /// <summary>
        /// Gets or sets the hash of the bank public encryption key
        /// </summary>
        [DataMember]
        public string CryptoBankPublicKeyHash { get; set; }

        /// <summary>
        /// Gets or sets the signature version
        /// </summary>
        [DataMember]
        public SignatureVersionDTO SignVersion { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the key letter file
        /// </summary>
        [DataMember]
        public Guid KeyLetterFileId { get; set; }

        /// <summary>
        /// Gets or sets the initialization state
        /// </summary>
        [DataMember]
        public EbicsInitState InitState { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the initialization batch
        /// </summary>
        [DataMember]
        public Guid InitBatchId { get; set; }

        /// <summary>
        /// Gets or sets the time the client keys were sent
        /// </summary>
        [DataMember]
        public DateTime? KeysSentAt { get; set; }

        /// <summary>
        /// Gets or sets the result of sending the client keys
        /// </summary>
        [DataMember]
        public bool? KeysSentResult { get; set; }

        /// <summary>
        /// Gets or sets the result text of sending the client keys
        /// </summary>
        [DataMember]
        public string KeysSentResultText { get; set; }

        /// <summary>
        /// Gets or sets the time the key letter was printed
        /// </summary>
        [DataMember]
        public DateTime? KeysPrintedAt { get; set; }

        /// <summary>
        /// Gets or sets the result of printing the key letter
        /// </summary>
        [DataMember]
        public bool? KeysPrintedResult { get; set; }

        /// <summary>
        /// Gets or sets the result text of printing the key letter
        /// </summary>
        [DataMember]
        public string KeysPrintedResultText { get; set; }

        /// <summary>
        /// Gets or sets the time the bank keys were received
        /// </summary>
        [DataMember]
        public DateTime? KeysReceivedAt { get; set; }

        /// <summary>
        /// Gets or sets the result of receiving the bank keys
        /// </summary>
        [DataMember]
        public bool? KeysReceivedResult { get; set; }

        /// <summary>
        /// Gets or sets the result text of receiving the bank keys
        /// </summary>
        [DataMember]
        public string KeysReceivedResultText { get; set; }

        /// <summary>
        /// Gets or sets the time the bank keys were accepted
        /// </summary>
        [DataMember]
        public DateTime? KeysAcceptedAt { get; set; }

        /// <summary>
        /// Gets or sets the result of accepting the bank keys
        /// </summary>
        [DataMember]
        public bool? KeysAcceptedResult { get; set; }

        /// <summary>
        /// Gets or sets the result text of accepting the bank keys
        /// </summary>
        [DataMember]
        public string KeysAcceptedResultText { get; set; }

        /// <summary>
        /// Initializes a new instance of the EbicsBaseContractDTO class
        /// </summary>
        public EbicsBaseContractDTO()
        {
            // DataContractSerializer does not run constructors when deserializing, so these
            // defaults apply only to records built in code. A restored record takes its values
            // from the XML, or the type defaults where members are missing.
            this.EbicsVersion = EbicsVersionDTO.H004;
            this.KeyLetterFileId = Guid.Empty;
            this.InitState = EbicsInitState.Start;
            this.InitBatchId = Guid.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the EbicsBaseContractDTO class
        /// </summary>
        /// <param name="c">Service contract reference</param>
        /// <param name="hostId">EBICS host identifier</param>
        public EbicsBaseContractDTO(ContractDetailDTO c, string hostId)
            : base(c)
        {
            // Host id is the only value taken from the caller; the remaining lines repeat the
            // parameterless defaults, because that constructor is not chained.
            this.HostId = hostId;
            this.EbicsVersion = EbicsVersionDTO.H004;
            this.KeyLetterFileId = Guid.Empty;
            // A new record starts in Start. InitBatchId stays Guid.Empty until an initialization
            // batch is assigned.
            this.InitState = EbicsInitState.Start;
            this.InitBatchId = Guid.Empty;
        }

        /// <summary>
        /// Gets a unique number of the contract
        /// </summary>
        /// <returns>
        /// Unique number to identify customer
        /// </returns>
        public override string GetUniqueNumber()
        {
            // Built as PartnerId#UserId, for example "P1#U7". If either is null the format still
            // succeeds, giving "#U7" or "P1#". Contract is not read here.
            return string.Format("{0}#{1}", this.PartnerId, this.UserId);
        }

        /// <summary>
        /// States of the EBICS initialization
        /// </summary>
        public enum EbicsInitState
        {
            /// <summary>
            /// These numeric values are what gets stored, so renumbering a state would change the
            /// meaning of already saved records.
            /// </summary>
            Start = 0,
            InitSent = 1,
            ClientKeysSent = 2,
            KeyLetterSent = 3,
            BankKeysReceived = 4,
            Ready = 5,
            /// <summary>
            /// Failure states are numbered after Ready rather than placed next to the steps they
            /// belong to, so range comparisons on the value do not reflect progress.
            /// </summary>
            InitSendFailed = 6,
            ClientKeysSendFailed = 7,
            BankKeysReceiveFailed = 8,
        }
    }
}
