/*
 * Shows the orders from a signature-folder (HVZ) listing in a read-only grid and sends follow-up
 * order requests for the selected order. On load the grid is bound to the form's own data set, and
 * the file named by targetFileTemplate with "HVZ" substituted is read into it. The two HVZ buttons
 * refill the same table, either from a job run through formEbicsContract1 or from a file the user
 * picks. LoadDataSet turns each OrderDetails element in the H004 namespace into one row, using
 * helpers that throw unless exactly one matching element exists. The HVD, HVT, HVS and HVE buttons
 * read cells from the first selected row, build a small XML user-data string and pass it to
 * formEbicsContract1.ExecuteEbicsJob.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace NorviVo
{
	public partial class FormEbicsVeuMain1 : Form
	{
		private const string NS = "urn:org:ebics:H004";

		/// <summary>
		/// Holds the rows the grid shows once Load has rebound the grid to it. LoadDataSet clears
		/// and refills its DataTableOrderList.
		/// </summary>
		private DataSetSigFolder dataSetSigFolder = new DataSetSigFolder();

		/// <summary>
		/// Composite format string whose {0} Load replaces with "HVZ" to get the listing path. For
		/// example, a template ending in "{0}.xml" yields a path ending in "HVZ.xml". It must be
		/// set before the form loads.
		/// </summary>
		public string targetFileTemplate = string.Empty;

		/// <summary>
		/// Every action button calls into this object, so it must be assigned before any button is
		/// clicked.
		/// </summary>
		public FormEbicsContract1 formEbicsContract1;

		public FormEbicsVeuMain1()
		{
			dataSetSigFolder = new DataSetSigFolder();
			InitializeComponent();
		}

		/// <summary>
		/// The two-argument ExecuteEbicsJob returns the path of the file it produced. If no file
		/// exists there, the current table is left as it is.
		/// </summary>
		private void buttonHVZ_Click(object sender, EventArgs e)
		{
			string orderType = "HVZ";
			string targetFile = this.formEbicsContract1.ExecuteEbicsJob(orderType, true);

			if (!System.IO.File.Exists(targetFile))
			{
				MessageBox.Show(string.Format("Cannot find file {0}.\r\nCannot load 'Signature directory'.", targetFile),
						"Cannot load Signature Directory", 
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.LoadDataSet(orderType, targetFile);
		}

		private void FormEbicsVeuMain1_Load(object sender, EventArgs e)
		{
			// This replaces the designer's binding to dataSetSigFolder1 with a source over the
			// dataSetSigFolder field, which is the table LoadDataSet fills.
			BindingSource bs = new BindingSource(this.dataSetSigFolder, ("DataTableOrderList"));
			this.dataGridViewOrders.DataSource = bs;

			string targetFile = string.Format(this.targetFileTemplate, "HVZ");

			if (!System.IO.File.Exists(targetFile))
			{
				MessageBox.Show(string.Format("Cannot find file {0}.\r\nCannot load 'Signature directory'.", targetFile),
						"Cannot load Signature Directory",
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			this.LoadDataSet("HVZ", targetFile);
		}

		private void LoadDataSet(string sourceFileType, string sourceFile)
		{
			// Any other source type throws. The load, the HVZ button and the file button pass "HVZ".
			if (sourceFileType != "HVZ")
			{
				throw new NotImplementedException("The only supportet format is 'HVZ'.");
			}

			// The table is cleared before the file is parsed, so an unreadable file leaves the
			// grid empty rather than showing the previous listing.
			this.dataSetSigFolder.DataTableOrderList.Clear();
			this.dataSetSigFolder.DataTableOrderList.AcceptChanges();

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(sourceFile);
			// Matches OrderDetails elements at any depth, but only in the H004 namespace. The same
			// element names in another namespace are ignored.
			foreach (XmlElement xmlOneOrder in xmlDoc.GetElementsByTagName("OrderDetails", NS))
			{
				this.AddOderDetails2DatSet(xmlOneOrder, NS);
			}
		}

		/// <summary>
		/// The row is added only after every required field has been read. If a field is missing or
		/// cannot be parsed, the exception stops the loop in LoadDataSet, so orders read before the
		/// failure stay in the table and later ones are not loaded.
		/// </summary>
		private void AddOderDetails2DatSet(XmlElement xmlOneOrder, string NS)
		{
			DataSetSigFolder.DataTableOrderListRow dr = this.dataSetSigFolder.DataTableOrderList.NewDataTableOrderListRow();

			dr.OrderType = this.GetNodeContent(xmlOneOrder, "OrderType", NS);
			dr.OrderID = this.GetNodeContent(xmlOneOrder, "OrderID", NS);
			// These two columns are always filled with fixed values here and are not read from the
			// XML.
			dr.ResponseOrderDataSource = "HVZ";
			// FileFormat is the only optional field. ExistNode accepts one or more matches, but
			// GetNodeContent then throws if there are two or more.
			if (this.ExistNode(xmlOneOrder, "FileFormat", NS))
			{
				dr.FileFormat = this.GetNodeContent(xmlOneOrder, "FileFormat", NS);
			}
			else
			{
				dr.SetFileFormatNull();
			}
			dr.DataDigestSignatureVersion = "A005";
			dr.DataDigest = this.GetNodeContent(xmlOneOrder, "DataDigest", NS);
			dr.OrderDataAvailable = this.GetNodeContentBool(xmlOneOrder, "OrderDataAvailable", NS);
			dr.OrderDataSize = this.GetNodeContentInt(xmlOneOrder, "OrderDataSize", NS);

			// The next four lookups search only inside OriginatorInfo, so elements with the same
			// names elsewhere in the order are not picked up.
			XmlElement xmlOriginatorInfo = this.GetNodeContentXmlElement(xmlOneOrder, "OriginatorInfo", NS);
			dr.OriginatorInfoPartnerId = this.GetNodeContent(xmlOriginatorInfo, "PartnerID", NS);
			dr.OriginatorInfoUserId = this.GetNodeContent(xmlOriginatorInfo, "UserID", NS);
			dr.OriginatorInfoName = this.GetNodeContent(xmlOriginatorInfo, "Name", NS);
			dr.OriginatorInfoTimeStamp = this.GetNodeContentDateTime(xmlOriginatorInfo, "Timestamp", NS);
			
			this.dataSetSigFolder.DataTableOrderList.AddDataTableOrderListRow(dr);
		}

		/// <summary>
		/// Searches all descendants of the element. The exception text includes the element's whole
		/// InnerText to help find the failing order.
		/// </summary>
		private string GetNodeContent(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count != 1)
			{
				throw new Exception(string.Format("Node <{0}> (NS: '{1}') not found.\r\nSource: {2}", nodeName, ns, xmlOneOrder.InnerText));
			}
			return l[0].InnerText;
		}

		private bool GetNodeContentBool(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count != 1)
			{
				throw new Exception(string.Format("Node <{0}> (NS: '{1}') not found.\r\nSource: {2}", nodeName, ns, xmlOneOrder.InnerText));
			}
			// Only the exact text "true" gives true. Values such as "1" or "True" give false.
			return l[0].InnerText == "true";
		}

		private int GetNodeContentInt(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count != 1)
			{
				throw new Exception(string.Format("Node <{0}> (NS: '{1}') not found.\r\nSource: {2}", nodeName, ns, xmlOneOrder.InnerText));
			}
			// Text that is not a number throws a FormatException. A value outside the int range
			// throws an OverflowException.
			return Convert.ToInt32(l[0].InnerText);
		}

		private XmlElement GetNodeContentXmlElement(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count != 1)
			{
				throw new Exception(string.Format("Node <{0}> (NS: '{1}') not found.\r\nSource: {2}", nodeName, ns, xmlOneOrder.InnerText));
			}
			return (XmlElement)l[0];
		}

		/// <summary>
		/// The text is parsed with the current culture. If parsing fails, a message box is shown
		/// and DateTime.Today is returned, so the row is still added with today's date at midnight.
		/// </summary>
		private DateTime GetNodeContentDateTime(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count != 1)
			{
				throw new Exception(string.Format("Node <{0}> (NS: '{1}') not found.\r\nSource: {2}", nodeName, ns, xmlOneOrder.InnerText));
			}
			try
			{

				return Convert.ToDateTime(l[0].InnerText);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Source string: '{0}'.\r\n\r\n{1}", l[0].InnerText,ex.ToString()),
					"Invalid Timestamp detected", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return DateTime.Today;
		}

		private bool ExistNode(XmlElement xmlOneOrder, string nodeName, string ns)
		{
			XmlNodeList l = xmlOneOrder.GetElementsByTagName(nodeName, ns);
			if (l == null || l.Count < 1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only the first selected row is used. Cells are looked up by their designer column names,
		/// so renaming a column breaks these lookups.
		/// </summary>
		private void buttonHvd_Click(object sender, EventArgs e)
		{
			if (this.dataGridViewOrders.SelectedRows.Count == 0)
			{
				MessageBox.Show("Bitte Zahlungsauftrag auswählen.", "HVD abrufen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DataGridViewRow dr = this.dataGridViewOrders.SelectedRows[0];

			DataGridViewCell dc = dr.Cells["orderTypeDataGridViewTextBoxColumn"];
			string orderType = (string)dc.Value;

			dc = dr.Cells["orderIDDataGridViewTextBoxColumn"];
			string orderID = (string)dc.Value;

			dc = dr.Cells["fileFormatDataGridViewTextBoxColumn"];
			string fileFormat = (dc.Value==null || dc.Value == DBNull.Value) ? string.Empty : (string)dc.Value;

			dc = dr.Cells["originatorInfoPartnerIdDataGridViewTextBoxColumn"];
			string partnerID = (string)dc.Value;

			// For example, partner P1, order type XYZ and ID A001 give <partnerid value="P1"
			// /><ordertype value="XYZ" /><orderid value="A001" /> inside the doc element.
			string userData = string.Format(@"<?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?><doc><partnerid value=""{0}"" /><ordertype value=""{1}"" /><orderid value=""{2}"" /></doc>",
				partnerID, orderType, orderID);


			this.formEbicsContract1.ExecuteEbicsJob("HVD", userData, true, null);
		}

		private void buttonHvt_Click(object sender, EventArgs e)
		{
			if (this.dataGridViewOrders.SelectedRows.Count == 0)
			{
				MessageBox.Show("Bitte Zahlungsauftrag auswählen.", "HVT abrufen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DataGridViewRow dr = this.dataGridViewOrders.SelectedRows[0];

			DataGridViewCell dc = dr.Cells["orderTypeDataGridViewTextBoxColumn"];
			string orderType = (string)dc.Value;

			dc = dr.Cells["orderIDDataGridViewTextBoxColumn"];
			string orderID = (string)dc.Value;

			dc = dr.Cells["fileFormatDataGridViewTextBoxColumn"];
			string fileFormat = (dc.Value != null && dc.Value != DBNull.Value) ? (string)dc.Value : string.Empty;

			dc = dr.Cells["originatorInfoPartnerIdDataGridViewTextBoxColumn"];
			string partnerID = (string)dc.Value;

			// The dialog's result decides what is sent. If IsCompleteOrderData returns false, no
			// request is made.
			FormHvtParameter formHvtParameter = new FormHvtParameter();
			formHvtParameter.LoadData(partnerID, orderType, fileFormat, orderID);
			formHvtParameter.ShowDialog(this);

			int fetchlimit;
			int fetchoffset;
			bool bComplete;

			if (!formHvtParameter.IsCompleteOrderData(out bComplete, out fetchlimit, out fetchoffset))
			{
				return;
			}

			// When complete order data is not requested, the limit and offset are added. For
			// example, limit 10 and offset 20 give <fetchlimit value="10" /><fetchoffset
			// value="20" />.
			string userData = bComplete ? 
				string.Format(@"<?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?><doc><partnerid value=""{0}"" /><ordertype value=""{1}"" /><orderid value=""{2}"" /><completeorderdata value=""true"" /></doc>",
					partnerID, orderType, orderID)
				:
				string.Format(@"<?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?><doc><partnerid value=""{0}"" /><ordertype value=""{1}"" /><orderid value=""{2}"" /><completeorderdata value=""false"" /><fetchlimit value=""{3}"" /><fetchoffset value=""{4}"" /></doc>",
					partnerID, orderType, orderID, fetchlimit, fetchoffset);

			this.formEbicsContract1.ExecuteEbicsJob("HVT", userData, true, null);
		}

		private void buttonHvs_Click(object sender, EventArgs e)
		{
			this.ExecuteHvsHve("HVS");
		}

		private void buttonHve_Click(object sender, EventArgs e)
		{
			this.ExecuteHvsHve("HVE");
		}

		/// <summary>
		/// Shared by HVS and HVE, which differ only in the order type they pass on. For example,
		/// "HVS" gives the warning title "HVS abrufen".
		/// </summary>
		private void ExecuteHvsHve(string ebicsOrderType)
		{
			if (this.dataGridViewOrders.SelectedRows.Count == 0)
			{
				MessageBox.Show("Bitte Zahlungsauftrag auswählen.", string.Format("{0} abrufen", ebicsOrderType), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DataGridViewRow dr = this.dataGridViewOrders.SelectedRows[0];

			DataGridViewCell dc = dr.Cells["orderTypeDataGridViewTextBoxColumn"];
			string orderType = (string)dc.Value;

			dc = dr.Cells["orderIDDataGridViewTextBoxColumn"];
			string orderID = (string)dc.Value;

			dc = dr.Cells["fileFormatDataGridViewTextBoxColumn"];
			string fileFormat = (dc.Value == null || dc.Value == DBNull.Value) ? string.Empty : (string)dc.Value;

			dc = dr.Cells["originatorInfoPartnerIdDataGridViewTextBoxColumn"];
			string partnerID = (string)dc.Value;

			// The DataDigest value from the listing is sent as the hash element of the user data.
			dc = dr.Cells["dataDigestDataGridViewTextBoxColumn"];
			string hash = (string)dc.Value;

			string userData = string.Format(
				@"<?xml version=""1.0"" encoding=""ISO-8859-1"" standalone=""yes""?><doc><partnerid value=""{0}"" /><ordertype value=""{1}"" /><orderid value=""{2}"" /><hash value=""{3}"" /></doc>",
				partnerID, orderType, orderID, hash);

			string sourceFileBinary = null; 

			// Unlike HVD and HVT, this call passes false as the third argument.
			this.formEbicsContract1.ExecuteEbicsJob(ebicsOrderType, userData, false, sourceFileBinary);
		}

		private void buttonHvzAusDatei_Click(object sender, EventArgs e)
		{
			// If the dialog is cancelled, the table is left unchanged.
			if (this.openFileDialog1.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
			{
				return;
			}

			this.LoadDataSet("HVZ", this.openFileDialog1.FileName);
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			// The designer turns off the control box, so this button is the form's close control.
			this.Close();
		}


	}
}
