/*
 * Maps rows from the services table to Service objects and wraps the stored procedures that add,
 * update, delete and look up services. Each public method opens its own SqlConnection from
 * SqlFunctions.GetConnString and calls one named stored procedure with parameters set through
 * SqlFunctions.SetParam. It closes the connection in finally, so calls share no state and can run
 * in any order. Read methods hand the open reader to GetFromReader or GetCollectionFromReader,
 * which copy named columns into new Service instances. Exceptions raised inside the try blocks
 * reach callers as a plain Exception that carries only the original message. Add, Upd and Del
 * carry the PostSharp Logger aspect.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Data;
using DaltaNia.Utils;
using PostSharp.Aspects;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// The class has only static members and default internal access, so it is a set of data-access
    /// helpers and is never instantiated as a stateful object.
    /// </summary>
    class ServiceManager
    {
        /// <summary>
        /// Reads the row the reader is currently on, so the caller must already have called Read
        /// and got true. The column names must match those the stored procedures return. DeleteDate
        /// and TariffContainsServiceID are read into nullable types, and the other value columns
        /// into non-nullable ones.
        /// </summary>
        public static Service GetFromReader(SqlDataReader reader)
        {
            int id; SqlFunctions.ReaderGet(reader, "ID", out id);
            string name; SqlFunctions.ReaderGet(reader, "Name", out name);
            int position; SqlFunctions.ReaderGet(reader, "Position", out position);
            DateTime? deleteDate; SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);
            bool isGeneral; SqlFunctions.ReaderGet(reader, "IsGeneral", out isGeneral);
            double insurancePercent; SqlFunctions.ReaderGet(reader, "InsurancePercent", out insurancePercent);
            double palletPrice; SqlFunctions.ReaderGet(reader, "PalletPrice", out palletPrice);
            double sortPrice; SqlFunctions.ReaderGet(reader, "SortPrice", out sortPrice);
            double packPrice; SqlFunctions.ReaderGet(reader, "PackPrice", out packPrice);
            double returnDocumentsPrice; SqlFunctions.ReaderGet(reader, "ReturnDocumentsPrice", out returnDocumentsPrice);
            double emptyTravelPrice; SqlFunctions.ReaderGet(reader, "EmptyTravelPrice", out emptyTravelPrice);
            double codPercent; SqlFunctions.ReaderGet(reader, "CODPercent", out codPercent);
            int? tariffContainsServiceID; SqlFunctions.ReaderGet(reader, "TariffContainsServiceID", out tariffContainsServiceID);
            string tariffContainsServiceName; SqlFunctions.ReaderGet(reader, "TariffContainsServiceName", out tariffContainsServiceName);

            // The arguments are positional and must follow the Service constructor's parameter
            // order. Several doubles sit next to each other, so swapping two of them, for example
            // palletPrice and sortPrice, still compiles and silently stores prices in the wrong
            // fields.
            return new Service
            (
                id,
                name,
                position,
                deleteDate,
                isGeneral,
                insurancePercent,
                palletPrice,
                sortPrice,
                packPrice,
                returnDocumentsPrice,
                emptyTravelPrice,
                codPercent,
                tariffContainsServiceID,
                tariffContainsServiceName
            );
        }

        /// <summary>
        /// Calls Read until it returns false and builds one Service per row. With no rows the
        /// result is an empty list, not null. The reader ends past its last row and is not closed
        /// here, so the caller must close it.
        /// </summary>
        public static List<Service> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Service> l = new List<Service>();
            while (reader.Read())
            {
                l.Add(ServiceManager.GetFromReader(reader));
            }

            return l;
        }

        /// <summary>
        /// Inserts a service through ServiceAdd and returns the integer that the procedure gives
        /// back with its RETURN statement.
        /// </summary>
        [Logger]
        public static int Add(string name,
                                int position,
                                bool isGeneral,
                                double insurancePercent,
                                double palletPrice,
                                double sortPrice,
                                double packPrice,
                                double returnDocumentsPrice,
                                double emptyTravelPrice,
                                double codPercent,
                                int? tariffContainsServiceID,
                                int userId)
        {
            // Starts at 0, but it is only returned after a successful run, because any failure
            // inside the try is rethrown.
            int ReturnValue = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceAdd", conn))
                {
                    // Open is called outside the try, so a connection failure skips the catch
                    // wrapping and propagates with its original type. The using blocks still
                    // dispose the command and connection.
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlFunctions.SetParam(cmd, "@IsGeneral", isGeneral);
                        SqlFunctions.SetParam(cmd, "@InsurancePercent", insurancePercent);
                        SqlFunctions.SetParam(cmd, "@PalletPrice", palletPrice);
                        SqlFunctions.SetParam(cmd, "@SortPrice", sortPrice);
                        SqlFunctions.SetParam(cmd, "@PackPrice", packPrice);
                        SqlFunctions.SetParam(cmd, "@ReturnDocumentsPrice", returnDocumentsPrice);
                        SqlFunctions.SetParam(cmd, "@EmptyTravelPrice", emptyTravelPrice);
                        SqlFunctions.SetParam(cmd, "@CODPercent", codPercent);
                        SqlFunctions.SetParam(cmd, "@TariffContainsServiceID", tariffContainsServiceID);

                        // A ReturnValue-direction parameter captures the procedure's RETURN code.
                        // Its name is arbitrary, but it must match the lookup two lines below.
                        cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                        cmd.ExecuteNonQuery();

                        // SQL Server return codes are always integers, and RETURN without a value
                        // yields 0, so this cast holds once ExecuteNonQuery has completed.
                        ReturnValue = (int)cmd.Parameters["RETURN_VALUE"].Value;
                    }
                    catch (Exception exp)
                    {
                        // Only the message is kept, so the original exception type (for example
                        // SqlException with its error number) and stack trace are not available to
                        // callers.
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        // Closing here and again through the using block's Dispose is harmless for
                        // SqlConnection.
                        conn.Close();
                    }
                }
            }

            return ReturnValue;
        }

        /// <summary>
        /// Updates every column of one service through ServiceUpd, including DeleteDate. A caller
        /// that changes a single field must still pass the current values of all the others, for
        /// example as read by GetById.
        /// </summary>
        [Logger]
        public static void Upd(int id,
                                string name,
                                int position,
                                DateTime? deleteDate,
                                bool isGeneral,
                                double insurancePercent,
                                double palletPrice,
                                double sortPrice,
                                double packPrice,
                                double returnDocumentsPrice,
                                double emptyTravelPrice,
                                double codPercent,
                                int? tariffContainsServiceID,
                                int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlFunctions.SetParam(cmd, "@DeleteDate", deleteDate);
                        SqlFunctions.SetParam(cmd, "@IsGeneral", isGeneral);
                        SqlFunctions.SetParam(cmd, "@InsurancePercent", insurancePercent);
                        SqlFunctions.SetParam(cmd, "@PalletPrice", palletPrice);
                        SqlFunctions.SetParam(cmd, "@SortPrice", sortPrice);
                        SqlFunctions.SetParam(cmd, "@PackPrice", packPrice);
                        SqlFunctions.SetParam(cmd, "@ReturnDocumentsPrice", returnDocumentsPrice);
                        SqlFunctions.SetParam(cmd, "@EmptyTravelPrice", emptyTravelPrice);
                        SqlFunctions.SetParam(cmd, "@CODPercent", codPercent);
                        SqlFunctions.SetParam(cmd, "@TariffContainsServiceID", tariffContainsServiceID);


                        // The affected-row count is not checked. An ID that matches no row
                        // completes without error here unless the procedure itself raises one.
                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        public static Service GetById(int id,
                                        bool showDel)
        {
            Service Service = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetById", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // Only the first row is mapped, and any further rows are ignored. HasRows
                        // and Read both guard the empty case, and Service then stays null.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                Service = GetFromReader(reader);
                            }
                        }
                        // If GetFromReader throws, this line is skipped and the reader is ended by
                        // the connection Close in finally.
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return Service;
        }

        /// <summary>
        /// Looks up a service by its Position value. If several services share that position, only
        /// the first row the procedure returns is used, and the order of the rows is set by the
        /// procedure. Returns null when nothing matches.
        /// </summary>
        public static Service GetByPosition(int position,
                                        bool showDel)
        {
            Service Service = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetByPosition", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                Service = GetFromReader(reader);
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return Service;
        }

        /// <summary>
        /// Looks up a service by name with the same first-row-or-null pattern. Matching rules such
        /// as exactness and case sensitivity belong to ServiceGetByName and the database collation.
        /// </summary>
        public static Service GetByName(string name,
                                        bool showDel)
        {
            Service Service = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetByName", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                Service = GetFromReader(reader);
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return Service;
        }

        /// <summary>
        /// Calls ServiceDel with only the ID. What deleting means for the row is decided by the
        /// procedure, and no row-count check is made.
        /// </summary>
        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceDel", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);

                        int i = cmd.ExecuteNonQuery();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the maxposition column of the first row from ServiceGetMaxPosition, or 0 when
        /// the procedure returns no row. For example, with services at positions 1, 3 and 7, the
        /// procedure's value 7 is returned.
        /// </summary>
        public static int GetMaxPosition(bool showDel)
        {
            int position = 0;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetMaxPosition", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // @ShowDel is added here with an explicit Bit type instead of going
                        // through SqlFunctions.SetParam.
                        cmd.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                // The column is named in lower case here, unlike the mixed-case
                                // names in GetFromReader, so it must match what this procedure's
                                // select returns.
                                SqlFunctions.ReaderGet(reader, "maxposition", out position);
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return position;
        }

        public static List<Service> GetAll(bool showDel)
        {
            List<Service> l = new List<Service>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ShowDel", SqlDbType.Bit).Value = showDel;
                        SqlDataReader reader = cmd.ExecuteReader();
                        // GetCollectionFromReader builds its own list, and its items are copied
                        // into l. The reader must stay open until this call returns, which is why
                        // it is closed only on the next line.
                        l.AddRange(ServiceManager.GetCollectionFromReader(reader));
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Returns the services that ServiceGetNotBindingByContragentID selects for the given
        /// contragent ID, with the selection rule living entirely in that procedure. An empty
        /// result gives an empty list.
        /// </summary>
        public static List<Service> GetNotBindingByContragentID(int contragentID,
                                        bool showDel)
        {
            List<Service> l = new List<Service>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ServiceGetNotBindingByContragentID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);
                        SqlFunctions.SetParam(cmd, "@ShowDel", showDel);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // This uses the same mapping as GetAll, so the procedure must return every
                        // column that GetFromReader reads, including TariffContainsServiceName.
                        l.AddRange(ServiceManager.GetCollectionFromReader(reader));
                        reader.Close();
                    }
                    catch (Exception exp)
                    {
                        throw new Exception(exp.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return l;
        }
    }
}
