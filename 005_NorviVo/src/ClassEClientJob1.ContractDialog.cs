/*
 * Shows the contract dialog for job codes 1 and 2 and then saves what the user entered. The UI
 * language comes from the command line, and the second variant also takes a bank code from the
 * contract folder name. DisplayContractDlg calls GetLanguage, and GetBcFromDBPath when asked,
 * before it builds the form. It saves only after the modal dialog has been closed.
 */
using System;
using System.Windows.Forms;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// Any exception, including one thrown while saving, ends in an error message box and does
        /// not reach Execute. The return value is always an empty string.
        /// </summary>
        private string DisplayContractDlg(bool isFtxCh)
        {
            // ReSharper disable once CatchAllClause
            try
            {
                // -1 is the bank code handed to the form whenever isFtxCh is false.
                int bcFromDBPath = -1;
                if (isFtxCh)
                {
                    bcFromDBPath = this.GetBcFromDBPath();
                }

                string language = this.GetLanguage();
                FormEbicsContract1 frm = new FormEbicsContract1(language);
                frm.SetJobParameter(this.jobNr, this.jobCode, this.jobDetail, this.contractXml, this.filename, this.modemIniString, bcFromDBPath, this.logPath, this.contractPath, this.logFileFullPath, this.ftxInstallPath);
                // ShowDialog blocks until the user closes the form, so the save call below sees
                // the final input.
                frm.ShowDialog();
                if (!isFtxCh)
                {
                    frm.SaveContractInFtxDb();
                }
                else
                {
                    frm.SaveContractDetailsInSwoxDll();
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return string.Empty;
        }

        /// <summary>
        /// Scans every command-line argument for one that starts with "-1=" and maps the next two
        /// letters case-insensitively. For example "-1=FR" yields "fr-FR". An unknown code such as
        /// "-1=es" is passed over, and with no match at all the result is null.
        /// </summary>
        private string GetLanguage()
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (string oneArg in args)
            {
                if (oneArg.Length >= 5 && oneArg.Substring(0, 3) == "-1=")
                {
                    switch (oneArg.Substring(3, 2).ToLower())
                    {
                        case "de":
                            return "de";
                        case "en":
                            return "en";
                        case "fr":
                            return "fr-FR";
                        case "it":
                            return "it";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the last folder name of contractPath as an integer. "C:\db\4835" gives 4835, while
        /// a non-numeric or empty name gives -1.
        /// </summary>
        private int GetBcFromDBPath()
        {
            string dirname = new System.IO.DirectoryInfo(this.contractPath).Name;
            if (string.IsNullOrEmpty(dirname))
            {
                return -1;
            }

            try
            {
                return Convert.ToInt32(dirname);
            }
            // ReSharper disable once CatchAllClause
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
