namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// ALSARIA connection contract implementation
    /// </summary>
    [DataContract]
    public class AlsariaContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a password
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the AlsariaContractDTO class.
        /// </summary>
        public AlsariaContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AlsariaContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public AlsariaContractDTO(ContractDetailDTO c)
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
            // A null visitor yields default(T); otherwise dispatches to the ALSARIA handler.
            return v == null ? default(T) : v.HandleAlsaria(this);
        }
    }
}
