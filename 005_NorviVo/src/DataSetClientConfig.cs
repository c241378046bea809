/*
 * Holds the whole client configuration of one EBICS contract in memory as five typed tables, so
 * the DataSet can write it to XML and read it back. The constructor creates each table, keeps it
 * in a get-only property and adds it to Tables. Each table constructor fixes the table name and
 * column order, and its NewRowFromBuilder override makes every row it creates an instance of the
 * matching typed row class. Rows are added either in one call that passes values by column
 * position, or, for the partner-key and institute tables, by taking a detached typed row, filling
 * it and then adding it. Row getters cast the stored object, so reading a cell that holds DBNull
 * throws, except where a getter uses as string and returns null.
 */
using System;
using System.Data;

namespace NorviVo
{
    /// <summary>
    /// Typed DataSet of one EBICS contract: the subscriber's keys, the order ids, the bank's keys,
    /// the institute (bank connection, ids, initialisation state) and the certificates. 020 reads
    /// the same XML (Contracts/BankProtocols/Ebics/DataSetClientConfig.cs).
    /// </summary>
    public class DataSetClientConfig : DataSet
    {
        public DataSetClientConfig()
        {
            // DataSetName and Namespace become the root element and XML namespace, and table and
            // column names become element names, so renaming any of them changes the XML this
            // class writes and expects to read.
            this.DataSetName = "DataSetClientConfig";
            this.Namespace = "http://tempuri.org/DataSetClientConfig.xsd";
            // Each assignment inside Tables.Add both sets the get-only property and registers that
            // same instance, so the property and the entry in Tables are one object.
            this.Tables.Add(this.DataTableMyKeys = new DataTableMyKeysDataTable());
            this.Tables.Add(this.DataTableOrderId = new DataTableOrderIdDataTable());
            this.Tables.Add(this.DataTablePartnerKeys = new DataTablePartnerKeysDataTable());
            this.Tables.Add(this.DataTableInstitute = new DataTableInstituteDataTable());
            this.Tables.Add(this.DataTableMyCerts = new DataTableMyCertsDataTable());
        }

        public DataTableMyKeysDataTable DataTableMyKeys { get; }

        public DataTableOrderIdDataTable DataTableOrderId { get; }

        public DataTablePartnerKeysDataTable DataTablePartnerKeys { get; }

        public DataTableInstituteDataTable DataTableInstitute { get; }

        public DataTableMyCertsDataTable DataTableMyCerts { get; }

        /// <summary>
        /// The subscriber's own key pairs; Bazooga holds the key as a Base64 CSP blob.
        /// </summary>
        public class DataTableMyKeysDataTable : TypedTableBase<DataTableMyKeysRow>
        {
            public DataTableMyKeysDataTable()
            {
                this.TableName = "DataTableMyKeys";
                // Rows.Add with a value list assigns values by column position, so
                // AddDataTableMyKeysRow depends on Id being added before Bazooga.
                this.Columns.Add("Id", typeof(string));
                this.Columns.Add("Bazooga", typeof(string));
            }

            /// <summary>
            /// The cast holds because NewRowFromBuilder makes every row of this table a
            /// DataTableMyKeysRow; the returned row is already attached. No key constraint exists,
            /// so a second row with the same id is accepted.
            /// </summary>
            public DataTableMyKeysRow AddDataTableMyKeysRow(string id, string bazooga)
            {
                return (DataTableMyKeysRow)this.Rows.Add(id, bazooga);
            }

            /// <summary>
            /// The DataTable calls this whenever it creates a row, through NewRow, Rows.Add with
            /// values or loading XML; without it rows would be plain DataRow objects and every cast
            /// to the typed row would fail.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableMyKeysRow(builder);
            }

