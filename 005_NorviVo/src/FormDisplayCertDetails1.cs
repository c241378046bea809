/*
 * Builds a modal dialog whose Load handler fills a read-only box with the file, subject, issuer
 * and serial number of publicKeyCert, so that field must be assigned before the dialog is shown or
 * Load fails on null. The user types a PKCS#12 file path or browses to one, and enters its
 * password. After the dialog returns OK, the caller reads both through PrivateKeyFilename and
 * PrivateKeyFilenamePwd.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorviVo
{
    /// <summary>
    /// Shows the certificate the user picked (publicKeyCert, set before the dialog opens) and asks
    /// for the file with its private key and that file's password. OK only with a private key file.
    /// The texts are German; cultureInfo is the language of the contract dialog.
    /// </summary>
    public class FormDisplayCertDetails1 : Form
    {
        internal ClassCertificate1 publicKeyCert;

        private readonly TextBox textBoxDetails = new TextBox();
        private readonly TextBox textBoxPrivateKeyFile = new TextBox();
        private readonly TextBox textBoxPwd = new TextBox();

        public FormDisplayCertDetails1(string cultureInfo)
        {
            this.textBoxDetails.Location = new Point(12, 12);
            this.textBoxDetails.Size = new Size(460, 90);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.ReadOnly = true;

            Label labelPrivateKeyFile = new Label();
            labelPrivateKeyFile.Location = new Point(12, 115);
            labelPrivateKeyFile.Size = new Size(130, 17);
            labelPrivateKeyFile.Text = "Privater Schlüssel (PFX):";
            this.textBoxPrivateKeyFile.Location = new Point(148, 112);
            this.textBoxPrivateKeyFile.Size = new Size(290, 20);
            Button buttonBrowse = new Button();
            buttonBrowse.Location = new Point(444, 110);
            buttonBrowse.Size = new Size(28, 23);
            buttonBrowse.Text = "...";
            buttonBrowse.Click += this.ButtonBrowseClick;

            Label labelPwd = new Label();
            labelPwd.Location = new Point(12, 141);
            labelPwd.Size = new Size(130, 17);
            labelPwd.Text = "Passwort:";
            this.textBoxPwd.Location = new Point(148, 138);
            this.textBoxPwd.Size = new Size(290, 20);
            // Masks the typed characters, but PrivateKeyFilenamePwd still returns the plain text.
            this.textBoxPwd.UseSystemPasswordChar = true;

            Button buttonOK = new Button();
            buttonOK.Location = new Point(316, 172);
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.Click += (sender, e) =>
            {
                // If the path is blank or only whitespace, OK does nothing and the dialog stays
                // open. A typed path is not checked for existence here; only the browse dialog
                // checks that.
                if (!string.IsNullOrWhiteSpace(this.PrivateKeyFilename))
                {
                    // Setting DialogResult on a modal form closes it; pressing Enter reaches this
                    // same check through AcceptButton.
                    this.DialogResult = DialogResult.OK;
                }
            };

            Button buttonCancel = new Button();
            buttonCancel.Location = new Point(397, 172);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Abbrechen";
            buttonCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.textBoxDetails, labelPrivateKeyFile, this.textBoxPrivateKeyFile, buttonBrowse, labelPwd, this.textBoxPwd, buttonOK, buttonCancel });
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            this.ClientSize = new Size(484, 207);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Zertifikat";
            this.Load += (sender, e) => this.textBoxDetails.Text = string.Format("Datei: {0}\r\nAntragsteller: {1}\r\nAussteller: {2}\r\nSeriennummer: {3}",
                this.publicKeyCert.GetFilename(), this.publicKeyCert.GetSubjectName(), this.publicKeyCert.GetIssuerName(), this.publicKeyCert.GetSerialNumber());
        }

        public string PrivateKeyFilename
        {
            // Trimmed, so spaces typed around a path are dropped, while the password below is
            // returned exactly as typed.
            get { return this.textBoxPrivateKeyFile.Text.Trim(); }
        }

        public string PrivateKeyFilenamePwd
        {
            get { return this.textBoxPwd.Text; }
        }

        private void ButtonBrowseClick(object sender, EventArgs e)
        {
            // If the user cancels the file dialog, the text box keeps its previous value. The
            // filter lists .pfx and .p12 files first and all files second.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = "PKCS#12 (*.pfx;*.p12)|*.pfx;*.p12|" + Properties.Resources.AlleDateien + " (*.*)|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxPrivateKeyFile.Text = dlg.FileName;
            }
        }
    }
}
