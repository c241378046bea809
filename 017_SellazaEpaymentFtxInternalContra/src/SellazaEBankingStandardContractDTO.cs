namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Standard connection contract implementation for eBanking service
    /// </summary>
    [DataContract]
    public class SellazaEBankingStandardContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets a password used in connection (constant)
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingStandardContractDTO class.
        /// </summary>
        public SellazaEBankingStandardContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingStandardContractDTO class.
        /// </summary>
        /// <param name="c">
        /// Service contract reference
        /// </param>
        public SellazaEBankingStandardContractDTO(ContractDetailDTO c)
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
            // Dispatches to the standard overload of HandleSellazaEBanking, chosen by this
            // record's static type. A null visitor yields default(T).
            return v == null ? default(T) : v.HandleSellazaEBanking(this);
        }
    }
}
