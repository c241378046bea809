/*
 * Holds the orders listed in the signature folder as one typed table with one typed row per order.
 * The constructor creates the table and registers it. Rows are made detached with
 * NewDataTableOrderListRow, filled, and then attached with AddDataTableOrderListRow. Getters cast
 * the stored value, so any column left unset throws on read; FileFormat is the only column that
 * has a method to clear it.
 */
using System;
using System.Data;

namespace NorviVo
{
    /// <summary>
    /// Typed DataSet of the VEU signature folder: one row per order waiting for signatures, as HVZ
    /// lists them.
    /// </summary>
    public class DataSetSigFolder : DataSet
    {
        public DataSetSigFolder()
        {
            // No Namespace is set here, so XML written from this set carries no target namespace,
            // unlike DataSetClientConfig.
            this.DataSetName = "DataSetSigFolder";
            this.DataTableOrderList = new DataTableOrderListDataTable();
            this.Tables.Add(this.DataTableOrderList);
        }

        public DataTableOrderListDataTable DataTableOrderList { get; }

        public class DataTableOrderListDataTable : TypedTableBase<DataTableOrderListRow>
        {
            public DataTableOrderListDataTable()
            {
                this.TableName = "DataTableOrderList";
                this.Columns.Add("OrderType", typeof(string));
                this.Columns.Add("OrderID", typeof(string));
                this.Columns.Add("ResponseOrderDataSource", typeof(string));
                this.Columns.Add("FileFormat", typeof(string));
                this.Columns.Add("DataDigestSignatureVersion", typeof(string));
                this.Columns.Add("DataDigest", typeof(string));
                // OrderDataAvailable, OrderDataSize and OriginatorInfoTimeStamp are value types
                // with no defaults, so their getters throw on a row where they were never set.
                this.Columns.Add("OrderDataAvailable", typeof(bool));
                this.Columns.Add("OrderDataSize", typeof(int));
                this.Columns.Add("OriginatorInfoPartnerId", typeof(string));
                this.Columns.Add("OriginatorInfoUserId", typeof(string));
                this.Columns.Add("OriginatorInfoName", typeof(string));
                this.Columns.Add("OriginatorInfoTimeStamp", typeof(DateTime));
            }

            /// <summary>
            /// The cast holds because NewRowFromBuilder below makes every row a
            /// DataTableOrderListRow; the row stays detached until AddDataTableOrderListRow.
            /// </summary>
            public DataTableOrderListRow NewDataTableOrderListRow()
            {
                return (DataTableOrderListRow)this.NewRow();
            }

            /// <summary>
            /// No key exists, so two rows with the same OrderID are both kept.
            /// </summary>
            public void AddDataTableOrderListRow(DataTableOrderListRow row)
            {
                this.Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableOrderListRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DataTableOrderListRow);
            }
        }

        public class DataTableOrderListRow : DataRow
        {
            internal DataTableOrderListRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string OrderType { get { return (string)this["OrderType"]; } set { this["OrderType"] = value; } }

            public string OrderID { get { return (string)this["OrderID"]; } set { this["OrderID"] = value; } }

            public string ResponseOrderDataSource { get { return (string)this["ResponseOrderDataSource"]; } set { this["ResponseOrderDataSource"] = value; } }

            public string FileFormat { get { return (string)this["FileFormat"]; } set { this["FileFormat"] = value; } }

            public string DataDigestSignatureVersion { get { return (string)this["DataDigestSignatureVersion"]; } set { this["DataDigestSignatureVersion"] = value; } }

            public string DataDigest { get { return (string)this["DataDigest"]; } set { this["DataDigest"] = value; } }

            public bool OrderDataAvailable { get { return (bool)this["OrderDataAvailable"]; } set { this["OrderDataAvailable"] = value; } }

            public int OrderDataSize { get { return (int)this["OrderDataSize"]; } set { this["OrderDataSize"] = value; } }

            public string OriginatorInfoPartnerId { get { return (string)this["OriginatorInfoPartnerId"]; } set { this["OriginatorInfoPartnerId"] = value; } }

            public string OriginatorInfoUserId { get { return (string)this["OriginatorInfoUserId"]; } set { this["OriginatorInfoUserId"] = value; } }

            public string OriginatorInfoName { get { return (string)this["OriginatorInfoName"]; } set { this["OriginatorInfoName"] = value; } }

            public DateTime OriginatorInfoTimeStamp { get { return (DateTime)this["OriginatorInfoTimeStamp"]; } set { this["OriginatorInfoTimeStamp"] = value; } }

            /// <summary>
            /// After this call the FileFormat getter throws InvalidCastException, because it casts
            /// instead of using as string; IsNull("FileFormat") tells a caller whether the value is
            /// present before reading.
            /// </summary>
            public void SetFileFormatNull()
            {
                this["FileFormat"] = DBNull.Value;
            }
        }
    }
}
