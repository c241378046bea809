/*
 * Builds a modal dialog that shows the order given to LoadData and collects the fetch settings;
 * the caller shows it and then reads the settings through IsCompleteOrderData. While complete
 * order data is requested, the check box disables both number boxes. Both boxes take whole numbers
 * from 0 to 1000000, with the limit starting at 100 and the offset at 0.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorviVo
{
    /// <summary>
    /// Asks what HVT fetches for a VEU order: the complete order data, or the transaction details
    /// from fetchOffset on, at most fetchLimit of them.
    /// </summary>
    public class FormHvtParameter : Form
    {
        private readonly Label labelOrder = new Label();
        private readonly CheckBox checkBoxComplete = new CheckBox();
        private readonly NumericUpDown numericFetchLimit = new NumericUpDown();
        private readonly NumericUpDown numericFetchOffset = new NumericUpDown();

        public FormHvtParameter()
        {
            this.labelOrder.Location = new Point(12, 12);
            this.labelOrder.Size = new Size(300, 52);

            this.checkBoxComplete.Location = new Point(12, 70);
            this.checkBoxComplete.Size = new Size(300, 20);
            this.checkBoxComplete.Text = "Komplette Auftragsdaten abrufen";
            // The event fires only when the state changes, so the boxes start enabled because the
            // check box starts unchecked.
            this.checkBoxComplete.CheckedChanged += (sender, e) => this.numericFetchLimit.Enabled = this.numericFetchOffset.Enabled = !this.checkBoxComplete.Checked;

            Label labelFetchLimit = new Label();
            labelFetchLimit.Location = new Point(12, 100);
            labelFetchLimit.Size = new Size(130, 17);
            labelFetchLimit.Text = "Anzahl (fetchLimit):";
            this.numericFetchLimit.Location = new Point(150, 97);
            this.numericFetchLimit.Size = new Size(80, 20);
            this.numericFetchLimit.Maximum = 1000000;
            this.numericFetchLimit.Value = 100;

            Label labelFetchOffset = new Label();
            labelFetchOffset.Location = new Point(12, 126);
            labelFetchOffset.Size = new Size(130, 17);
            labelFetchOffset.Text = "Ab (fetchOffset):";
            this.numericFetchOffset.Location = new Point(150, 123);
            this.numericFetchOffset.Size = new Size(80, 20);
            this.numericFetchOffset.Maximum = 1000000;

            Button buttonOK = new Button();
            buttonOK.Location = new Point(156, 156);
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;

            Button buttonCancel = new Button();
            buttonCancel.Location = new Point(237, 156);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Abbrechen";
            buttonCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.labelOrder, this.checkBoxComplete, labelFetchLimit, this.numericFetchLimit, labelFetchOffset, this.numericFetchOffset, buttonOK, buttonCancel });
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            this.ClientSize = new Size(324, 191);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "HVT abrufen";
        }

        public void LoadData(string partnerId, string orderType, string fileFormat, string orderId)
        {
            // Produces three lines: partner id, then order type and file format separated by a
            // space, then order id. A null file format appears as nothing after that space.
            this.labelOrder.Text = string.Format("Partner ID: {0}\r\nAuftragsart: {1} {2}\r\nAuftragsnummer: {3}", partnerId, orderType, fileFormat, orderId);
        }

        /// <summary>
        /// False when the user cancelled; nothing is fetched then.
        /// </summary>
        public bool IsCompleteOrderData(out bool completeOrderData, out int fetchLimit, out int fetchOffset)
        {
            // The out values are filled even after a cancel and even while the number boxes are
            // disabled, so limit and offset keep their last values when complete is true.
            completeOrderData = this.checkBoxComplete.Checked;
            // The decimal-to-int casts cannot overflow, because both maxima are 1000000 and the
            // boxes allow no decimal places; the default limit of 100 becomes 100.
            fetchLimit = (int)this.numericFetchLimit.Value;
            fetchOffset = (int)this.numericFetchOffset.Value;
            // Read this after ShowDialog returns; before then DialogResult is still None and the
            // method returns false.
            return this.DialogResult == DialogResult.OK;
        }
    }
}
