/*
 * Runs NorviVo in the test process as the scheduler would, each test in its own temp folder with
 * an ftx folder holding KommPartner.ini, a log folder and a contract folder. The dialogs it shows
 * are scripted: their controls are asserted, buttons and menus are clicked, and the forms are
 * closed. Once the program returns, the contract file and Renvonor.txt are checked. NewFolder and,
 * where a stored contract is needed, CreateContract prepare the files before StartNorviVo runs.
 * The last test uses only ClassClientConfiguration and reloads the contract from disk to see what
 * was kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;

namespace NorviVo.Tests
{
    /// <summary>
    /// The FTX scheduler's start of NorviVo with job code 1 or 2: the contract dialog
    /// shows the stored contract in its state, the dialogs of its buttons and menus open, and on
    /// closing the contract goes to the native FTX host (stubs/Renvonor, which keeps it in
    /// Renvonor.txt in the current folder).
    /// </summary>
    public class ContractDialogTests
    {
        /// <summary>
        /// Passed to every DialogScript.Run as the limit for the whole scripted run.
        /// </summary>
        private static readonly TimeSpan TimeLimit = TimeSpan.FromMinutes(2);

        /// <summary>A signature folder (HVZ order data) with order A001.</summary>
        internal const string Hvz = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><HVZResponseOrderData xmlns=\"urn:org:ebics:H004\"><OrderDetails>"
            + "<OrderType>XE2</OrderType><OrderID>A001</OrderID><DataDigest SignatureVersion=\"A005\">AAEC</DataDigest>"
            + "<OrderDataAvailable>true</OrderDataAvailable><OrderDataSize>512</OrderDataSize>"
            + "<OriginatorInfo><PartnerID>PARTNER1</PartnerID><UserID>USER2</UserID><Name>Muster</Name><Timestamp>2024-05-01T10:00:00</Timestamp></OriginatorInfo>"
            + "</OrderDetails></HVZResponseOrderData>";

        [Fact]
        public void JobCode1ShowsTheContractInItsStateAndOpensItsDialogs()
        {
            string folder = NewFolder(out string ftx, out string log);
            string db = Directory.CreateDirectory(Path.Combine(folder, "db")).FullName;
            CreateContract(db, 2);
            // The file name repeats the contract's partner, user and host IDs.
            File.WriteAllText(Path.Combine(db, "PARTNER1.USER1.CSEBICS.HVZ.xml"), Hvz);

            // The handlers are listed in the order the forms are expected to appear; the contract
            // dialog is handled again after each dialog it opened has closed.
            new DialogScript()
                .On<FormEbicsContract1>(form =>
                {
                    Assert.Equal("PARTNER1", DialogScript.Field<TextBox>(form, "textBoxPartnerID").Text);
                    Assert.Equal("USER1", DialogScript.Field<TextBox>(form, "textBoxUserId").Text);
                    Assert.Equal("CSEBICS", DialogScript.Field<TextBox>(form, "textBoxHostId").Text);
                    // 2534 is the default port of CreateContract.
                    Assert.Equal("2534", DialogScript.Field<TextBox>(form, "textBoxPort").Text);
                    Assert.Equal(1, DialogScript.Field<ComboBox>(form, "comboBoxEbicsVersion").SelectedIndex);
                    Assert.False(DialogScript.Field<ComboBox>(form, "comboBoxEbicsVersion").Enabled);
                    Assert.Equal("A005", DialogScript.Field<ComboBox>(form, "comboBoxSignaturVersion").Text);
                    // State 2: INI and HIA done, the key letter is next.
                    Assert.True(DialogScript.Field<Button>(form, "buttonCreateKeyFileLetter").Enabled);
                    Assert.True(DialogScript.Field<PictureBox>(form, "pictureBoxKeyLetter").Visible);
                    Assert.False(DialogScript.Field<Button>(form, "buttonSendHpb").Enabled);
                    Assert.False(DialogScript.Field<PictureBox>(form, "pictureBoxHpb").Visible);
                    Assert.False(DialogScript.Field<Button>(form, "buttonShowBankkeys").Enabled);
                    DialogScript.Field<ToolStripMenuItem>(form, "aboutToolStripMenuItem").PerformClick();
                })
                .On<FormAbout1>(about => about.Close())
                .On<FormEbicsContract1>(form => DialogScript.Field<ToolStripMenuItem>(form, "dwonloadsToolStripMenuItem").PerformClick())
                .On<FormDwldAnyOrderType>(orderType => orderType.Close())
                .On<FormEbicsContract1>(form =>
                {
                    Assert.False(DialogScript.Field<ToolStripMenuItem>(form, "testToolStripMenuItem").Visible);
                    DialogScript.Field<ToolStripMenuItem>(form, "vEUUnterschriftenmappeToolStripMenuItem").PerformClick();
                })
                .On<FormEbicsVeuMain1>(veu =>
                {
                    DataGridView orders = DialogScript.Field<DataGridView>(veu, "dataGridViewOrders");
                    Assert.Equal("A001", orders.Rows[0].Cells["orderIDDataGridViewTextBoxColumn"].Value);
                    orders.Rows[0].Selected = true;
                    DialogScript.Field<Button>(veu, "buttonHvt").PerformClick();
                })
                .On<FormHvtParameter>(hvt => hvt.Close())
                .On<FormEbicsVeuMain1>(veu => veu.Close())
                .On<FormEbicsContract1>(form => form.Close())
                .Run(() => StartNorviVo(folder, "1", db, ftx, log), TimeLimit);

            // Contains compares whole lines. The fields trace back to the run: job code 1, the
            // contract folder, job number 7 as StartNorviVo passes it, bank name and place from
            // the bank 98 section of KommPartner.ini, partner and user, and three empty fields.
            Assert.Contains(string.Format("Contract\t1\t{0}\t7\tEBICS Testbank\tZuerich\tPARTNER1\tUSER1\t\t\t", db), File.ReadAllLines(Path.Combine(folder, "Renvonor.txt")));
        }

        [Fact]
        public void JobCode2AcceptsTheBankKeysAndReportsTheContractDetails()
        {
            string folder = NewFolder(out string ftx, out string log);
            // Job code 2 takes the bank code from the contract folder's name.
            string db = Directory.CreateDirectory(Path.Combine(folder, "98")).FullName;
            // The contract is at state 4 and the keys row below is not accepted, so the dialog is
            // expected to ask for acceptance.
            ClassClientConfiguration config = CreateContract(db, 4);
            // ExportParameters(false) gives only modulus and exponent, which is all the partner
            // keys row holds, each base64 encoded.
            RSAParameters bankAuth = new RSACryptoServiceProvider(1024).ExportParameters(false);
            RSAParameters bankCrypt = new RSACryptoServiceProvider(1024).ExportParameters(false);
            DataSetClientConfig.DataTablePartnerKeysRow keys = config.dataSetClientConfig.DataTablePartnerKeys.NewDataTablePartnerKeysRow();
            keys.HostID = "CSEBICS";
            keys.ModulusAuthB64 = Convert.ToBase64String(bankAuth.Modulus);
            keys.ExponentAuthB64 = Convert.ToBase64String(bankAuth.Exponent);
            keys.VersionAuth = "X002";
            keys.ModulusCryptB64 = Convert.ToBase64String(bankCrypt.Modulus);
            keys.ExponentCryptB64 = Convert.ToBase64String(bankCrypt.Exponent);
            keys.VersionCrypt = "E002";
            keys.Accepted = false;
            keys.TsReceived = DateTime.Now;
            config.dataSetClientConfig.DataTablePartnerKeys.AddDataTablePartnerKeysRow(keys);
            // Saved to disk because the program started below is given only the file path.
            config.SaveConfigData();

            new DialogScript()
                .On<FormEbicsContract1>(form =>
                {
                    Assert.True(DialogScript.Field<PictureBox>(form, "pictureBoxAcceptKeys").Visible);
                    DialogScript.Field<Button>(form, "buttonShowBankkeys").PerformClick();
                })
                .On<FormBankKeys>(bankKeys =>
                {
                    // The dialog is expected to show the authentication key's hash as
                    // ClassKeyHandling computes it from exponent and modulus.
                    Assert.Contains(ClassKeyHandling.GetKeyHash(bankAuth.Exponent, bankAuth.Modulus), DialogScript.Field<TextBox>(bankKeys, "textBoxKeys").Text);
                    DialogScript.Field<Button>(bankKeys, "buttonAcceptKeys").PerformClick();
                })
                .On<FormEbicsContract1>(form => form.Close())
                .Run(() => StartNorviVo(folder, "2", db, ftx, log), TimeLimit);

            // A fresh object loaded from the file proves the acceptance was saved and not only
            // held in memory: state moves from 4 to 5 and the stored modulus is unchanged.
            config = new ClassClientConfiguration(Path.Combine(db, "SELLAZA.Ebics.001"));
            config.LoadConfigData();
            config.GetData4FtxDb(out string bankName, out string bankOrt, out string partnerId, out string userId, out int state, out string ebicsVersion);
            Assert.Equal(5, state);
            config.GetBancsPublicKeys("CSEBICS", out string modulusAuthB64, out _, out _, out _, out _, out _);
            Assert.Equal(keys.ModulusAuthB64, modulusAuthB64);
            Assert.Contains("ContractDetails\tEBICS Testbank\tPARTNER1\tUSER1", File.ReadAllLines(Path.Combine(folder, "Renvonor.txt")));
        }

        [Fact]
        public void TheDefaultsOfBank5881WithTheirEmptyPathCanBeSaved()
        {
            string folder = NewFolder(out string ftx, out string log);
            // Replaces the ini NewFolder wrote, so the only bank is now 5881, the name of the
            // contract folder below; the bank code argument StartNorviVo passes stays 98.
            File.WriteAllText(Path.Combine(ftx, "KommPartner.ini"), "[ebics]\r\ncount=1\r\n\r\n[ebics0]\r\nName=NAB\r\nOrt=Aarau\r\nbc=5881\r\n\r\n[ebics_5881]\r\nSection=ebics0\r\n");
            string db = Directory.CreateDirectory(Path.Combine(folder, "5881")).FullName;

            new DialogScript()
                .On<FormEbicsContract1>(form =>
                {
                    Assert.Equal(string.Empty, DialogScript.Field<TextBox>(form, "textBoxPath").Text);
                    DialogScript.Field<TextBox>(form, "textBoxPartnerID").Text = "PARTNER1";
                    DialogScript.Field<TextBox>(form, "textBoxUserId").Text = "USER1";
                    // The accept button is expected to show a message box, whose text is checked
                    // against the resource before the dialog is closed.
                    DialogScript.Click(form, "buttonAccept");
                })
                .OnMessage(text => Assert.Equal(Properties.Resources.DieParameterWurdenGespeichert, text))
                .On<FormEbicsContract1>(form => form.Close())
                .Run(() => StartNorviVo(folder, "2", db, ftx, log), TimeLimit);
        }

        [Fact]
        public void TheContractStateOnlyMovesForwardAndOrderIdsCountOnAcrossLoads()
        {
            // No program run here; NewFolder only supplies a fresh folder for the contract.
            string db = Directory.CreateDirectory(Path.Combine(NewFolder(out _, out _), "db")).FullName;
            ClassClientConfiguration config = CreateContract(db, 3);
            int state = 1;
            // Saving state 1 over a stored 3 hands back 3 through ref, so the state never goes
            // back.
            config.SaveInitstate(ref state);
            Assert.Equal(3, state);
            // Both order types start at AAAB, so INI and HIA do not share one counter.
            Assert.Equal("AAAB", config.GetNextOrderID("CSEBICS", "PARTNER1", "INI"));
            Assert.Equal("AAAB", config.GetNextOrderID("CSEBICS", "PARTNER1", "HIA"));

            config = new ClassClientConfiguration(Path.Combine(db, "SELLAZA.Ebics.001"));
            config.LoadConfigData();
            // The reload continues at AAAC, so GetNextOrderID kept its counter on disk without any
            // save call here.
            Assert.Equal("AAAC", config.GetNextOrderID("CSEBICS", "PARTNER1", "INI"));
            config.GetContractParameters(null, out _, out _, out _, out _, out _, out _, out _, out _, out int storedState, out _, out _);
            Assert.Equal(3, storedState);
        }

        internal static string NewFolder(out string ftx, out string log)
        {
            // A new GUID folder on every call, so tests never share files.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            ftx = Directory.CreateDirectory(Path.Combine(folder, "ftx")).FullName;
            log = Directory.CreateDirectory(Path.Combine(folder, "log")).FullName;
            // One bank, section ebics0, named EBICS Testbank in Zuerich with bank code 98, and an
            // ebics_98 section pointing to it; this name and place are what the Renvonor lines
            // carry.
            File.WriteAllText(Path.Combine(ftx, "KommPartner.ini"), "[ebics]\r\ncount=1\r\n\r\n[ebics0]\r\nName=EBICS Testbank\r\nOrt=Zuerich\r\nbc=98\r\n\r\n[ebics_98]\r\nSection=ebics0\r\n");
            return folder;
        }

        /// <summary>
        /// The contract as the dialog stores it, for the local test bank 98 (at port), at initState.
        /// </summary>
        internal static ClassClientConfiguration CreateContract(string db, int initState, int port = 2534)
        {
            // The path without extension; StartNorviVo passes the same path with .xml as the
            // contract file.
            var config = new ClassClientConfiguration(Path.Combine(db, "SELLAZA.Ebics.001"));
            config.LoadConfigData();
            // Bank code 98, http to localhost and EBICS.aspx at port, host CSEBICS, partner and
            // user, bank name and place, then H004.
            config.SaveDataTableInstitute("98", "http", "localhost", "EBICS.aspx", port, "CSEBICS", "PARTNER1", "USER1", "EBICS Testbank", "Zuerich", "H004");
            // ref because SaveInitstate can hand back the stored state instead, as the last test
            // shows.
            config.SaveInitstate(ref initState);
            return config;
        }

        /// <summary>
        /// NorviVo.exe jobNr jobCode jobDetail contractXml filename modemIniString bc logPath dbPath
        /// logFileFullPath ftxInstallPath, started in folder; filename is the job's file.
        /// </summary>
        internal static void StartNorviVo(string folder, string jobCode, string db, string ftx, string log, string filename = "data.txt", string modemIni = "")
        {
            // The program writes Renvonor.txt into the current folder, so the folder is switched
            // here and restored in finally even when the run throws, and later tests are not left
            // in this one.
            string before = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                // Main runs in the test process on this thread; Invoke takes its arguments as
                // object[], so the whole string[] is its single element. Job number 7 and bank
                // code 98 are fixed, and jobDetail is empty.
                typeof(ClassEClientJob1).Assembly.EntryPoint.Invoke(null, new object[]
                {
                    new[] { "7", jobCode, string.Empty, Path.Combine(db, "SELLAZA.Ebics.001.xml"), Path.Combine(folder, filename), modemIni, "98", log, db, Path.Combine(log, "norvivo.log"), ftx },
                });
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }
    }
}
