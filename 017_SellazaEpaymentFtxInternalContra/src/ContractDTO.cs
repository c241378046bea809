/*
 * Defines five contract DTOs that WCF serializes as data contracts, each adding its own credential
 * or file-id members to ContractBaseDTO. Each joins a visitor scheme: Accept<T> overrides the base
 * method and hands the object to the one IContractVisitor<T> method for its type, so code holding
 * only a ContractBaseDTO reaches type-specific handling without casts. Every class has a
 * parameterless constructor and one that passes a ContractDetailDTO on to the base constructor.
 */
namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;
    using Sellaza.Epayment.Ftx.DataContracts;

    [DataContract]
    public class PayNetContractDTO : ContractBaseDTO
    {
        [DataMember]
        public System.Guid CertificateFileId { get; set; }

        [DataMember]
        public string CertificatePass { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }

        public PayNetContractDTO() : base()
        {
        }

        public PayNetContractDTO(ContractDetailDTO c) : base(c)
        {
        }

        public override T Accept<T>(IContractVisitor<T> v)
        {
            // A null visitor yields default(T), such as null for a reference type or 0 for int,
            // instead of throwing; the same guard opens every Accept in this file.
            if (v == null) return default(T);
            return v.HandlePayNet(this);
        }
    }

    [DataContract]
    public class Sbs5ContractDTO : ContractBaseDTO
    {
        /// <summary>
        /// The three file members are Guid ids like CertificateFileId above, each Guid.Empty until
        /// assigned.
        /// </summary>
        [DataMember]
        public System.Guid KeyFileMpdId { get; set; }

        [DataMember]
        public System.Guid KeyFileSecId { get; set; }

        [DataMember]
        public System.Guid ParamFileId { get; set; }

        [DataMember]
        public string LoginKey { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Rsa1 { get; set; }

        [DataMember]
        public string Rsa2 { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string DtaId { get; set; }

        public Sbs5ContractDTO() : base()
        {
        }

        public Sbs5ContractDTO(ContractDetailDTO c) : base(c)
        {
        }

        public override T Accept<T>(IContractVisitor<T> v)
        {
            if (v == null) return default(T);
            return v.HandleSbs5(this);
        }
    }

    [DataContract]
    public class SobacoContractDTO : ContractBaseDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }

        public SobacoContractDTO() : base()
        {
        }

        public SobacoContractDTO(ContractDetailDTO c) : base(c)
        {
        }

        public override T Accept<T>(IContractVisitor<T> v)
        {
            if (v == null) return default(T);
            return v.HandleSobaco(this);
        }
    }

    /// <summary>
    /// Declares no data members of its own, so it serializes only what ContractBaseDTO declares; it
    /// still gets its own handler through Accept.
    /// </summary>
    [DataContract]
    public class UbsOfxContractDTO : ContractBaseDTO
    {
        public UbsOfxContractDTO() : base()
        {
        }

        public UbsOfxContractDTO(ContractDetailDTO c) : base(c)
        {
        }

        public override T Accept<T>(IContractVisitor<T> v)
        {
            if (v == null) return default(T);
            return v.HandleUbsOfx(this);
        }
    }

    [DataContract]
    public class YellowBillContractDTO : ContractBaseDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }

        public YellowBillContractDTO() : base()
        {
        }

        public YellowBillContractDTO(ContractDetailDTO c) : base(c)
        {
        }

        public override T Accept<T>(IContractVisitor<T> v)
        {
            if (v == null) return default(T);
            return v.HandleYellowBill(this);
        }
    }
}
