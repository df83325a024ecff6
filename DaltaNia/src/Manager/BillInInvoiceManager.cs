/*
 * Maps rows that link bills to invoices from SQL Server stored procedures into BillInInvoice
 * objects, and adds or deletes such links. GetFromReader reads one row's columns by name through
 * SqlFunctions.ReaderGet, turns the scope strings and the extra-service code string into their
 * typed forms, and builds the object. GetCollectionFromReader repeats that for each remaining row.
 * The lookup, add and delete methods each open their own connection from
 * SqlFunctions.GetConnString, run one stored procedure and close the connection in finally.
 * Failures inside the try are rethrown as a new plain Exception that keeps only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds no state: every member is static, and each database method uses its own connection, so
    /// calls need no set order.
    /// </summary>
    class BillInInvoiceManager
    {
        /// <summary>
        /// Does not call Read itself, so the caller must already have moved the reader onto a row.
        /// Each value is fetched by column name, so the result set must supply every name listed
        /// here, including the ones that can be null.
        /// </summary>
        public static BillInInvoice GetFromReader(SqlDataReader reader)
        {
            int ID;
            int BillID;
            int InvoiceID;
            int PlaceFromID;
            string PlaceFromScope;
            string FromName;
            string FullFromName;
            int PlaceToID;
            string PlaceToScope;
            string ToName;
            string FullToName;
            bool IsHighPriority;
            string CargoTypeName;
            string PayTypeName;
            int PayTypeID;
            string PayTypeArticul;
            int? ServiceID;
            string ServiceName;
            string ExServiceArticulStr;
            string BillIDPub;
            DateTime LoadingDate;
            string FromAddress;
            string ToAddress;
            int? NumberOfSeats;
            double? Weight;
            double? TotalPrice;
            double? ExServicePrice;
            string SenderName;
            string ContactCompany;
            string SenderContactName;
            string Description;
            string ReciverContactName;
            string ProjectName;
            string SenderParName;
            DateTime? AcceptToStoreDate;
            string SpecialInstructions;
            double? DeclaredValue;
            double? Width;
            double? Length;
            double? Height;
            double? InitialPrice;
            SqlFunctions.ReaderGet(reader, "SenderContactName", out SenderContactName);
            SqlFunctions.ReaderGet(reader, "Description", out Description);
            SqlFunctions.ReaderGet(reader, "ReciverContactName", out ReciverContactName);
            SqlFunctions.ReaderGet(reader, "ProjectName", out ProjectName);
            SqlFunctions.ReaderGet(reader, "SenderParName", out SenderParName);
            SqlFunctions.ReaderGet(reader, "AcceptToStoreDate", out AcceptToStoreDate);            
            SqlFunctions.ReaderGet(reader, "SpecialInstructions", out SpecialInstructions);
            // SpecialInstructions and ServiceName are the only strings replaced with string.Empty
            // when the column yields null. Every other string reaches the constructor just as
            // ReaderGet returned it, so it may be null.
            if (SpecialInstructions == null)
            {
                SpecialInstructions = string.Empty;
            }
            SqlFunctions.ReaderGet(reader, "DeclaredValue", out DeclaredValue);
            SqlFunctions.ReaderGet(reader, "Width", out Width);
            SqlFunctions.ReaderGet(reader, "Length", out Length);
            SqlFunctions.ReaderGet(reader, "Height", out Height);
            SqlFunctions.ReaderGet(reader, "InitialPrice", out InitialPrice);
            SqlFunctions.ReaderGet(reader, "ID", out ID);
            SqlFunctions.ReaderGet(reader, "BillID", out BillID);
            SqlFunctions.ReaderGet(reader, "InvoiceID", out InvoiceID);
            SqlFunctions.ReaderGet(reader, "PlaceFromID", out PlaceFromID);
            SqlFunctions.ReaderGet(reader, "PlaceFromScope", out PlaceFromScope);
            SqlFunctions.ReaderGet(reader, "FromName", out FromName);
            SqlFunctions.ReaderGet(reader, "FullFromName", out FullFromName);
            SqlFunctions.ReaderGet(reader, "PlaceToID", out PlaceToID);
            SqlFunctions.ReaderGet(reader, "PlaceToScope", out PlaceToScope);
            SqlFunctions.ReaderGet(reader, "ToName", out ToName);
            SqlFunctions.ReaderGet(reader, "FullToName", out FullToName);
            SqlFunctions.ReaderGet(reader, "IsHighPriority", out IsHighPriority);
            SqlFunctions.ReaderGet(reader, "CargoTypeName", out CargoTypeName);
            SqlFunctions.ReaderGet(reader, "PayTypeName", out PayTypeName);
            SqlFunctions.ReaderGet(reader, "PayTypeID", out PayTypeID);
            SqlFunctions.ReaderGet(reader, "PayTypeArticul", out PayTypeArticul);
            SqlFunctions.ReaderGet(reader, "ServiceID", out ServiceID);
            SqlFunctions.ReaderGet(reader, "ServiceName", out ServiceName);
            SqlFunctions.ReaderGet(reader, "ExServiceArticul", out ExServiceArticulStr);
            SqlFunctions.ReaderGet(reader, "BillIDPub", out BillIDPub);
            SqlFunctions.ReaderGet(reader, "LoadingDate", out LoadingDate);
            SqlFunctions.ReaderGet(reader, "FromAddress", out FromAddress);
            SqlFunctions.ReaderGet(reader, "ToAddress", out ToAddress);
            SqlFunctions.ReaderGet(reader, "NumberOfSeats", out NumberOfSeats);
            SqlFunctions.ReaderGet(reader, "Weight", out Weight);
            SqlFunctions.ReaderGet(reader, "TotalPrice", out TotalPrice);
            SqlFunctions.ReaderGet(reader, "ExServicePrice", out ExServicePrice);
            SqlFunctions.ReaderGet(reader, "SenderName", out SenderName);
            SqlFunctions.ReaderGet(reader, "ContactCompany", out ContactCompany);
            // The raw PlaceFromScope and PlaceToScope strings are not kept. Only the values
            // returned by RegionsBindingScopeManager.GetScope reach the object.
            RegionsBindingScope PlaceFromScopeEnum = RegionsBindingScopeManager.GetScope(PlaceFromScope);
            RegionsBindingScope PlaceToScopeEnum = RegionsBindingScopeManager.GetScope(PlaceToScope);
            if (ServiceName == null)
            {
                ServiceName = string.Empty;
            }
            // Stays null when the ExServiceArticul column yields null, so GetExServiceArticul is
            // only called with a string. The resulting nullable value lets Add send it back as
            // null.
            ExServiceArticul? ExServiceArticulInfo = null;
            if (ExServiceArticulStr != null)
            {
                ExServiceArticulInfo = ExServiceBindingManager.GetExServiceArticul(ExServiceArticulStr);
            }
            // The argument order follows the BillInInvoice constructor, not the order of the reads
            // above. For example, ServiceID and ServiceName come right after BillID, and
            // DeclaredValue comes after the size and price fields. Adding a column means editing
            // the declaration, the read and this call in matching places.
            return new BillInInvoice(ID, BillID, ServiceID, ServiceName, InvoiceID, PlaceFromID, PlaceFromScopeEnum, FromName, FullFromName, PlaceToID, PlaceToScopeEnum, ToName, FullToName, IsHighPriority, CargoTypeName, PayTypeName, PayTypeID, PayTypeArticul, ExServiceArticulInfo, BillIDPub, LoadingDate, FromAddress, ToAddress, NumberOfSeats, Weight, TotalPrice, ExServicePrice, SenderName, ContactCompany, Width, Length, Height, InitialPrice, DeclaredValue, AcceptToStoreDate, SenderContactName, Description, ReciverContactName, ProjectName, SenderParName, SpecialInstructions);
        }

        /// <summary>
        /// Calls Read itself, so it expects a reader not yet advanced. If there are no rows it
        /// returns an empty list, never null. It leaves the reader at its end but open, and the
        /// caller closes it.
        /// </summary>
        public static List<BillInInvoice> GetCollectionFromReader(SqlDataReader reader)
        {
            List<BillInInvoice> BillInInvoiceList = new List<BillInInvoice>();
            while (reader.Read())
            {
                BillInInvoiceList.Add(BillInInvoiceManager.GetFromReader(reader));
            }
            return BillInInvoiceList;
        }

        public static void Add(int invoiceID, int billID, int? serviceID, ExServiceArticul? exServiceArticul)
        {
            string exServiceArticulStr = null;
            if (exServiceArticul.HasValue)
            {
                exServiceArticulStr = ExServiceBindingManager.GetExServiceArticulStr(exServiceArticul.Value);
            }
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("BillInInvoiceAdd", conn))
            {
                // Open runs before the try, so a failure to connect comes out as the original
                // exception rather than the rewrapped one. The using blocks still dispose the
                // connection and the command.
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@InvoiceID", invoiceID);
                    SqlFunctions.SetParam(cmd, "@BillID", billID);
                    SqlFunctions.SetParam(cmd, "@ServiceID", serviceID);
                    SqlFunctions.SetParam(cmd, "@ExServiceArticul", exServiceArticulStr);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    // The new Exception has no inner exception. Callers therefore see only the
                    // base Exception type and the message, not SqlException or its error numbers.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Runs on success and on the rethrow path. Disposal by the using block then
                    // finds the connection already closed.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Removes one link by its own row ID, which is the ID that GetFromReader fills. It does
        /// not take a bill or invoice ID.
        /// </summary>
        public static void Del(int id)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("BillInInvoiceDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row. If it yields several rows, only the first
        /// is mapped and the rest are ignored.
        /// </summary>
        public static BillInInvoice GetByID(int id)
        {
            BillInInvoice BillInInvoiceItem = null; ;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("BillInInvoiceGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlDataReader reader = cmd.ExecuteReader();
                    // HasRows guards the Read. When rows exist, the first Read moves onto the
                    // first row, which is what GetFromReader expects.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            BillInInvoiceItem = BillInInvoiceManager.GetFromReader(reader);
                        }
                    }
                    // The reader is closed before the connection is, and only on the success path.
                    // If mapping throws, the connection is still closed by the finally block.
                    reader.Close();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return BillInInvoiceItem;
        }

        /// <summary>
        /// Returns every link whose BillID matches, through GetCollectionFromReader. If there are
        /// no matches the list is empty, never null.
        /// </summary>
        public static List<BillInInvoice> GetByBillID(int billID)
        {
            List<BillInInvoice> BillInInvoiceList = new List<BillInInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("BillInInvoiceGetByBillID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@BillID", billID);
                    SqlDataReader reader = cmd.ExecuteReader();
                    BillInInvoiceList = BillInInvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return BillInInvoiceList;
        }

        public static List<BillInInvoice> GetByInvoiceID(int invoiceID)
        {
            List<BillInInvoice> BillInInvoiceList = new List<BillInInvoice>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("BillInInvoiceGetByInvoiceID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@InvoiceID", invoiceID);
                    SqlDataReader reader = cmd.ExecuteReader();
                    BillInInvoiceList = BillInInvoiceManager.GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return BillInInvoiceList;
        }
    }
}
