/*
 * Builds a fixed-size About dialog in code, with one label that shows the product line and the
 * executing assembly's version, and an OK button that closes it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace NorviVo
{
    /// <summary>
    /// Names the program and its version.
    /// </summary>
    public class FormAbout1 : Form
    {
        public FormAbout1()
        {
            Label labelProduct = new Label();
            labelProduct.Location = new Point(12, 12);
            labelProduct.Size = new Size(300, 40);
            // The Version object is formatted through its ToString, which gives dotted numbers
            // such as 1.2.0.0.
            labelProduct.Text = string.Format("NorviVo - EBICS\r\nVersion {0}", Assembly.GetExecutingAssembly().GetName().Version);

            Button buttonOK = new Button();
            buttonOK.Location = new Point(237, 60);
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            // When the form is shown with ShowDialog, this closes it; AcceptButton below lets
            // Enter do the same.
            buttonOK.DialogResult = DialogResult.OK;

            this.Controls.Add(labelProduct);
            this.Controls.Add(buttonOK);
            this.AcceptButton = buttonOK;
            this.ClientSize = new Size(324, 95);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Info";
        }
    }
}
