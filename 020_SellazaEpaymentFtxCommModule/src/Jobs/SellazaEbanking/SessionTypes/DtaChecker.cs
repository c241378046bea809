/*
 * Corrects value dates in DTA content. Records are located by the "\r\n01" marker. For each
 * payment error, the record holding that error's reference is found. The record's 3-digit
 * transaction type at position 48 gives the offset of its 6-character yyMMdd date. That date is
 * first added to the holiday calendar, and the calendar then supplies a replacement that is
 * written back in place.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using System.Globalization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
   public  class DtaChecker
    {
        IFtxLogManager _ftxLogger;
        LogType _logType;

        public DtaChecker(IFtxLogManager ftxLogger, LogType logType)
        {
            _ftxLogger = ftxLogger;
            _logType = logType;
        }
       /// <summary>
       /// Returns the content unchanged if there are no errors, and an empty string if any error's
       /// reference is not found in any record. Records are searched in the original dtaContent
       /// while edits go into outputContent, so the found positions stay aligned only while each
       /// inserted date is six characters long.
       /// </summary>
       public async Task<string> DoCorrection(HolidayCalendar calendar,string  dtaContent, List<ErrPaym> errors)
        {
            // AllIndexesOf throws ArgumentException when dtaContent is null or whitespace.
            List<int> parents = AllIndexesOf(dtaContent, "\r\n01");
            string outputContent = dtaContent;

            foreach (var err in errors)
            {
                int indexParent = 0;
                int indexChild = -1;
                // Ищем в parents родителя, у которого в диапазоне между входимостями в его ребенке, находится PaymentReferenceNumber записи err
                foreach (var parent in parents)
                {
                    // Adding 2 skips the CRLF, so indexParent points at the "01" that starts the
                    // record.
                    indexParent = parent + 2;
                    // Only the 16 characters starting 53 past the record start are searched. This
                    // throws ArgumentOutOfRangeException if that window runs past the end of the
                    // content.
                    indexChild = dtaContent.IndexOf(err.PaymExtlRefNr, indexParent + 53, 16, StringComparison.Ordinal);
                    if (indexChild != -1)
                        break;
                }
                if (indexChild == -1)
                    return string.Empty;

                // The wrong date must be registered as a holiday before ReplaceValuta asks the
                // calendar for a new date.
                ExtractWrongValuta(calendar, indexParent, dtaContent);
                outputContent = await ReplaceValuta(calendar,indexParent, outputContent, err);
            }

            return outputContent;
        }

        /// <summary>
        /// Returns every start position of substr, stepping one past each match so that overlapping
        /// matches count. For example, "a\r\n01b\r\n01" with "\r\n01" gives [1, 6]. Throws
        /// ArgumentException for null or whitespace input.
        /// </summary>
        public static List<int> AllIndexesOf(string str, string substr)
        {
            if (string.IsNullOrWhiteSpace(str) ||
                string.IsNullOrWhiteSpace(substr))
            {
                throw new ArgumentException("String or substring is not specified.");
            }

            var indexes = new List<int>();
            int index = 0;

            while ((index = str.IndexOf(substr, index, StringComparison.Ordinal)) != -1)
            {
                indexes.Add(index++);
            }

            return indexes;
        }

        Task<string>  ReplaceValuta(HolidayCalendar calendar,  int selectedRowIndx,string dtaContent, ErrPaym err)
        {
            // An unparsable type leaves transactionInd at 0, which matches no case and so leaves
            // the offset at 0.
            var transactionIndStr = dtaContent.Substring(selectedRowIndx + 48, 3);
            var transactionInd = 0;

            int.TryParse(transactionIndStr, out transactionInd);
            int offset = 0;
            switch (transactionInd)
            {
                case 826:
                case 827:
                    offset = 2;
                    break;
                case 830:
                case 832:
                case 836:
                    offset = 93;
                    break;
                case 837:
                    offset = 103;
                    break;
                case 828:
                    break;
                case 829:
                    break;
                case 831:
                   break;
            }
            // Types with no known date position leave the content as it is.
            if (offset == 0)
                return Task.FromResult(dtaContent);

            // Offsets are relative to the record start: a record at 100 with type 830 has its date
            // at 193 to 198.
            var wrongDateStr = dtaContent.Substring(selectedRowIndx+ offset, 6);
            var correctedDate = calendar.GetNewDate(wrongDateStr);

            // The result is returned as an already completed task; no asynchronous work happens
            // here.
            return Task.FromResult(dtaContent.Remove(selectedRowIndx + offset, 6)
                .Insert(selectedRowIndx + offset, correctedDate));
        }


        void ExtractWrongValuta(HolidayCalendar calendar, int selectedRowIndx, string dtaContent)
        {
            var transactionIndStr = dtaContent.Substring(selectedRowIndx + 48, 3);
            var transactionInd = 0;

            int.TryParse(transactionIndStr, out transactionInd);
            int offset = 0;

            switch (transactionInd)
            {
                case 826:
                case 827:
                    offset = 2;
                    break;
                case 830:
                case 832:
                case 836:
                    offset = 93;
                    break;
                case 837:
                    offset = 103;
                    break;
                case 828:
                    break;
                case 829:
                    break;
                case 831:
                    break;
            }

            if (offset == 0)
                return;

            var wrongDateStr = dtaContent.Substring(selectedRowIndx + offset, 6);
            // ParseExact throws FormatException if those six characters are not a valid yyMMdd
            // date.
            var dt = DateTime.ParseExact(wrongDateStr, "yyMMdd", CultureInfo.InvariantCulture);
            calendar.AddPublicHoliday(dt);
        }
    }
}
