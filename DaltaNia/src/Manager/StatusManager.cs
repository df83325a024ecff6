/*
 * Reads and writes status records through stored procedures and converts their scope and color
 * between the enum and Color types and stored strings. Scope is written as the string from
 * GetStatusStr and read back through GetStatusScope. Color is written as Color.Name and read back
 * through GetColor. Each data method opens its own connection, binds parameters through
 * SqlFunctions.SetParam and builds Status objects with GetFromReader. Every member is static and
 * no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.Globalization;
using PostSharp.Aspects;
using DaltaNia.Data;
using DaltaNia.Utils;
using DaltaNia.Model;


namespace DaltaNia.Manager
{
    class StatusManager
    {
        public static string GetStatusStr(StatusScope scope)
        {
            switch (scope)
            {
                case StatusScope.Bill:
                    return "Bill";
                case StatusScope.Request:
                    return "Request";
                case StatusScope.Consolidation:
                    return "Consolidation";
                case StatusScope.Invoice:
                    return "Invoice";
                case StatusScope.AgentInvoice:
                    return "AgentInvoice";
                default:
                    return "Request";
            }
        }

        /// <summary>
        /// Gives the label shown to users rather than the stored value. An unlisted scope yields an
        /// empty string, unlike GetStatusStr, which falls back to "Request".
        /// </summary>
        public static string GetStatusDisplayStr(StatusScope scope)
        {
            switch (scope)
            {
                case StatusScope.Bill:
                    return "Накладная";
                case StatusScope.Request:
                    return "Заявка";
                case StatusScope.Consolidation:
                    return "Консолидация";
                case StatusScope.Invoice:
                    return "Счет";
                case StatusScope.AgentInvoice:
                    return "Счет агента";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Color is stored by name, so it round-trips through Color.Name and Color.FromName; a
        /// name that is not a known color is read as the hex ARGB value Color.Name writes for a
        /// custom color. Any other unknown name gives a transparent color, not an exception.
        /// </summary>
        public static Color GetColor(string colorName)
        {
            Color color = Color.FromName(colorName);
            int argb;
            // As a worked case, the stored name "ff00ff00" is not a known color, so it parses as
            // hex into the int -16711936. FromArgb turns that into opaque green. A known name such
            // as "Red" skips the parse entirely.
            if (!color.IsKnownColor && int.TryParse(colorName, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                color = Color.FromArgb(argb);
            return color;
        }

        public static StatusScope GetStatusScope(string scopeStr)
        {
            // Upper-casing makes the match case-insensitive, so "bill" and "Bill" both give Bill.
            // A null scopeStr throws here. Any unrecognised string becomes Request, the same
            // fallback GetStatusStr uses.
            switch (scopeStr.ToUpper())
            {
                case "BILL":
                    return StatusScope.Bill;
                case "REQUEST":
                    return StatusScope.Request;
                case "CONSOLIDATION":
                    return StatusScope.Consolidation;
                case "INVOICE":
                    return StatusScope.Invoice;
                case "AGENTINVOICE":
                    return StatusScope.AgentInvoice;
                default:
                    return StatusScope.Request;
            }
        }

        /// <summary>
        /// Reads the row the reader is currently on, so the caller must already have called Read
        /// and had it succeed. All seven columns are fetched before scope and color are converted
        /// into their typed values for the Status constructor.
        /// </summary>
        public static Status GetFromReader(SqlDataReader reader)
        {
            Int32 id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            String name;
            SqlFunctions.ReaderGet(reader, "Name", out name);
            String articul;
            SqlFunctions.ReaderGet(reader, "Articul", out articul);
            Boolean isActive;
            SqlFunctions.ReaderGet(reader, "IsActive", out isActive);
            Boolean isTrace;
            SqlFunctions.ReaderGet(reader, "IsTrace", out isTrace);
            String colorName;
            SqlFunctions.ReaderGet(reader, "Color", out colorName);
            string scopeStr;
            SqlFunctions.ReaderGet(reader, "Scope", out scopeStr);
            StatusScope scope = GetStatusScope(scopeStr);
            Color color = GetColor(colorName);
            return new Status(id, name, articul, isActive, color, isTrace, scope);
        }

        /// <summary>
        /// Calls Read until the rows run out, building one Status per row. An empty result gives an
        /// empty list, never null. The reader is left at its end, and the caller is responsible for
        /// closing it.
        /// </summary>
        public static List<Status> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Status> list = new List<Status>();
            while (reader.Read())
            {
                list.Add(StatusManager.GetFromReader(reader));
            }
            return list;
        }

        [Logger]
        public static void Add(String name, String articul, Boolean isActive, Color color, Boolean isTrace, StatusScope scope, int userId)
        {
            string scopeStr = GetStatusStr(scope);
            string colorName = color.Name;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@Name", name);
                    SqlFunctions.SetParam(cmd, "@Articul", articul);
                    SqlFunctions.SetParam(cmd, "@IsActive", isActive);
                    SqlFunctions.SetParam(cmd, "@Color", colorName);
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                    SqlFunctions.SetParam(cmd, "@IsTrace", isTrace);
                    Int32 rows = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The caller receives a plain Exception carrying only the original message.
                    // Because the original exception type and stack trace do not reach the caller,
                    // a SqlException cannot be caught by its type from outside this method.
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Closing here and then disposing through the using block is permitted for
                    // SqlConnection. The second call does nothing.
                    conn.Close();
                }
            }
        }

        [Logger]
        public static void Upd(int id, String name, String articul, Boolean isActive, Color color, Boolean isTrace, StatusScope scope, int userId)
        {
            string scopeStr = GetStatusStr(scope);
            string colorName = color.Name;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@Name", name);
                    SqlFunctions.SetParam(cmd, "@Articul", articul);
                    SqlFunctions.SetParam(cmd, "@IsActive", isActive);
                    SqlFunctions.SetParam(cmd, "@IsTrace", isTrace);
                    SqlFunctions.SetParam(cmd, "@Color", colorName);
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);

                    Int32 rows = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns every row from StatusGetAll regardless of scope. The list starts empty and is
        /// replaced by the result of GetCollectionFromReader, so an empty table yields an empty
        /// list.
        /// </summary>
        public static List<Status> GetAll()
        {
            List<Status> list = new List<Status>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The reader is closed explicitly once the rows are read, because it is not in
                    // a using block.
                    SqlDataReader reader = cmd.ExecuteReader();

                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when StatusGetByID produces no row. If several rows come back, only the
        /// first is read.
        /// </summary>
        public static Status GetByID(int id)
        {
            Status status = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Checking HasRows first ensures GetFromReader is never called on a reader
                    // that has no current row.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        status = GetFromReader(reader);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return status;
        }

        /// <summary>
        /// The articul lookup is narrowed by the scope string from GetStatusStr. It returns null
        /// when nothing matches, and only the first matching row is used.
        /// </summary>
        public static Status GetByArticul(String articul, StatusScope scope)
        {
            string scopeStr = GetStatusStr(scope);
            Status status = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusGetByArticul", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@Articul", articul);
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        reader.Read();
                        status = GetFromReader(reader);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return status;
        }

        /// <summary>
        /// Returns all statuses whose stored scope equals GetStatusStr(scope). When none match, the
        /// result is an empty list rather than null.
        /// </summary>
        public static List<Status> GetByScope(StatusScope scope)
        {
            string scopeStr = GetStatusStr(scope);
            List<Status> list = new List<Status>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("StatusGetByScope", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                    SqlDataReader reader = cmd.ExecuteReader();

                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
    }
}
