/*
 * Declares one handler per concrete contract DTO, each returning T, so a DTO's Accept<T> can call
 * back the method for its own type and the result flows back to the caller unchanged.
 */
namespace Sellaza.Epayment.Ftx.InternalContracts
{
    /// <summary>
    /// Adding a contract type means adding a method here, which every implementation must then
    /// supply.
    /// </summary>
    public interface IContractVisitor<T>
    {
        T HandleAvaloq(AvaloqContractDTO c);
        T HandleAlvier(AlvierContractDTO c);
        T HandleEvvizaNet(EvvizaNetContractDTO c);
        /// <summary>
        /// Four Sellaza e-banking variants share one method name and differ only by parameter
        /// type.
        /// </summary>
        T HandleSellazaEBanking(SellazaEBankingEMatrixContractDTO c);
        T HandleSellazaEBanking(SellazaEBankingHwTokenContractDTO c);
        T HandleSellazaEBanking(SellazaEBankingSoftCertContractDTO c);
        T HandleSellazaEBanking(SellazaEBankingStandardContractDTO c);
        T HandleCyberIbis(CyberIbisContractDTO c);
        T HandleDataLink(DataLinkContractDTO c);
        T HandleDirectNet(DirectNetContractDTO c);
        /// <summary>
        /// Ebics and Finnova use the same overload scheme as the e-banking handlers; the overload
        /// is fixed at compile time by the static type of this inside each DTO's Accept.
        /// </summary>
        T HandleEbics(EbicsStandardContractDTO c);
        T HandleEbics(EbicsCertificateContractDTO c);
        T HandleEFinance(EFinanceContractDTO c);
        T HandleFinnova(FinnovaSoftCertContractDTO c);
        T HandleFinnova(FinnovaStandardContractDTO c);
        T HandleAlsaria(AlsariaContractDTO c);
        T HandleInterSys(InterSysContractDTO c);
        T HandleMbsip(MbsipContractDTO c);
        T HandleOnba(OnbaContractDTO c);
        T HandlePayNet(PayNetContractDTO c);
        T HandleSbs5(Sbs5ContractDTO c);
        T HandleSobaco(SobacoContractDTO c);
        T HandleUbsOfx(UbsOfxContractDTO c);
        T HandleYellowBill(YellowBillContractDTO c);
    }
}
