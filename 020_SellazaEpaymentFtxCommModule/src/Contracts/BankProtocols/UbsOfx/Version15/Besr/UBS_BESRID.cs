/*
 * Identifies one BESR file and writes itself as a UBS.BESRID aggregate, which BesrFileRequest
 * embeds in its PMTINFO2 block. Each UBS_BESRINFO also carries one.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class UBS_BESRID
    {
        public string UBS_BESRTYPE { get; set; }
        public string UBS_BESRFILENAME { get; set; }
        public string UBS_BESRDATE { get; set; }
        public string UBS_BESRNUM { get; set; }
        public BANKACCTFROM BANKACCTFROM { get; set; }

        /// <summary>
        /// Each string property becomes one tag line, and a null value gives an empty value.
        /// BANKACCTFROM must be set, because its ToString is called unconditionally. The closing
        /// tag ends with a line break.
        /// </summary>
        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("<UBS.BESRID>");

            messageBuilder.AppendFormat("<UBS.BESRTYPE>{0}", UBS_BESRTYPE);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.BESRFILENAME>{0}", UBS_BESRFILENAME);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.BESRDATE>{0}", UBS_BESRDATE);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.BESRNUM>{0}", UBS_BESRNUM);
            messageBuilder.AppendLine();
            messageBuilder.Append(BANKACCTFROM.ToString());

            messageBuilder.AppendLine("</UBS.BESRID>");

            return messageBuilder.ToString();
        }
    }


}
