// Stand-in for SQL Server and its client (System.Data.SqlClient), used off Windows, where LocalDB
// and Integrated Security do not run. It holds only the members that src/Program.cs calls and
// hands the SQL on to SQLite: with AttachDbFilename that file is the database; otherwise Data
// Source names a folder that stands for the server and the database is CATALOG.mdf in it
// (Initial Catalog). The file must already exist; it is never created.
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base(ToSqlite(connectionString))
        {
        }

        public override void Open()
        {
            try
            {
                base.Open();
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
        }

        private static string ToSqlite(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            object file;
            if (!given.TryGetValue("AttachDbFilename", out file))
            {
                file = Path.Combine((string)given["Data Source"], given["Initial Catalog"] + ".mdf");
            }
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = (string)file;
            sqlite.Mode = SqliteOpenMode.ReadWrite;
            return sqlite.ToString();
        }
    }

    public sealed class SqlCommand : SqliteCommand
    {
        public SqlCommand(string commandText, SqlConnection connection)
            : base(commandText, connection)
        {
        }

        public new SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(base.ExecuteReader());
        }
    }

    public sealed class SqlDataReader
    {
        private readonly SqliteDataReader rows;

        internal SqlDataReader(SqliteDataReader rows)
        {
            this.rows = rows;
        }

        public bool Read()
        {
            return rows.Read();
        }

        public object GetValue(int ordinal)
        {
            return rows.GetValue(ordinal);
        }
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
