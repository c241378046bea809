/*
 * Base for Finnova login managers, holding the intra service, logger, log type, platform helper
 * and Finnova parameters that derived classes share. It declares the asynchronous login, logout
 * and login-check operations they implement. A static helper reads the first-940 download setting
 * from a batch item's parameter XML.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    public abstract class LoginBase
    {
        protected const string ENCODING = "ISO-8859-1";
        protected IFtxLogManager FtxLogger;
        protected LogType LogType;
        protected IHelperManager SpecificPlatform;
        protected IFtxIntraService FtxIntra;
        protected FinnovaParams FinnovaParams;

        protected LoginBase(
            IFtxIntraService ftxIntra,
            IFtxLogManager ftxLogger,
            LogType logType,
            IHelperManager specificPlatform,
            FinnovaParams finnovaParams)
        {
            FtxLogger = ftxLogger;
            LogType = logType;
            SpecificPlatform = specificPlatform;
            FtxIntra = ftxIntra;
            FinnovaParams = finnovaParams;
        }

        public abstract Task LogoutTask();

        public abstract Task LoginTask(LoginContext context, string logGuid);

        public abstract Task<bool> IsLoginRequiredTask();

        public static int GetFirst940Dld(BatchLogItemDTO batchLogItem)
        {
            // Reads the value attribute of the first940dld entry in the item's parameter XML,
            // passing "30" as the fallback.
            var parameter = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "first940dld", "value", "30");
            var result = 0;
            // TryParse sets result to 0 when parsing fails, so "30" yields 30 while "abc" yields
            // 0.
            int.TryParse(parameter, out result);
            return result;
        }
    }
}
