/*
 * Parses the AccountData text of a statement response into STMTTRNRS objects by plain text search
 * rather than with a markup parser. Get_STMTTRNRS cuts out the STMTRS block, reads the currency
 * line, and hands the account block to BANKACCTFROM.GetBankAcctFrom. It passes the transaction
 * list to GetStatementTransactionList, which splits it into STMTTRN blocks by regex. Each block is
 * read line by line, and its detail item list is split and read the same way. A single value is
 * taken from the first line whose trimmed start is the opening tag, with the tag text removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt
{
    public class AccountStatementDownloadResponse
    {
        public Result Result { get; set; }
        public string AccountId { get; set; }
        public string BankId { get; set; }

        /// <summary>
        /// Returns null when AccountData is null or empty. Returns an STMTTRNRS with STMTRS left
        /// null when no STMTRS text is extracted. Otherwise returns a filled STMTRS, whose fields
        /// stay null for any element that is absent.
        /// </summary>
        public STMTTRNRS Get_STMTTRNRS()
        {
            STMTTRNRS response = null;
            if (!string.IsNullOrEmpty(AccountData))
            {
                response = new STMTTRNRS();
                string tag = StringUtil.ExtractSubString(AccountData, "<STMTRS>", "</STMTRS>");                

                if (string.IsNullOrEmpty(tag))
                {
                    return response;
                }

                response.STMTRS = new STMTRS();

                // Lines are split on the newline only, and a trailing carriage return is removed
                // later by Trim. For example, a line of two spaces, <CURDEF>CHF and a carriage
                // return yields CHF.
                string currencyTag = tag
                                   .Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                                   .ToList()
                                   .FirstOrDefault(s => s.TrimStart().StartsWith("<CURDEF>"));

                if (!string.IsNullOrEmpty(currencyTag))
                {
                    response.STMTRS.CURDEF = currencyTag.Trim().Replace("<CURDEF>", "");
                }

                string tagList = StringUtil.ExtractSubString(tag, "<BANKACCTFROM>", "</BANKACCTFROM>");
                // The extracted account text is passed on even when it is empty; how that case is
                // handled rests with GetBankAcctFrom.
                response.STMTRS.BANKACCTFROM = BANKACCTFROM.GetBankAcctFrom(tagList);

                tagList = StringUtil.ExtractSubString(tag, "<BANKTRANLIST>",
                    "</BANKTRANLIST>");
                response.STMTRS.BANKTRANLIST = GetStatementTransactionList(tagList);
            }

            return response;
        }

        /// <summary>
        /// Returns null for null or empty input, and an empty list when the text holds no STMTTRN
        /// element. The lazy pattern pairs each opening tag with the nearest closing tag, and
        /// [\S\s] lets a match run across line breaks. Each match is therefore one whole
        /// transaction with its tags.
        /// </summary>
        private static List<STMTTRN> GetStatementTransactionList(string bankTranListTag)
        {
            List<STMTTRN> response = null;
            if (!string.IsNullOrEmpty(bankTranListTag))
            {
                response = new List<STMTTRN>();
                var matches = new Regex(@"<STMTTRN\>[\S\s]*?\<\/STMTTRN\>", 
                    RegexOptions.Multiline | RegexOptions.CultureInvariant).Matches(bankTranListTag);

                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        var stmtTrn = GetStatementTransaction(match.Value);
                        if (stmtTrn != null) response.Add(stmtTrn);
                    }
                    
                }

            }

            return response;
        }

        /// <summary>
        /// Searches the whole transaction text, nested detail items included, and keeps the first
        /// line found for each tag. The transaction's own TRNTYPE is used only if it comes before
        /// every detail item's TRNTYPE.
        /// </summary>
        private static STMTTRN GetStatementTransaction(string statementTransactionTag)
        {
            STMTTRN response = null;
            if (!string.IsNullOrEmpty(statementTransactionTag))
            {
                response = new STMTTRN();
                //tags

                var tagLines = statementTransactionTag
                                   .Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                                   .ToList();

                // Everything after the tag on the matched line becomes the value, kept as a string
                // with no parsing of dates or amounts. A closing tag on the same line would stay
                // in the value.
                string transTypeTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<TRNTYPE>"));

                if (!string.IsNullOrEmpty(transTypeTag))
                {
                    response.TRNTYPE = transTypeTag.Trim().Replace("<TRNTYPE>","");
                }

                string dtPostTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<DTPOSTED>"));

                if (!string.IsNullOrEmpty(dtPostTag))
                {
                    response.DTPOSTED = dtPostTag.Trim().Replace("<DTPOSTED>", "");
                }

                string dtUserTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<DTUSER>"));

                if (!string.IsNullOrEmpty(dtUserTag))
                {
                    response.DTUSER = dtUserTag.Trim().Replace("<DTUSER>", "");
                }

                string trnAmntTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<TRNAMT>"));

                if (!string.IsNullOrEmpty(trnAmntTag))
                {
                    response.TRNAMT = trnAmntTag.Trim().Replace("<TRNAMT>", "");
                }

                string balAmntTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<BALAMT>"));

                if (!string.IsNullOrEmpty(balAmntTag))
                {
                    response.BALAMT = balAmntTag.Trim().Replace("<BALAMT>", "");
                }

                string financialInstitutionTransIdTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<FITID>"));

                if (!string.IsNullOrEmpty(financialInstitutionTransIdTag))
                {
                    response.FITID = financialInstitutionTransIdTag.Trim().Replace("<FITID>", "");
                }

                // StartsWith on the full opening tag keeps prefixes apart: a line starting with
                // <MEMO2> doesn't match <MEMO>, because the character after MEMO differs.
                string memoTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<MEMO>"));

                if (!string.IsNullOrEmpty(memoTag))
                {
                    response.MEMO = memoTag.Trim().Replace("<MEMO>", "");
                }

                string memo2Tag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<MEMO2>"));

                if (!string.IsNullOrEmpty(memo2Tag))
                {
                    response.MEMO2 = memo2Tag.Trim().Replace("<MEMO2>", "");
                }

                // List
                string ubsDetailItemTagList = StringUtil.ExtractSubString(statementTransactionTag, "<UBS.DETAILITEMLIST>",
                    "</UBS.DETAILITEMLIST>");
                // GetUbsDetailItemList returns null for null or empty text, so a transaction whose
                // detail list extraction yields nothing keeps UBS_DETAILITEMLIST null.
                response.UBS_DETAILITEMLIST = GetUbsDetailItemList(ubsDetailItemTagList);
            }

            return response;
        }

        /// <summary>
        /// Follows the same scheme as GetStatementTransactionList. The pattern needs '&gt;' right
        /// after DETAILITEM, so the enclosing UBS.DETAILITEMLIST tags are not taken as items. The
        /// unescaped dot in the pattern matches any character.
        /// </summary>
        private static List<UBS_DETAILITEM> GetUbsDetailItemList(string detailListTag)
        {
            List<UBS_DETAILITEM> response = null;
            if (!string.IsNullOrEmpty(detailListTag))
            {
                response = new List<UBS_DETAILITEM>();
                var matches = new Regex(@"<UBS.DETAILITEM\>[\S\s]*?\<\/UBS.DETAILITEM\>", 
                    RegexOptions.Multiline | RegexOptions.CultureInvariant).Matches(detailListTag);
                
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        var detailItem = GetUbsDetailItem(match.Value);
                        if (detailItem != null) response.Add(detailItem);
                    }
                }
            }

            return response;
        }

        private static UBS_DETAILITEM GetUbsDetailItem(string ubsDetailItemTag)
        {
            UBS_DETAILITEM response = null;
            if (!string.IsNullOrEmpty(ubsDetailItemTag))
            {
                response = new UBS_DETAILITEM();
                //tags

                var tagLines = ubsDetailItemTag
                                    .Split(new[] {"\n"}, StringSplitOptions.RemoveEmptyEntries)
                                    .ToList();

                // The text passed in holds only this one item, so the TRNTYPE read below belongs
                // to the item itself.
                string bookingTextTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<BOOKINGTEXT>"));

                if (!string.IsNullOrEmpty(bookingTextTag))
                {
                    response.BOOKINGTEXT = bookingTextTag.Trim().Replace("<BOOKINGTEXT>", "");
                }

                string finalAmntTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<FINALAMT>"));

                if (!string.IsNullOrEmpty(finalAmntTag))
                {
                    response.FINALAMT = finalAmntTag.Trim().Replace("<FINALAMT>", "");
                }

                // <UBS.CURDEF> is distinct from the statement-level <CURDEF>, which only
                // Get_STMTTRNRS reads.
                string ubsCurDefTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.CURDEF>"));

                if (!string.IsNullOrEmpty(ubsCurDefTag))
                {
                    response.UBS_CURDEF = ubsCurDefTag.Trim().Replace("<UBS.CURDEF>", "");
                }

                string transTypeTag = tagLines.FirstOrDefault(s => s.TrimStart().StartsWith("<TRNTYPE>"));

                if (!string.IsNullOrEmpty(transTypeTag))
                {
                    response.TRNTYPE = transTypeTag.Trim().Replace("<TRNTYPE>", "");
                }
            }

            return response;
        }

        /// <summary>
        /// Raw response text that Get_STMTTRNRS parses; it must be set before that call.
        /// </summary>
        public string AccountData { get; set; }
    }


}
