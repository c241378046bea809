namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// ONBA connection contract implementation
    /// </summary>
    [DataContract]
    public class OnbaContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets generated password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the OnbaContractDTO class.
        /// </summary>
        public OnbaContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OnbaContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public OnbaContractDTO(ContractDetailDTO c)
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
        /// -
        /// </returns>
        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T); otherwise dispatches to the ONBA handler.
            return v == null ? default(T) : v.HandleOnba(this);
        }
    }
}
