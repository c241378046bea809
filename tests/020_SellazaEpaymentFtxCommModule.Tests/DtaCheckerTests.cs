using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Xunit;
using FinnovaJob = Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes;
using FinnovaErr = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using SellazaJob = Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes;
using SellazaErr = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // The value date correction of the Finnova and SellazaEBanking DTA uploads works on the
    // multipart body that was sent, finding each refused payment by its reference.
    public class DtaCheckerTests
    {
        /// <summary>A DTA record of one segment: its date at 2, its transaction type at 48, its reference at 53.</summary>
        private static string Record(string type, string reference)
        {
            return ("01261215".PadRight(48) + type + "00" + reference.PadRight(16)).PadRight(128);
        }

        private static readonly string Body = "--b\r\nContent-Type: text/plain\r\n\r\n"
            + Record("827", "REF0000001") + "\r\n" + Record("828", "REF0000002") + "\r\n--b--\r\n";

        // A refused payment of a type without a known date position (828) leaves the body as it is,
        // with what was corrected before it.
        [Fact]
        public async Task PaymentsWithoutAKnownDatePositionKeepTheBody()
        {
            var finnova = await new FinnovaJob.DtaChecker(null, LogType.Application).DoCorrection(new FinnovaJob.HolidayCalendar(null, LogType.Application), Body,
                new List<FinnovaErr.ErrPaym> { new FinnovaErr.ErrPaym { PaymExtlRefNr = "REF0000001" }, new FinnovaErr.ErrPaym { PaymExtlRefNr = "REF0000002" } });
            var sellaza = await new SellazaJob.DtaChecker(null, LogType.Application).DoCorrection(new SellazaJob.HolidayCalendar(null, LogType.Application), Body,
                new List<SellazaErr.ErrPaym> { new SellazaErr.ErrPaym { PaymExtlRefNr = "REF0000001" }, new SellazaErr.ErrPaym { PaymExtlRefNr = "REF0000002" } });

            Assert.Equal(Body, finnova);
            Assert.Equal(Body, sellaza);
        }
    }
}
