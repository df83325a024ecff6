/*
 * Reads and writes address book entries through stored procedures, and converts the entry scope
 * between its enum, its stored text and a Russian display label. Each database method opens its
 * own connection from SqlFunctions.GetConnString, sets named parameters with
 * SqlFunctions.SetParam, and closes the connection in a finally block. Writes turn empty optional
 * strings into null before sending them. Reads turn a null email, phone or description back into
 * an empty string. Rows become AddressBook objects through GetFromReader, which
 * GetCollectionFromReader calls once per row.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace DaltaNia.Manager
{
    class AddressBookManager
    {
        /// <summary>
        /// Parses scope text without regard to case by upper-casing it, so "sender", "Sender" and
        /// "SENDER" all give Sender. Any text other than the three known words falls back to All. A
        /// null string throws NullReferenceException from ToUpper.
        /// </summary>
        public static AddressBookScope GetAddressBookScope(string addressBookScopeStr)
        {
            AddressBookScope result = AddressBookScope.All;

            switch (addressBookScopeStr.ToUpper())
            {
                case ("SENDER"):
                    {
                        result = AddressBookScope.Sender;
                    }; break;
                case ("RECIVER"):
                    {
                        result = AddressBookScope.Reciver;
                    }; break;
                case ("ALL"):
                    {
                        result = AddressBookScope.All;
                    }; break;
            }

            return result;
        }

        /// <summary>
        /// Produces the text stored in the database. Each value maps back to the same enum through
        /// GetAddressBookScope, since "Reciver" upper-cased matches "RECIVER". An enum value
        /// outside the three cases yields an empty string, which GetAddressBookScope would read
        /// back as All.
        /// </summary>
        public static string GetAddressBookScopeString(AddressBookScope addressBookScope)
        {
            string result = string.Empty;

            switch (addressBookScope)
            {
                case (AddressBookScope.All):
                    {
                        result = "All";
                    }; break;
                case (AddressBookScope.Reciver):
                    {
                        result = "Reciver";
                    }; break;
                case (AddressBookScope.Sender):
                    {
                        result = "Sender";
                    }; break;
            }

            return result;
        }

        /// <summary>
        /// User-facing Russian labels: All reads as sender and recipient, Reciver as recipient, and
        /// Sender as sender. Any other value gives an empty string.
        /// </summary>
        public static string GetAddressBookScopeStringDisplay(AddressBookScope addressBookScope)
        {
            string result = string.Empty;

            switch (addressBookScope)
            {
                case (AddressBookScope.All):
                    {
                        result = "Отправитель и получатель";
                    }; break;
                case (AddressBookScope.Reciver):
                    {
                        result = "Получатель";
                    }; break;
                case (AddressBookScope.Sender):
                    {
                        result = "Отправитель";
                    }; break;
            }

            return result;
        }

        /// <summary>
        /// Maps the current row of a reader to an AddressBook, so the caller must already have
        /// called Read and got true. Sixteen columns are fetched by name through
        /// SqlFunctions.ReaderGet, and the procedures feeding this method must return them under
        /// these names.
        /// </summary>
        public static AddressBook GetFromReader(SqlDataReader reader)
        {
            int ID;
            SqlFunctions.ReaderGet(reader, "ID", out ID);
            int SenderID;
            SqlFunctions.ReaderGet(reader, "SenderID", out SenderID);
            int? ReciverID;
            SqlFunctions.ReaderGet(reader, "ReciverID", out ReciverID);
            int? PlaceToID;
            string PlaceToScope;
            SqlFunctions.ReaderGet(reader, "PlaceToScope", out PlaceToScope);
            SqlFunctions.ReaderGet(reader, "PlaceToID", out PlaceToID);
            string ContactName;
            SqlFunctions.ReaderGet(reader, "ContactName", out ContactName);
            string ContactAddress;
            SqlFunctions.ReaderGet(reader, "ContactAddress", out ContactAddress);
            string ContactEMail;
            SqlFunctions.ReaderGet(reader, "ContactEMail", out ContactEMail);
            string ContactPhone;
            SqlFunctions.ReaderGet(reader, "ContactPhone", out ContactPhone);
            string Description;
            SqlFunctions.ReaderGet(reader, "Description", out Description);
            string SenderName;
            SqlFunctions.ReaderGet(reader, "SenderName", out SenderName);
            string ReciverName;
            SqlFunctions.ReaderGet(reader, "ReciverName", out ReciverName);
            string ToName;
            SqlFunctions.ReaderGet(reader, "ToName", out ToName);
            string FullToName;
            SqlFunctions.ReaderGet(reader, "FullToName", out FullToName);
            string Scope;
            SqlFunctions.ReaderGet(reader, "Scope", out Scope);
            string Addressee;
            SqlFunctions.ReaderGet(reader, "Addressee", out Addressee);

            // The place scope is parsed only when PlaceToID has a value; with no place the binding
            // stays null, whatever PlaceToScope holds.
            RegionsBindingScope? PlaceToScopeBinding = null;
            if (PlaceToID != null)
            {
                PlaceToScopeBinding = RegionsBindingScopeManager.GetScope(PlaceToScope);
            }

            // If Scope comes back null, GetAddressBookScope throws on ToUpper.
            AddressBookScope scope = GetAddressBookScope(Scope);

            string addressee = string.Empty;
            if (Addressee != null)
            {
                addressee = Addressee;
            }

            // Email, phone and description are turned from null into an empty string, the reverse
            // of what Add and Upd do before writing.
            string contactEMail = string.Empty;
            if (ContactEMail != null)
            {
                contactEMail = ContactEMail;
            }

            string contactPhone = string.Empty;
            if (ContactPhone != null)
            {
                contactPhone = ContactPhone;
            }

            string description = string.Empty;
            if (Description != null)
            {
                description = Description;
            }

            return new AddressBook(ID, SenderID, ReciverID, PlaceToID, PlaceToScopeBinding, ContactAddress, ContactName, contactEMail, contactPhone, description, SenderName, ReciverName, ToName, FullToName, Addressee, scope);
        }

        /// <summary>
        /// Calls Read until it returns false, so it consumes every remaining row and leaves the
        /// reader at its end without closing it. A reader with no rows gives an empty list.
        /// </summary>
        public static List<AddressBook> GetCollectionFromReader(SqlDataReader reader)
        {
            List<AddressBook> result = new List<AddressBook>();
            while (reader.Read())
            {
                result.Add(GetFromReader(reader));
            }
            return result;
        }

        /// <summary>
        /// Inserts an entry through the AddressBookAdd procedure. An empty addressee, description,
        /// email or phone is sent as null, while contactName and contactAddress are passed
        /// unchanged. The scope enum is sent as its stored text from GetAddressBookScopeString.
        /// </summary>
        public static void Add(int senderId, int? reciverID, int? placeToID, RegionsBindingScope? placeToScope, string contactName, string contactAddress, string contactEMail, string contactPhone, string description, string addressee, AddressBookScope scope)
        {
            string scopeStr = GetAddressBookScopeString(scope);

            string addr = null;
            // A null addressee also ends up as null here, because null differs from string.Empty
            // and is copied as it is.
            if (addressee != string.Empty)
            {
                addr = addressee;
            }

            string desc = null;
            if (description != string.Empty)
            {
                desc = description;
            }

            // The place scope is converted to text only when a value is given; otherwise
            // @PlaceToScope is sent as null.
            string toScope = null;
            if (placeToScope != null)
            {
                toScope = RegionsBindingScopeManager.GetScopeString(placeToScope.Value);
            }

            string eMail = null;
            if (contactEMail != string.Empty)
            {
                eMail = contactEMail;
            }

            string phone = null;
            if (contactPhone != string.Empty)
            {
                phone = contactPhone;
            }

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("AddressBookAdd", conn))
                {
                    // Open sits outside the try, so a connection failure reaches the caller as the
                    // original exception, while failures while running the command are rewrapped
                    // below.
                    conn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@SenderID", senderId);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ReciverID", reciverID);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", toScope);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactName", contactName);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactEMail", eMail);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactAddress", contactAddress);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactPhone", phone);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Description", desc);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Addressee", addr);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Scope", scopeStr);

                        var query = cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // Rethrows as a plain Exception carrying only the message, so callers
                        // cannot catch SqlException here or see the original stack trace.
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        // Close runs here and Dispose runs again at the end of the using block;
                        // closing an already closed SqlConnection does nothing.
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the entry with the given ID through AddressBookDel; the affected row count
        /// returned by ExecuteNonQuery is ignored.
        /// </summary>
        public static void Del(int id)
        {
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("AddressBookDel", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", id);

                        var query = cmd.ExecuteNonQuery();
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

        public static void Upd(int id, int senderId, int? reciverID, int? placeToID, RegionsBindingScope? placeToScope, string contactName, string contactAddress, string contactEMail, string contactPhone, string description, string addressee, AddressBookScope scope)
        {
            string scopeStr = GetAddressBookScopeString(scope);

            string addr = null;
            if (addressee != string.Empty)
            {
                addr = addressee;
            }

            string desc = null;
            if (description != string.Empty)
            {
                desc = description;
            }

            string toScope = null;
            if (placeToScope != null)
            {
                toScope = RegionsBindingScopeManager.GetScopeString(placeToScope.Value);
            }

            string eMail = null;
            if (contactEMail != string.Empty)
            {
                eMail = contactEMail;
            }

            string phone = null;
            if (contactPhone != string.Empty)
            {
                phone = contactPhone;
            }

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("AddressBookUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", id);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@SenderID", senderId);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ReciverID", reciverID);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", toScope);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactName", contactName);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactEMail", eMail);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactAddress", contactAddress);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactPhone", phone);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Description", desc);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Addressee", addr);
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Scope", scopeStr);

                        var query = cmd.ExecuteNonQuery();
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
        /// Returns the first row produced by AddressBookGetByID as an AddressBook, or null when the
        /// procedure returns no rows. Any further rows are ignored.
        /// </summary>
        public static AddressBook GetByID(int id)
        {
            AddressBook result = null;

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("AddressBookGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", id);

                        var query = cmd.ExecuteReader();
                        if (query.HasRows)
                        {
                            if (query.Read())
                            {
                                result = GetFromReader(query);
                            }
                        }
                        query.Close();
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
        /// Returns every row of AddressBookGetBySenderID, mapped through GetCollectionFromReader.
        /// When the sender has no entries the result is an empty list, never null.
        /// </summary>
        public static List<AddressBook> GetBySenderID(int senderId)
        {
            List<AddressBook> result = new List<AddressBook>();

            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("AddressBookGetBySenderID", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@SenderID", senderId);

                        var query = cmd.ExecuteReader();
                        result = GetCollectionFromReader(query);
                        query.Close();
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
