/*
 * Sobaco account list outcome: an ExeResult, the account strings, the account list file's metadata
 * and its full path.
 */
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    public class AccountListResult
    {
        /// <summary>
        /// Result starts as a new ExeResult, whose own Result is also created, so
        /// Result.Result.ResultCode can be set at once; Accounts and AccountListFile start null.
        /// </summary>
        public AccountListResult()
        {
            Result = new ExeResult();
        }

        public ExeResult Result { get; set; }
        public List<string> Accounts { get; set; }
        public FileInfoDTO AccountListFile { get; set; }

        /// <summary>
        /// Path to file with list of accounts
        /// </summary>
        public string AccountListFileFullPath { get; set; }
    }
}
