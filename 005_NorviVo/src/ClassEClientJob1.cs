/*
 * Runs one numbered job of a batch. Execute picks an upload, a download or the contract dialog
 * from jobCode. It chooses a DataType from jobCode, bc and the cached isUbsEbicsKeyDirect flag and
 * calls GenericUpload or GenericDownload, which report back through the success and nodata fields.
 * After the switch it handles ACK follow-ups, MT940 post-processing and the result text, and ends
 * with a result save and a wait on the native job state. The modem ini text supplies per-job order
 * types and FTXPARAM settings, and logging goes to a day-of-month file under logPath.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using NorviVo.RenvonorPartnerEbics1;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        private readonly string logPath;
        private readonly string ftxInstallPath;
        private string filenameDtaProtocol = string.Empty;
        /// <summary>
        /// Set when the object is built, so the start time that SaveJobResult stores is
        /// construction time, not the moment Execute runs.
        /// </summary>
        private readonly DateTime jobStart = DateTime.Now;
        /// <summary>
        /// Default result text, replaced at the end of Execute or in its catch.
        /// </summary>
        private string jobRcText = "Job not executed.";
        /// <summary>
        /// Log file path, fixed by the first WriteLog call and also passed along by SaveJobResult.
        /// </summary>
        private string zvdfLog = string.Empty;

        private readonly int jobNr;
        private readonly int jobCode;
        private readonly string contractPath;
        /// <summary>
        /// Not readonly, because Execute writes fixed job details for codes 221 to 223 and for the
        /// ZDF, Z53 and Z01 generic paths.
        /// </summary>
        private string jobDetail;
        private readonly string contractXml;
        /// <summary>
        /// Switched temporarily to ACK file names by SearchUnexpectedAck and by the ACK download in
        /// Execute, then restored.
        /// </summary>
        private string filename;

        private readonly string modemIniString;
        /// <summary>
        /// Bank code that drives the format choices in Execute and the zip handling in
        /// DisplayResponseDetail.
        /// </summary>
        private readonly int bc;
        private readonly string logFileFullPath;
        /// <summary>
        /// Set by SetJobToLocalJob. It makes both SaveJobResult overloads skip their native calls.
        /// </summary>
        private bool localJob_doNotSave;
        /// <summary>
        /// success and nodata are reset to true at the start of each Execute and updated by
        /// reference by the upload and download calls.
        /// </summary>
        private bool success = true;
        private bool nodata = true;
        private string errMsg = string.Empty;
        /// <summary>
        /// -1 means not yet determined. Execute sets it to 0 or 1, and for job codes from 10 up
        /// that value is kept for later runs of the same object.
        /// </summary>
        private int isUbsEbicsKeyDirect = -1;

        /// <summary>
        /// contractXml, filename and modemIniString stay null and bc stays 0 with this constructor.
        /// ReadDatabase and the modem ini lookups, which read those fields, therefore throw
        /// NullReferenceException.
        /// </summary>
        public ClassEClientJob1(int jobNr, int jobCode, string contractPath, string logPath, string ftxInstallPath)
        {
            this.jobNr = jobNr;
            this.jobCode = jobCode;
            this.contractPath = contractPath;
            this.logPath = logPath;
            this.ftxInstallPath = ftxInstallPath;
            this.jobDetail = string.Empty;
        }

        /// <summary>
        /// dbPath is stored as contractPath, which GetBcFromDBPath and the contract dialog read.
        /// </summary>
        public ClassEClientJob1(int jobNr, int jobCode, string jobDetail, string contractXml, string filename, string modemIniString, int bc, string logPath, string dbPath, string logFileFullPath, string ftxInstallPath)
        {
            this.jobNr = jobNr;
            this.jobCode = jobCode;
            this.jobDetail = jobDetail;
            this.contractXml = contractXml;
            this.filename = filename;
            this.modemIniString = modemIniString;
            this.bc = bc;
            this.logPath = logPath;
            this.contractPath = dbPath;
            this.logFileFullPath = logFileFullPath;
            this.ftxInstallPath = ftxInstallPath;
        }

        /// <summary>
        /// Runs one job. isFirstJob adds a start banner, isLastJob adds a logout note, and jobIndex
        /// is only logged. An exception inside the try is logged and saved with code 9 instead of
        /// propagating.
        /// </summary>
        internal void Execute(bool isFirstJob, bool isLastJob, int jobIndex)
        {
            // Cleared so this run can save its own result even when the object has run before.
            jobResultSaved = false;
            try
            {
                if (isFirstJob)
                {
                    WriteLog(string.Format("Start NorviVo\t\tVersion: {0}\r\n======================================", Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                }

                WriteLog(string.Format("Execute job #{0}.\r\n\t> Job: {1} (Id: {2})\r\n\t> Bank: {3}\r\n\t> Filename: {4}", jobIndex, jobCode, jobNr, bc, filename));

                string data = string.Empty;
                int subJobRc = -1;
                string subJobDesc = string.Empty;
                bool repeateErroneousCommand = false;
                // Both start true. A job that is stopped by an unexpected ACK keeps success true.
                this.success = nodata = true;
                this.errMsg = string.Empty;
                DataType usedDataType = DataType.Unknown;
                // For job codes from 10 up, the flag is looked up once, and only bc 230 can make
                // it 1. For example, bc 230 with host "UBSEBICS" gives 1, while bc 231 gives 0
                // without reading the contract. Codes below 10 reset it to 0 each time.
                if (jobCode >= 10 && this.isUbsEbicsKeyDirect == -1)
                {
                    this.isUbsEbicsKeyDirect = (this.bc == 230 && IsUbsEbicsKeyDirect()) ? 1 : 0;
                }
                else if (jobCode < 10)
                {
                    this.isUbsEbicsKeyDirect = 0;
                }

                switch (jobCode)
                {
                    // The contract dialog jobs return from inside the try. Neither SaveJobResult
                    // overload nor the closing log line runs for them.
                    case 1:
                    case 2:
                        WriteLog("Display Ctrct Dlg.");
                        data = this.DisplayContractDlg(jobCode == 2);
                        WriteLog("Ctrct Dlg closed.");
                        return;

                    case 100:
                        WriteLog(string.Format("Start upload DTA/LSV+. ({0})", this.filename));
                        // The first three bytes of the file decide between LSV+ and DTA.
                        usedDataType = this.GetDtaLsvPlusFileformat();
                        // With the flag set, pending ACK files are fetched first. If any arrives,
                        // the upload is skipped and the job is saved as a warning further down.
                        if (this.isUbsEbicsKeyDirect == 1)
                        {
                            repeateErroneousCommand = SearchUnexpectedAck(usedDataType);
                            if (repeateErroneousCommand)
                            {
                                break;
                            }
                        }

                        // The last argument is false only when the flag is 1.
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        // Clearing data here means the result step below treats the job as having
                        // produced no data.
                        data = string.Empty;
                        break;

                    case 101:
                        WriteLog(string.Format("Start upload MT101. ({0})", this.filename));
                        usedDataType = DataType.MT101;
                        if (this.isUbsEbicsKeyDirect == 1)
                        {
                            repeateErroneousCommand = SearchUnexpectedAck(usedDataType);
                            if (repeateErroneousCommand)
                            {
                                break;
                            }
                        }

                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    // Codes 105 and 114 both upload DTA without signature under the same type.
                    case 105:
                    case 114:
                        WriteLog(string.Format("Start upload DTA without MAC. ({0})", this.filename));
                        usedDataType = DataType.DtaOhneUnterschrift;
                        if (this.isUbsEbicsKeyDirect == 1)
                        {
                            repeateErroneousCommand = SearchUnexpectedAck(usedDataType);
                            if (repeateErroneousCommand)
                            {
                                break;
                            }
                        }

                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    // Codes 111 to 142 upload without the unexpected-ACK check, even when the flag
                    // is set.
                    case 111:
                        WriteLog(string.Format("Start upload DTA Eilzahlungen. ({0})", this.filename));
                        usedDataType = DataType.DtaEil;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 115:
                        WriteLog(string.Format("Start upload DTA Dispo. ({0})", this.filename));
                        usedDataType = DataType.DtaDispo;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 118:
                        WriteLog(string.Format("Start upload DTA Einzel. ({0})", this.filename));
                        usedDataType = DataType.DtaEinzel;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 119:
                        WriteLog(string.Format("Start upload DTA Einzel-Express. ({0})", this.filename));
                        usedDataType = DataType.DtaEinzelExpress;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 120:
                        WriteLog(string.Format("Start upload DTA Test. ({0})", this.filename));
                        usedDataType = DataType.DtaTest;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 129:
                        WriteLog(string.Format("Start upload pain.008. ({0})", this.filename));
                        usedDataType = DataType.pain008;
                        // pain.008 and pain.001 uploads pass true whatever the flag is.
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, true);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    // Picks the pain.001 type from bc, and for some banks from the file's
                    // namespace. For the first six listed codes, ch.02 gives pain001_ch and
                    // 001.001.03 gives pain001_001_003_xic. Everything else there, including
                    // Unknown, gives pain001_003_03_cct, while pain.001.001.02 stops the job.
                    case 130:
                        switch (this.bc)
                        {
                            case 761:
                            case 769:
                            case 781:
                            case 784:
                            case 788:
                            case 8710:
                                Pain001Version pain = this.GetDetailedPain001Version(this.filename);
                                switch (pain)
                                {
                                    // Reached only for the first six listed bank codes. Other
                                    // banks never reject this version here.
                                    case Pain001Version.pain_001_001_02:
                                        // Thrown inside the outer try, so the catch below
                                        // records the job as an error with the exception text.
                                        throw new Exception("Unsupported data type 'pain.001.001.02'.");
                                    case Pain001Version.pain_001_001_03_ch_02:
                                        usedDataType = DataType.pain001_ch;
                                        break;
                                    case Pain001Version.pain_001_001_03:
                                        usedDataType = DataType.pain001_001_003_xic;
                                        break;
                                    case Pain001Version.pain_001_003_03:
                                        usedDataType = DataType.pain001_003_03_cct;
                                        break;
                                    default:
                                        usedDataType = DataType.pain001_003_03_cct;
                                        break;
                                }

                                break;
                            // bc 8836 uses the xic type for both 001.001.03 variants and cct for
                            // anything else.
                            case 8836:
                                Pain001Version pain2 = this.GetDetailedPain001Version(this.filename);
                                if (pain2 == Pain001Version.pain_001_001_03 || pain2 == Pain001Version.pain_001_001_03_ch_02)
                                {
                                    usedDataType = DataType.pain001_001_003_xic;
                                }
                                else
                                {
                                    usedDataType = DataType.pain001_003_03_cct;
                                }

                                break;

                            // These listed codes always get the cct type without reading the file.
                            case 21050000:
                            case 30030880:
                            case 37010050:
                            case 50040099:
                            case 50060400:
                            case 50130600:
                                usedDataType = DataType.pain001_003_03_cct;
                                break;

                            // Other codes from 1 to 90000 get pain001_ch, and anything larger or
                            // non-positive gets cct. For example, bc 4835 gives pain001_ch and bc
                            // 12345678 gives cct.
                            default:
                                if (this.bc >= 1 && this.bc <= 90000)
                                {
                                    usedDataType = DataType.pain001_ch;
                                }
                                else
                                {
                                    usedDataType = DataType.pain001_003_03_cct;
                                }

                                break;
                        }

                        WriteLog(string.Format("Start upload pain.001. ({0})", this.filename));
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, true);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 131:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_IZV;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 132:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_DTE;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 133:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_IZG;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 134:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_IZL;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 135:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_ECS;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 136:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_POZ;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 137:
                        WriteLog(string.Format("Start upload DTAUS. ({0})", this.filename));
                        usedDataType = DataType.DtAus_DTV;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 139:
                        WriteLog(string.Format("Start upload FZ01 (UBS VE data). ({0})", this.filename));
                        usedDataType = DataType.UbsFz01;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 140:
                        WriteLog(string.Format("Start upload DTAZV. ({0})", this.filename));
                        usedDataType = DataType.DtAzv_AZV;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 141:
                        WriteLog(string.Format("Start upload GT836. ({0})", this.filename));
                        usedDataType = DataType.GT836;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 142:
                        WriteLog(string.Format("Start upload MTD10. ({0})", this.filename));
                        usedDataType = DataType.MTD10;
                        data = this.GenericUpload(usedDataType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 200:
                        WriteLog(string.Format("Start download MT940. ({0})", this.filename));
                        // bc 1 and 9000 get the TIFF variant. bc 230 gets MT940_ZK3 when the flag
                        // is 0 and plain MT940 when it is 1, and every other bank gets MT940.
                        switch (this.bc)
                        {
                            case 1:
                            case 9000:
                                usedDataType = DataType.mt90_mitTiff;
                                break;
                            case 230:
                                usedDataType = (this.isUbsEbicsKeyDirect == 0 ? DataType.MT940_ZK3 : DataType.MT940);
                                break;
                            default:
                                usedDataType = DataType.MT940;
                                break;
                        }

                        // subJobRc and subJobDesc are filled by each download but not read later
                        // in Execute.
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 201:
                        WriteLog(string.Format("Start download ESR. ({0})", this.filename));
                        // Only bc 230 without the flag gets the ZK5 variant. All other cases get
                        // plain Esr.
                        usedDataType = (this.bc == 230 && this.isUbsEbicsKeyDirect == 0 ? DataType.Esr_ZK5 : DataType.Esr);
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 204:
                        WriteLog(string.Format("Start download MT571. ({0})", this.filename));
                        usedDataType = DataType.MT571;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 211:
                        WriteLog(string.Format("Start download Ex.Rates. ({0})", this.filename));
                        // bc 230 without the flag gets Devisen_ZX1, and all others get Devisen.
                        usedDataType = (this.bc == 230 && this.isUbsEbicsKeyDirect == 0 ? DataType.Devisen_ZX1 : DataType.Devisen);
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 212:
                    case 213:
                    case 216:
                        WriteLog(string.Format("Start download protocol FT63/DTA Ptk. ({0})", this.filename));
                        // Codes 212, 213 and 216 all download the FT63 protocol.
                        usedDataType = DataType.FT63;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 218:
                        WriteLog(string.Format("Start download intradays. ({0})", this.filename));
                        // bc 230 without the flag gets the ZK4 intraday variant.
                        usedDataType = (this.bc == 230 && this.isUbsEbicsKeyDirect == 0 ? DataType.MT942Intra_ZK4 : DataType.MT942Intra);
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 220:
                        WriteLog(string.Format("Start download MT942 VM. ({0})", this.filename));
                        usedDataType = DataType.MT942Vm;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 221:
                        WriteLog(string.Format("Start download e-dokuments. ({0})", this.filename));
                        // jobDetail is overwritten before the download. When the flag is 1, the
                        // download goes through DownloadUsingJobDetail with this value.
                        this.jobDetail = "0:ES01";
                        usedDataType = (this.isUbsEbicsKeyDirect == 1 ? DataType.DownloadUsingJobDetail : DataType.EDoc);
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 222:
                        WriteLog(string.Format("Start download LSV rekap and error list. ({0})", this.filename));
                        // Codes 222 and 223 differ only in the fixed jobDetail they set.
                        this.jobDetail = "1:DD02";
                        usedDataType = DataType.DownloadUsingJobDetail;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 223:
                        WriteLog(string.Format("Start download LSV avis. ({0})", this.filename));
                        this.jobDetail = "1:DD03";
                        usedDataType = DataType.DownloadUsingJobDetail;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 229:
                        WriteLog(string.Format("Start download MT515. ({0})", this.filename));
                        usedDataType = DataType.MT515;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 230:
                        WriteLog(string.Format("Start download MT571 and/or MT535. ({0})", this.filename));
                        // Only bc 781 uses the ZW2 variant.
                        switch (this.bc)
                        {
                            case 781:
                                usedDataType = DataType.MT535_ZW2;
                                break;
                            default:
                                usedDataType = DataType.MT535;
                                break;
                        }

                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 231:
                        WriteLog(string.Format("Start download MT536. ({0})", this.filename));
                        usedDataType = DataType.MT536;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 241:
                        WriteLog(string.Format("Start download pain.002 protocoll. ({0})", this.filename));
                        usedDataType = DataType.pain002_ch;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 243:
                        WriteLog(string.Format("Start download camt.053 as ZIP. ({0})", this.filename));
                        // bc 1 and 9000 get TIFF. bc 230 gets XML without the flag and ZIP with
                        // it. 700, 778 and 80000 get XML, and every other bank gets ZIP.
                        switch (this.bc)
                        {
                            case 1:
                            case 9000:
                                usedDataType = DataType.camt_053_mitTiff;
                                break;
                            case 230:
                                usedDataType = (this.isUbsEbicsKeyDirect == 0 ? DataType.camt_053_xml : DataType.camt_053_zip);
                                break;
                            case 700:
                            case 778:
                            case 80000:
                                usedDataType = DataType.camt_053_xml;
                                break;
                            default:
                                usedDataType = DataType.camt_053_zip;
                                break;
                        }

                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 244:
                        WriteLog(string.Format("Start download camt.054 as ZIP ({0})", this.filename));
                        // Same choice as job 243, plus bc 781 and 784, which get camt_054_ZS2.
                        switch (this.bc)
                        {
                            case 1:
                            case 9000:
                                usedDataType = DataType.camt_054_mitTiff;
                                break;
                            case 230:
                                usedDataType = (this.isUbsEbicsKeyDirect == 0 ? DataType.camt_054_xml : DataType.camt_054_zip);
                                break;
                            case 781:
                            case 784:
                                usedDataType = DataType.camt_054_ZS2;
                                break;
                            case 700:
                            case 778:
                            case 80000:
                                usedDataType = DataType.camt_054_xml;
                                break;
                            default:
                                usedDataType = DataType.camt_054_zip;
                                break;
                        }

                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 247:
                        WriteLog(string.Format("Start download camt.052 as ZIP ({0})", this.filename));
                        // XML for bc 80000 and for bc 230 without the flag, ZIP otherwise.
                        usedDataType = (this.bc == 80000 || (this.bc == 230 && this.isUbsEbicsKeyDirect == 0) ? DataType.camt_052_xml : DataType.camt_052_zip);
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 248:
                        WriteLog(string.Format("Start download HAC protocoll. ({0})", this.filename));
                        usedDataType = DataType.HAC;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 249:
                        WriteLog(string.Format("Start download MT566. ({0})", this.filename));
                        usedDataType = DataType.MT566;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 250:
                        WriteLog(string.Format("Start download MT320. ({0})", this.filename));
                        usedDataType = DataType.MT320;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 252:
                        WriteLog(string.Format("Start download MT330. ({0})", this.filename));
                        usedDataType = DataType.MT330;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 253:
                        WriteLog(string.Format("Start download MT350. ({0})", this.filename));
                        usedDataType = DataType.MT350;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 254:
                        WriteLog(string.Format("Start download MT590. ({0})", this.filename));
                        usedDataType = DataType.MT590;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 255:
                        WriteLog(string.Format("Start download MT900. ({0})", this.filename));
                        usedDataType = DataType.MT900;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 256:
                        WriteLog(string.Format("Start download MT910. ({0})", this.filename));
                        usedDataType = DataType.MT910;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 257:
                        WriteLog(string.Format("Start download MT300. ({0})", this.filename));
                        usedDataType = DataType.MT300;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 258:
                        WriteLog(string.Format("Start download MT940 SWIFT (known as MT940 over MT5xx). ({0})", this.filename));
                        usedDataType = DataType.MT940_ZB2;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 998:
                        WriteLog(string.Format("Start download using jobDetail:'{0}'. ({1})", this.jobDetail, this.filename));
                        // Uses jobDetail exactly as passed to the constructor.
                        usedDataType = DataType.DownloadUsingJobDetail;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    // Order type and direction come from the "<jobNr>.EBICS" modem ini entry. A
                    // missing or too-short entry throws into the catch below.
                    case 138:
                    case 259:
                        string orderType;
                        bool isReceive;
                        this.GetEbicsJob(this.jobNr, this.modemIniString, out orderType, out isReceive);
                        if (isReceive)
                        {
                            usedDataType = DataType.GenericEbicsDownload;
                            // With the flag set, order types ZDF, Z53 and Z01 are mapped to fixed
                            // types and jobDetail values.
                            if (this.isUbsEbicsKeyDirect == 1)
                            {
                                bool knownOrderType = false;
                                switch (orderType)
                                {
                                    case "ZDF":
                                        this.jobDetail = "0:ES01";
                                        usedDataType = DataType.EDoc;
                                        knownOrderType = true;
                                        WriteLog(string.Format("Start download E-Docs using jobDetail:'{0}'. ({1})", this.jobDetail, this.filename));
                                        break;
                                    case "Z53":
                                        this.jobDetail = "0:____";
                                        usedDataType = DataType.camt_053_xml;
                                        knownOrderType = true;
                                        WriteLog(string.Format("Start download camt.053 using jobDetail:'{0}'. ({1})", this.jobDetail, this.filename));
                                        break;
                                    case "Z01":
                                        this.jobDetail = "0:____";
                                        usedDataType = DataType.pain002_ch;
                                        knownOrderType = true;
                                        WriteLog(string.Format("Start download pain.002 (ch) using jobDetail:'{0}'. ({1})", this.jobDetail, this.filename));
                                        break;
                                }

                                if (knownOrderType)
                                {
                                    data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                                }
                                else
                                {
                                    // Order types not mapped above use the same string-based
                                    // download as without the flag.
                                    WriteLog(string.Format("Start generic download ordertype {0}. ({1})", orderType, this.filename));
                                    data = this.GenericDownload(orderType, ref this.success, ref this.nodata, true, false, out subJobRc, out subJobDesc, -1, false);
                                }
                            }
                            else
                            {
                                WriteLog(string.Format("Start generic download ordertype {0}. ({1})", orderType, this.filename));
                                data = this.GenericDownload(orderType, ref this.success, ref this.nodata, true, false, out subJobRc, out subJobDesc, -1, false);
                            }

                            WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                            data = string.Empty;
                            // This break leaves the switch, so the upload below runs only for
                            // entries that are not marked as receive.
                            break;
                        }

                        // Send entries are uploaded by their order type string.
                        usedDataType = DataType.GenericEbicsUpload;
                        WriteLog(string.Format("Start generic upload ordertype {0}. ({1})", orderType, this.filename));
                        data = this.GenericUpload(orderType, ref this.success, ref this.nodata, this.isUbsEbicsKeyDirect != 1);
                        WriteLog(string.Format("End of upld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 260:
                        WriteLog(string.Format("Start download HPD bank parameters. ({0})", this.filename));
                        usedDataType = DataType.HPD;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 261:
                        WriteLog(string.Format("Start download camt.054 (ZIP) ESR. ({0})", this.filename));
                        usedDataType = DataType.camt_054_Raiff_Zip_ESR;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 262:
                        WriteLog(string.Format("Start download camt.054 (ZIP) LSV. ({0})", this.filename));
                        usedDataType = DataType.camt_054_Raiff_Zip_LSV;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 263:
                        WriteLog(string.Format("Start download camt.054 (ZIP) Belastungsanzeigen. ({0})", this.filename));
                        usedDataType = DataType.camt_054_Raiff_Zip_Belastungen;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 264:
                        WriteLog(string.Format("Start download camt.054 (ZIP) sonstige Gutschriften. ({0})", this.filename));
                        usedDataType = DataType.camt_054_Raiff_Zip_SonsGutschr;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 265:
                        WriteLog(string.Format("Start download LSV V11. ({0})", this.filename));
                        usedDataType = DataType.Lsv_V11;
                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    case 266:
                        WriteLog(string.Format("Start download camt.054 ESR as XML ({0})", this.filename));
                        switch (this.bc)
                        {
                            case 781:
                                usedDataType = DataType.camt_054_xml;
                                break;
                            default:
                                usedDataType = DataType.camt_054_xml;
                                break;
                        }

                        data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                        WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                        data = string.Empty;
                        break;

                    default:
                        // Thrown into the catch, so an unknown code is saved as an error result
                        // with code 9.
                        throw new Exception(string.Format("Unknown job ({0}).", jobCode));
                }

                // Job endes here.
                if (repeateErroneousCommand)
                {
                    // An unexpected ACK saves code 9 and returns before the final SaveJobResult
                    // wait.
                    WriteLog("Job executed NOT successful: Unexpected ACK received.");
                    this.SaveJobResult(9, "Warning!!! Unexpected ACK-File received.");
                    return;
                }
                else
                {
                    WriteLog(this.success ? "Job executed successful." : "Job executed NOT successful.");
                    if (this.success)
                    {
                        if (this.isUbsEbicsKeyDirect == 1)
                        {
                            var origFilename = this.filename;
                            this.filename += ".ACK";
                            // filenameDtaProtocol keeps the ".ACK" name after filename is
                            // restored.
                            this.filenameDtaProtocol = this.filename;

                            switch (usedDataType)
                            {
                                case DataType.Dta:
                                case DataType.LsvPlus:
                                case DataType.DtaOhneUnterschrift:
                                case DataType.MT101:
                                    WriteLog(string.Format("Start download ACK file for.", this.filename));
                                    // This download updates success and nodata by reference. Code
                                    // 1 is saved right after it either way.
                                    data = this.GenericDownload(usedDataType, ref this.success, ref this.nodata, true, out subJobRc, out subJobDesc);
                                    WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}; message: {2}", this.success ? "true" : "false", this.nodata ? "true" : "false", data.Length > 0 ? "empty" : data));
                                    data = string.Empty;
                                    break;
                            }

                            this.filename = origFilename;
                            // Because a result is now saved, later save calls in this run only
                            // log.
                            this.SaveJobResult(SubJobRcDownloadOk, "000000 (EBICS_OK)");
                        }

                        // For bc 8525 MT940 downloads, the account lines get the bank code
                        // prefixed by MergeBc2MT940.
                        if (this.bc == 8525 && usedDataType == DataType.MT940)
                        {
                            this.MergeBc2MT940(this.filename, this.bc);
                        }
                    }

                    // Only log entries are written here; no logout call is made.
                    if (isLastJob)
                    {
                        WriteLog("Execute Logout..");
                        WriteLog("Logout done.");
                    }

                    // Without data, the result text becomes "No data." on success, or the error
                    // message collected by the transfer.
                    if (string.IsNullOrEmpty(data))
                    {
                        WriteLog("Got NO data.");
                        if (this.success)
                        {
                            this.jobRcText = "No data.";
                        }
                        else
                        {
                            this.jobRcText = this.errMsg;
                        }
                    }
                    else
                    {
                        WriteLog(string.Format("Got data: length {0}. ('{1}'..)", data.Length, data.Length > 300 ? data.Substring(0, 300) : data));
                        // SaveData writes according to jobCode. For job 100 the file it returns
                        // becomes the protocol file name.
                        var fileOrAny = this.SaveData(data);
                        if (this.jobCode == 100)
                        {
                            this.filenameDtaProtocol = fileOrAny;
                        }

                        if (this.success)
                        {
                            this.jobRcText = "Success";
                        }
                        else
                        {
                            this.jobRcText = this.errMsg;
                        }
                    }
                }
            }
            catch (Exception inv1)
            {
                // The full exception text becomes the job result text, saved as an error unless
                // a sub-step has already saved a result.
                this.jobRcText = inv1.Message + "\r\n\r\n" + inv1.ToString();
                WriteLog("Error. Exception: " + this.jobRcText);
                this.SaveJobResult(SubJobRcError, this.jobRcText);
            }

            // Reached after normal completion or a caught error. For a job that is not local, it
            // blocks until the native job state leaves 3.
            this.SaveJobResult();
            WriteLog("End CmfrtLnk: Job result saved.\r\n------------\r\n\r\n");
        }

        /// <summary>
        /// Always reports fixed OK values and does not look at any exchange.
        /// </summary>
        internal void GetEbicsReturnCodes(out string reportTextCode, out string reportTextText, out string bodyReturnCode)
        {
            reportTextCode = "000000";
            reportTextText = "[EBICS_OK] - 'Fake'";
            bodyReturnCode = "000000";
        }

        /// <summary>
        /// The ini text is split on newlines, and each line is split at its first '=' into key
        /// and value. Any extra '=' stays part of the value.
        /// </summary>
        private void GetEbicsJob(int jobNr, string modemIniString, out string orderType, out bool isReceive)
        {
            // Normalises CRLF and lone CR to LF before splitting into lines.
            modemIniString = modemIniString.Replace("\r\n", "\n").Replace("\r\n", "\n").Replace("\r", "\n");
            string[] allLines = modemIniString.Split(new[] {'\n'});
            // The key is the job number plus ".EBICS", for example "17.EBICS". The first matching
            // line wins.
            string findEntry = string.Format("{0}.EBICS", jobNr);
            for (int i = 0; i < allLines.Length; i++)
            {
                int sep = allLines[i].IndexOf('=');
                if (sep >= 0 && allLines[i].Substring(0, sep) == findEntry)
                {
                    string value = allLines[i].Substring(sep + 1);
                    // Values shorter than eight characters are rejected.
                    if (value.Length < 8)
                    {
                        throw new Exception(string.Format("Invalid Modem.Ini entry: {0}={1}", findEntry, value));
                    }

                    // Any value not starting with "RCV" counts as a send.
                    isReceive = value.Substring(0, 3) == "RCV";
                    // The order type runs from index 4 up to, but not including, the last
                    // character. For example, "RCV_Z53_" gives order type "Z53".
                    orderType = value.Substring(4, value.Length - 5);
                    return;
                }
            }

            // Reaching the end without a match throws, unlike GetFtxParam.
            throw new Exception(string.Format("Cannot find Modem.ini Entry {0}=...", findEntry));
        }

        /// <summary>
        /// Finds the first line starting with "&lt;jobNr&gt;.FTXPARAM=" and returns the rest of it.
        /// A line with nothing after "=" is not matched. With no match, ftxParam stays empty and no
        /// error is raised.
        /// </summary>
        private void GetFtxParam(int jobNr, string modemIniString, out string ftxParam)
        {
            ftxParam = string.Empty;
            modemIniString = modemIniString.Replace("\r\n", "\n").Replace("\r\n", "\n").Replace("\r", "\n");
            string[] allLines = modemIniString.Split(new[] {'\n'});
            string findEntry = string.Format("{0}.FTXPARAM=", jobNr);
            for (int i = 0; i < allLines.Length; i++)
            {
                if (allLines[i].Length > findEntry.Length && allLines[i].Substring(0, findEntry.Length) == findEntry)
                {
                    ftxParam = allLines[i].Substring(findEntry.Length);
                    return;
                }
            }
        }

        /// <summary>
        /// Rewrites the MT940 file in code page 1252. Each ":25:" line without a '/' becomes
        /// ":25:&lt;bc&gt;/...", so ":25:123456" with bc 8525 becomes ":25:8525/123456". Lines that
        /// already contain '/' are kept unchanged.
        /// </summary>
        private void MergeBc2MT940(string filename, int bc)
        {
            string content = string.Empty;
            StringBuilder newContent;
            using (StreamReader reader = new StreamReader(filename, System.Text.Encoding.GetEncoding(1252)))
            {
                content = reader.ReadToEnd();
            }

            // Splitting on '\n' keeps any '\r'. Every piece, including the empty one after a final
            // newline, gets "\n" appended, so the file gains one trailing newline.
            string[] lines = content.Split(new[] {'\n'}, StringSplitOptions.None);
            newContent = new StringBuilder(content.Length + 1000);
            foreach (string line in lines)
            {
                // Length > 5 requires at least two characters after ":25:".
                if (line.Length > 5 && line.Substring(0, 4) == ":25:" && line.IndexOf('/') < 0)
                {
                    newContent.Append(line.Replace(":25:", string.Format(":25:{0}/", bc)) + "\n");
                }
                else
                {
                    newContent.Append(line + "\n");
                }
            }

            // The file is deleted and then written anew, not edited in place.
            File.Delete(filename);
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.GetEncoding(1252)))
            {
                writer.Write(newContent.ToString());
            }
        }

        private bool SearchUnexpectedAck(DataType usedDataType)
        {
            bool repeateErroneousCommand = false;
            if (this.isUbsEbicsKeyDirect != 1)
            {
                return repeateErroneousCommand;
            }

            var origFilename = this.filename;
            var newFilename = this.filename + ".(unexpected).{0}.ACK";
            int searchIndex = 0;
            // Existing numbered names are skipped, and each free name is tried until a download
            // reports no data. For example: 001 exists, 002 receives an ACK, 003 receives nothing,
            // so the loop stops and returns true.
            while (true)
            {
                searchIndex++;
                // this.filename is switched so the download writes into the numbered name, and it
                // is restored right after.
                this.filename = string.Format(newFilename, searchIndex.ToString("000"));
                if (!File.Exists(this.filename))
                {
                    bool success = true;
                    bool nodata = true;
                    bool gotData = false;
                    int subJobRc = -1;
                    string subJobDesc = string.Empty;
                    switch (usedDataType)
                    {
                        case DataType.Dta:
                        case DataType.DtaOhneUnterschrift:
                        case DataType.LsvPlus:
                        case DataType.MT101:
                            WriteLog(string.Format("Start download unexpected ACK file.", this.filename));
                            this.GenericDownload(usedDataType, ref success, ref nodata, gotData, out subJobRc, out subJobDesc);
                            WriteLog(string.Format("End of dnld. (success: {0}; nodata: {1}", success ? "true" : "false", nodata ? "true" : "false"));
                            break;
                    }

                    this.filename = origFilename;
                    if (nodata)
                    {
                        // No more ACK file of this type available, Last file name found.
                        break;
                    }

                    repeateErroneousCommand = true;
                }
            }

            return repeateErroneousCommand;
        }

        /// <summary>
        /// Reads the first three bytes of the upload file as ASCII. "875" means LSV+. Anything
        /// else, including a file shorter than three bytes, means DTA.
        /// </summary>
        private DataType GetDtaLsvPlusFileformat()
        {
            string id = null;
            using (FileStream stream = new FileStream(this.filename, FileMode.Open, FileAccess.Read))
            {
                BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Default);
                byte[] idByteArr = reader.ReadBytes(3);
                reader.Close();
                id = System.Text.Encoding.ASCII.GetString(idByteArr);
            }

            if (id == "875")
            {
                return DataType.LsvPlus;
            }
            else
            {
                return DataType.Dta;
            }
        }

        /// <summary>
        /// Does nothing for a local job. Otherwise it polls the native job state every 100 ms until
        /// the state is no longer 3, with no time limit.
        /// </summary>
        private void SaveJobResult()
        {
            if (this.localJob_doNotSave)
            {
                return;
            }

            int jobState = ClassNativeMethods.GetEbicsJobState();
            while (jobState == 3) // JOB_STATE.RUN
            {
                System.Threading.Thread.Sleep(100);
                jobState = ClassNativeMethods.GetEbicsJobState();
            }
        }

        /// <summary>
        /// Only job 100 (an XML protocol) and jobs 200 and 201 (appended text) write data. Every
        /// other code returns an empty string.
        /// </summary>
        private string SaveData(string data)
        {
            string fileOrAny = string.Empty;
            switch (this.jobCode)
            {
                case 100:
                    WriteLog("Protocol:\r\n" + data);
                    fileOrAny = this.SaveXmlFileAsDtaPtk(data);
                    break;

                case 200:
                case 201:
                    fileOrAny = this.SaveAsciiFile(data);
                    break;
            }

            return fileOrAny;
        }

        /// <summary>
        /// Parses data as XML and saves it beside the job file under the first free name
        /// "ALV.&lt;name&gt;.NNN.xml". For example, "pay.dta" gives "ALV.pay.dta.000.xml", or
        /// ".001" if that name exists. Invalid XML throws XmlException.
        /// </summary>
        private string SaveXmlFileAsDtaPtk(string data)
        {
            FileInfo fileInfo = new FileInfo(this.filename);
            string newFileNameForm = Path.Combine(fileInfo.DirectoryName, string.Format("ALV.{0}", fileInfo.Name) + ".{0}.xml");
            int searchIndex = 0;
            string newFilename = string.Empty;
            // The search ends after index 999998 even if that name exists, in which case Save
            // overwrites it.
            do
            {
                newFilename = string.Format(newFileNameForm, searchIndex.ToString("000"));
                searchIndex++;
            }
            while (System.IO.File.Exists(newFilename) && searchIndex < 999999);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(data);
            doc.Save(newFilename);
            return newFilename;
        }

        private string SaveAsciiFile(string data)
        {
            // true opens the file in append mode, creating it when absent, so repeated runs add to
            // the same file.
            StreamWriter writer = new StreamWriter(this.filename, true, System.Text.Encoding.GetEncoding(1252));
            writer.Write(data);
            writer.Close();
            writer.Dispose();
            return this.filename;
        }

        internal string GetJobLogPath()
        {
            return this.logPath;
        }

        /// <summary>
        /// The log path is computed on the first call from the current day of month and kept for
        /// the object's lifetime. A job running past midnight keeps logging to the first day's
        /// file.
        /// </summary>
        private void WriteLog(string logLine)
        {
            if (string.IsNullOrEmpty(this.zvdfLog))
            {
                this.zvdfLog = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
            }

            ClassLogger.WriteLog(logLine, this.zvdfLog);
        }

        /// <summary>
        /// Requires contractXml to be longer than four characters and passes it without its last
        /// four to ClassClientConfiguration, so "abcdWXYZ" becomes "abcd". The configuration is
        /// then loaded before it is returned.
        /// </summary>
        private ClassClientConfiguration ReadDatabase()
        {
            if (this.contractXml.Length <= 4)
            {
                throw new Exception("Invalid contract. E.g. the contract is not in the correct initialized state.");
            }

            ClassClientConfiguration newClientConfiguration = new ClassClientConfiguration(this.contractXml.Substring(0, this.contractXml.Length - 4));
            newClientConfiguration.LoadConfigData();
            return newClientConfiguration;
        }
    }
}
