// Stand-in for System.Data.SqlClient (SQL Server cannot be had here): the classes and members
// DaltaNia calls, handed on to MySqlConnector, so the managers call MariaDB stored procedures.
// A ReturnValue parameter (RETURN_VALUE) is passed as an OUT parameter of that name, which the
// procedure sets where T-SQL would RETURN it.
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            // MySqlConnector parses the connection string, so it must be in MySQL form;
            // System.Data.SqlClient reads SQL Server keywords instead.
            Inner = new MySqlConnection(connectionString);
        }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }
    }

    public sealed class SqlCommand : IDisposable
    {
        private readonly MySqlCommand inner;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            inner = new MySqlCommand(commandText, connection.Inner);
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            int res = inner.ExecuteNonQuery();
            Parameters.Collect();
            return res;
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(inner.ExecuteReader(), Parameters);
        }

        public void Dispose() { inner.Dispose(); }
    }

    public sealed class SqlParameter
    {
        internal readonly MySqlParameter Inner;
        private ParameterDirection direction = ParameterDirection.Input;

        internal SqlParameter(MySqlParameter inner) { Inner = inner; }

        public string ParameterName { get { return Inner.ParameterName; } }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value; }
        }

        public ParameterDirection Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                // MariaDB procedures have no return value: it comes back through an OUT parameter.
                Inner.Direction = value == ParameterDirection.ReturnValue ? ParameterDirection.Output : value;
            }
        }
    }

    public sealed class SqlParameterCollection
    {
        private readonly MySqlParameterCollection inner;
        private readonly List<SqlParameter> items = new List<SqlParameter>();

        internal SqlParameterCollection(MySqlParameterCollection inner) { this.inner = inner; }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            var p = new SqlParameter(inner.Add(parameterName, ToMySqlDbType(sqlDbType)));
            items.Add(p);
            return p;
        }

        public SqlParameter this[string parameterName]
        {
            // An unknown name gives null here, unlike System.Data.SqlClient, which throws
            // IndexOutOfRangeException; only parameters made through Add are found.
            get { return items.Find(p => p.ParameterName == parameterName); }
        }

        // The OUT value comes back as the server's integer type; RETURN_VALUE is read as an int.
        internal void Collect()
        {
            foreach (var p in items)
                if (p.Direction == ParameterDirection.ReturnValue && p.Value != null && p.Value != DBNull.Value)
                    p.Value = Convert.ToInt32(p.Value);
        }

        private static MySqlDbType ToMySqlDbType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt: return MySqlDbType.Int64;
                case SqlDbType.Bit: return MySqlDbType.Bool;
                case SqlDbType.DateTime: return MySqlDbType.DateTime;
                case SqlDbType.Float: return MySqlDbType.Double;
                case SqlDbType.Image: return MySqlDbType.LongBlob;
                case SqlDbType.Int: return MySqlDbType.Int32;
                case SqlDbType.SmallInt: return MySqlDbType.Int16;
                case SqlDbType.UniqueIdentifier: return MySqlDbType.Guid;
                case SqlDbType.VarChar: return MySqlDbType.VarChar;
                // Any other SqlDbType throws NotSupportedException when the parameter is added,
                // while System.Data.SqlClient accepts every SqlDbType.
                default: throw new NotSupportedException("SqlDbType." + type);
            }
        }
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly MySqlDataReader inner;
        private readonly SqlParameterCollection parameters;

        internal SqlDataReader(MySqlDataReader inner, SqlParameterCollection parameters)
        {
            this.inner = inner;
            this.parameters = parameters;
        }

        public bool HasRows { get { return inner.HasRows; } }

        public object this[string name] { get { return inner[name]; } }

        public bool Read() { return inner.Read(); }

        public void Close()
        {
            inner.Close();
            parameters.Collect();
        }

        public void Dispose() { Close(); }

        public int GetOrdinal(string name) { return inner.GetOrdinal(name); }

        public bool IsDBNull(int i) { return inner.IsDBNull(i); }

        public object GetValue(int i) { return inner.GetValue(i); }

        public DateTime GetDateTime(int i) { return inner.GetDateTime(i); }

        public int GetInt32(int i) { return inner.GetInt32(i); }

        public long GetInt64(int i) { return inner.GetInt64(i); }

        public short GetInt16(int i) { return inner.GetInt16(i); }

        public double GetDouble(int i) { return inner.GetDouble(i); }

        public string GetString(int i) { return inner.GetString(i); }

        public Guid GetGuid(int i) { return inner.GetGuid(i); }

        public bool GetBoolean(int i) { return inner.GetBoolean(i); }

        public long GetBytes(int i, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(i, dataOffset, buffer, bufferOffset, length);
        }
    }
}
