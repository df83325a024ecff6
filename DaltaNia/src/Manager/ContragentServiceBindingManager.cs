/*
 * Maps contragent-to-service binding rows between SQL Server stored procedures and
 * ContragentServiceBinding objects. Each read method opens its own connection and calls a named
 * procedure. It then hands the reader to GetFromReader or GetCollectionFromReader, which pull six
 * named columns per row. Write methods run a procedure through ExecuteNonQuery and return nothing.
 * No state is shared between calls: each method owns its connection and command only for the
 * length of that call. Errors raised inside the try blocks are rethrown as a plain Exception
 * holding only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using PostSharp.Aspects;
using DaltaNia.Data;
using DaltaNia.Utils;
using DaltaNia.Model;


namespace DaltaNia.Manager
{
    public class ContragentServiceBindingManager
    {
        /// <summary>
        /// Builds one binding from the row the reader currently points at, so the caller must
        /// already have called Read and got true. Every result set fed here must carry the columns
        /// ID, ContragentID, ServiceID, IsDefault, ServiceName and ServiceDeleteDate. The delete
        /// date is read into a nullable DateTime.
        /// </summary>
        public static ContragentServiceBinding GetFromReader(SqlDataReader reader)
        {
            int ID;
            int ContragentID;
            int ServiceID;
            bool IsDefault;
            string serviceName;
            DateTime? serviceDate;

            SqlFunctions.ReaderGet(reader, "ID", out ID);
            SqlFunctions.ReaderGet(reader, "ContragentID", out ContragentID);
            SqlFunctions.ReaderGet(reader, "ServiceID", out ServiceID);
            SqlFunctions.ReaderGet(reader, "IsDefault", out IsDefault);
            SqlFunctions.ReaderGet(reader, "ServiceName", out serviceName);
            SqlFunctions.ReaderGet(reader, "ServiceDeleteDate", out serviceDate);

            return (new ContragentServiceBinding(ID, ContragentID, ServiceID, IsDefault, serviceName, serviceDate));
        }

        /// <summary>
        /// Advances the reader to its end, adding one binding per row, so a result with no rows
        /// gives an empty list rather than null. The reader is left exhausted and cannot be read
        /// again.
        /// </summary>
        public static List<ContragentServiceBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ContragentServiceBinding> res = new List<ContragentServiceBinding>();

            while (reader.Read())
                res.Add(GetFromReader(reader));
            return res;
        }

        /// <summary>
        /// Passes the contragent, service and default flag to ContragentServiceBindingAdd. Nothing
        /// is returned, so a caller that needs the new row has to read it back, for example through
        /// GetByContragentId.
        /// </summary>
        [Logger]
        public static void Add(int contragentID, int serviceID, bool isDefault, int userId)
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingAdd", cn))
            {
                // The connection opens before the try, so a failure in Open escapes as the
                // original exception instead of the rewrapped one.
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(cmd, "@IsDefault", isDefault);

                    int RowCount = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Only the message survives here: the SqlException type, its error number and
                    // the inner exception are dropped, so callers can only catch Exception.
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Removes the binding with the given ID through ContragentServiceBindingDel. An ID that
        /// matches nothing raises no error, because the outcome of ExecuteNonQuery is not examined.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingDel", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Changes only the IsDefault flag of an existing binding; its contragent and service stay
        /// as stored.
        /// </summary>
        [Logger]
        public static void Upd(int id, bool isDefault, int userId)
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingUpd", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@IsDefault", isDefault);

                    int RowCount = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the binding for the ID, or null when the procedure yields no row, so callers
        /// must check for null.
        /// </summary>
        public static ContragentServiceBinding GetById(int id)
        {
            ContragentServiceBinding csb = null;

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingGetByID", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);

                    SqlDataReader reader = cmd.ExecuteReader();
                    // HasRows guards against an empty result. When rows are present, Read moves to
                    // the first one and any further rows are ignored.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                            csb = GetFromReader(reader);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }
            return csb;
        }

        /// <summary>
        /// Looks up a contragent's default binding, and null means none was found. If the procedure
        /// returns several rows, only the first is mapped.
        /// </summary>
        public static ContragentServiceBinding GetByIsDefault(int contragentID)
        {
            ContragentServiceBinding csb = null;

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingGetByIsDefault", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);

                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                            csb = GetFromReader(reader);
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }

            return csb;
        }

        /// <summary>
        /// showDel is passed to the procedure unchanged, so the filtering it controls happens
        /// there, not in this method.
        /// </summary>
        public static List<ContragentServiceBinding> GetByContragentId(int contragentID, bool showDel)
        {
            List<ContragentServiceBinding> csb = new List<ContragentServiceBinding>();

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentServiceBindingGetByContragentID", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // With CommandType.StoredProcedure, SqlClient binds parameters by name, so
                    // listing @ShowDel before @ContragentID does not matter.
                    SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);

                    SqlDataReader reader = cmd.ExecuteReader();

                    // The list built at the start is replaced here. On an empty result the caller
                    // still gets an empty list, never null.
                    csb = GetCollectionFromReader(reader);

                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    cn.Close();
                }
            }

            return csb;
        }
    }
}
