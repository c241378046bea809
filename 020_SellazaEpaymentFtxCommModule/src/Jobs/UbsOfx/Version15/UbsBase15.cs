/*
 * Base for version 1.5 UBS OFX handlers that adds a builder for the SGML OFX header, alongside a
 * constants class that holds the bank's OFX endpoint.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15
{
    using System.Text;

    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.InternalContracts;

    using ZalviRia.ServiceContracts;

    public abstract class UbsBase15 : UbsBase
    {
        protected UbsBase15(
             IFtxIntraService ftxIntraService,
            IHelperManager specificPlatform,
            IFtxLogManager ftxLogger,
            LogType logType)
            :
            base(
            ftxIntraService,
            specificPlatform,
            ftxLogger,logType)
        {
        }




        protected string GetOfxHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("OFXHEADER:100");
            sb.AppendLine("DATA:OFXSGML");
            sb.AppendLine("VERSION:150.e1");
            sb.AppendLine("SECURITY:NONE");
            sb.AppendLine("ENCODING:USASCII");
            sb.AppendLine("CHARSET:1252");
            sb.AppendLine("COMPRESSION:NONE");
            sb.AppendLine("OLDFILEUID:NONE");
            // The two blank lines end the header block, because an OFX 1.x SGML file separates its
            // header from the body with a blank line.
            sb.AppendLine();
            sb.AppendLine();
            return sb.ToString();
        }
    }

    public static class UbsOfxConstants
    {
         public static readonly string URL = @"https://ofxch.ubs.com/ofx/";
    }
}
