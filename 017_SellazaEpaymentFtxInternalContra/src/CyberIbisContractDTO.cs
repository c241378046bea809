namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// CyberIbis connection contract implementation
    /// </summary>
    [DataContract]
    public class CyberIbisContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a password used in connection (constant)
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the CyberIbisContractDTO class.
        /// </summary>
        public CyberIbisContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CyberIbisContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public CyberIbisContractDTO(ContractDetailDTO c)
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
            // A null visitor yields default(T); otherwise dispatches to the CyberIbis handler.
            return v == null ? default(T) : v.HandleCyberIbis(this);
        }
    }
}
