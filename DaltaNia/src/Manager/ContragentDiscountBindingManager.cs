/*
 * Moves contragent discount bindings between SQL Server stored procedures and
 * ContragentDiscountBinding objects. Add, Upd and Del write; GetByID, GetAll and GetByServiceId
 * read. Each of these methods opens its own connection, runs one stored procedure and closes the
 * connection, so calls share no state and need no particular order. The read paths hand their data
 * reader to GetCollectionFromReader or straight to GetFromReader, which turns the current row into
 * an object. Place scopes are stored as text and converted in both directions by
 * RegionsBindingScopeManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using PostSharp.Aspects;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    public class ContragentDiscountBindingManager
    {
        /// <summary>
        /// Builds one binding from the row the reader is currently on, so the caller must already
        /// have called Read and got true. Each column is fetched by name through
        /// SqlFunctions.ReaderGet. MinValue, MaxValue, ServiceDeleteDate and PayTypeID are read
        /// into nullable variables, unlike the other columns.
        /// </summary>
        public static ContragentDiscountBinding GetFromReader(SqlDataReader reader)
        {
            int ID;
            SqlFunctions.ReaderGet(reader, "ID", out ID);

            int contragentID;
            SqlFunctions.ReaderGet(reader, "ContragentID", out contragentID);

            int servicesID;
            SqlFunctions.ReaderGet(reader, "ServiceID", out servicesID);

            bool isFixed;
            SqlFunctions.ReaderGet(reader, "IsFixed", out isFixed);

            double discount;
            SqlFunctions.ReaderGet(reader, "Discount", out discount);

            double? minValue;
            SqlFunctions.ReaderGet(reader, "MinValue", out minValue);

            double? maxValue;
            SqlFunctions.ReaderGet(reader, "MaxValue", out maxValue);

            string serviceName;
            SqlFunctions.ReaderGet(reader, "ServiceName", out serviceName);

            DateTime? deleteDate;
            SqlFunctions.ReaderGet(reader, "ServiceDeleteDate", out deleteDate);

            // place from info
            int placeFromId;
            // The origin place is an ID plus a scope, so the same ID can refer to a city, a region
            // or a country depending on PlaceFromScope.
            SqlFunctions.ReaderGet(reader, "PlaceFromID", out placeFromId);

            string placeFromScopeString;
            SqlFunctions.ReaderGet(reader, "PlaceFromScope", out placeFromScopeString);

            string nameFrom;
            SqlFunctions.ReaderGet(reader, "FromName", out nameFrom);

            string fullNameFrom;
            SqlFunctions.ReaderGet(reader, "FullFromName", out fullNameFrom);

            // Scope text is matched without regard to case. Text that matches none of the three
            // names becomes City, and a null string makes GetScope throw.
            RegionsBindingScope placeFromScope = RegionsBindingScopeManager.GetScope(placeFromScopeString);

            // place to info
            int placeToId;
            SqlFunctions.ReaderGet(reader, "PlaceToID", out placeToId);

            string placeToScopeString;
            SqlFunctions.ReaderGet(reader, "PlaceToScope", out placeToScopeString);

            string nameTo;
            SqlFunctions.ReaderGet(reader, "ToName", out nameTo);

            string fullNameTo;
            SqlFunctions.ReaderGet(reader, "FullToName", out fullNameTo);

            // Uses the same conversion as the origin scope, so the same fallback to City applies
            // to the destination.
            RegionsBindingScope placeToScope = RegionsBindingScopeManager.GetScope(placeToScopeString);

            int? payTypeId;
            SqlFunctions.ReaderGet(reader, "PayTypeID", out payTypeId);

            // The constructor takes discount before isFixed, which is the reverse of the order the
            // columns are read above. Keep the argument positions in step with the constructor's
            // signature, because both ID fields are int and both scope fields share a type, so a
            // swap would still compile.
            return new ContragentDiscountBinding(ID, contragentID, servicesID, discount, isFixed, minValue, maxValue,
                serviceName, deleteDate, placeFromId, placeFromScope, nameFrom, fullNameFrom, 
                placeToId, placeToScope, nameTo, fullNameTo, payTypeId);
        }

        /// <summary>
        /// Calls Read until it returns false, so an empty result set gives an empty list rather
        /// than null. The reader is left at its end, and the caller closes it.
        /// </summary>
        public static List<ContragentDiscountBinding> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ContragentDiscountBinding> list = new List<ContragentDiscountBinding>();

            while (reader.Read())
                list.Add(GetFromReader(reader));

            return list;
        }

        [Logger]
        public static void Add(int contragentID, int serviceID, double discount, bool isFixed, double? minValue, double? maxValue, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int? payTypeId, int userId)
        {
            // City, Region and Country become their names. Any other enum value is sent as an
            // empty string.
            string placeFromScopeString = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScopeString = RegionsBindingScopeManager.GetScopeString(placeToScope);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(cmd, "@IsFixed", isFixed);
                    SqlFunctions.SetParam(cmd, "@Discount", discount);
                    SqlFunctions.SetParam(cmd, "@MinValue", minValue);
                    SqlFunctions.SetParam(cmd, "@MaxValue", maxValue);

                    SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    SqlFunctions.SetParam(cmd, "@PlaceFromScope", placeFromScopeString);
                    SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    SqlFunctions.SetParam(cmd, "@PlaceToScope", placeToScopeString);
                    // payTypeId is nullable, so a binding can be stored without a pay type.
                    SqlFunctions.SetParam(cmd, "@PayTypeID", payTypeId);

                    int rowCount = cmd.ExecuteNonQuery();
                }
                catch (Exception err)
                {
                    // The error is rethrown as a plain Exception that carries only the message, so
                    // callers see neither the SqlException type nor its error number.
                    throw new Exception(err.Message);
                }
                finally
                {
                    // Closing here runs before the using blocks dispose the command and the
                    // connection, and disposing an already closed connection does nothing more.
                    conn.Close();
                }
            }
        }

        [Logger]
        public static void Upd(int id, double discount, bool isFixed, double? minValue, double? maxValue, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int? payTypeId, int userId)
        {
            string placeFromScopeString = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScopeString = RegionsBindingScopeManager.GetScopeString(placeToScope);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingUpd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@IsFixed", isFixed);
                    SqlFunctions.SetParam(cmd, "@Discount", discount);
                    SqlFunctions.SetParam(cmd, "@MinValue", minValue);
                    SqlFunctions.SetParam(cmd, "@MaxValue", maxValue);

                    SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    SqlFunctions.SetParam(cmd, "@PlaceFromScope", placeFromScopeString);
                    SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    SqlFunctions.SetParam(cmd, "@PlaceToScope", placeToScopeString);
                    SqlFunctions.SetParam(cmd, "@PayTypeID", payTypeId);

                    int rowCount = cmd.ExecuteNonQuery();
                }
                catch (Exception err)
                {
                    throw new Exception(err.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);

                    int rowCount = cmd.ExecuteNonQuery();
                }
                catch (Exception err)
                {
                    throw new Exception(err.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the binding with the given ID, or null when the procedure returns no rows. Only
        /// the first row is read, even if more come back.
        /// </summary>
        public static ContragentDiscountBinding GetByID(int id)
        {
            ContragentDiscountBinding discount = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);

                    SqlDataReader reader = cmd.ExecuteReader();

                    // Checking HasRows before Read keeps GetFromReader from being called with no
                    // current row. An empty result therefore leaves discount null instead of
                    // throwing.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        discount = ContragentDiscountBindingManager.GetFromReader(reader);
                        reader.Close();
                    } 
                }
                catch (Exception err)
                {
                    throw new Exception(err.Message);
                }
                finally
                {
                    conn.Close();
                }
            }

            return discount;
        }

		/// <summary>
		/// Returns every binding of one contragent, in the order the procedure gives them. The
		/// result is an empty list when the contragent has none.
		/// </summary>
		public static List<ContragentDiscountBinding> GetAll(int contragentID)
        {
            List<ContragentDiscountBinding> list = new List<ContragentDiscountBinding>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);

                   SqlDataReader reader = cmd.ExecuteReader();

                   // This replaces the empty list created above, so a call that does not throw
                   // always returns a list, never null.
                   list = ContragentDiscountBindingManager.GetCollectionFromReader(reader);
                   reader.Close();
                }
                catch (Exception err)
                {
                    throw new Exception(err.Message);
                }
                finally
                {
                    conn.Close();
                }
            }

            return list;
        }

		/// <summary>
		/// Works the same way as GetAll, narrowed to one contragent and one service. It returns a
		/// list because the reader is drained in full, so each row the procedure returns for the
		/// pair becomes one binding.
		/// </summary>
		public static List<ContragentDiscountBinding> GetByServiceId(int contragentID, int serviceID)
        {
            List<ContragentDiscountBinding> list = new List<ContragentDiscountBinding>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("ContragentDiscountBindingGetByServiceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ContragentID", contragentID);
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);

                   SqlDataReader reader = cmd.ExecuteReader();

                   list = ContragentDiscountBindingManager.GetCollectionFromReader(reader);
                   reader.Close();
                }
                catch (Exception err)
                {
                    throw new Exception(err.Message);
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
