/*
 * Loads and adds Streets rows through SQL Server stored procedures, opening one connection per
 * call from SqlFunctions.GetConnString and closing it in a finally block. GetFromReader maps the
 * current row into a Streets object, and GetCollectionFromReader repeats that for every row. The
 * SSFID and ID lookups map at most the first row and return null when none come back. The class is
 * internal, so only code in the same assembly can call it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    internal class StreetsManager
    {
        /// <summary>
        /// Reads ID, Name, Socr, KLADRCode and SSFID from the current row by column name and passes
        /// them to the Streets constructor in that same order. The caller must already have
        /// advanced the reader with Read.
        /// </summary>
        public static Streets GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);
            string socr;
            SqlFunctions.ReaderGet(reader, "Socr", out socr);
            string kladr;
            SqlFunctions.ReaderGet(reader, "KLADRCode", out kladr);
            Guid ssfid;
            SqlFunctions.ReaderGet(reader, "SSFID", out ssfid);

            var o = new Streets(id,name,socr,kladr,ssfid);

            return o;
        }
        /// <summary>
        /// Calls Read until it returns false, mapping one Streets per row, so no rows gives an
        /// empty list. Closing the reader is left to the caller.
        /// </summary>
        public static List<Streets> GetCollectionFromReader(SqlDataReader reader)
        {
            var result = new List<Streets>();
            while (reader.Read())
            {
                result.Add(GetFromReader(reader));
            }

            return result;
        }

        /// <summary>
        /// Inserts a street through StreetsAdd with name, socr, kladrCode and ssfId. As in the
        /// other methods, failures after Open surface as a plain Exception carrying only the
        /// original message.
        /// </summary>
        public static void Add(string name,string socr,string kladrCode,Guid ssfId,int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("StreetsAdd", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@Name", name);
                        SqlFunctions.SetParam(command, "@Socr", socr);
                        SqlFunctions.SetParam(command, "@KLADRCode", kladrCode);
                        SqlFunctions.SetParam(command, "@SSFID", ssfId);

                        int result = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns every street from StreetsGetAll, or an empty list when the procedure yields no
        /// rows.
        /// </summary>
        public static List<Streets> GetAll()
        {
            var result = new List<Streets>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("StreetsGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        var reader = command.ExecuteReader();
                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the street with the given SSFID, or returns null when nothing comes back. If
        /// several rows match, only the first is mapped.
        /// </summary>
        public static Streets GetBySSFID(Guid ssfid)
        {
            Streets result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("StreetsGetBySSFID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        // The parameter is typed explicitly as UniqueIdentifier and given the Guid
                        // directly, instead of going through SqlFunctions.SetParam as Add does.
                        command.Parameters.Add("@SSFID", SqlDbType.UniqueIdentifier).Value = ssfid;

                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // The result of Read is checked as well as HasRows, so mapping happens
                            // only when a row is actually current.
                            if (reader.Read())
                            {
                                result = GetFromReader(reader);
                            }
                        }

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same flow as GetBySSFID but is keyed on the integer id, with the parameter
        /// typed explicitly as Int. Returns null when no row is found.
        /// </summary>
        public static Streets GetByID(int id)
        {
            Streets result = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("StreetsGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.Add("@ID", SqlDbType.Int).Value = id;

                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                result = GetFromReader(reader);
                            }
                        }

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }
    }
}
