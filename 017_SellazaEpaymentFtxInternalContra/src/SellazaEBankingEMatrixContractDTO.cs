namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Runtime.Serialization;

    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// eBanking cross-off list based service
    /// </summary>
    [DataContract]
    public class SellazaEBankingEMatrixContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// Gets or sets hashed password + user id
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets CrossOffList file id (contains password list)
        /// </summary>
        [DataMember]
        public Guid CrossOffListId { get; set; }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingEMatrixContractDTO class.
        /// </summary>
        public SellazaEBankingEMatrixContractDTO()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SellazaEBankingEMatrixContractDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        public SellazaEBankingEMatrixContractDTO(ContractDetailDTO c)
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
            // Shares one overloaded handler name with the other eBanking records; overload
            // resolution on the static type of this selects the EMatrix overload. A null visitor
            // yields default(T).
            return v == null ? default(T) : v.HandleSellazaEBanking(this);
        }
    }
}
