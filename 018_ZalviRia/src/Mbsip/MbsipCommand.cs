/*
 * These classes model commands of a text protocol. An abstract base holds the command keyword;
 * five shape classes add what each kind of exchange needs; small subclasses fix the keyword in
 * their constructors. Type2 carries only the keyword and its reply. Type3 adds one string
 * argument, which subclasses expose under their own property name. Type4 loads a file and
 * compresses it for sending, while Type5 takes compressed bytes, expands them using the stated
 * size and saves them. These classes only read ResponseParameters, and several properties use the
 * elements from index 1 onward. Compression goes through MbsipUtil with
 * MbsipClientEngine.COMPRESS_LIMIT.
 */
using System;
using System.Text;

namespace ZalviRia.Mbsip
{
    #region abstract
    /// <summary>
    /// Holds the keyword that each concrete command assigns in its constructor; Type1 never exposes
    /// it.
    /// </summary>
    abstract class MbsipCommand
    {
        protected string _CommandString = null;
    }
    #endregion

    #region command classes

    #region MbsipCommandType1
    /// <summary>
    /// Has no keyword accessor and carries only an Info string; MbsipReadServerAnnouncement is
    /// built on it.
    /// </summary>
    class MbsipCommandType1 : MbsipCommand
    {
        public string Info = null;
    }
    #endregion

    #region MbsipCommandType2
    /// <summary>
    /// Keyword-only shape: the outcome is read from ResponseParameters and MbsReply, which start as
    /// null and MbsipReplay.Null until something assigns them.
    /// </summary>
    class MbsipCommandType2 : MbsipCommand
    {
        public string CommandString
        {
            get { return this._CommandString; }
            // The protected setter leaves only subclasses able to change the keyword; the ones
            // shown assign the backing field directly.
            protected set { this._CommandString = value; }
        }
        public string[] ResponseParameters = null;
        public MbsipReplay MbsReply = MbsipReplay.Null;
    }
    #endregion

    #region MbsipCommandType3
    /// <summary>
    /// Keyword plus one string argument. InputParameter is read-only here, and each subclass adds a
    /// settable property under its own name that writes this same field.
    /// </summary>
    class MbsipCommandType3 : MbsipCommand
    {
        public string CommandString
        {
            get { return this._CommandString; }
            protected set { this._CommandString = value; }
        }
        protected string _InputParameter = null;
        public string InputParameter
        {
            get { return this._InputParameter; }
        }
        public string[] ResponseParameters = null;
        public MbsipReplay MbsReply = MbsipReplay.Null;
    }
    #endregion

    #region MbsipCommandType4
    /// <summary>
    /// Upload shape: holds a file's bytes, its original size as text and an optional name, plus the
    /// reply fields.
    /// </summary>
    class MbsipCommandType4 : MbsipCommand
    {
        public string CommandString
        {
            get { return this._CommandString; }
            protected set { this._CommandString = value; }
        }
        /// <summary>
        /// After a successful load or compression, the uncompressed buffer is set back to null, so
        /// normally only the compressed buffer holds data.
        /// </summary>
        protected byte[] _FileBytesDeCompressed = null;
        protected byte[] _FileBytesCompressed = null;
        public byte[] FileBytesCompressed { get { return this._FileBytesCompressed; } set { this._FileBytesCompressed = value; } }
        public byte[] FileBytesDeCompressed { get { return this._FileBytesDeCompressed; } set { this._FileBytesDeCompressed = value; } }
        /// <summary>
        /// Original byte count as decimal text; LoadFileToSend resets it to "0" before reading, so
        /// a failed load never shows an earlier file's size.
        /// </summary>
        public string FileSizeDeCompressed = null;

        /// <summary>
        /// Trimmed path from the most recent LoadFileToSend call.
        /// </summary>
        private string _FilePathOfFileToSend = null;
        public string FileNameIfGiven = null;
        public string[] ResponseParameters = null;
        public MbsipReplay MbsReply = MbsipReplay.Null;

