/*
 * Wraps ADO.NET plumbing for the data layer: it supplies the configured connection string, adds
 * typed parameters to a SqlCommand, and reads typed column values from a SqlDataReader by column
 * name. Each SetParam overload adds a new parameter with an explicit SqlDbType chosen from the
 * argument's .NET type, and the nullable and string overloads send SQL NULL for a null argument.
 * The ReaderGet overloads resolve the column ordinal from its name on every call and return
 * through an out parameter, so the caller picks the overload by the variable's type. Nullable
 * targets receive null for a database NULL, while non-nullable targets fall back to a fixed
 * default.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace DaltaNia.Utils
{
    public class SqlFunctions
    {
        public static String GetConnString()
        {
            // If the named entry is missing from configuration, the indexer returns null and
            // reading ConnectionString throws NullReferenceException.
            return (ConfigurationManager.ConnectionStrings["TelbeNixDBConnStr"].ConnectionString);
        }

        /// <summary>
        /// Value types cannot be null, so the non-nullable overloads send the argument as given,
        /// including defaults such as DateTime.MinValue; SQL datetime accepts years from 1753 only,
        /// so that value fails when the command runs.
        /// </summary>
        public static void SetParam(SqlCommand cmd, String name, DateTime value)
        {
            cmd.Parameters.Add(name, SqlDbType.DateTime).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, DateTime? value)
        {
            // ADO.NET treats a parameter whose Value is null as not supplied, so a null argument
            // is mapped to DBNull.Value, which sends SQL NULL; otherwise the underlying value is
            // stored boxed.
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.DateTime).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.DateTime).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int16 value)
        {
            cmd.Parameters.Add(name, SqlDbType.SmallInt).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int16? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.SmallInt).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.SmallInt).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int32 value)
        {
            cmd.Parameters.Add(name, SqlDbType.Int).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int32? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.Int).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.Int).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Byte[] value)
        {
            cmd.Parameters.Add(name, SqlDbType.Image).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int64 value)
        {
            cmd.Parameters.Add(name, SqlDbType.BigInt).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Int64? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.BigInt).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.BigInt).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Double value)
        {
            // SqlDbType.Float is SQL Server's 8-byte float, which matches Double's precision, so
            // the value goes in without rounding.
            cmd.Parameters.Add(name, SqlDbType.Float).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Double? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.Float).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.Float).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, String value)
        {
            // Strings go as VarChar, the non-Unicode type, with no Size set, so the length is
            // taken from the value; an empty string is sent as an empty string, not as NULL.
            if (value==null)
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Guid value)
        {
            cmd.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Guid? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Boolean value)
        {
            cmd.Parameters.Add(name, SqlDbType.Bit).Value = value;
        }

        public static void SetParam(SqlCommand cmd, String name, Boolean? value)
        {
            if (value == null)
                cmd.Parameters.Add(name, SqlDbType.Bit).Value = DBNull.Value;
            else
                cmd.Parameters.Add(name, SqlDbType.Bit).Value = value;
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out DateTime? value)
        {
            // GetOrdinal throws IndexOutOfRangeException when no column has that name, and the
            // typed getter throws InvalidCastException when the column's SQL type differs, for
            // example when a smallint column is read through the Int32 overload.
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetDateTime(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out DateTime value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            // A NULL date becomes DateTime.MinValue, so a missing date can be recognised only by
            // comparing with that value.
            if (reader.IsDBNull(ordinal))
                value = DateTime.MinValue;
            else
                value = reader.GetDateTime(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Byte[] value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
            {
                // With a null buffer, GetBytes returns the field's total length instead of
                // copying. For a 2048-byte value, buffSize is 2048, the array is sized to fit, and
                // the second call copies the whole value starting at offset 0.
                Int64 buffSize = reader.GetBytes(ordinal, 0, null, 0, 0);
                value = new Byte[buffSize];
                reader.GetBytes(ordinal, 0, value, 0, (int)buffSize);
            }
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int32? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetInt32(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int32 value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            // The non-nullable numeric overloads return 0 for NULL, which cannot be told apart
            // from a stored zero; the nullable overload keeps the difference.
            if (reader.IsDBNull(ordinal))
                value = 0;
            else
                value = reader.GetInt32(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int64? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetInt64(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int64 value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = 0;
            else
                value = reader.GetInt64(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int16? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetInt16(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Int16 value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = 0;
            else
                value = reader.GetInt16(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Double? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetDouble(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Double value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = 0;
            else
                value = reader.GetDouble(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out String value)
        {
            // Strings need no nullable overload because null itself stands for a database NULL.
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetString(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Guid? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetGuid(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Guid value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            // NULL maps to Guid.Empty, which cannot be told apart from a stored Guid.Empty.
            if (reader.IsDBNull(ordinal))
                value = Guid.Empty;
            else
                value = reader.GetGuid(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Boolean? value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            if (reader.IsDBNull(ordinal))
                value = null;
            else
                value = reader.GetBoolean(ordinal);
        }

        public static void ReaderGet(SqlDataReader reader, String fieldName, out Boolean value)
        {
            Int32 ordinal = reader.GetOrdinal(fieldName);
            // NULL reads as false, the same as a stored 0 bit.
            if (reader.IsDBNull(ordinal))
                value = false;
            else
                value = reader.GetBoolean(ordinal);
        }
    }
}
