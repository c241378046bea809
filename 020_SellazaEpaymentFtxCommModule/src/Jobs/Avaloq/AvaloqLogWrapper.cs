using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq
{
    /// <summary>
    /// The logger handed to the Avaloq helper: the same adapter onto the comm module log as
    /// <see cref="MbsipLogWrapper"/>.
    /// </summary>
    public class AvaloqLogWrapper : MbsipLogWrapper
    {
        public AvaloqLogWrapper(FtxLogManager ftxLogger) : base(ftxLogger)
        {
        }
    }
}