        /// <summary>
        /// Compresses the uncompressed buffer into FileBytesCompressed, then releases the
        /// uncompressed copy; any exception is logged and returned as false. Because LoadFileToSend
        /// already releases that buffer, calling this afterwards passes null to MbsipUtil.
        /// </summary>
        public bool CompressIfAboveLimit()
        {
            bool res = false;
            try
            {
                MbsipUtil.CompressIfAboveLimit(
                    this._FileBytesDeCompressed, out this._FileBytesCompressed, MbsipClientEngine.COMPRESS_LIMIT);
                // Released so that only the compressed copy stays in memory; a second call
                // therefore works on null.
                this._FileBytesDeCompressed = null;
                res = true;
            }
            catch (Exception ex)
            {
                res = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Reads the file, records its size, compresses it and drops the raw bytes; returns
        /// MbsipUtil's load result, or false after a logged exception. Example: a 5000-byte file
        /// leaves FileSizeDeCompressed as "5000" and the data in FileBytesCompressed. A null path
        /// throws from Trim before the try block, so that exception reaches the caller.
        /// </summary>
        public bool LoadFileToSend(string FilePathOfFileToSend)
        {
            this._FilePathOfFileToSend = FilePathOfFileToSend.Trim();
            this._FileBytesDeCompressed = null;
            this.FileSizeDeCompressed = "0";
            bool res = false;
            try
            {
                this._FileBytesDeCompressed = null;
                res = MbsipUtil.LoadFileIntoBytes(
                    this._FilePathOfFileToSend, out this._FileBytesDeCompressed);
                // The size is taken from the raw bytes before they are released; after the release
                // only the compressed length would remain.
                if (res == true)
                {
                    this.FileSizeDeCompressed = this._FileBytesDeCompressed.Length.ToString();
                    MbsipUtil.CompressIfAboveLimit(
                        this._FileBytesDeCompressed, out this._FileBytesCompressed, MbsipClientEngine.COMPRESS_LIMIT);
                    this._FileBytesDeCompressed = null;
                }
            }
            catch (Exception ex)
            {
                res = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return res;
        }
    }
    #endregion

    #region MbsipCommandType5
    /// <summary>
    /// Download shape: FileNameOfFileToGet is the argument, and FileSizeDeCompressed together with
    /// FileBytesCompressed feed DeCompressFile and SaveFile.
    /// </summary>
    class MbsipCommandType5 : MbsipCommand
    {
        public string CommandString
        {
            get { return this._CommandString; }
            protected set { this._CommandString = value; }
        }
        protected string _InputParameter = null;
        public string InputParameter
        {
            get { return this._InputParameter; }
        }
        protected byte[] _FileBytesCompressed = null;
        protected byte[] _FileBytesDeCompressed = null;
        public byte[] FileBytesCompressed { get { return this._FileBytesCompressed; } set { this._FileBytesCompressed = value; } }
        public byte[] FileBytesDeCompressed { get { return this._FileBytesDeCompressed; } set { this._FileBytesDeCompressed = value; } }
        /// <summary>
        /// Empty strings rather than null; DeCompressFile parses FileSizeDeCompressed, and an empty
        /// value fails that parse, so nothing is decompressed.
        /// </summary>
        public string FileSizeDeCompressed = "";
        public string FileSizeCompressed = "";
        public string[] ResponseParameters = null;
        public MbsipReplay MbsReply = MbsipReplay.Null;

        /// <summary>
        /// Alias of InputParameter, so setting the file name also sets the command's single
        /// argument.
        /// </summary>
        public string FileNameOfFileToGet
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
        /// <summary>
        /// Length of the compressed buffer, or -1 when none is held; once DeCompressFile clears
        /// that buffer, this returns -1 again.
        /// </summary>
        public int FileSizeOfFileReadIn
        {
            get
            {
                int siz = -1;
                if (this._FileBytesCompressed != null)
                {
                    siz = this._FileBytesCompressed.Length;
                }
                return siz;
            }
        }
        /// <summary>
        /// Joins response elements from index 1 onward, each followed by a space, so the result
        /// ends with a space; returns null when there are fewer than two elements. Example:
        /// {"a","b","c"} gives "b c ".
        /// </summary>
        public string ResponseMessage
        {
            get
            {
                string message = null;
                if (this.ResponseParameters != null && this.ResponseParameters.Length >= 2)
                {
                    StringBuilder concat = new StringBuilder();
                    for (int i = 1; i < this.ResponseParameters.Length; i++)
                    {
                        concat.Append(this.ResponseParameters[i] + " ");
                    }
                    message = concat.ToString();
                }
                return message;
            }
        }

        /// <summary>
        /// Rebuilds FileBytesDeCompressed from FileBytesCompressed using the expected size in
        /// FileSizeDeCompressed. It does nothing when the size is missing, not numeric or not above
        /// zero, or when no compressed bytes are held. Exceptions are logged and swallowed, so
        /// callers must check FileBytesDeCompressed to learn the outcome.
        /// </summary>
        public void DeCompressFile()
        {
            try
            {
                if (this.FileSizeDeCompressed != null && this.FileBytesCompressed != null)
                {
                    int n = -1;
                    // Example: "1200" parses to 1200 and decompression runs; "0" or "abc" leaves
                    // both buffers as they were.
                    if (int.TryParse(this.FileSizeDeCompressed, out n) == true && n > 0)
                    {
                        MbsipUtil.DeCompressIfAboveLimit(
                            this._FileBytesCompressed, n, out this._FileBytesDeCompressed, MbsipClientEngine.COMPRESS_LIMIT);
                        // The compressed copy is cleared after success, so a second call skips
                        // everything because FileBytesCompressed is null.
                        this._FileBytesCompressed = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerCS.Logs_Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the other methods in these classes, this one logs a failure and then rethrows it
        /// to the caller.
        /// </summary>
        public void SaveFile(string FilePathAndNameWhereToSave)
        {
            try
            {
                // Decompresses on demand; if that cannot happen, nothing is saved and the caller
                // gets an exception.
                if (this._FileBytesDeCompressed == null)
                {
                    this.DeCompressFile();
                }
                // This check is needed because DeCompressFile swallows its own errors and can
                // leave the buffer null without throwing.
                if (this._FileBytesDeCompressed == null)
                {
                    throw new Exception("No decompressed bytes to save to " + FilePathAndNameWhereToSave);
                }

                MbsipUtil.SaveBytesIntoFileWithUniqueName(
                    FilePathAndNameWhereToSave, this._FileBytesDeCompressed);
            }
            catch (Exception ex)
            {
                LoggerCS.Logs_Exception(ex.ToString());
                throw;
            }
        }
    }
    #endregion

    #region MbsipReadServerAnnouncement
    /// <summary>
    /// Announcement holder: no keyword, only the Info text inherited from Type1.
    /// </summary>
    class MbsipReadServerAnnouncement : MbsipCommandType1
    {
    }
    #endregion

    #region MbsipEL
    class MbsipELCHECKSAMEPORT : MbsipCommandType2
    {
        public MbsipELCHECKSAMEPORT()
        {
            this._CommandString = "ELCHECKSAMEPORT";
        }
    }
    class MbsipELCONNECT : MbsipCommandType2
    {
        public MbsipELCONNECT()
        {
            this._CommandString = "ELCONNECT";
        }
    }
    class MbsipELCHECK_SENDFILE : MbsipCommandType3
    {
        public MbsipELCHECK_SENDFILE()
        {
            this._CommandString = "ELCHECK_SENDFILE";
        }
        /// <summary>
        /// The size is stored as the command's single string argument.
        /// </summary>
        public string FileSize
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
        /// <summary>
        /// Same join as Type5.ResponseMessage: elements from index 1 onward, each followed by a
        /// space, or null when there are fewer than two elements.
        /// </summary>
        public string AssignedFileName
        {
            get
            {
                string message = null;
                if (this.ResponseParameters != null && this.ResponseParameters.Length >= 2)
                {
                    StringBuilder concat = new StringBuilder();
                    for (int i = 1; i < this.ResponseParameters.Length; i++)
                    {
                        concat.Append(this.ResponseParameters[i] + " ");
                    }
                    message = concat.ToString();
                }
                return message;
            }
        }
    }
    /// <summary>
    /// Keyword variant of ELCHECK_SENDFILE with the same FileSize argument and AssignedFileName
    /// join.
    /// </summary>
    class MbsipELCHECK_SENDFILE_RESTART : MbsipCommandType3
    {
        public MbsipELCHECK_SENDFILE_RESTART()
        {
            this._CommandString = "ELCHECK_SENDFILE_RESTART";
        }
        public string FileSize
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
        public string AssignedFileName
        {
            get
            {
                string message = null;
                if (this.ResponseParameters != null && this.ResponseParameters.Length >= 2)
                {
                    StringBuilder concat = new StringBuilder();
                    for (int i = 1; i < this.ResponseParameters.Length; i++)
                    {
                        concat.Append(this.ResponseParameters[i] + " ");
                    }
                    message = concat.ToString();
                }
                return message;
            }
        }
    }
    class MbsipELCHECK_RECVFILE : MbsipCommandType3
    {
        public MbsipELCHECK_RECVFILE()
        {
            this._CommandString = "ELCHECK_RECVFILE";
        }
        public string FileSize
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    /// <summary>
    /// The Type3 subclasses from here on fix a keyword and rename InputParameter after the value it
    /// carries.
    /// </summary>
    class MbsipELKOMMBER : MbsipCommandType3
    {
        public MbsipELKOMMBER()
        {
            this._CommandString = "ELKOMMBER";
        }
        public string UserId
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELKOMMPW : MbsipCommandType3
    {
        public MbsipELKOMMPW()
        {
            this._CommandString = "ELKOMMPW";
        }
        public string Password
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELNEWKOMMPW : MbsipCommandType3
    {
        public MbsipELNEWKOMMPW()
        {
            this._CommandString = "ELNEWKOMMPW";
        }
        public string NewPassword
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELDISCONNECT : MbsipCommandType2
    {
        public MbsipELDISCONNECT()
        {
            this._CommandString = "ELDISCONNECT";
        }
    }
    /// <summary>
    /// Both upload commands reuse Type4 unchanged and differ only in keyword.
    /// </summary>
    class MbsipELNEWFILE_SAMEPORT : MbsipCommandType4
    {
        public MbsipELNEWFILE_SAMEPORT()
        {
            this._CommandString = "ELNEWFILE_SAMEPORT";
        }
    }
    class MbsipELNEWFILE_SAMEPORT_RESTART : MbsipCommandType4
    {
        public MbsipELNEWFILE_SAMEPORT_RESTART()
        {
            this._CommandString = "ELNEWFILE_SAMEPORT_RESTART";
        }
    }
    class MbsipELGETFILE_SAMEPORT : MbsipCommandType5
    {
        public MbsipELGETFILE_SAMEPORT()
        {
            this._CommandString = "ELGETFILE_SAMEPORT";
        }
    }
    class MbsipELCHECKCOMPRESS : MbsipCommandType2
    {
        public MbsipELCHECKCOMPRESS()
        {
            this._CommandString = "ELCHECKCOMPRESS";
        }
        /// <summary>
        /// Parses element 1 as an integer, or returns -1 when there are fewer than two elements.
        /// TryParse sets n to 0 when it fails, so a non-numeric element yields 0, not -1.
        /// </summary>
        public int LimitForCompression
        {
            get
            {
                int n = -1;
                if (this.ResponseParameters != null && this.ResponseParameters.Length >= 2)
                {
                    int.TryParse(ResponseParameters[1], out n);
                }
                return n;
            }
        }
    }
    class MbsipELRZKENNUNG : MbsipCommandType3
    {
        public MbsipELRZKENNUNG()
        {
            this._CommandString = "ELRZKENNUNG";
        }
        public string DataCenter
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELADDITIONAL_INFO : MbsipCommandType3
    {
        public MbsipELADDITIONAL_INFO()
        {
            this._CommandString = "ELADDITIONAL_INFO";
        }
        public string AdditionalInfo
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELPCVERSION : MbsipCommandType3
    {
        public MbsipELPCVERSION()
        {
            this._CommandString = "ELPCVERSION";
        }
        public string ClientAppVersion
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    class MbsipELPCPAKET : MbsipCommandType3
    {
        public MbsipELPCPAKET()
        {
            this._CommandString = "ELPCPAKET";
        }
        public string ClientAppId
        {
            get { return this._InputParameter; }
            set { this._InputParameter = value; }
        }
    }
    #endregion

    #region MbsipP
    class MbsipMBS_GETUPT_FILENAMES : MbsipCommandType2
    {
        public MbsipMBS_GETUPT_FILENAMES()
        {
            this._CommandString = "MBS_GETUPT_FILENAMES";
        }
    }
    class MbsipMBS_GETUPT_FILE_SAMEPORT : MbsipCommandType5
    {
        public MbsipMBS_GETUPT_FILE_SAMEPORT()
        {
            this._CommandString = "MBS_GETUPT_FILE_SAMEPORT";
        }
    }
    class MbsipGETDATETIME : MbsipCommandType2
    {
        public MbsipGETDATETIME()
        {
            this._CommandString = "GETDATETIME";
        }
        /// <summary>
        /// Returns element 1 as raw text without parsing it, or null when there are fewer than two
        /// elements. Inside this class the name hides the System.DateTime type.
        /// </summary>
        public string DateTime
        {
            get
            {
                string message = null;
                if (this.ResponseParameters != null && this.ResponseParameters.Length >= 2)
                {
                    message = this.ResponseParameters[1];
                }
                return message;
            }
        }
    }
    #endregion

    #endregion
} // end MBSIP
