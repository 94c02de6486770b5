// Stand-in for Mono.Data.Sqlite: connections, commands and readers as the client uses them, over Microsoft.Data.Sqlite.
using System;
using System.Data;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : IDisposable
    {
        readonly Ms.SqliteConnection inner;

        // "URI=file:NAME" (or "Data Source=NAME") names the file; other parts are ignored. No pooling, as in Mono.
        public SqliteConnection(string connectionString)
        {
            string file = "";
            foreach (string part in connectionString.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("URI=file:", StringComparison.OrdinalIgnoreCase))
                {
                    file = p.Substring("URI=file:".Length);
                }
                else if (p.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
                {
                    file = p.Substring("Data Source=".Length);
                }
            }
            inner = new Ms.SqliteConnection(new Ms.SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
        }

        public void Open() => inner.Open();
        public void Close() => inner.Close();
        public SqliteCommand CreateCommand() => new SqliteCommand(inner.CreateCommand());
        public void Dispose() => inner.Dispose();
    }

    public class SqliteCommand : IDisposable
    {
        readonly Ms.SqliteCommand inner;

        /// <summary>
        /// Internal here, so commands come only from CreateCommand; Mono's SqliteCommand also has
        /// public constructors.
        /// </summary>
        internal SqliteCommand(Ms.SqliteCommand inner)
        {
            this.inner = inner;
            Parameters = new SqliteParameterCollection(inner.Parameters);
        }

        public CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public SqliteParameterCollection Parameters { get; }
        public SqliteDataReader ExecuteReader() => new SqliteDataReader(inner.ExecuteReader());
        public int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public void Dispose() => inner.Dispose();
    }

    public class SqliteParameterCollection
    {
        readonly Ms.SqliteParameterCollection inner;

        internal SqliteParameterCollection(Ms.SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        // A null value is sent as NULL; a name without a prefix gets '@'.
        public void AddWithValue(string parameterName, object value)
        {
            // Returns nothing, unlike Mono, whose AddWithValue returns the added SqliteParameter.
            string name = parameterName.Length > 0 && "@$:".IndexOf(parameterName[0]) >= 0 ? parameterName : "@" + parameterName;
            inner.AddWithValue(name, value ?? DBNull.Value);
        }
    }

    public class SqliteDataReader : IDisposable
    {
        readonly Ms.SqliteDataReader inner;

        internal SqliteDataReader(Ms.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read() => inner.Read();
        public string GetString(string column) => inner.GetString(inner.GetOrdinal(column));
        public object GetValue(string column) => inner.GetValue(inner.GetOrdinal(column));
        public bool IsDBNull(string column) => inner.IsDBNull(inner.GetOrdinal(column));
        public float GetFloat(string column) => inner.GetFloat(inner.GetOrdinal(column));
        public void Dispose() => inner.Dispose();
    }
}
