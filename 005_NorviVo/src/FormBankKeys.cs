/*
 * Builds a dialog whose Load handler fills a read-only text box with the key data from Config, and
 * enables the accept button only while the keys are not yet accepted. Pressing the button calls
 * Config.AcceptKey, records success in keyAccepted and closes the form; if the call fails, the
 * exception message is shown and the dialog stays open. Config must be set before the form is
 * shown, because both handlers use it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorviVo
{
    /// <summary>
    /// Shows the hashes of the bank's keys (from HPB) to compare with the bank's letter; the user
    /// accepts them here. The texts are German; cultureInfo is the language of the contract dialog.
    /// </summary>
    public class FormBankKeys : Form
    {
        private readonly TextBox textBoxKeys = new TextBox();
        private readonly Button buttonAcceptKeys = new Button();
        private bool keyAccepted;

        public FormBankKeys(string cultureInfo)
        {
            this.textBoxKeys.Location = new Point(12, 12);
            this.textBoxKeys.Size = new Size(560, 140);
            this.textBoxKeys.Multiline = true;
            this.textBoxKeys.ReadOnly = true;
            this.textBoxKeys.TabStop = false;
            // A fixed-width font keeps the characters of the key lines aligned in columns.
            this.textBoxKeys.Font = new Font(FontFamily.GenericMonospace, 8.25F);

            this.buttonAcceptKeys.Location = new Point(336, 164);
            this.buttonAcceptKeys.Size = new Size(155, 23);
            this.buttonAcceptKeys.Text = "Schlüssel akzeptieren";
            this.buttonAcceptKeys.Click += (sender, e) =>
            {
                try
                {
                    this.Config.AcceptKey();
                    this.keyAccepted = true;
                    // Close does not set DialogResult to OK, so callers learn that the keys were
                    // accepted from IsKeyAccepted rather than from the ShowDialog result.
                    this.Close();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, Properties.Resources.Fehler, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            Button buttonClose = new Button();
            buttonClose.Location = new Point(497, 164);
            buttonClose.Size = new Size(75, 23);
            buttonClose.Text = "Schliessen";
            buttonClose.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.textBoxKeys, this.buttonAcceptKeys, buttonClose });
            this.CancelButton = buttonClose;
            this.ClientSize = new Size(584, 199);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Bankschlüssel";
            this.Load += (sender, e) =>
            {
                this.textBoxKeys.Text = this.Config.GetSchluesselDaten4TextBox(out bool isKeyAccepted);
                // A contract whose keys were accepted earlier opens with the button disabled, so
                // AcceptKey cannot be called a second time from here.
                this.buttonAcceptKeys.Enabled = !isKeyAccepted;
            };
        }

        internal ClassClientConfiguration Config { get; set; }

        /// <summary>
        /// True once the user accepted the bank's keys in this dialog.
        /// </summary>
        public bool IsKeyAccepted()
        {
            return this.keyAccepted;
        }
    }
}
