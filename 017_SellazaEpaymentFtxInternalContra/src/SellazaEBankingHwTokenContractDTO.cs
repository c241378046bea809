namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// eBanking hardware token based service
    /// </summary>
    [DataContract]
    public class SellazaEBankingHwTokenContractDTO : ContractBaseDTO
    {
        // no special HW token fields at the moment

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingHwTokenContractDTO class.
        /// </summary>
        public SellazaEBankingHwTokenContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingHwTokenContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public SellazaEBankingHwTokenContractDTO(ContractDetailDTO c)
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
            // Dispatches to the hardware-token overload of HandleSellazaEBanking; this record
            // carries no extra fields. A null visitor yields default(T).
            return v == null ? default(T) : v.HandleSellazaEBanking(this);
        }
    }
}