            /// <summary>
            /// Must name the same class that NewRowFromBuilder constructs.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(DataTableMyKeysRow);
            }
        }

        public class DataTableMyKeysRow : DataRow
        {
            /// <summary>
            /// Internal, so rows come only from the table, which supplies the builder.
            /// </summary>
            internal DataTableMyKeysRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// The string cast throws InvalidCastException when the cell holds DBNull, for example
            /// on a row read from XML that has no Id element.
            /// </summary>
            public string Id { get { return (string)this["Id"]; } set { this["Id"] = value; } }

            public string Bazooga { get { return (string)this["Bazooga"]; } set { this["Bazooga"] = value; } }
        }

        /// <summary>
        /// The last order id given out per host, partner and order type.
        /// </summary>
        public class DataTableOrderIdDataTable : TypedTableBase<DataTableOrderIdRow>
        {
            public DataTableOrderIdDataTable()
            {
                this.TableName = "DataTableOrderId";
                this.Columns.Add("HostID", typeof(string));
                this.Columns.Add("PartnerID", typeof(string));
                this.Columns.Add("OrderType", typeof(string));
                this.Columns.Add("LastID", typeof(int));
            }

            /// <summary>
            /// Values go in by position as HostID, PartnerID, OrderType, LastID. The table has no
            /// primary key, so nothing here stops two rows for the same host, partner and order
            /// type.
            /// </summary>
            public DataTableOrderIdRow AddDataTableOrderIdRow(string hostId, string partnerId, string orderType, int lastId)
            {
                return (DataTableOrderIdRow)this.Rows.Add(hostId, partnerId, orderType, lastId);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableOrderIdRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DataTableOrderIdRow);
            }
        }

        public class DataTableOrderIdRow : DataRow
        {
            internal DataTableOrderIdRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string HostID { get { return (string)this["HostID"]; } set { this["HostID"] = value; } }

            public string PartnerID { get { return (string)this["PartnerID"]; } set { this["PartnerID"] = value; } }

            public string OrderType { get { return (string)this["OrderType"]; } set { this["OrderType"] = value; } }

            /// <summary>
            /// The int cast throws when LastID is DBNull; rows made by AddDataTableOrderIdRow
            /// always have it, since that parameter is a non-nullable int.
            /// </summary>
            public int LastID { get { return (int)this["LastID"]; } set { this["LastID"] = value; } }
        }

        /// <summary>
        /// The bank's public keys (HPB), per host id, and whether the user accepted them.
        /// </summary>
        public class DataTablePartnerKeysDataTable : TypedTableBase<DataTablePartnerKeysRow>
        {
            public DataTablePartnerKeysDataTable()
            {
                this.TableName = "DataTablePartnerKeys";
                this.Columns.Add("HostID", typeof(string));
                this.Columns.Add("ModulusAuthB64", typeof(string));
                this.Columns.Add("ExponentAuthB64", typeof(string));
                this.Columns.Add("VersionAuth", typeof(string));
                this.Columns.Add("ModulusCryptB64", typeof(string));
                this.Columns.Add("ExponentCryptB64", typeof(string));
                this.Columns.Add("VersionCrypt", typeof(string));
                this.Columns.Add("Accepted", typeof(bool));
                this.Columns.Add("TsReceived", typeof(DateTime));
                // Unlike TsReceived, which is DateTime, this column is a string; its getter uses
                // as string and so returns null for DBNull.
                this.Columns.Add("TsAccespted", typeof(string));
            }

            /// <summary>
            /// Returns a detached row with every column DBNull; it joins the table only through
            /// AddDataTablePartnerKeysRow, and reading Accepted or TsReceived before setting them
            /// throws.
            /// </summary>
            public DataTablePartnerKeysRow NewDataTablePartnerKeysRow()
            {
                return (DataTablePartnerKeysRow)this.NewRow();
            }

            /// <summary>
            /// Rows.Add throws when the row already belongs to this or another table.
            /// </summary>
            public void AddDataTablePartnerKeysRow(DataTablePartnerKeysRow row)
            {
                this.Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTablePartnerKeysRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DataTablePartnerKeysRow);
            }
        }

        public class DataTablePartnerKeysRow : DataRow
        {
            internal DataTablePartnerKeysRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string HostID { get { return (string)this["HostID"]; } set { this["HostID"] = value; } }

            public string ModulusAuthB64 { get { return (string)this["ModulusAuthB64"]; } set { this["ModulusAuthB64"] = value; } }

            public string ExponentAuthB64 { get { return (string)this["ExponentAuthB64"]; } set { this["ExponentAuthB64"] = value; } }

            public string VersionAuth { get { return (string)this["VersionAuth"]; } set { this["VersionAuth"] = value; } }

            public string ModulusCryptB64 { get { return (string)this["ModulusCryptB64"]; } set { this["ModulusCryptB64"] = value; } }

            public string ExponentCryptB64 { get { return (string)this["ExponentCryptB64"]; } set { this["ExponentCryptB64"] = value; } }

            public string VersionCrypt { get { return (string)this["VersionCrypt"]; } set { this["VersionCrypt"] = value; } }

            /// <summary>
            /// Accepted has no default value, so the bool cast throws on a row where it was never
            /// set.
            /// </summary>
            public bool Accepted { get { return (bool)this["Accepted"]; } set { this["Accepted"] = value; } }

            public DateTime TsReceived { get { return (DateTime)this["TsReceived"]; } set { this["TsReceived"] = value; } }

            /// <summary>
            /// When the user accepted the keys; null until then.
            /// </summary>
            public string TsAccespted { get { return this["TsAccespted"] as string; } set { this["TsAccespted"] = value; } }

            /// <summary>
            /// Stores DBNull rather than null, which makes the getter above return null and leaves
            /// the field out of the written XML.
            /// </summary>
            public void SetTsAccesptedNull()
            {
                this["TsAccespted"] = DBNull.Value;
            }
        }

        /// <summary>
        /// The bank connection of the contract: only the first row counts.
        /// </summary>
        public class DataTableInstituteDataTable : TypedTableBase<DataTableInstituteRow>
        {
            public DataTableInstituteDataTable()
            {
                this.TableName = "DataTableInstitute";
                // The loops add the string columns in groups around the typed ones; no method of
                // this table adds values by position, so this order shapes only the schema.
                foreach (string name in new[] { "BIC", "Name", "Ort", "Protokoll" })
                {
                    this.Columns.Add(name, typeof(string));
                }

                this.Columns.Add("Port", typeof(int));
                foreach (string name in new[] { "DNS", "Path", "HostID", "PartnerID", "UserID" })
                {
                    this.Columns.Add(name, typeof(string));
                }

                this.Columns.Add("InitState", typeof(int));
                this.Columns.Add("EbicsVersion", typeof(string));
                // Only UseCertsAsKeys has a default: new rows start with false, so its getter
                // works on rows that never set it, while Port and InitState start as DBNull and
                // their int getters throw until set.
                this.Columns.Add("UseCertsAsKeys", typeof(bool)).DefaultValue = false;
                foreach (string name in new[] { "MyAuthCertId", "MyCryptCertId", "MySignCertId" })
                {
                    this.Columns.Add(name, typeof(string));
                }
            }

            /// <summary>
            /// Detached until AddDataTableInstituteRow adds it; nothing in this table limits it to
            /// one row.
            /// </summary>
            public DataTableInstituteRow NewDataTableInstituteRow()
            {
                return (DataTableInstituteRow)this.NewRow();
            }

            public void AddDataTableInstituteRow(DataTableInstituteRow row)
            {
                this.Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableInstituteRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DataTableInstituteRow);
            }
        }

        public class DataTableInstituteRow : DataRow
        {
            internal DataTableInstituteRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string BIC { get { return (string)this["BIC"]; } set { this["BIC"] = value; } }

            /// <summary>
            /// Name and Ort use as string and return null for DBNull, while BIC and the other cast
            /// string getters throw.
            /// </summary>
            public string Name { get { return this["Name"] as string; } set { this["Name"] = value; } }

            public string Ort { get { return this["Ort"] as string; } set { this["Ort"] = value; } }

            public string Protokoll { get { return (string)this["Protokoll"]; } set { this["Protokoll"] = value; } }

            public int Port { get { return (int)this["Port"]; } set { this["Port"] = value; } }

            public string DNS { get { return (string)this["DNS"]; } set { this["DNS"] = value; } }

            public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }

            public string HostID { get { return (string)this["HostID"]; } set { this["HostID"] = value; } }

            public string PartnerID { get { return (string)this["PartnerID"]; } set { this["PartnerID"] = value; } }

            public string UserID { get { return (string)this["UserID"]; } set { this["UserID"] = value; } }

            public int InitState { get { return (int)this["InitState"]; } set { this["InitState"] = value; } }

            public string EbicsVersion { get { return (string)this["EbicsVersion"]; } set { this["EbicsVersion"] = value; } }

            public bool UseCertsAsKeys { get { return (bool)this["UseCertsAsKeys"]; } set { this["UseCertsAsKeys"] = value; } }

            /// <summary>
            /// The three certificate id getters also return null when unset, which is their state
            /// on any new row until a value is assigned.
            /// </summary>
            public string MyAuthCertId { get { return this["MyAuthCertId"] as string; } set { this["MyAuthCertId"] = value; } }

            public string MyCryptCertId { get { return this["MyCryptCertId"] as string; } set { this["MyCryptCertId"] = value; } }

            public string MySignCertId { get { return this["MySignCertId"] as string; } set { this["MySignCertId"] = value; } }
        }

        /// <summary>
        /// Certificates used as keys: the files the user chose and, in Bazooga, the key of the
        /// private key file as a Base64 CSP blob.
        /// </summary>
        public class DataTableMyCertsDataTable : TypedTableBase<DataTableMyCertsRow>
        {
            public DataTableMyCertsDataTable()
            {
                this.TableName = "DataTableMyCerts";
                // All five columns are strings, added in the same order that
                // AddDataTableMyCertsRow passes its parameters.
                foreach (string name in new[] { "Id", "Bazooga", "FilenamePublic", "FilenamePrivate", "PwdPrivate" })
                {
                    this.Columns.Add(name, typeof(string));
                }
            }

            /// <summary>
            /// Values go in by position and every column is a string, so two swapped arguments land
            /// in the wrong columns without any error.
            /// </summary>
            public DataTableMyCertsRow AddDataTableMyCertsRow(string id, string bazooga, string filenamePublic, string filenamePrivate, string pwdPrivate)
            {
                return (DataTableMyCertsRow)this.Rows.Add(id, bazooga, filenamePublic, filenamePrivate, pwdPrivate);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableMyCertsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DataTableMyCertsRow);
            }
        }

        public class DataTableMyCertsRow : DataRow
        {
            internal DataTableMyCertsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Id { get { return (string)this["Id"]; } set { this["Id"] = value; } }

            public string Bazooga { get { return (string)this["Bazooga"]; } set { this["Bazooga"] = value; } }

            public string FilenamePublic { get { return (string)this["FilenamePublic"]; } set { this["FilenamePublic"] = value; } }

            public string FilenamePrivate { get { return (string)this["FilenamePrivate"]; } set { this["FilenamePrivate"] = value; } }

            public string PwdPrivate { get { return (string)this["PwdPrivate"]; } set { this["PwdPrivate"] = value; } }
        }
    }
}
