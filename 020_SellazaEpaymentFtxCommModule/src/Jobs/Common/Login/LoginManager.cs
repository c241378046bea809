/*
 * Selects and runs a bank-specific login sequence for one contract. The constructor calls the
 * contract's Accept with this object as an IContractVisitor, and the matching Handle method
 * returns the step factory. CyberIbis, EFinance and Alsaria contracts get a factory built from the
 * constructor's arguments and one shared DialogManager. EvvizaNet gets null, and every other
 * Handle method throws NotSupportedException. LoginTask then runs the steps, passing each result
 * to the factory to get the next step.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login
{
    /// <summary>
    /// Each Handle overload answers for one concrete contract type, and the constructor uses its
    /// return value as the login step factory for the object's whole lifetime.
    /// </summary>
    public class LoginManager : IContractVisitor<ILoginStepFactory>
    {
        /// <summary>
        /// These read-only values are kept only so the Handle methods can pass them to a factory;
        /// _ftxIntraService is used only to build the DialogManager.
        /// </summary>
        private readonly IFtxIntraService _ftxIntraService;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly IHelperManager _specificPlatform;
        private readonly string _swCode;
        private readonly string _swVersion;
        private readonly SellazaParams _sellazaParams;
        private readonly string _languageCode;

        /// <summary>
        /// Created once per LoginManager and handed to whichever factory is built, so all of that
        /// factory's steps share one dialog instance.
        /// </summary>
        private DialogManager _dialogManager;
        /// <summary>
        /// Assigned once in the constructor and never replaced; null when the contract is
        /// EvvizaNet.
        /// </summary>
        private ILoginStepFactory _loginStepsFactory;

        public LoginManager(ContractBaseDTO contractDTO, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, IHelperManager specificPlatform, string languageCode, string getSwCode, string getSwVersion, SellazaParams sellazaParams)
        {
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _specificPlatform = specificPlatform;
            _languageCode = languageCode;
            _swCode = getSwCode;
            _swVersion = getSwVersion;
            _sellazaParams = sellazaParams;

            // Must come before the Accept call below, because the factory-building handlers pass
            // _dialogManager along; if it moved after Accept, they would receive null.
            _dialogManager = new DialogManager(_ftxIntraService, ftxLogger);

            // The factory is chosen once, here, so a LoginManager serves only the contract it was
            // built with. For a EvvizaNet contract this yields null, and for unsupported types Accept
            // throws out of the constructor.
            _loginStepsFactory = contractDTO.Accept(this);
        }

        /// <summary>
        /// Runs the steps in a loop until a result's Status is not IspContinue or the factory has
        /// no next step. For example, step one returns IspContinue and GetStep gives step two; step
        /// two returns any other status; the loop ends and step two's result is returned.
        /// </summary>
        public async Task<BaseLoginResult> LoginTask(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, FileInfoDTO certInfo, string certPassword)
        {
            // Throws NullReferenceException when the factory is null, as for EvvizaNet contracts.
            IStep stepToExecute = _loginStepsFactory.GetFirstStep();
            // The first step receives this null as its previous result.
            BaseLoginResult baseLoginResult = null;
            do
            {
                // Each step gets the result of the step before it, so later steps can build on
                // what earlier ones produced.
                baseLoginResult = await stepToExecute.Execute(logGuid, password, contractDetailDto, batchLogDto, batchLogItem, certInfo, certPassword, baseLoginResult);
                // GetStep is called on every pass, including the last one, before the loop
                // condition is checked.
                stepToExecute = _loginStepsFactory.GetStep(baseLoginResult);
            } while ((baseLoginResult.Status == ExeStatus.IspContinue) && (stepToExecute != null));

            // If the factory returns null while the status is still IspContinue, this returned
            // result still carries IspContinue.
            return baseLoginResult;
        }

        /// <summary>
        /// Throwing here ends the constructor with NotSupportedException, so no LoginManager is
        /// created for this contract type.
        /// </summary>
        public ILoginStepFactory HandleAlvier(AlvierContractDTO c)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning null lets construction succeed, so the failure shows up only when LoginTask is
        /// first called.
        /// </summary>
        public ILoginStepFactory HandleEvvizaNet(EvvizaNetContractDTO c)
        {
            return null;
        }

        /// <summary>
        /// The four SellazaEBanking overloads differ only in parameter type; each contract type's
        /// Accept picks one, and all of them throw.
        /// </summary>
        public ILoginStepFactory HandleSellazaEBanking(SellazaEBankingEMatrixContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleSellazaEBanking(SellazaEBankingHwTokenContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleSellazaEBanking(SellazaEBankingSoftCertContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleSellazaEBanking(SellazaEBankingStandardContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleCyberIbis(CyberIbisContractDTO c)
        {
            // Casts the shared parameters to CyberIbisParams; an InvalidCastException is thrown
            // here if a CyberIbis contract is built with another SellazaParams subtype, while
            // EFinance and Alsaria take the base type.
            return new CyberIbisLoginStepFactory(_dialogManager, _ftxLogger, _logType, _swCode, _swVersion, c, _languageCode, (CyberIbisParams)_sellazaParams, _specificPlatform);
        }

        public ILoginStepFactory HandleDataLink(DataLinkContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleDirectNet(DirectNetContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleEbics(EbicsStandardContractDTO c)
        {
            throw new NotSupportedException();
        }
        public ILoginStepFactory HandleEbics(EbicsCertificateContractDTO c)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Takes the same arguments as the CyberIbis handler but passes _sellazaParams without a
        /// cast, so any SellazaParams subtype is accepted.
        /// </summary>
        public ILoginStepFactory HandleEFinance(EFinanceContractDTO c)
        {
            return new EFinanceLoginStepFactory(_dialogManager, _ftxLogger, _logType, _swCode, _swVersion, c, _languageCode, _sellazaParams, _specificPlatform);
        }

        public ILoginStepFactory HandleFinnova(FinnovaSoftCertContractDTO c)
        {
            throw new NotSupportedException();
        }
        public ILoginStepFactory HandleFinnova(FinnovaStandardContractDTO c)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built exactly like the EFinance factory; only the factory type differs.
        /// </summary>
        public ILoginStepFactory HandleAlsaria(AlsariaContractDTO c)
        {
            return new AlsariaLoginStepFactory(_dialogManager, _ftxLogger, _logType, _swCode, _swVersion, c, _languageCode, _sellazaParams, _specificPlatform);
        }
        public ILoginStepFactory HandleInterSys(InterSysContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleMbsip(MbsipContractDTO c)
        {
            throw new NotSupportedException();
        }
        public ILoginStepFactory HandleOnba(OnbaContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandlePayNet(PayNetContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleSbs5(Sbs5ContractDTO c)
        {
            throw new NotSupportedException();
        }
        public ILoginStepFactory HandleSobaco(SobacoContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleUbsOfx(UbsOfxContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleYellowBill(YellowBillContractDTO c)
        {
            throw new NotSupportedException();
        }

        public ILoginStepFactory HandleAvaloq(AvaloqContractDTO c)
        {
            // Like the other unsupported handlers, this ends construction with
            // NotSupportedException for an Avaloq contract.
            throw new NotSupportedException();
        }
    }
}
