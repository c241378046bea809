/*
 * Runs a Windows Forms dialog that sets up one EBICS bank contract and takes it through the key
 * setup steps. On load it reads a bank list from KommPartner.ini, loads the stored contract from
 * dbDir through ClassClientConfiguration and fills the controls. SetJobParameter must run first,
 * because load throws when dbDir is empty. Each send button follows the same path: validate the
 * controls, copy them into the form's fields, save them if changed, build and post the order XML,
 * read the EBICS return codes and, on success, store the next initState. initState is kept in
 * config and decides which steps show as done and which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace NorviVo
{
    /// <summary>
    /// The connection and identity fields below are the working copy of the contract.
    /// DisplayContractData fills them from config and CopyFromDialog refreshes them from the
    /// controls. Every request, file name and job is built from them, so they are stale until one
    /// of the two has run.
    /// </summary>
    public class FormEbicsContract1 : Form
    {
        // Init values
        private string dbDir = string.Empty;
		/// <summary>
		/// Folder that holds KommPartner.ini; only SetJobParameter sets it, and the bank list is
		/// read from it on load.
		/// </summary>
		private string ftxInstallPath = string.Empty;
        private string bic = string.Empty;
        /// <summary>
        /// Bank value used when no contract is stored; SetJobParameter sets it to bc as text when
        /// bc is positive and leaves it empty otherwise.
        /// </summary>
        private string defaultBic = string.Empty;
        private string protocol = string.Empty;
        private string dns = string.Empty;
        private string path = string.Empty;
        private int port;
        /// <summary>
        /// Key setup progress from 0 to 5 as read from config, with each Erfolg method writing the
        /// next value; -1 holds only until GetContractParameters assigns it.
        /// </summary>
        private int initState = -1;
        private string hostId = string.Empty;
        private string partnerId = string.Empty;
        private string userid = string.Empty;
        private string ebicsVersion = string.Empty;
        private SignVersion signVersion = SignVersion.A006;
		
        /// <summary>
        /// Job settings passed in by SetJobParameter and handed unchanged to ClassEClientJob1 when
        /// the contract is locked; -1 and empty mean not set yet.
        /// </summary>
        private int jobNr = -1;
        private int jobCode = -1;
        private string jobDetail = string.Empty;
        /// <summary>
        /// ReadDatabase overwrites this with the path of the contract's .xml file, so after load it
        /// no longer holds the value given to SetJobParameter.
        /// </summary>
        private string contractXml = string.Empty;
        private string filename = string.Empty;
        private string modemIniString = string.Empty;
        private int bc = -1;
        private string logPath = string.Empty;
        private string logFileFullPath = string.Empty;

		/// <summary>
		/// Culture name passed on to the child dialogs so they localise the same way; null or empty
		/// leaves the thread culture unchanged.
		/// </summary>
		private string cultureInfo;

        /// <summary>
        /// ReadDatabase replaces this with a new object each time it runs, so a reference taken
        /// earlier keeps the state from before the reload.
        /// </summary>
        ClassClientConfiguration config;
		private IContainer components;
		private GroupBox groupBox3;
		private TextBox textBoxPath;
		private Label label3;
		private TextBox textBoxPort;
		private Label label4;
		private Label label5;
		private TextBox textBoxDns;
		private Label label8;
		private GroupBox groupBox4;
		private TextBox textBoxPartnerID;
		private TextBox textBoxHostId;
		private Label label7;
		private Label label6;
		private Button buttonSendHiaMsg;
		private Button buttonSendIniMsg;
		private ComboBox comboBoxProtocol;
		private GroupBox groupBox1;
		private Button buttonCreateKeyFileLetter;
		private Button buttonShowBankkeys;
		private Button buttonSendHpb;
		private PictureBox pictureBoxHia;
		private PictureBox pictureBoxIni;
		private Label label2;
		private Label label1;
		private PictureBox pictureBox4;
		private PictureBox pictureBoxAcceptKeys;
		private PictureBox pictureBoxHpb;
		private PictureBox pictureBoxKeyLetter;
		private PictureBox pictureBox3;
		private Button buttonOK;
		private Button buttonAccept;
		private Button buttonCancel;
		private Label label9;
		private ComboBox comboBoxBank;
		private TextBox textBoxUserId;
		private Label label10;
		private GroupBox groupBox2;
		private ComboBox comboBoxEbicsVersion;
		private Button buttonSendH3kMsg;
		private Label label11;
		private Label label13;
		private Label label12;
		private ComboBox comboBoxSignaturVersion;
		private Label labelSignatur;
		private Label labelVersion;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem saveToolStripMenuItem;
		private ToolStripMenuItem saveQuitToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem vertragToolStripMenuItem;
		private ToolStripMenuItem sperrenToolStripMenuItem;
		private ToolStripMenuItem teilnehmerToolStripMenuItem;
		private ToolStripMenuItem infoAbholenToolStripMenuItem;
		private ToolStripMenuItem testToolStripMenuItem;
		private ToolStripMenuItem dwonloadsToolStripMenuItem;
        private ToolStripMenuItem vEUUnterschriftenmappeToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;

        public FormEbicsContract1(string cultureInfo)
        {
			this.cultureInfo = cultureInfo;
			// The culture must be set before InitializeComponent, because the
			// ComponentResourceManager there picks the localised texts and layout by the current
			// UI culture.
			if (!string.IsNullOrEmpty(cultureInfo)) {
				Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultureInfo);
			}
            InitializeComponent();
        }
		
		/// <summary>
		/// Order matters here. The bank list must exist before DisplayContractData selects the
		/// stored bank in it, and config must be read before any contract value can be shown.
		/// </summary>
		void FormEbicsContract1_Load(object sender, EventArgs e)
		{
            // dbDir comes from SetJobParameter; without it no contract file can be found, so
            // loading stops with an exception.
            if (String.IsNullOrEmpty(dbDir))
            {
				throw new Exception(Properties.Resources.DbDirDarfNichtNullOderLeer);
            }

            // http enabled?
            Boolean httpEnabled = GetEnableHttp();

            // Set Protocol States
            comboBoxProtocol.Text = "https";
            // Without an EnableHttp setting the protocol combo stays locked on https, although
            // SetCommParameters can still select http for some banks while it is locked.
            comboBoxProtocol.Enabled = httpEnabled;

            // Place Dummy Data
            textBoxDns.Text = "[ebics.bank.com]";
            // The bracketed texts contain '[' and ']', which ValidateField rejects, so nothing can
            // be saved or sent until bank data or the user replaces them.
            textBoxPort.Text = "443";
            textBoxPath.Text = "[EBICS-Server/EBICS.aspx]";
            textBoxHostId.Text = "[ID Bank]";
            textBoxUserId.Text = textBoxPartnerID.Text = "[Partner-/User ID]";

            LoadBankenliste();
            ReadDatabase();
            DisplayContractData();
            // Hides the test submenu together with its download and signature folder entries.
            testToolStripMenuItem.Visible = false;
		}

        /// <summary>
        /// Reads the EnableHttp app setting. A missing key gives false, and a value that
        /// Convert.ToBoolean cannot parse, such as "yes", throws FormatException out of Load.
        /// </summary>
        private Boolean GetEnableHttp()
        {
            object httpSettings = System.Configuration.ConfigurationManager.AppSettings["EnableHttp"];
            if (httpSettings != null)
            {
                return Convert.ToBoolean(httpSettings);
            }

            return false;
        }

        private void ReadDatabase()
        {
            // Only contract 1 is used. ToString("000") pads it so the base name ends in ".001";
            // ClassClientConfiguration gets that base name and contractXml gets the same name plus
            // ".xml".
            int contractId = 1;
            string fileBasename = Path.Combine(dbDir, "SELLAZA.Ebics." + contractId.ToString("000"));
            config = new ClassClientConfiguration(fileBasename);
            config.LoadConfigData();
            contractXml = fileBasename + ".xml";
        }
		
		private void DisplayContractData()
		{
            // A false result means no contract is stored. In that case defaultBic is shown, or the
            // method returns early, leaves the controls as Load set them and skips the version,
            // signature and step updates.
            if (!config.GetContractParameters(null, out bic, out protocol, out dns, out path, out port, out hostId, out partnerId, out userid, out initState, out ebicsVersion, out signVersion))
            {
                if (String.IsNullOrEmpty(defaultBic))
                {
                    return;  // No Contract Available!
                }

                // If no item matches, the selection made by LoadBankenliste stays, but defaultBic
                // is still used for the parameters and the bic field below.
                for (int i = 0; i < comboBoxBank.Items.Count; i++)
                {
                    if (((ClassBasicComboItem)comboBoxBank.Items[i]).Value == defaultBic)
                    {
                        comboBoxBank.SelectedItem = (ClassBasicComboItem) comboBoxBank.Items[i];
                        break;
                    }
                }

                SetCommParameters(defaultBic);
                bic = defaultBic;
                // A new contract starts on H004, which selects index 1 and enables the H3K button.
                ebicsVersion = "H004";

                SetEbicsVersionComboState(defaultBic, ebicsVersion, initState);
            }
            else
            {
                for (int i = 0; i < comboBoxBank.Items.Count; i++)
                {
                    if (((ClassBasicComboItem)comboBoxBank.Items[i]).Value == bic)
                    {
                        comboBoxBank.SelectedItem = (ClassBasicComboItem)comboBoxBank.Items[i];
                        break;
                    }
                }

                // The stored values are written after the bank is selected. Selecting an item
                // fires ComboBoxBankSelectedIndexChanged, and its SetCommParameters call would
                // otherwise overwrite them with the bank's table values.
                comboBoxProtocol.Text = protocol;
                textBoxDns.Text = dns;
                textBoxPath.Text = path;
                textBoxPort.Text = port.ToString();

                textBoxHostId.Text = hostId;
                textBoxPartnerID.Text = partnerId;
                textBoxUserId.Text = userid;

                SetEbicsVersionComboState(bic, ebicsVersion, initState);
            }

            // Both calls use the initState and signVersion that GetContractParameters returned.
            SetSignVersionComboState(signVersion, initState);
			SetControlsInitStateDependent(initState);
		}

        /// <summary>
        /// Index 1 stands for H004 and index 0 for every other version, the same mapping
        /// CopyFromDialog reads back; for example "H003" selects index 0 and disables the H3K
        /// button. The version can be changed only while initState is below 1, that is, before an
        /// INI has succeeded.
        /// </summary>
        void SetEbicsVersionComboState(string bic, string selectedEbicsVersion, int initState)
        {
            if (selectedEbicsVersion == "H004")
            {
                comboBoxEbicsVersion.SelectedIndex = 1;
                buttonSendH3kMsg.Enabled = true;
            }
            else
            {
                comboBoxEbicsVersion.SelectedIndex = 0;
                buttonSendH3kMsg.Enabled = false;
            }

            comboBoxEbicsVersion.Enabled = (initState < 1);
        }

        /// <summary>
        /// signVersion is a parameter copy, so forcing A005 at state 0 changes only what the combo
        /// shows and not the signVersion field. The combo is disabled only in that state; other
        /// states leave its enabled flag as it was.
        /// </summary>
        void SetSignVersionComboState(SignVersion signVersion, int initState)
        {
            if (initState == 0)
            {
                comboBoxSignaturVersion.Enabled = false;
                signVersion = SignVersion.A005;
            }

            comboBoxSignaturVersion.Text = signVersion.ToString();
        }

        /// <summary>
        /// Maps initState to the five step markers and buttons. Steps before the state show the
        /// done image, the step at the state shows next, later steps are hidden, and the buttons up
        /// to the current step are enabled. State 5 and every value outside 0 to 4, including -1,
        /// fall to the default branch, which marks all steps done and enables all buttons.
        /// </summary>
        private void SetControlsInitStateDependent(int initState)
		{
            // Once this runs, the bank cannot be changed on this form, whatever the state.
            comboBoxBank.Enabled = false;
            switch (initState)
			{
				case 0:

					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.next;
					pictureBoxHia.Visible = false;
					pictureBoxKeyLetter.Visible = false;
					pictureBoxHpb.Visible = false;
					pictureBoxAcceptKeys.Visible = false;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = false;
					buttonCreateKeyFileLetter.Enabled = false;
					buttonSendHpb.Enabled = false;
					buttonShowBankkeys.Enabled = false;
					break;

				case 1:
					
					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.done;
					pictureBoxHia.Visible = true;
					pictureBoxHia.Image = Vorlagen.next;
					pictureBoxKeyLetter.Visible = false;
					pictureBoxHpb.Visible = false;
					pictureBoxAcceptKeys.Visible = false;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = true;
					buttonSendHiaMsg.Focus();
					buttonCreateKeyFileLetter.Enabled = false;
					buttonSendHpb.Enabled = false;
					buttonShowBankkeys.Enabled = false;
					break;

				case 2:
					
					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.done;
					pictureBoxHia.Visible = true;
					pictureBoxHia.Image = Vorlagen.done;
					pictureBoxKeyLetter.Visible = true;
					pictureBoxKeyLetter.Image = Vorlagen.next;
					pictureBoxHpb.Visible = false;
					pictureBoxAcceptKeys.Visible = false;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = true;
					buttonCreateKeyFileLetter.Enabled = true;
					buttonCreateKeyFileLetter.Focus();
					buttonSendHpb.Enabled = false;
					buttonShowBankkeys.Enabled = false;
					break;
					
				case 3:
					
					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.done;
					pictureBoxHia.Visible = true;
					pictureBoxHia.Image = Vorlagen.done;
					pictureBoxKeyLetter.Visible = true;
					pictureBoxKeyLetter.Image = Vorlagen.done;
					pictureBoxHpb.Visible = true;
					pictureBoxHpb.Image = Vorlagen.next;
					pictureBoxAcceptKeys.Visible = false;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = true;
					buttonCreateKeyFileLetter.Enabled = true;
					buttonSendHpb.Enabled = true;
					buttonSendHpb.Focus();
					buttonShowBankkeys.Enabled = false;
					break;
					
				case 4:
					
					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.done;
					pictureBoxHia.Visible = true;
					pictureBoxHia.Image = Vorlagen.done;
					pictureBoxKeyLetter.Visible = true;
					pictureBoxKeyLetter.Image = Vorlagen.done;
					pictureBoxHpb.Visible = true;
					pictureBoxHpb.Image = Vorlagen.done;
					pictureBoxAcceptKeys.Visible = true;
					pictureBoxAcceptKeys.Image = Vorlagen.next;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = true;
					buttonCreateKeyFileLetter.Enabled = true;
					buttonSendHpb.Enabled = true;
					buttonShowBankkeys.Enabled = true;
					buttonShowBankkeys.Focus();
					break;
					
				case 5:
				default:
					
					pictureBoxIni.Visible = true;
					pictureBoxIni.Image = Vorlagen.done;
					pictureBoxHia.Visible = true;
					pictureBoxHia.Image = Vorlagen.done;
					pictureBoxKeyLetter.Visible = true;
					pictureBoxKeyLetter.Image = Vorlagen.done;
					pictureBoxHpb.Visible = true;
					pictureBoxHpb.Image = Vorlagen.done;
					pictureBoxAcceptKeys.Visible = true;
					pictureBoxAcceptKeys.Image = Vorlagen.done;
					
					buttonSendIniMsg.Enabled = true;
					buttonSendHiaMsg.Enabled = true;
					buttonCreateKeyFileLetter.Enabled = true;
					buttonSendHpb.Enabled = true;
					buttonShowBankkeys.Enabled = true;
					break;
			}
		}
        /// <summary>
        /// HPB fetches the bank's public keys. The request is signed with the user's INI,
        /// authentication and encryption keys from config before it is posted. Only a fully
        /// successful reply is parsed and stores state 4.
        /// </summary>
        void ButtonSendHpbClick(object sender, System.EventArgs e)
        {
            // Validation reads the controls, CopyFromDialog then refreshes the fields and
            // SaveValues stores them; a No from the user or a failed save stops the send before
            // anything is built.
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            // Declared outside the try so that the catch can show the XML fragment when a failure
            // happens after the response object exists, that is, in ParseResponse or later.
            ClassResponseTypeHpbData response = null;
            try
            {
                ClassOrderTypeHpbData orderData = new ClassOrderTypeHpbData(hostId, partnerId, userid, config, ebicsVersion);
                string xml;
                orderData.CreateXml(out xml);

                ClassXmlSigning xmlSigner = new ClassXmlSigning(config.keysIni, config.keysHiaAuth, config.keysHiaCryp, ebicsVersion);
                // The signed XML is written back into the same variable, so the unsigned request
                // is not kept.
                xmlSigner.SignHpbRequest(xml, out xml);

				// for test purpose
                ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                // ClassTestEbicsMessage1 checks the outgoing message and shows its result before
                // the post; the same check runs again on the reply.
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: HPB Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                // The -1 and logFileFullPath arguments are passed to ClassHttp as they are;
                // responseXml receives the server's reply.
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on HPB Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                // Throws when the reply lacks exactly one header, body or return code; the catch
                // below then shows the exception text, which includes the reply.
                InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);

				// All three must match. For example, header 000000 with report text "[EBICS_OK]
				// OK" and any body code other than 000000 counts as a failure and stores nothing.
				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                
                if (success)
				{
                    response = new ClassResponseTypeHpbData(responseXml, config, ebicsVersion);
                    response.ParseResponse();
                    if (success)
                    {
                        ErfolgHpbMeldungSpeichern();
                    }

                }
                // Argument 0 is the order type, 1 the outcome word, 2 and 5 the header and body
                // return codes, and 3 and 4 the two parts of the report text as split by
                // InterpreteEbicsResponse.
                string msg = string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {5}", "HPB", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode);
                // The note about the public keys is added only on success.
                if (success)
                    msg += "\r\n\r\n" + Properties.Resources.DieOeffentlichenSchluesselWurden;
                MessageBox.Show(msg,
                    (success ? string.Format(Properties.Resources.MeldungSenden, "HPB") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "HPB")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                if (response != null)
                    MessageBox.Show(string.Format("{0}\r\n\r\n-----\r\n" + Properties.Resources.DasXmlFragment + "\r\n\r\n[{1}]", ex.ToString(), response.theXmlFragment), Properties.Resources.Fehler);
                else
                    MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

        /// <summary>
        /// Shows the bank keys in FormBankKeys, which shares this form's config. Only an explicit
        /// acceptance in that dialog stores state 5; closing it any other way changes nothing.
        /// </summary>
        private void ButtonShowBankkeysClick(object sender, System.EventArgs e)
		{
			if (!ValidateUsersData())
				return;

			CopyFromDialog();
			bool askBeforeSave = true;
			if (!SaveValues(askBeforeSave))
				return;

			FormBankKeys dlg = new FormBankKeys(cultureInfo);
			dlg.Config = config;
			dlg.ShowDialog(this);
			if (dlg.IsKeyAccepted())
			{
				ErfolgAcceptBankKeySpeichern();
			}
		}

        /// <summary>
        /// Reads the bank list from KommPartner.ini through the Win32 profile API. Key count in
        /// section [ebics] gives the number of entries, and sections [ebics0], [ebics1] and so on
        /// give Name, Ort and bc for each. Each entry shows as "Name, Ort (BIC: bc)" with bc as its
        /// value, and the first non-empty bc fills the connection boxes.
        /// </summary>
        private void LoadBankenliste()
        {
            string kommPartnerIniPath = Path.Combine(ftxInstallPath, "KommPartner.ini");

            // The buffer holds 255 characters and the call is told 254, so longer values are cut
            // off.
            StringBuilder sb = new StringBuilder(255);
            // A missing file or key gives the default "0", so the loop adds nothing; a count that
            // is not a number makes Convert.ToInt32 throw out of Load.
            ClassNativeMethods.GetPrivateProfileStringA("ebics", "count", "0", sb, 254, kommPartnerIniPath);
            string defaultBic1 = string.Empty;
            int count = Convert.ToInt32(sb.ToString());
			
            comboBoxBank.DisplayMember = "DisplayValue";
            comboBoxBank.ValueMember = "Value";

            for (int i = 0; i < count; i++)
            {
                StringBuilder name = new StringBuilder(255);
                ClassNativeMethods.GetPrivateProfileStringA("ebics" + i.ToString(), "Name", "", name, 254, kommPartnerIniPath);
                StringBuilder ort = new StringBuilder(255);
                ClassNativeMethods.GetPrivateProfileStringA("ebics" + i.ToString(), "Ort", "", ort, 254, kommPartnerIniPath);
                StringBuilder bc = new StringBuilder(255);
                ClassNativeMethods.GetPrivateProfileStringA("ebics" + i.ToString(), "bc", "", bc, 254, kommPartnerIniPath);

                string printString = string.Format("{0}, {1} (BIC: {2})", name.ToString(), ort.ToString(), bc.ToString());
                ClassBasicComboItem newItem = new ClassBasicComboItem(printString, bc.ToString());
                comboBoxBank.Items.Add(newItem);
                if (string.IsNullOrEmpty(defaultBic1))
                    defaultBic1 = bc.ToString();
            }
            // Setting SelectedIndex to 0 throws ArgumentOutOfRangeException on an empty list, so
            // the ini must list at least one bank. The setting also fires
            // ComboBoxBankSelectedIndexChanged, which fills the boxes for item 0 before the
            // explicit call below.
            comboBoxBank.SelectedIndex = 0;
            // defaultBic1 differs from item 0's value only when item 0 has an empty bc, in which
            // case the first later non-empty bc wins.
            SetCommParameters(defaultBic1);
        }

        /// <summary>
        /// Fills protocol, port, DNS, path and host ID from a built-in table keyed by the bank
        /// value. Every entry starts from https on port 443, and only some entries change the port
        /// or protocol. A key that is not in the table gets bracketed texts, which ValidateField
        /// rejects, so the user must type in the bank's data. Partner and user IDs are never
        /// changed here.
        /// </summary>
        private void SetCommParameters(string bicString)
        {
            // Comm-Parameter ermitteln
            comboBoxProtocol.SelectedItem = "https";
            textBoxPort.Text = "443";
            switch (bicString)
            {
                case "12312":
                    textBoxDns.Text = "e-banking.vendor.example";
                    textBoxPath.Text = "ebicsFEATURE1Lat/EBICS.aspx";
                    textBoxHostId.Text = "CLXNCHZZ";
                    break;
                case "98":
                    textBoxDns.Text = "localhost";
                    textBoxPort.Text = "2534";
                    textBoxPath.Text = "EBICS.aspx";
                    textBoxHostId.Text = "CSEBICS";
                    comboBoxProtocol.SelectedItem = "http";
                    break;
                case "99":
                    textBoxDns.Text = "203.0.113.43";
                    textBoxPort.Text = "80";
                    textBoxPath.Text = "EBICS-Server/EBICS.aspx";
                    textBoxHostId.Text = "CSEBICS";
                    comboBoxProtocol.SelectedItem = "http";
                    break;
                case "230":
                    textBoxDns.Text = "ebics.ubs.com";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "EBXUBSCH";
                    break;
                case "700":
                    textBoxDns.Text = "ebicsweb.zkb.ch";
                    textBoxPath.Text = "ebicsweb";
                    textBoxHostId.Text = "ZKBKCHZZ";
                    break;
                case "781":
                    textBoxDns.Text = "www.onba.ch";
                    textBoxPath.Text = "ebics/EBICS.aspx";
                    textBoxHostId.Text = "SGKB";
                    break;
                case "778":
                    textBoxDns.Text = "ebics.lukb.ch";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "LUKBEBIX";
                    break;
                case "4835":
                    textBoxDns.Text = "ebics.credit-suisse.com";
                    // ValidateUsersData accepts an empty path only for this key and for 5881.
                    textBoxPath.Text = "";
                    textBoxHostId.Text = "CSEBICS";
                    break;
                case "5881":
                    textBoxDns.Text = "ebics.credit-suisse.com";
                    textBoxPath.Text = "";
                    textBoxHostId.Text = "NABEBICS";
                    break;
                case "761":
                    textBoxDns.Text = "ebics.akb.ch";
                    textBoxPath.Text = "ebics-server/ebics.aspx";
                    textBoxHostId.Text = "AGKBEBICS";
                    break;
                case "769":
                    textBoxDns.Text = "tb-server-ebics.blkb.ch";
                    textBoxPath.Text = "EBICS-Server";
                    textBoxHostId.Text = "BLKBEBI";
                    break;
                case "770":
                    textBoxDns.Text = "www.ebics.swisscom.com";
                    textBoxPath.Text = "ebics-server/ebics.aspx";
                    textBoxHostId.Text = "BASLERKBEBI";
                    break;
                case "6300":
                    textBoxDns.Text = "www.ebics.swisscom.com";
                    textBoxPath.Text = "ebics-server/ebics.aspx";
                    textBoxHostId.Text = "VABEBICS";
                    break;
                case "784":
                    textBoxDns.Text = "banking.tkb.ch";
                    textBoxPath.Text = "ebics/EBICS.aspx";
                    textBoxHostId.Text = "TKB";
                    break;
                case "788":
                    textBoxDns.Text = "Ebics-a.bcge.ch";
                    textBoxPath.Text = "ebics-server/ebics.aspx";
                    textBoxHostId.Text = "BCGEEBI";
                    break;
                case "8440":
                    textBoxDns.Text = "www.ebics.swisscom.com";
                    textBoxPath.Text = "EBICS-Server/ebics.aspx";
                    textBoxHostId.Text = "BANKCOOPEBI";
                    break;
                case "8710":
                    textBoxDns.Text = "ebics.cic.ch";
                    textBoxPath.Text = "EBICS-Server/ebics.aspx";
                    textBoxHostId.Text = "BANKCICCH";
                    break;
                case "8731":
                    textBoxDns.Text = "ebics.banklinth.ch";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "LINSCH23";
                    break;
                case "8800":
                    textBoxDns.Text = "ebics.llb.li";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "LILALI2X";
                    break;
                case "8821":
                    textBoxDns.Text = "www.ebics.swisscom.com";
                    textBoxPath.Text = "EBICS-Server/ebics.aspx";
                    textBoxHostId.Text = "VLHEBI";
                    break;
                case "8525":
                    textBoxDns.Text = "ebics.btv.at";
                    textBoxPath.Text = "EBICS";
                    textBoxHostId.Text = "EBICSBTV";
                    break;
                case "8705":
                    textBoxDns.Text = "etece.socgen.com";
                    textBoxPath.Text = "ebics/EbicsServlet";
                    textBoxHostId.Text = "SOGEFRP0XXX";
                    break;
                case "80000":
                    textBoxDns.Text = "econnect.raiffeisen.ch";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "RAIFCHEC";
                    break;
                // Two keys share one set of parameters by falling through to the same case.
                case "8836":
                case "50040099":    // Frankfurt
                    textBoxDns.Text = "ebicsveu.commerzbank.com";
                    textBoxPath.Text = "ebicsweb/ebicsweb";
                    textBoxHostId.Text = "CBKEBIX1";
                    break;
                case "9000":
                    textBoxDns.Text = "ebics.postfinance.ch";
                    textBoxPath.Text = "ebics/ebics.aspx";
                    textBoxHostId.Text = "PFEBICS";
                    break;
                case "30030880":    // HSBC /  HSBC Trinkaus / (START)
                    textBoxDns.Text = "ebics.hsbctrinkaus.de";
                    textBoxPath.Text = "ebics";
                    textBoxHostId.Text = "TUBDDEDD";
                    break;
                case "37010050":
                    textBoxDns.Text = "ebanking.postbank.de";
                    textBoxPath.Text = "tristan/ebics";
                    textBoxHostId.Text = "POSTBANK";
                    break;
                case "50060400": // DZBank
                    textBoxDns.Text = "www.genogate.de";
                    textBoxPath.Text = "servlets/CS";
                    textBoxHostId.Text = "DZEBICS";
                    break;
                case "50130600": // UBS Frankfurt / (START)
                    textBoxDns.Text = "ebics.ubs.com";
                    textBoxPath.Text = "ebicswebDE/ebicsweb";
                    textBoxHostId.Text = "EBXUBSDE";
                    break;
                case "21050000":
                    textBoxDns.Text = "ebanking.hsh-nordbank-banking.de";
                    textBoxPath.Text = "tristan/ebics";
                    textBoxHostId.Text = "ELKOKL02";
                    break;
                default:
                    // Dummy Eingaben
                    textBoxDns.Text = "[ebics.bank.com]";
                    textBoxPath.Text = "[EBICS-Server/EBICS.aspx]";
                    textBoxHostId.Text = "[ID Bank]";
                    break;
            }
        }

        private void ButtonOKClick(object sender, System.EventArgs e)
        {
            OkAction();
        }

        /// <summary>
        /// Saves without asking; Close follows whenever SaveValues returns, whatever its result.
        /// </summary>
        private void OkAction()
        {
            if (!ValidateUsersData())
                return;
            CopyFromDialog();
            bool askBeforeSave = false;
            SaveValues(askBeforeSave);
            Close();
        }

        private void ButtonAcceptClick(object sender, System.EventArgs e)
        {
            AcceptActualData();
        }

        /// <summary>
        /// Does the same as OkAction but keeps the form open and shows the saved message whenever
        /// SaveValues returns.
        /// </summary>
        private void AcceptActualData()
        {
            if (!ValidateUsersData())
                return;
            CopyFromDialog();
            bool askBeforeSave = false;
            SaveValues(askBeforeSave);
            MessageBox.Show(Properties.Resources.DieParameterWurdenGespeichert, Properties.Resources.Speichern, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ButtonCancelClick(object sender, System.EventArgs e)
        {
            CancelAction();
        }

        /// <summary>
        /// Changes since the last save are dropped; values already stored by a send or by Accept
        /// stay stored.
        /// </summary>
        private void CancelAction()
        {
            if (MessageBox.Show(Properties.Resources.DialogSchliessenUndAenderungenVerwerfen, Properties.Resources.Abbrechen, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                // buttonCancel carries DialogResult.Cancel and is the form's CancelButton, so a
                // click would close a modal dialog on its own; resetting DialogResult to None
                // keeps the form open when the user answers No.
                DialogResult = DialogResult.None;
                return;
            }
            Close();
        }

        /// <summary>
        /// Fires on every selection change, including those made from code in LoadBankenliste and
        /// DisplayContractData, and replaces the connection boxes with the table values for the
        /// chosen bank.
        /// </summary>
        private void ComboBoxBankSelectedIndexChanged(object sender, System.EventArgs e)
        {
            ClassBasicComboItem newItem = (ClassBasicComboItem)comboBoxBank.SelectedItem;
            SetCommParameters(newItem.Value);
        }

        /// <summary>
        /// INI sends the user's signature key. After the shared validate, copy and save steps,
        /// banks that ClassFrenchDialect recognises take SendIniMsgFrenchWay, which uses
        /// certificate files the user chooses. All other banks build the request from the keys in
        /// config, and success stores state 1.
        /// </summary>
        private void ButtonSendIniMsgClick(object sender, System.EventArgs e)
        {
            ClassLogger.DebugLog("###########################\r\n\t\t\tSend INI:\r\n\t\t      ###########################");
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            // The bic tested here is the one CopyFromDialog has just taken from the bank combo.
            if (ClassFrenchDialect.IsFrenchInstitute(bic))
            {
                SendIniMsgFrenchWay();
                return;
            }

            try
            {
                ClassOrderTypeIniData orderData = new ClassOrderTypeIniData(hostId, partnerId, userid, config, ebicsVersion);
                string xml;
                orderData.CreateXml(out xml);

				ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: INI Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on INI Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                // Shows the raw reply next to the exception and returns, so the result box and the
                // outer catch are skipped.
                try
                {
                    InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString() + "\r\n\r\n-----\r\nResponse:\r\n-----\r\n" + responseXml, Properties.Resources.Fehler);
                    return;
                }

				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                if (success)
                    ErfolgIniMeldungSpeichern();
                MessageBox.Show(string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {5}", "INI", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode),
                    (success ? string.Format(Properties.Resources.MeldungSenden, "INI") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "INI")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
		}

        /// <summary>
        /// Asks for three certificate and private key choices, for signature, authentication and
        /// encryption in that order, and stops before anything is sent if any of them is cancelled.
        /// Only the signature certificate and key go into the INI request. On success all nine file
        /// names and passwords are stored with state 1, and config is reloaded so it reflects them.
        /// </summary>
        void SendIniMsgFrenchWay()
        {
            string pubKeyFileSign, privateKeyFileSign, privateKeyFilePwdSign;
            ClassCertificate1 publicKeyCertSign;
            if (!GetKeyFilesFromUser(out pubKeyFileSign, out privateKeyFileSign, out privateKeyFilePwdSign, out publicKeyCertSign, " (Sign - for INI)"))
                return;

            string pubKeyFileAuth, privateKeyFileAuth, privateKeyFilePwdAuth;
            ClassCertificate1 publicKeyCertAuth;
            if (!GetKeyFilesFromUser(out pubKeyFileAuth, out privateKeyFileAuth, out privateKeyFilePwdAuth, out publicKeyCertAuth, " (Auth - for HIA)"))
                return;

            string pubKeyFileCrypt, privateKeyFileCrypt, privateKeyFilePwdCrypt;
            ClassCertificate1 publicKeyCertCrypt;
            if (!GetKeyFilesFromUser(out pubKeyFileCrypt, out privateKeyFileCrypt, out privateKeyFilePwdCrypt, out publicKeyCertCrypt, " (Crypt - for HIA)"))
                return;

            try
            {
                ClassOrderTypeIniData orderData = new ClassOrderTypeIniData(hostId, partnerId, userid, config, ebicsVersion, publicKeyCertSign, privateKeyFileSign, privateKeyFilePwdSign);
                string xml;
                orderData.CreateXml(out xml);

				ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: INI Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on INI Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);

				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                if (success)
                    ErfolgIniMeldungSpeichern(pubKeyFileSign, privateKeyFileSign, privateKeyFilePwdSign, pubKeyFileAuth, privateKeyFileAuth, privateKeyFilePwdAuth, pubKeyFileCrypt, privateKeyFileCrypt, privateKeyFilePwdCrypt);
                MessageBox.Show(string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {5}", "INI", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode),
                    (success ? string.Format(Properties.Resources.MeldungSenden, "INI") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "INI")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

        /// <summary>
        /// Every out value is reset first, so a cancel in either dialog returns false with empty
        /// strings and a null certificate. The user picks a .cer file, and FormDisplayCertDetails1
        /// shows it and supplies the matching private key file and its password. titleExt is added
        /// to the file dialog's title to tell the three calls apart.
        /// </summary>
        bool GetKeyFilesFromUser(out string pubKeyFile, out string privateKeyFile, out string privateKeyFilePwd, out ClassCertificate1 publicKeyCert, string titleExt)
        {
            pubKeyFile = string.Empty;
			privateKeyFile = string.Empty;
			privateKeyFilePwd = string.Empty;
            publicKeyCert = null;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = Properties.Resources.Zertifikat + " (*.cer)|*.cer|" + Properties.Resources.AlleDateien + " (*.*)|*.*";
            dlg.DefaultExt = "*.cer";
            dlg.Multiselect = false;
            dlg.Title = Properties.Resources.WaehleZertifikatMitOeffentlichemSchluessel + titleExt;
            if (DialogResult.OK != dlg.ShowDialog())
                return false;

            pubKeyFile = dlg.FileName;

            FormDisplayCertDetails1 dlgCertDetails = new FormDisplayCertDetails1(cultureInfo);
            // The certificate object is built from the chosen file and shared by the details
            // dialog and the caller.
            publicKeyCert = dlgCertDetails.publicKeyCert= new ClassCertificate1(pubKeyFile);
            dlgCertDetails.ShowDialog(this);
            if (dlgCertDetails.DialogResult != DialogResult.OK)
                return false;

            privateKeyFile = dlgCertDetails.PrivateKeyFilename;
            privateKeyFilePwd = dlgCertDetails.PrivateKeyFilenamePwd;

            return true;
        }

        /// <summary>
        /// Builds the HIA request with true as the extra constructor argument and asks for no
        /// files; everything else matches the standard HIA path, and success stores state 2.
        /// </summary>
        void SendHiaMsgFrenchWay()
        {
            try
            {
                ClassOrderTypeHiaData orderData = new ClassOrderTypeHiaData(hostId, partnerId, userid, config, ebicsVersion, true);
                string xml;
                orderData.CreateXml(out xml);

				ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: HIA Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on HIA Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);

				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                if (success)
                    ErfolgHiaMeldungSpeichern();
                MessageBox.Show(string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {5}", "HIA", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode),
                    (success ? string.Format(Properties.Resources.MeldungSenden, "HIA") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "HIA")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

		/// <summary>
		/// Stores state 3 together with the H3K certificate, private key file and password, then
		/// reloads config so later requests see the stored files.
		/// </summary>
		private void ErfolgH3KMeldungSpeichern(string certPublicKey, string certPrivateKey, string pwdCertPrivateKey)
		{
			int initState = 3;
            // initState is passed by ref, so the controls show whatever value SaveInitstate leaves
            // in it.
            config.SaveInitstate(ref initState, certPublicKey, certPrivateKey, pwdCertPrivateKey);
			SetControlsInitStateDependent(initState);
            ReadDatabase();
        }

        /// <summary>
        /// Each Erfolg method writes one step value through config and refreshes the controls: INI
        /// 1, HIA 2, key letter 3, HPB 4, accepted bank keys 5, H3K 3, and
        /// ErfolgSprMeldungSpeichern 0.
        /// </summary>
        private void ErfolgIniMeldungSpeichern()
		{
			int initState = 1;
			// Passed by ref, so if SaveInitstate changes the value, the controls follow the
			// changed value rather than the literal 1.
			config.SaveInitstate(ref initState);
			SetControlsInitStateDependent(initState);
		}

        private void ErfolgSprMeldungSpeichern()
        {
            int initState = 0;
            config.SaveInitstate(ref initState);
            SetControlsInitStateDependent(initState);
        }

        /// <summary>
        /// Overload used by the French INI path. It stores the three key sets with state 1 and,
        /// unlike the plain overload, reloads config afterwards.
        /// </summary>
        private void ErfolgIniMeldungSpeichern(string pubKeyFileSign, string privateKeyFileSign, string privateKeyFilePwdSign, string pubKeyFileAuth, string privateKeyFileAuth, string privateKeyFilePwdAuth, string pubKeyFileCrypt, string privateKeyFileCrypt, string privateKeyFilePwdCrypt)
        {
            int initState = 1;
            config.SaveInitstate(ref initState, pubKeyFileSign, privateKeyFileSign, privateKeyFilePwdSign, pubKeyFileAuth, privateKeyFileAuth, privateKeyFilePwdAuth, pubKeyFileCrypt, privateKeyFileCrypt, privateKeyFilePwdCrypt);
            SetControlsInitStateDependent(initState);
            ReadDatabase();
        }

        private void ErfolgHiaMeldungSpeichern()
		{
			int initState = 2;
			config.SaveInitstate(ref initState);
			SetControlsInitStateDependent(initState);
		}

		private void ErfolgGenerateKeyLetterSpeichern()
		{
			int initState = 3;
			config.SaveInitstate(ref initState);
			SetControlsInitStateDependent(initState);
		}

		private void ErfolgHpbMeldungSpeichern()
		{
			int initState = 4;
			config.SaveInitstate(ref initState);
			SetControlsInitStateDependent(initState);
		}

		private void ErfolgAcceptBankKeySpeichern()
		{
			int initState = 5;
			config.SaveInitstate(ref initState);
			SetControlsInitStateDependent(initState);
		}

        /// <summary>
        /// Parses the reply with the namespace for the current ebicsVersion field, so
        /// CopyFromDialog must have set that field first. It requires exactly one header element in
        /// the whole document, with exactly one ReturnCode and one ReportText below it, and exactly
        /// one body with exactly one ReturnCode below it. Any other count throws an Exception whose
        /// message contains the full reply.
        /// </summary>
        private void InterpreteEbicsResponse(string responseXml, out string headerReturnCode, out string reportTextCode, out string reportTextText, out string bodyReturnCode)
        {
            string nsEbicsUri = ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion);

            XmlDocument respDoc = new XmlDocument();
            respDoc.LoadXml(responseXml);

            //<header authenticate="true">
            //<static>
            //  <HostID>EBIXHOST</HostID>
            //  <TransactionID/>
            //</static>
            //<mutable>
            //  <TransactionPhase>Initialisation</TransactionPhase>
            //  <ReturnCode>000000</ReturnCode>
            //  <ReportText>[EBICS_OK] OK</ReportText>
            //</mutable>
            //</header>
            XmlNodeList listHeader = respDoc.GetElementsByTagName("header", nsEbicsUri);
            if (listHeader.Count != 1)
            {
				throw new Exception(Properties.Resources.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header')\r\n" + Properties.Resources.Antwort + ":\r\n" + responseXml);
            }
            XmlNodeList listHeaderReturnCode = ((XmlElement)listHeader[0]).GetElementsByTagName("ReturnCode", nsEbicsUri);
            if (listHeaderReturnCode.Count != 1)
            {
				throw new Exception(Properties.Resources.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header/ReturnCode')\r\n" + Properties.Resources.Antwort + ":\r\n" + responseXml);
            }
            headerReturnCode = ((XmlElement)listHeaderReturnCode[0]).InnerText;
            XmlNodeList listHeaderText = ((XmlElement)listHeader[0]).GetElementsByTagName("ReportText", nsEbicsUri);
            if (listHeaderText.Count != 1)
            {
				throw new Exception(Properties.Resources.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('ReportText')\r\n" + Properties.Resources.Antwort + ":\r\n" + responseXml);
            }
            string headerReportText = ((XmlElement)listHeaderText[0]).InnerText;
            // The report text is split at its first ']'. In "[EBICS_OK] OK" it sits at index 10,
            // which gives the code "[EBICS_OK]" and the text "OK". With no ']', or one at index 0,
            // the whole text becomes the code and the text stays empty.
            int iTemp = headerReportText.IndexOf("]");
            reportTextCode = (iTemp > 0) ? headerReportText.Substring(0, iTemp + 1) : headerReportText;
            reportTextText = (iTemp > 0) ? headerReportText.Substring(iTemp + 1).Trim() : string.Empty;

            //<body />
            listHeader = respDoc.GetElementsByTagName("body", nsEbicsUri);
            if (listHeader.Count != 1)
            {
				throw new Exception( Properties.Resources.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('body')\r\n" + Properties.Resources.Antwort + ":\r\n" + responseXml);
            }
            // GetElementsByTagName searches all descendants, so a ReturnCode nested at any depth
            // in the body counts toward the single one allowed.
            listHeaderReturnCode = ((XmlElement)listHeader[0]).GetElementsByTagName("ReturnCode", nsEbicsUri);
            if (listHeaderReturnCode.Count != 1)
            {
				throw new Exception( Properties.Resources.DieAntwortDesEbicsServersKannNichtInterpretiert +" ('body/ReturnCode')\r\n" + Properties.Resources.Antwort + ":\r\n" + responseXml);
            }
            bodyReturnCode = ((XmlElement)listHeaderReturnCode[0]).InnerText;
        }

        /// <summary>
        /// Overwrites the contract fields from the controls. ValidateField checks only for empty
        /// text and brackets, so a port such as "44x" makes Convert.ToInt32 throw FormatException
        /// here. The version index maps back as 0 to H003 and any other index to H004.
        /// </summary>
        void CopyFromDialog()
        {
            bic = ((ClassBasicComboItem)comboBoxBank.SelectedItem).Value;
            protocol = comboBoxProtocol.SelectedItem.ToString();
            dns = textBoxDns.Text;
            path = textBoxPath.Text;
            port = Convert.ToInt32(textBoxPort.Text);
            hostId = textBoxHostId.Text;
            partnerId = textBoxPartnerID.Text;
            userid = textBoxUserId.Text;
			ebicsVersion = comboBoxEbicsVersion.SelectedIndex == 0 ? "H003" : "H004";
        }

        /// <summary>
        /// Returns true without writing when config reports the values unchanged, false when the
        /// user declines or the write throws, and true after a successful write. The bank name and
        /// place come from KommPartner.ini. That lookup sits outside the try, so a missing section
        /// throws to the caller instead of showing the error box.
        /// </summary>
        bool SaveValues(bool askBeforeSave)
        {
            // Daten haben sich nicht geändert
            if (!config.IsDirty(bic, protocol, dns, path, port, hostId, partnerId, userid, ebicsVersion))
                return true;

            // Speichern ...
            if (askBeforeSave && MessageBox.Show(Properties.Resources.DieNeuenParameterMuessenGespeichert + "\r\n" + Properties.Resources.AenderungenJetztSpeichern, Properties.Resources.AenderungenSpeichern, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return false;

            string bankName, bankOrt;
            GetBankNameOrtFromKommpartner(bic, out bankName, out bankOrt);

            try
            {
			    config.SaveDataTableInstitute(bic, protocol, dns, path, port, hostId, partnerId, userid, bankName, bankOrt, ebicsVersion);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Finds the bank in two steps. Section [ebics_&lt;bic&gt;] holds a key named Section,
        /// which names the section that carries Name and Ort; for example bic 700 reads Section
        /// from [ebics_700] and then Name and Ort from the section it names. An empty or missing
        /// Section value throws, while a missing Name or Ort only gives an empty string.
        /// </summary>
        void GetBankNameOrtFromKommpartner(string bic, out string bankName, out string bankOrt)
        {
            string kommPartnerIniPath = Path.Combine(ftxInstallPath, "KommPartner.ini");

            StringBuilder sb = new StringBuilder(255);
            string section = "ebics_" + bic;
            ClassNativeMethods.GetPrivateProfileStringA(section, "Section", "", sb, 254, kommPartnerIniPath);
            if (String.IsNullOrEmpty(sb.ToString()))
            {
                throw new Exception(String.Format("Cannot find section [{0}] in KommPartner.ini.", section));
            }

            StringBuilder name = new StringBuilder(255);
            ClassNativeMethods.GetPrivateProfileStringA(sb.ToString(), "Name", "", name, 254, kommPartnerIniPath);
            bankName = name.ToString();
            StringBuilder ort = new StringBuilder(255);
            ClassNativeMethods.GetPrivateProfileStringA(sb.ToString(), "Ort", "", ort, 254, kommPartnerIniPath);
            bankOrt = ort.ToString();
        }

        /// <summary>
        /// Checks DNS, port, path, host ID, partner ID and user ID in that order and stops at the
        /// first failure, where ValidateField has already moved the focus. An ArgumentException
        /// shows the field name and the reason, any other exception shows its full text, and both
        /// cases return false.
        /// </summary>
        bool ValidateUsersData()
        {
            try
            {
                ValidateField(textBoxDns, "DNS");
                ValidateField(textBoxPort, "Port");
                // The bic here is the value held before CopyFromDialog runs. Only banks "4835" and
                // "5881" may have an empty path, matching the empty path SetCommParameters gives
                // them. A whitespace-only path is cleared to empty rather than rejected.
                if (("4835" == bic || "5881" == bic) && string.IsNullOrWhiteSpace(textBoxPath.Text))
                {
					textBoxPath.Text = string.Empty;
                }
				else
				{
					ValidateField(textBoxPath, "Path");
				}
                ValidateField(textBoxHostId, "Host ID");
                ValidateField(textBoxPartnerID, "Partner ID");
                ValidateField(textBoxUserId, "User ID");
                return true;
            }
            catch (ArgumentException aex)
            {
				MessageBox.Show(string.Format(Properties.Resources.EnhaeltEineUngueltigeEingabe + "\r\n({1})", aex.ParamName, aex.Message), Properties.Resources.Fehler, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Throws ArgumentException, with the field name as ParamName, for empty text or for any
        /// '[' or ']', which catches the bracketed texts that Load and SetCommParameters put in the
        /// boxes. Whitespace-only text passes this check.
        /// </summary>
        void ValidateField(TextBox textBox, string fieldName)
        {
            string text = textBox.Text;
            if (String.IsNullOrEmpty(text))
            {
                textBox.Focus();
                throw new ArgumentException(Properties.Resources.FeldDarfNichtLeerSein, fieldName);
            }
            if (text.IndexOf('[') >= 0 || text.IndexOf(']') >= 0)
            {
                textBox.Focus();
                throw new ArgumentException(Properties.Resources.WertNachAngabenBankEingeben, fieldName);
            }
        }

        /// <summary>
        /// HIA sends the user's authentication and encryption keys from config. Banks that
        /// ClassFrenchDialect recognises take SendHiaMsgFrenchWay instead, and success stores state
        /// 2.
        /// </summary>
        private void ButtonSendHiaMsgClick(object sender, System.EventArgs e)
        {
            ClassLogger.DebugLog("###########################\r\n\t\t\tSend HIA:\r\n\t\t      ###########################");
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            if (ClassFrenchDialect.IsFrenchInstitute(bic))
            {
                SendHiaMsgFrenchWay();
                return;
            }

            try
            {
                ClassOrderTypeHiaData orderData = new ClassOrderTypeHiaData(hostId, partnerId, userid, config, ebicsVersion);
                string xml;
                orderData.CreateXml(out xml);

				ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: HIA Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on HIA Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);

				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                if (success)
                    ErfolgHiaMeldungSpeichern();
                MessageBox.Show(string.Format( Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t"+ Properties.Resources.ReturnCode + ": {2}\r\n\t"+ Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t"+ Properties.Resources.ReturnCode + ": {5}", "HIA", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode),
                    (success ? string.Format(Properties.Resources.MeldungSenden, "HIA") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "HIA")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }

        }

        /// <summary>
        /// Writes the user's key letter as HTML, built from the three key sets in config, and opens
        /// it through the shell with the program registered for .html. State 3 is stored only when
        /// writing and opening both succeed.
        /// </summary>
        private void ButtonCreateKeyFileLetterClick(object sender, System.EventArgs e)
        {
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            // GetTempFileName creates an empty file with a unique name. Deleting it and adding
            // ".html" gives the letter a new path beside it and leaves no zero-byte file behind.
            string keyLetterPath = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(keyLetterPath);
            keyLetterPath += ".html";

            try
            {
				ClassKeyLetter keyLetter = new ClassKeyLetter(config.keysIni, config.keysHiaAuth, config.keysHiaCryp 
				 );
				keyLetter.CreateHtmlLetter(partnerId, userid, keyLetterPath);
                Process.Start(keyLetterPath);
				ErfolgGenerateKeyLetterSpeichern();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

        /// <summary>
        /// Registers the contract through FTX_AddContract only when config reports a state of 1 or
        /// more, so a contract whose INI never succeeded is not registered. The 40960-character
        /// buffer is passed to the native call, and its content is not read afterwards.
        /// </summary>
        internal void SaveContractInFtxDb()
		{
			string bankName, bankOrt, tlnName, tlnVorname, contractEbicsVersion;
			int state;
			config.GetData4FtxDb(out bankName, out bankOrt, out tlnName, out tlnVorname, out state, out contractEbicsVersion);
            if (state < 1)
                return;

            StringBuilder sb = new StringBuilder(40960);
			ClassNativeMethods.FTX_AddContract(dbDir, 7, bankName, bankOrt, tlnName, tlnVorname, "", "", "", sb);
        }

        /// <summary>
        /// Passes the bank name and participant names to the native side; a negative state sends
        /// three empty strings instead.
        /// </summary>
        internal void SaveContractDetailsInSwoxDll()
        {
            string bankName, bankOrt, tlnName, tlnVorname, contractEbicsVersion;
            int state;
            config.GetData4FtxDb(out bankName, out bankOrt, out tlnName, out tlnVorname, out state, out contractEbicsVersion);
            if (state < 0)
            {
                bankName =
                bankOrt =
                tlnName =
                tlnVorname = string.Empty;
            }

            ClassNativeMethods.SetEbicsContractDetails(bankName, tlnName, tlnVorname);
        }


        /// <summary>
        /// H3K sends the user's keys as a certificate and is reachable only for H004, because the
        /// button is enabled only for that version. The user picks a .cer file, and
        /// FormDisplayCertDetails1 supplies the private key file and its password. On success state
        /// 3 is stored with those files and config is reloaded.
        /// </summary>
        private void ButtonSendH3KMsgClick(object sender, System.EventArgs e)
        {
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            OpenFileDialog dlgOpen = new OpenFileDialog();
            dlgOpen.CheckFileExists = true;
            dlgOpen.Filter = Properties.Resources.Zertifikat + " (*.cer)|*.cer|" + Properties.Resources.AlleDateien + " (*.*)|*.*";
            dlgOpen.DefaultExt = "*.cer";
            dlgOpen.Multiselect = false;
            dlgOpen.Title = Properties.Resources.WaehleZertifikatMitOeffentlichemSchluessel;
            if (DialogResult.OK != dlgOpen.ShowDialog())
                return;

            string filename = dlgOpen.FileName;

            FormDisplayCertDetails1 dlgDetails = new FormDisplayCertDetails1(cultureInfo);
            dlgDetails.publicKeyCert = new ClassCertificate1(filename);
            dlgDetails.ShowDialog(this);
            if (dlgDetails.DialogResult != DialogResult.OK)
                return;

			string privateKeyFile = dlgDetails.PrivateKeyFilename;
			string privateKeyFilePwd = dlgDetails.PrivateKeyFilenamePwd;
            try
            {
                ClassOrderTypeH3kData orderData = new ClassOrderTypeH3kData(hostId, partnerId, userid, config, ebicsVersion, dlgDetails.publicKeyCert, privateKeyFile, privateKeyFilePwd);
                string xml;
                orderData.CreateXml(out xml);

				ClassTestEbicsMessage1 validateSendMsg = new ClassTestEbicsMessage1(xml);
                validateSendMsg.AnalyseMessage();
                validateSendMsg.DisplayDebugResult("Validation Result: H3K Message to send.");

                ClassHttp http = new ClassHttp();
                string responseXml;
                http.Post(protocol, dns, port, path, xml, out responseXml, -1, logFileFullPath);

 				ClassTestEbicsMessage1 validateRespMsg = new ClassTestEbicsMessage1(responseXml);
                validateRespMsg.AnalyseMessage();
                validateRespMsg.DisplayDebugResult("Validation Result: Response on H3K Message.");

                // Answer analysieren
                string headerReturnCode, reportTextCode, reportTextText, bodyReturnCode;
                InterpreteEbicsResponse(responseXml, out headerReturnCode, out reportTextCode, out reportTextText, out bodyReturnCode);

				bool success = headerReturnCode == "000000" && reportTextCode == "[EBICS_OK]" && bodyReturnCode == "000000";
                if (success)
                    ErfolgH3KMeldungSpeichern(filename, privateKeyFile, privateKeyFilePwd);
                MessageBox.Show(string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3} ('{4}')\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {5}", "H3K", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), headerReturnCode, reportTextCode, reportTextText, bodyReturnCode),
                    (success ? string.Format(Properties.Resources.MeldungSenden, "H3K") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "H3K")),
                    MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

        /// <summary>
        /// Only the first four characters of the item text are compared, so an item that starts
        /// with "H004" enables the H3K button, and shorter or other texts disable it. Exceptions,
        /// such as one from a null SelectedItem, are swallowed and leave the button as it was.
        /// </summary>
        private void ComboBoxEbicsVersionSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string s = (string)comboBoxEbicsVersion.SelectedItem;
                if (s.Length < 4)
                {
                    buttonSendH3kMsg.Enabled = false;
                    return;
                }

                switch (s.Substring(0, 4))
                {
                    case "H004":
                        buttonSendH3kMsg.Enabled = true;
                        break;
                    case "H003":
                    default:
                        buttonSendH3kMsg.Enabled = false;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonSperren_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Locks the contract after the shared checks and an explicit Yes. The job is built from
        /// the SetJobParameter values, with contractXml as ReadDatabase set it. GenericUpload
        /// updates success, which starts as true, and the job's three codes fill the result box.
        /// The stored initState is not changed here.
        /// </summary>
        void LockContract()   // SPR
        {
            ClassLogger.DebugLog("###########################\r\n\t\t\tSend SPR - Vertrag Sperren:\r\n\t\t      ###########################");
            if (!ValidateUsersData())
                return;

            CopyFromDialog();
            bool askBeforeSave = true;
            if (!SaveValues(askBeforeSave))
                return;

            // The confirmation text is fixed German and not taken from the resources.
            if (DialogResult.Yes != MessageBox.Show("Soll der Vertrag gesperrt werden?", "Sperren des Vertrages", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
				return;

            try
            {
                ClassEClientJob1.DataType dataType = ClassEClientJob1.DataType.EbicsSpr;
                bool success = true, sendData = true, hideStatusDlg = false;

                ClassEClientJob1 job = new ClassEClientJob1(jobNr, jobCode, jobDetail, contractXml, filename, modemIniString, bc, logPath, dbDir, logFileFullPath, ftxInstallPath);
                job.GenericUpload(dataType, ref success, ref sendData, hideStatusDlg);

                string resultCode, bankCode, ga;
                job.GetEbicsReturnCodes(out resultCode, out bankCode, out ga);
                string userMsg = string.Format(Properties.Resources.DieUebermittlungWar + " {1}.\r\n\n\r" + Properties.Resources.DetailsTechnischeRueckmeldungen + ":\r\n\t" + Properties.Resources.ReturnCode + ": {2}\r\n\t" + Properties.Resources.ReportText + ": {3}\r\n" + Properties.Resources.DetailsFachlicheRueckmeldung + ":\r\n\t" + Properties.Resources.ReturnCode + ": {4}", "SPR", (success ? Properties.Resources.erfolgreich : Properties.Resources.fehlerhaft), resultCode, bankCode, ga);
                string userMsgTitle = success ? string.Format(Properties.Resources.MeldungSenden, "SPR") : Properties.Resources.Fehler + ": " + string.Format(Properties.Resources.MeldungSenden, "SPR");
             
                MessageBox.Show(userMsg, userMsgTitle, MessageBoxButtons.OK, (success ? MessageBoxIcon.Information : MessageBoxIcon.Error));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Properties.Resources.Fehler);
            }
        }

        /// <summary>
        /// Must run before the form is shown, since Load needs dbDir, which comes from contractPath
        /// here. defaultBic becomes bc as text when bc is positive, so 9000 gives "9000"; otherwise
        /// it is empty.
        /// </summary>
        internal void SetJobParameter(int jobNr, int jobCode, string jobDetail, string contractXml, string filename, string modemIniString, int bc, string logPath, string contractPath, string logFileFullPath, string ftxInstallPath)
        {
            this.jobNr = jobNr;
            this.jobCode = jobCode;
            this.jobDetail = jobDetail;
            this.contractXml = contractXml;
            this.filename = filename;
            this.modemIniString = modemIniString;
            this.bc = bc;
            this.defaultBic = bc>0 ? bc.ToString() : string.Empty;
            this.logPath = logPath;
            this.dbDir = contractPath;
            this.logFileFullPath = logFileFullPath;
            this.ftxInstallPath = ftxInstallPath;
        }

        private void buttonHtd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Downloads HTD into dbDir as "&lt;partner&gt;.&lt;user&gt;.&lt;host&gt;.HTD.xml", built
        /// from the current fields, through one local job. With a single call the loop runs once
        /// with both flags true, so the job prepares its values and sends in the same call. An
        /// exception is only written to the log file, and the result box appears only when Execute
        /// returns.
        /// </summary>
        void DoEbicsHTD()   // HTD
        {
            try
            {
                string htdOutputXmlFile = Path.Combine( dbDir, string.Format("{0}.{1}.{2}.HTD.xml", partnerId, userid, hostId) );
                int numJobCalls = 1;
                ClassEClientJob1[] job = new ClassEClientJob1[numJobCalls];
                for (int i = 0; i < numJobCalls; i++)
                {
                    job[i] = ReadJob("RCV(HTD)", htdOutputXmlFile);
                }
                for (int iCalls = 0; iCalls < numJobCalls; iCalls++)
                {
                    bool prepareValuesFromSwox = iCalls == 0;
                    bool sendDataAfterPrepare = (iCalls + 1 == numJobCalls);

                    job[iCalls].SetJobToLocalJob();
                    job[iCalls].Execute(prepareValuesFromSwox, sendDataAfterPrepare, iCalls);
                    bool success, receivedData;
                    string errorMsg;
                    job[0].GetResultParams(out success, out receivedData, out errorMsg);
                    string msg = string.Format( "Receive HTD: {0}\r\nGot data: {1}", success ? "SUCCESS" : "FAILED",
                            receivedData ? "YES" : "NO");
                    if (!String.IsNullOrEmpty(errorMsg))
                    {
                        msg += "\r\n\r\nError: '" + errorMsg + "'";
                    }
                    // The file line is added whenever the target exists, which includes a file
                    // left by an earlier download under the same fixed name.
                    if (File.Exists(htdOutputXmlFile))
                    {
                        msg += "\r\n\r\nFile:\r\n'" + htdOutputXmlFile + "'";
                    }
                    MessageBox.Show(msg, "Download HTD", MessageBoxButtons.OK, (success && receivedData  ? MessageBoxIcon.Information : MessageBoxIcon.Error));
                }
            }
            catch (Exception ex)
            {
                ClassLogger.WriteLog("Cannot execute download HTD. Exception: " + ex.ToString(), logFileFullPath);
            }
        }

        /// <summary>
        /// Builds the name from the day of the month with two digits, so the 7th gives
        /// "ZVDF_07.Log.Txt" and each name comes back every month.
        /// </summary>
        string GetLogFilenameOnly()
        {
            return string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00"));
        }

        ClassEClientJob1 ReadJob(string ebicsJob, string srcOrTargetFilename)
        {
            return ReadJob(ebicsJob, srcOrTargetFilename, null);
        }

        /// <summary>
        /// Builds job number 0 whose module string carries the EBICS order, for example
        /// "0.EBICS=RCV(HTD)", plus a line "0.FTXPARAM=&lt;value&gt;" when ftxParam is not empty.
        /// The contract, log and path values come from the form's fields.
        /// </summary>
        ClassEClientJob1 ReadJob(string ebicsJob, string srcOrTargetFilename, string ftxParam)
        {
            int myJobNr = 0;
            int myJobCode = 259;
            string detail = string.Empty;
            string filePath = srcOrTargetFilename;
            string mod = string.Format("{0}.EBICS={1}", myJobNr, ebicsJob);
            if (!string.IsNullOrEmpty(ftxParam))
                mod += string.Format("\r\n{0}.FTXPARAM={1}", myJobNr, ftxParam);

            return new ClassEClientJob1(myJobNr, myJobCode, detail, contractXml, filePath, mod, bc, logPath, dbDir, logFileFullPath, ftxInstallPath);
        }

        private void buttonDownloadAnyData_Click(object sender, EventArgs e)
        {
        }

		internal string ExecuteEbicsJob(string orderType, bool isDownload)
		{
			return ExecuteEbicsJob(orderType, null, isDownload, null);
		}
        
        
        /// <summary>
        /// Runs one download (RCV) or upload (SND) of orderType. A download goes to dbDir as
        /// "&lt;partner&gt;.&lt;user&gt;.&lt;host&gt;.&lt;type&gt;.&lt;ext&gt;", where ext is zip
        /// for C53, txt for PTK and STA, and xml otherwise, so C53 ends in ".C53.zip". An upload
        /// uses targetFile. The path is returned even after an exception, which is logged and
        /// shown.
        /// </summary>
        internal string ExecuteEbicsJob(string orderType, string ftxParameter, bool isDownload, string targetFile)
        {
            string outputXmlFile = targetFile;
            try
            {
				string ext = "xml";
				switch (orderType) {
					case "C53": ext = "zip"; break;
					case "PTK": ext = "txt"; break;
					case "STA": ext = "txt"; break;
					default : ext = "xml"; break;
				}
                outputXmlFile = isDownload 
					? Path.Combine(dbDir, string.Format("{0}.{1}.{2}.{3}.{4}", partnerId, userid, hostId, orderType, ext)) 
					: targetFile;

                // With numJobCalls at 1, both flags are true for the only call, as in DoEbicsHTD.
                int numJobCalls = 1;
                ClassEClientJob1[] job = new ClassEClientJob1[numJobCalls];
                for (int i = 0; i < numJobCalls; i++)
                {
                    job[i] = ReadJob(string.Format("{0}({1})", isDownload ? "RCV" : "SND", orderType), outputXmlFile, ftxParameter);
                }
                for (int iCalls = 0; iCalls < numJobCalls; iCalls++)
                {
                    bool prepareValuesFromSwox = iCalls == 0;
                    bool sendDataAfterPrepare = iCalls + 1 == numJobCalls;

                    job[iCalls].SetJobToLocalJob();
                    job[iCalls].Execute(prepareValuesFromSwox, sendDataAfterPrepare, iCalls);
                    bool success, receivedData;
                    string errorMsg;
                    job[0].GetResultParams(out success, out receivedData, out errorMsg);
                    string msg = isDownload
                        ? string.Format("Receive {2}: {0}\r\nGot data: {1}\r\n\r\nError: '{3}'", success ? "SUCCESS" : "FAILED", receivedData ? "YES" : "NO", orderType, errorMsg)
                        : string.Format("Send {1}: {0}\r\n\r\nError: '{2}'", success ? "SUCCESS" : "FAILED", orderType, errorMsg);
                    if (File.Exists(outputXmlFile))
                    {
                        msg += "\r\n\r\nFile:\r\n'" + outputXmlFile + "'";
                    }
                    // The icon is Information only when the job reports both success and received
                    // data.
                    MessageBox.Show(msg, string.Format("Download {0}", orderType), MessageBoxButtons.OK, (success && receivedData ? MessageBoxIcon.Information : MessageBoxIcon.Error));
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Cannot execute download {0}.\r\nException: " , orderType) + ex.ToString();
                ClassLogger.WriteLog( msg, logFileFullPath);
                MessageBox.Show(msg, string.Format("Download {0}", orderType), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
			return outputXmlFile;
		}
        

        private void buttonVeu_Click(object sender, EventArgs e)
        {
        }

        private void SaveToolStripMenuItemClick(object sender, EventArgs e)
        {
            AcceptActualData();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CancelAction();
        }

        private void saveQuitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OkAction();
        }

        private void SperrenToolStripMenuItemClick(object sender, EventArgs e)
        {
            LockContract();
        }

        private void InfoAbholenToolStripMenuItemClick(object sender, EventArgs e)
        {
            DoEbicsHTD();
        }

        private void TestDownloadsToolStripMenuItemClick(object sender, EventArgs e)
        {
            FormDwldAnyOrderType dlgOrderType = new FormDwldAnyOrderType();
            dlgOrderType.ShowDialog(this);
            // A blank order type from the dialog ends here without a message.
            if (string.IsNullOrWhiteSpace(dlgOrderType.orderType))
                return;

            string orderType = dlgOrderType.orderType;
            // The order type must be exactly three characters, such as "STA"; any other length
            // stops before a job is built.
            if(orderType.Length != 3)
            {
                MessageBox.Show("Invalid EBICS Ordertype.", "Invalid EBICS Ordertype", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ExecuteEbicsJob(orderType, true);
        }

        private void TestVEUUnterschriftenmappeToolStripMenuItemClick(object sender, EventArgs e)
        {
            FormEbicsVeuMain1 frm = new FormEbicsVeuMain1();
            // The format call fills the first three parts and writes the literal "{0}" into the
            // fourth, giving "<partner>.<user>.<host>.{0}.xml", so the template still holds a {0}
            // slot.
            string outputXmlFile = Path.Combine(dbDir, string.Format("{0}.{1}.{2}.{3}.xml", partnerId, userid, hostId, "{0}"));

            // The VEU form receives this instance as well as the template.
            frm.formEbicsContract1 = this;
            frm.targetFileTemplate = outputXmlFile;
            frm.ShowDialog(this);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormAbout1 frm = new FormAbout1();
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorviVo.FormEbicsContract1));
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.comboBoxProtocol = new System.Windows.Forms.ComboBox();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.textBoxDns = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.textBoxUserId = new System.Windows.Forms.TextBox();
			this.textBoxPartnerID = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.textBoxHostId = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.buttonSendHiaMsg = new System.Windows.Forms.Button();
			this.buttonSendIniMsg = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonSendH3kMsg = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.pictureBoxAcceptKeys = new System.Windows.Forms.PictureBox();
			this.pictureBoxHpb = new System.Windows.Forms.PictureBox();
			this.pictureBoxKeyLetter = new System.Windows.Forms.PictureBox();
			this.pictureBoxHia = new System.Windows.Forms.PictureBox();
			this.pictureBoxIni = new System.Windows.Forms.PictureBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.buttonCreateKeyFileLetter = new System.Windows.Forms.Button();
			this.buttonShowBankkeys = new System.Windows.Forms.Button();
			this.buttonSendHpb = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonAccept = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.comboBoxBank = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.comboBoxSignaturVersion = new System.Windows.Forms.ComboBox();
			this.labelSignatur = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.comboBoxEbicsVersion = new System.Windows.Forms.ComboBox();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveQuitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.vertragToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sperrenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.teilnehmerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.infoAbholenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dwonloadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.vEUUnterschriftenmappeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAcceptKeys)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHpb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxKeyLetter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHia)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIni)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.comboBoxProtocol);
			this.groupBox3.Controls.Add(this.textBoxPath);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.textBoxPort);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.textBoxDns);
			this.groupBox3.Controls.Add(this.label8);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// comboBoxProtocol
			// 
			this.comboBoxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxProtocol.FormattingEnabled = true;
			this.comboBoxProtocol.Items.AddRange(new object[] {
            resources.GetString("comboBoxProtocol.Items"),
            resources.GetString("comboBoxProtocol.Items1")});
			resources.ApplyResources(this.comboBoxProtocol, "comboBoxProtocol");
			this.comboBoxProtocol.Name = "comboBoxProtocol";
			// 
			// textBoxPath
			// 
			resources.ApplyResources(this.textBoxPath, "textBoxPath");
			this.textBoxPath.Name = "textBoxPath";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// textBoxPort
			// 
			resources.ApplyResources(this.textBoxPort, "textBoxPort");
			this.textBoxPort.Name = "textBoxPort";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// textBoxDns
			// 
			resources.ApplyResources(this.textBoxDns, "textBoxDns");
			this.textBoxDns.Name = "textBoxDns";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.textBoxUserId);
			this.groupBox4.Controls.Add(this.textBoxPartnerID);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.label10);
			this.groupBox4.Controls.Add(this.textBoxHostId);
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.label7);
			this.groupBox4.Controls.Add(this.label6);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// textBoxUserId
			// 
			resources.ApplyResources(this.textBoxUserId, "textBoxUserId");
			this.textBoxUserId.Name = "textBoxUserId";
			// 
			// textBoxPartnerID
			// 
			resources.ApplyResources(this.textBoxPartnerID, "textBoxPartnerID");
			this.textBoxPartnerID.Name = "textBoxPartnerID";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// textBoxHostId
			// 
			resources.ApplyResources(this.textBoxHostId, "textBoxHostId");
			this.textBoxHostId.Name = "textBoxHostId";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// buttonSendHiaMsg
			// 
			resources.ApplyResources(this.buttonSendHiaMsg, "buttonSendHiaMsg");
			this.buttonSendHiaMsg.Name = "buttonSendHiaMsg";
			this.buttonSendHiaMsg.UseVisualStyleBackColor = true;
			this.buttonSendHiaMsg.Click += new System.EventHandler(this.ButtonSendHiaMsgClick);
			// 
			// buttonSendIniMsg
			// 
			resources.ApplyResources(this.buttonSendIniMsg, "buttonSendIniMsg");
			this.buttonSendIniMsg.Name = "buttonSendIniMsg";
			this.buttonSendIniMsg.UseVisualStyleBackColor = true;
			this.buttonSendIniMsg.Click += new System.EventHandler(this.ButtonSendIniMsgClick);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonSendH3kMsg);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.pictureBox4);
			this.groupBox1.Controls.Add(this.pictureBoxAcceptKeys);
			this.groupBox1.Controls.Add(this.pictureBoxHpb);
			this.groupBox1.Controls.Add(this.pictureBoxKeyLetter);
			this.groupBox1.Controls.Add(this.pictureBoxHia);
			this.groupBox1.Controls.Add(this.pictureBoxIni);
			this.groupBox1.Controls.Add(this.pictureBox3);
			this.groupBox1.Controls.Add(this.buttonCreateKeyFileLetter);
			this.groupBox1.Controls.Add(this.buttonSendHiaMsg);
			this.groupBox1.Controls.Add(this.buttonShowBankkeys);
			this.groupBox1.Controls.Add(this.buttonSendIniMsg);
			this.groupBox1.Controls.Add(this.buttonSendHpb);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// buttonSendH3kMsg
			// 
			resources.ApplyResources(this.buttonSendH3kMsg, "buttonSendH3kMsg");
			this.buttonSendH3kMsg.Name = "buttonSendH3kMsg";
			this.buttonSendH3kMsg.UseVisualStyleBackColor = true;
			this.buttonSendH3kMsg.Click += new System.EventHandler(this.ButtonSendH3KMsgClick);
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox4
			// 
			this.pictureBox4.ErrorImage = Vorlagen.next;
			this.pictureBox4.Image = Vorlagen.next;
			this.pictureBox4.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBox4, "pictureBox4");
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.TabStop = false;
			// 
			// pictureBoxAcceptKeys
			// 
			this.pictureBoxAcceptKeys.ErrorImage = Vorlagen.next;
			this.pictureBoxAcceptKeys.Image = Vorlagen.next;
			this.pictureBoxAcceptKeys.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBoxAcceptKeys, "pictureBoxAcceptKeys");
			this.pictureBoxAcceptKeys.Name = "pictureBoxAcceptKeys";
			this.pictureBoxAcceptKeys.TabStop = false;
			// 
			// pictureBoxHpb
			// 
			this.pictureBoxHpb.ErrorImage = Vorlagen.next;
			this.pictureBoxHpb.Image = Vorlagen.next;
			this.pictureBoxHpb.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBoxHpb, "pictureBoxHpb");
			this.pictureBoxHpb.Name = "pictureBoxHpb";
			this.pictureBoxHpb.TabStop = false;
			// 
			// pictureBoxKeyLetter
			// 
			this.pictureBoxKeyLetter.ErrorImage = Vorlagen.next;
			this.pictureBoxKeyLetter.Image = Vorlagen.next;
			this.pictureBoxKeyLetter.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBoxKeyLetter, "pictureBoxKeyLetter");
			this.pictureBoxKeyLetter.Name = "pictureBoxKeyLetter";
			this.pictureBoxKeyLetter.TabStop = false;
			// 
			// pictureBoxHia
			// 
			this.pictureBoxHia.ErrorImage = Vorlagen.next;
			this.pictureBoxHia.Image = Vorlagen.next;
			this.pictureBoxHia.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBoxHia, "pictureBoxHia");
			this.pictureBoxHia.Name = "pictureBoxHia";
			this.pictureBoxHia.TabStop = false;
			// 
			// pictureBoxIni
			// 
			this.pictureBoxIni.ErrorImage = Vorlagen.next;
			this.pictureBoxIni.Image = Vorlagen.next;
			this.pictureBoxIni.InitialImage = Vorlagen.next;
			resources.ApplyResources(this.pictureBoxIni, "pictureBoxIni");
			this.pictureBoxIni.Name = "pictureBoxIni";
			this.pictureBoxIni.TabStop = false;
			// 
			// pictureBox3
			// 
			this.pictureBox3.ErrorImage = Vorlagen.done;
			this.pictureBox3.Image = Vorlagen.done;
			this.pictureBox3.InitialImage = Vorlagen.done;
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// buttonCreateKeyFileLetter
			// 
			resources.ApplyResources(this.buttonCreateKeyFileLetter, "buttonCreateKeyFileLetter");
			this.buttonCreateKeyFileLetter.Name = "buttonCreateKeyFileLetter";
			this.buttonCreateKeyFileLetter.UseVisualStyleBackColor = true;
			this.buttonCreateKeyFileLetter.Click += new System.EventHandler(this.ButtonCreateKeyFileLetterClick);
			// 
			// buttonShowBankkeys
			// 
			resources.ApplyResources(this.buttonShowBankkeys, "buttonShowBankkeys");
			this.buttonShowBankkeys.Name = "buttonShowBankkeys";
			this.buttonShowBankkeys.UseVisualStyleBackColor = true;
			this.buttonShowBankkeys.Click += new System.EventHandler(this.ButtonShowBankkeysClick);
			// 
			// buttonSendHpb
			// 
			resources.ApplyResources(this.buttonSendHpb, "buttonSendHpb");
			this.buttonSendHpb.Name = "buttonSendHpb";
			this.buttonSendHpb.UseVisualStyleBackColor = true;
			this.buttonSendHpb.Click += new System.EventHandler(this.ButtonSendHpbClick);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.ButtonOKClick);
			// 
			// buttonAccept
			// 
			resources.ApplyResources(this.buttonAccept, "buttonAccept");
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.UseVisualStyleBackColor = true;
			this.buttonAccept.Click += new System.EventHandler(this.ButtonAcceptClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.ButtonCancelClick);
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// comboBoxBank
			// 
			this.comboBoxBank.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxBank.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxBank, "comboBoxBank");
			this.comboBoxBank.Name = "comboBoxBank";
			this.comboBoxBank.SelectedIndexChanged += new System.EventHandler(this.ComboBoxBankSelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.comboBoxSignaturVersion);
			this.groupBox2.Controls.Add(this.labelSignatur);
			this.groupBox2.Controls.Add(this.labelVersion);
			this.groupBox2.Controls.Add(this.comboBoxEbicsVersion);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// comboBoxSignaturVersion
			// 
			this.comboBoxSignaturVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxSignaturVersion, "comboBoxSignaturVersion");
			this.comboBoxSignaturVersion.FormattingEnabled = true;
			this.comboBoxSignaturVersion.Items.AddRange(new object[] {
            resources.GetString("comboBoxSignaturVersion.Items"),
            resources.GetString("comboBoxSignaturVersion.Items1")});
			this.comboBoxSignaturVersion.Name = "comboBoxSignaturVersion";
			// 
			// labelSignatur
			// 
			resources.ApplyResources(this.labelSignatur, "labelSignatur");
			this.labelSignatur.Name = "labelSignatur";
			// 
			// labelVersion
			// 
			resources.ApplyResources(this.labelVersion, "labelVersion");
			this.labelVersion.Name = "labelVersion";
			// 
			// comboBoxEbicsVersion
			// 
			this.comboBoxEbicsVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxEbicsVersion, "comboBoxEbicsVersion");
			this.comboBoxEbicsVersion.FormattingEnabled = true;
			this.comboBoxEbicsVersion.Items.AddRange(new object[] {
            resources.GetString("comboBoxEbicsVersion.Items"),
            resources.GetString("comboBoxEbicsVersion.Items1")});
			this.comboBoxEbicsVersion.Name = "comboBoxEbicsVersion";
			this.comboBoxEbicsVersion.SelectedIndexChanged += new System.EventHandler(this.ComboBoxEbicsVersionSelectedIndexChanged);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.vertragToolStripMenuItem,
            this.teilnehmerToolStripMenuItem,
            this.testToolStripMenuItem,
            this.aboutToolStripMenuItem});
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.saveQuitToolStripMenuItem,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveToolStripMenuItemClick);
			// 
			// saveQuitToolStripMenuItem
			// 
			this.saveQuitToolStripMenuItem.Name = "saveQuitToolStripMenuItem";
			resources.ApplyResources(this.saveQuitToolStripMenuItem, "saveQuitToolStripMenuItem");
			this.saveQuitToolStripMenuItem.Click += new System.EventHandler(this.saveQuitToolStripMenuItem_Click);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// vertragToolStripMenuItem
			// 
			this.vertragToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sperrenToolStripMenuItem});
			this.vertragToolStripMenuItem.Name = "vertragToolStripMenuItem";
			resources.ApplyResources(this.vertragToolStripMenuItem, "vertragToolStripMenuItem");
			// 
			// sperrenToolStripMenuItem
			// 
			this.sperrenToolStripMenuItem.Name = "sperrenToolStripMenuItem";
			resources.ApplyResources(this.sperrenToolStripMenuItem, "sperrenToolStripMenuItem");
			this.sperrenToolStripMenuItem.Click += new System.EventHandler(this.SperrenToolStripMenuItemClick);
			// 
			// teilnehmerToolStripMenuItem
			// 
			this.teilnehmerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoAbholenToolStripMenuItem});
			this.teilnehmerToolStripMenuItem.Name = "teilnehmerToolStripMenuItem";
			resources.ApplyResources(this.teilnehmerToolStripMenuItem, "teilnehmerToolStripMenuItem");
			// 
			// infoAbholenToolStripMenuItem
			// 
			this.infoAbholenToolStripMenuItem.Name = "infoAbholenToolStripMenuItem";
			resources.ApplyResources(this.infoAbholenToolStripMenuItem, "infoAbholenToolStripMenuItem");
			this.infoAbholenToolStripMenuItem.Click += new System.EventHandler(this.InfoAbholenToolStripMenuItemClick);
			// 
			// testToolStripMenuItem
			// 
			this.testToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dwonloadsToolStripMenuItem,
            this.vEUUnterschriftenmappeToolStripMenuItem});
			this.testToolStripMenuItem.Name = "testToolStripMenuItem";
			resources.ApplyResources(this.testToolStripMenuItem, "testToolStripMenuItem");
			// 
			// dwonloadsToolStripMenuItem
			// 
			this.dwonloadsToolStripMenuItem.Name = "dwonloadsToolStripMenuItem";
			resources.ApplyResources(this.dwonloadsToolStripMenuItem, "dwonloadsToolStripMenuItem");
			this.dwonloadsToolStripMenuItem.Click += new System.EventHandler(this.TestDownloadsToolStripMenuItemClick);
			// 
			// vEUUnterschriftenmappeToolStripMenuItem
			// 
			this.vEUUnterschriftenmappeToolStripMenuItem.Name = "vEUUnterschriftenmappeToolStripMenuItem";
			resources.ApplyResources(this.vEUUnterschriftenmappeToolStripMenuItem, "vEUUnterschriftenmappeToolStripMenuItem");
			this.vEUUnterschriftenmappeToolStripMenuItem.Click += new System.EventHandler(this.TestVEUUnterschriftenmappeToolStripMenuItemClick);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// FormEbicsContract1
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.comboBoxBank);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEbicsContract1";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FormEbicsContract1_Load);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAcceptKeys)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHpb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxKeyLetter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxHia)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIni)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
