/*
 * Corrects valuta dates in DTA payment content for payments the bank reported as errors. For each
 * error, DoCorrection finds the payment record whose reference appears in the 16 characters
 * starting 53 characters after the record start. It then reads the record's three-character type
 * at offset 48 to locate the record's six-character date. ExtractWrongValuta adds that date to the
 * shared HolidayCalendar as a public holiday, and ReplaceValuta then swaps it for the date the
 * calendar returns. Corrections build up in one string across errors, while the lookups read the
 * unchanged input.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
/// <summary>
/// This class corrects DTA if some banks has sent valuta date as Bank holiday (because national holiday calendar and national bank holiday calendar is different)
/// </summary>
public class DtaChecker
{
    IFtxLogManager _ftxLogger;
    LogType _logType;

    public DtaChecker(IFtxLogManager ftxLogger, LogType logType)
    {
        _ftxLogger = ftxLogger;
        _logType = logType;
    }

    /// <summary>
    /// Returns the corrected content, or an empty string as soon as one error's reference is not
    /// found, which drops the corrections already made for earlier errors. An empty error list
    /// returns the input unchanged.
    /// </summary>
    public async Task<string> DoCorrection(HolidayCalendar calendar, string dtaContent, List<ErrPaym> errors)
    {
        // Records are found by a preceding line break, so only records after one are searched.
        // AllIndexesOf throws ArgumentException if the content is null or whitespace.
        var allIndexes = AllIndexesOf(dtaContent, "\r\n01");
        var newContent = dtaContent;

        foreach (var err in errors)
        {
            int foundIndx = 0;
            int foundIndxOnePmt = -1;
            foreach (int item in allIndexes)
            {
                // Skipping the two line-break characters makes foundIndx point at the "01" record
                // code. For example, a match at 120 gives a record start of 122, so the reference
                // is searched in positions 175 to 190.
                foundIndx = item + 2;
                foundIndxOnePmt = dtaContent.IndexOf(err.PaymExtlRefNr, (foundIndx + 53), 16, StringComparison.Ordinal);
                if(foundIndxOnePmt != -1)
                {
                    break;
                }
            }
            if(foundIndxOnePmt == -1)
            {
                return string.Empty;
            }

            // The wrong date must be added as a holiday before ReplaceValuta asks the calendar for
            // a new date.
            ExtractWrongValuta(calendar, foundIndx, dtaContent);
            newContent = await ReplaceValuta(calendar, foundIndx, newContent, err);
            
            
        }
        return newContent;
    }

    public static List<int> AllIndexesOf(string str, string substr)
    {
        if (string.IsNullOrWhiteSpace(str) || string.IsNullOrWhiteSpace(substr))
        {
            throw new ArgumentException("String or substring is not specified.");
        }

        var indexes = new List<int>();
        int index = 0;

        while ((index = str.IndexOf(substr, index, StringComparison.Ordinal)) != -1)
        {
            // Moving forward by one character instead of the substring length also reports
            // overlapping matches. For "x\r\n01a\r\n01" the result is [1, 7].
            indexes.Add(index++);
        }

        return indexes;
    }

    Task<string> ReplaceValuta(HolidayCalendar calendar, int selectedRowIndx, string dtaContent, ErrPaym err)
    {
        string valutaType = dtaContent.Substring(selectedRowIndx + 48, 3);
        int valutaTypeNumber = 0;
        int.TryParse(valutaType, out valutaTypeNumber);
        int selectedIndex = 0;
        // Maps the record type to the date's offset in the record: 826 and 827 give 2, 830, 832
        // and 836 give 93, and 837 gives 103. A failed parse leaves 0.
        switch (valutaTypeNumber)
        {
            case 826:
            case 827:
                selectedIndex = 2;
                break;
            case 830:
            case 832:
                selectedIndex = 93;
                break;
            case 836:
                selectedIndex = 93;
                break;
            case 828:
                break;
            case 829:
                break;
            case 831:
                break;
            case 837:
                selectedIndex = 103;
                break;
            default:
                break;
        }
        // Types 828, 829 and 831, and any type that does not parse, have no date offset, so the
        // content is returned as it is.
        if (selectedIndex == 0)
        {
            return Task.FromResult(dtaContent);
        }

        // For example, a record start of 122 with type 830 reads the date from positions 215 to
        // 220.
        var dateStr = dtaContent.Substring((selectedRowIndx + selectedIndex), 6);
        var parsingDate = calendar.GetNewDate(dateStr);
        return Task.FromResult(dtaContent.Remove((selectedRowIndx + selectedIndex), 6).Insert((selectedRowIndx + selectedIndex), parsingDate));
    }

    /// <summary>
    /// Uses the same type-to-offset table as ReplaceValuta, so the two must change together.
    /// </summary>
    void ExtractWrongValuta(HolidayCalendar calendar, int selectedRowIndx, string dtaContent)
    {
        string valutaType = dtaContent.Substring(selectedRowIndx + 48, 3);
        int valutaTypeNumber = 0;
        int.TryParse(valutaType, out valutaTypeNumber);
        int selectedIndex = 0;
        switch (valutaTypeNumber)
        {
            case 826:
            case 827:
                selectedIndex = 2;
                break;
            case 830:
            case 832:
                selectedIndex = 93;
                break;
            case 836:
                selectedIndex = 93;
                break;
            case 828:
                break;
            case 829:
                break;
            case 831:
                break;
            case 837:
                selectedIndex = 103;
                break;
            default:
                break;
        }
        if (selectedIndex == 0)
        {
            return;
        }

        // ParseExact throws FormatException when the six characters are not a valid yyMMdd date,
        // and the exception passes out of DoCorrection.
        var holiday = DateTime.ParseExact(dtaContent.Substring((selectedRowIndx + selectedIndex), 6), "yyMMdd", CultureInfo.InvariantCulture);
        calendar.AddPublicHoliday(holiday);
    }
}
}
