using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.DotNetExtensions.Interfaces;

namespace Sellaza.Epayment.Ftx.Data
{
    /// <summary>
    /// The FTX data store: an open connection to the SQLite database that the connection string
    /// names. On first use the schema (FtxSchema.sql, shipped inside this assembly) is created.
    /// Values always go into the SQL as parameters, given as name/value pairs.
    /// </summary>
    public class FtxDbContext : IDisposable
    {
        private static readonly object SchemaLock = new object();

        /// <summary>Initializes a new instance of the <see cref="FtxDbContext" /> class.</summary>
        /// <param name="connectString">The connection string, e.g. "Data Source=ftx.db".</param>
        /// <param name="userInfo">The user who works with the store.</param>
        /// <param name="logger">The logger.</param>
        public FtxDbContext(string connectString, UserInfoContent userInfo, ILogger logger)
        {
            UserInfo = userInfo;
            Logger = logger;
            Connection = new SqliteConnection(connectString);
            Connection.Open();
            lock (SchemaLock)
            {
                if (Convert.ToInt32(Scalar("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = 'batch_log_item'")) == 0)
                {
                    using (var reader = new StreamReader(typeof(FtxDbContext).Assembly.GetManifestResourceStream("Sellaza.Epayment.Ftx.Data.FtxSchema.sql")))
                    {
                        Execute(reader.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>Gets the open connection.</summary>
        public SqliteConnection Connection { get; private set; }

        /// <summary>Gets the user who works with the store.</summary>
        public UserInfoContent UserInfo { get; private set; }

        /// <summary>Gets the logger.</summary>
        public ILogger Logger { get; private set; }

        /// <summary>Runs a statement; args are name/value pairs ("$id", id, ...).</summary>
        /// <returns>The number of rows changed.</returns>
        public int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a query and answers its first value.</summary>
        public object Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs a query and maps each row.</summary>
        public List<T> Query<T>(string sql, Func<SqliteDataReader, T> map, params object[] args)
        {
            var result = new List<T>();
            using (var cmd = Command(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(map(reader));
                }
            }
            return result;
        }

        /// <summary>Runs the action in one transaction.</summary>
        public void InTransaction(Action action)
        {
            using (var transaction = Connection.BeginTransaction())
            {
                action();
                transaction.Commit();
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        private SqliteCommand Command(string sql, object[] args)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)args[i], ToDb(args[i + 1]));
            }
            return cmd;
        }

        /// <summary>Guids and dates are stored as text, enums and flags as numbers.</summary>
        private static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Guid)
            {
                return ((Guid)value).ToString();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return value;
        }
    }

    /// <summary>Reads the values that <see cref="FtxDbContext" /> stores.</summary>
    public static class FtxDataReaderExtensions
    {
        public static string Text(this SqliteDataReader r, string column)
        {
            var i = r.GetOrdinal(column);
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        public static int Int(this SqliteDataReader r, string column)
        {
            var i = r.GetOrdinal(column);
            return r.IsDBNull(i) ? 0 : r.GetInt32(i);
        }

        public static bool Flag(this SqliteDataReader r, string column)
        {
            return r.Int(column) != 0;
        }

        public static Guid Id(this SqliteDataReader r, string column)
        {
            var text = r.Text(column);
            return text == null ? Guid.Empty : Guid.Parse(text);
        }

        public static DateTime? Date(this SqliteDataReader r, string column)
        {
            var text = r.Text(column);
            return text == null ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
