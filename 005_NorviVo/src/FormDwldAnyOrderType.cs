/*
 * Builds a small dialog with one text box that upper-cases its input. OK copies the trimmed text
 * into orderType and closes with DialogResult.OK, and Cancel closes without touching orderType.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorviVo
{
    /// <summary>
    /// Asks for the EBICS order type of a test download; orderType stays empty when the user
    /// cancels.
    /// </summary>
    public class FormDwldAnyOrderType : Form
    {
        /// <summary>
        /// A public field the caller reads after the dialog closes; it starts empty and changes
        /// only in the OK handler.
        /// </summary>
        public string orderType = string.Empty;

        private readonly TextBox textBoxOrderType = new TextBox();

        public FormDwldAnyOrderType()
        {
            Label labelOrderType = new Label();
            labelOrderType.Location = new Point(12, 15);
            labelOrderType.Size = new Size(110, 17);
            labelOrderType.Text = "EBICS-Auftragsart:";

            this.textBoxOrderType.Location = new Point(128, 12);
            this.textBoxOrderType.Size = new Size(60, 20);
            // Letters become upper case as they are typed, so entering abc stores ABC.
            this.textBoxOrderType.CharacterCasing = CharacterCasing.Upper;

            Button buttonOK = new Button();
            buttonOK.Location = new Point(32, 44);
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.Click += (sender, e) =>
            {
                // OK is accepted even when the box is empty or holds only spaces, which gives
                // DialogResult.OK with an empty orderType, so callers need the result as well as
                // the string to tell that case from a cancel.
                this.orderType = this.textBoxOrderType.Text.Trim();
                this.DialogResult = DialogResult.OK;
            };

            Button buttonCancel = new Button();
            buttonCancel.Location = new Point(113, 44);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Abbrechen";
            buttonCancel.DialogResult = DialogResult.Cancel;

            this.Controls.Add(labelOrderType);
            this.Controls.Add(this.textBoxOrderType);
            this.Controls.Add(buttonOK);
            this.Controls.Add(buttonCancel);
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            this.ClientSize = new Size(200, 79);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Download";
        }
    }
}
