namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// InterSys connection contract implementation
    /// </summary>
    [DataContract]
    public class InterSysContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a content of SSP3.KEY file
        /// </summary>
        [DataMember]
        public Guid KeyFileId { get; set; }

        /// <summary>
        /// Gets or sets a content of SSP3.PAR file
        /// </summary>
        [DataMember]
        public Guid ParamFileId { get; set; }

        /// <summary>
        /// Gets or sets a parameter
        /// </summary>
        [DataMember]
        public string Parameter { get; set; }

        /// <summary>
        /// Gets or sets an initial password
        /// </summary>
        [DataMember]
        public string InitialPassword { get; set; }

        /// <summary>
        /// Gets or sets first 8 bytes of SHA512(userId+password)
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a client private key
        /// </summary>
        [DataMember]
        public string ClientPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets a client public key
        /// </summary>
        [DataMember]
        public string ClientPublicKey { get; set; }

        /// <summary>
        /// Gets or sets a bank public key (512 bit)
        /// </summary>
        [DataMember]
        public string BankPublicKey512 { get; set; }

        /// <summary>
        /// Gets or sets a bank public key (1024 bit)
        /// </summary>
        [DataMember]
        public string BankPublicKey1024 { get; set; }

        /// <summary>
        /// Gets or sets a bank public key (2048 bit)
        /// </summary>
        [DataMember]
        public string BankPublicKey2048 { get; set; }

        /// <summary>
        /// Gets or sets a progress indicator id (TransactrionId that caused default INI status)
        /// </summary>
        [DataMember]
        public Guid InitBatchId { get; set; }

        /// <summary>
        /// Gets or sets a progress indicator (JSON SessionTicket)
        /// </summary>
        [DataMember]
        public string InitSemaphore { get; set; }

        /// <summary>
        /// Initializes a new instance of the InterSysContractDTO class.
        /// </summary>
        public InterSysContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InterSysContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public InterSysContractDTO(ContractDetailDTO c)
            : base(c)
        {
        }

        /// <summary>
        /// Hairy implementation of visitor pattern
        /// </summary>
        /// <typeparam name="T">
        /// One of IBankService, ICorporateService, IIndividualService
        /// </typeparam>
        /// <param name="v">
        /// Bank service or WS proxy
        /// </param>
        /// <returns>
        /// --
        /// </returns>
        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T); otherwise dispatches to the InterSys handler. Key
            // and parameter files are referenced by id, but the bank keys are stored inline as
            // strings.
            return v == null ? default(T) : v.HandleInterSys(this);
        }
    }
}
