/*
 * Reads and writes contragent records in SQL Server through stored procedures, one static method
 * per procedure. Every database method opens its own connection, marks the command as a stored
 * procedure, sets named parameters through SqlFunctions.SetParam and closes the connection in a
 * finally block, so no connection or other state is shared between calls. Row mapping is
 * centralised: single-row readers call GetFromReader after advancing the reader, and list readers
 * hand the reader to GetCollectionFromReader. Add and Upd send null for the same fifteen optional
 * text fields that GetFromReader turns back into empty strings, so callers can use empty strings
 * instead of null. Errors inside a call reach the caller as a plain Exception carrying only the
 * original message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds only static methods and no fields, so callers never create an instance and calls do
    /// not depend on one another.
    /// </summary>
    class ContragentManager
    {
        /// <summary>
        /// Maps the enum to the text that the query procedures take as their contragent type
        /// parameter; for example, ContragentType.Carrier gives "Carrier".
        /// </summary>
        protected static string GetConrtagentTypeString(ContragentType type)
        {
            // Any enum value not listed below leaves this as an empty string, and that empty
            // string is what gets sent to the procedure.
            string outStr = string.Empty;
            switch (type)
            {
                case ContragentType.Agent:
                    outStr = "Agent";
                    break;

                case ContragentType.Client:
                    outStr = "Client";
                    break;

                case ContragentType.Carrier:
                    outStr = "Carrier";
                    break;

                case ContragentType.Shipper:
                    outStr = "Shipper";
                    break;

                case ContragentType.All:
                    outStr = "All";
                    break;
            }

            return outStr;
        }

        /// <summary>
        /// Parses the type name without regard to case, because the switch compares the upper-cased
        /// input; for example, "carrier" and "CARRIER" both give ContragentType.Carrier. Passing
        /// the output of GetConrtagentTypeString back in gives the same enum value for the four
        /// named types.
        /// </summary>
        public static ContragentType GetConrtagentType(string contragentTypeStr)
        {
            // All is the fallback: the text "All" and any unrecognised text such as "Supplier"
            // both return All, because no case sets it explicitly.
            ContragentType outType = ContragentType.All;
            // A null argument throws a NullReferenceException here, since ToUpper is called on it
            // directly.
            switch (contragentTypeStr.ToUpper())
            {
                case "AGENT":
                    outType = ContragentType.Agent;
                    break;

                case "CLIENT":
                    outType = ContragentType.Client;
                    break;

                case "CARRIER":
                    outType = ContragentType.Carrier;
                    break;

                case "SHIPPER":
                    outType = ContragentType.Shipper;
                    break;
            }

            return outType;
        }

        /// <summary>
        /// Builds one Contragent from the row the reader currently points at. The caller must
        /// already have called Read and got true, as GetById, GetByName and GetCollectionFromReader
        /// do. Columns are looked up by name, so the column order in the result set does not
        /// matter, but every named column must be present in every procedure whose rows pass
        /// through here.
        /// </summary>
        public static Contragent GetFromReader(SqlDataReader reader)
        {                                                           
            int cID;                                                           SqlFunctions.ReaderGet(reader, "ID", out cID);
            bool isIndividual;                                                 SqlFunctions.ReaderGet(reader, "IsIndividual", out isIndividual);
            string cName;                                                      SqlFunctions.ReaderGet(reader, "Name", out cName);
            string passport;                                                   SqlFunctions.ReaderGet(reader, "Passport", out passport);
            // The same fifteen optional text fields that Add and Upd send as null are turned back
            // into empty strings here, so a round trip through the database keeps them as empty
            // strings.
            if (passport == null) passport = string.Empty;
            string registeredOffice;                                           SqlFunctions.ReaderGet(reader, "RegisteredOffice", out registeredOffice);
            if (registeredOffice == null) registeredOffice = string.Empty;
            // PhysicalAddress, Name, ContractNumber, CompanyName and FullTreeName get no
            // null-to-empty replacement and reach the constructor exactly as the reader helper
            // returns them.
            string physicalAddress;                                            SqlFunctions.ReaderGet(reader, "PhysicalAddress", out physicalAddress);
            string director;                                                   SqlFunctions.ReaderGet(reader, "Director", out director);
            if (director == null) director = string.Empty;
            string phone;                                                      SqlFunctions.ReaderGet(reader, "Phone", out phone);
            if (phone == null) phone = string.Empty;
            string fax;                                                        SqlFunctions.ReaderGet(reader, "Fax", out fax);
            if (fax == null) fax = string.Empty;
            string bin;                                                        SqlFunctions.ReaderGet(reader, "BIN", out bin);
            if (bin == null) bin = string.Empty;
            string inn;                                                        SqlFunctions.ReaderGet(reader, "INN", out inn);
            if (inn == null) inn = string.Empty;
            string kpp;                                                        SqlFunctions.ReaderGet(reader, "KPP", out kpp);
            if (kpp == null) kpp = string.Empty;
            string okpo;                                                       SqlFunctions.ReaderGet(reader, "OKPO", out okpo);
            if (okpo == null) okpo = string.Empty;
            string nace;                                                       SqlFunctions.ReaderGet(reader, "NACE", out nace);
            if (nace == null) nace = string.Empty;
            string pa;                                                         SqlFunctions.ReaderGet(reader, "PA", out pa);
            if (pa == null) pa = string.Empty;
            string ca;                                                         SqlFunctions.ReaderGet(reader, "CA", out ca);
            if (ca == null) ca = string.Empty;
            string bic;                                                        SqlFunctions.ReaderGet(reader, "BIC", out bic);
            if (bic == null) bic = string.Empty;
            // DeleteDate is read into a nullable DateTime. The showDel flag on the query methods
            // is what decides whether rows with this date set come back at all.
            DateTime? deleteDate;                                              SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);
            string email;                                                      SqlFunctions.ReaderGet(reader, "EMail", out email);
            if (email == null) email = string.Empty;
            string contractNumber;                                             SqlFunctions.ReaderGet(reader, "ContractNumber", out contractNumber);
            int companyId;                                                     SqlFunctions.ReaderGet(reader, "CompanyID", out companyId);
            string companyName;                                                SqlFunctions.ReaderGet(reader, "CompanyName", out companyName);
            int? cityId;                                                       SqlFunctions.ReaderGet(reader, "CityID", out cityId);
            int? contragentTreeId;                                             SqlFunctions.ReaderGet(reader, "ContragentTreeID", out contragentTreeId);
            bool isClient;                                                     SqlFunctions.ReaderGet(reader, "IsClient", out isClient);
            bool isAgent;                                                      SqlFunctions.ReaderGet(reader, "IsAgent", out isAgent);
            bool isCarrier;                                                    SqlFunctions.ReaderGet(reader, "IsCarrier", out isCarrier);
            double? defaultDeclaredValue;                                      SqlFunctions.ReaderGet(reader, "DefaultDeclaredValue", out defaultDeclaredValue);
            string longName;                                                   SqlFunctions.ReaderGet(reader, "LongName", out longName);
            if (longName == null) longName = string.Empty;
            DateTime? startWorkDate;                                           SqlFunctions.ReaderGet(reader, "StartWorkDate", out startWorkDate);
            DateTime? endWorkDate;                                             SqlFunctions.ReaderGet(reader, "EndWorkDate", out endWorkDate);
            int? parId;                                                        SqlFunctions.ReaderGet(reader, "ParID", out parId);
            // The FullTreeName column feeds the contragentTreeName argument, so procedures must
            // expose the tree name under that column name.
            string contragentTreeName;                                         SqlFunctions.ReaderGet(reader, "FullTreeName", out contragentTreeName);
            bool avalToInvoice;                                                SqlFunctions.ReaderGet(reader, "AvalToInvoice", out avalToInvoice);
            int subLevelsTotal;                                                SqlFunctions.ReaderGet(reader, "SubLevelsTotal", out subLevelsTotal);
            int subLevelsActive;                                               SqlFunctions.ReaderGet(reader, "SubLevelsActive", out subLevelsActive);
            bool isShipper;                                                    SqlFunctions.ReaderGet(reader, "IsShipper", out isShipper);

            // The constructor's argument order differs from the read order above: name comes
            // before isIndividual, and cityId comes before contragentTreeId. Any new field has to
            // be placed by the constructor's signature, not by where it is read.
            return new Contragent(cID, cName, isIndividual, passport, registeredOffice, physicalAddress, director, phone, fax, bin, inn, kpp, okpo, nace, pa, ca, bic, deleteDate,
                cityId, contragentTreeId, email, contractNumber, companyId, companyName, isClient, isAgent, isCarrier, defaultDeclaredValue, longName, startWorkDate, endWorkDate, parId,
                contragentTreeName, avalToInvoice, subLevelsTotal, subLevelsActive, isShipper);
        }

        /// <summary>
        /// Drains the reader from its current position to the end and maps each row. A result with
        /// no rows gives an empty list, never null. The reader stays open, so the caller must close
        /// it.
        /// </summary>
        public static List<Contragent> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Contragent> col = new List<Contragent>();

            // Each Read advances one row; GetFromReader relies on the reader already standing on
            // that row.
            while (reader.Read())
            {
                col.Add(GetFromReader(reader));
            }

            return col;
        }

        /// <summary>
        /// Inserts a contragent through ContragentAdd and returns the integer the procedure
        /// returns. Optional text fields are normalised to null before sending, and the rest go
        /// through unchanged.
        /// </summary>
        public static int Add(bool isIndividual, int? contragentTreeId, int? cityId, string passport, string name, string registeredOffice, string physicalAddress, string director, string phone,
            string fax, string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, string eMail, string contractNumber, int companyID, 
            bool isClient, bool isAgent, bool isCarrier, double? defaultDeclaredValue, string longName, DateTime? startWorkDate, DateTime? endWorkDate, int? parId, bool avalToInvoice, 
            bool isShipper, int userId)
        {
            // Keeps 0 only when no value is read; any exception inside the try is rethrown, so a
            // failed call never returns this default.
            int outInt = 0;
            string f_longName = null;
            // LongName is the only field trimmed before the test, so "   " is sent as null. The
            // untrimmed value is what gets stored, so " ACME " is stored with its spaces. A null
            // longName throws here, because Trim is called on it.
            if (longName.Trim() != string.Empty) f_longName = longName;
            string f_passport = null;
            // These checks compare only with the exact empty string, so a single space " " is sent
            // as is. A null argument also ends up as null, because null differs from string.Empty
            // and the variable keeps its null default.
            if (passport != string.Empty) f_passport = passport;
            string f_registeredOffice = null;
            if (registeredOffice != string.Empty) f_registeredOffice = registeredOffice;
            string f_director = null;
            if (director != string.Empty) f_director = director;
            string f_phone = null;
            if (phone != string.Empty) f_phone = phone;
            string f_fax = null;
            if (fax != string.Empty) f_fax = fax;
            string f_bin = null;
            if (bin != string.Empty) f_bin = bin;
            string f_inn = null;
            if (inn != string.Empty) f_inn = inn;
            string f_kpp = null;
            if (kpp != string.Empty) f_kpp = kpp;
            string f_okpo = null;
            if (okpo != string.Empty) f_okpo = okpo;
            string f_nace = null;
            if (nace != string.Empty) f_nace = nace;
            string f_pa = null;
            if (pa != string.Empty) f_pa = pa;
            string f_ca = null;
            if (ca != string.Empty) f_ca = ca;
            string f_bic = null;
            if (bic != string.Empty) f_bic = bic;
            string f_eMail = null;
            if (eMail != string.Empty)
            {
                f_eMail = eMail;
            }
            // The using blocks dispose the command and the connection even when the rethrow below
            // leaves the method.
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentAdd", conn))
                {
                    // Open is called before the try, so a failure to connect comes out as the
                    // original SqlException rather than the plain Exception that the catch block
                    // creates.
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        // Parameters are matched to the stored procedure by name, so the order of
                        // these SetParam calls does not matter to ContragentAdd.
                        SqlFunctions.SetParam(com, "@AvalToInvoice", avalToInvoice);
                        SqlFunctions.SetParam(com, "@ParID", parId);
                        SqlFunctions.SetParam(com, "@IsIndividual", isIndividual);
                        SqlFunctions.SetParam(com, "@ContragentTreeID", contragentTreeId);
                        SqlFunctions.SetParam(com, "@CityID", cityId);
                        SqlFunctions.SetParam(com, "@Passport", f_passport);
                        // Name, PhysicalAddress and ContractNumber are not normalised: an empty
                        // string is sent as an empty string, not as null.
                        SqlFunctions.SetParam(com, "@Name", name);
                        SqlFunctions.SetParam(com, "@RegisteredOffice", f_registeredOffice);
                        SqlFunctions.SetParam(com, "@PhysicalAddress", physicalAddress);
                        SqlFunctions.SetParam(com, "@Director", f_director);
                        SqlFunctions.SetParam(com, "@Phone", f_phone);
                        SqlFunctions.SetParam(com, "@Fax", f_fax);
                        SqlFunctions.SetParam(com, "@BIN", f_bin);
                        SqlFunctions.SetParam(com, "@INN", f_inn);
                        SqlFunctions.SetParam(com, "@KPP", f_kpp);
                        SqlFunctions.SetParam(com, "@OKPO", f_okpo);
                        SqlFunctions.SetParam(com, "@NACE", f_nace);
                        SqlFunctions.SetParam(com, "@PA", f_pa);
                        SqlFunctions.SetParam(com, "@CA", f_ca);
                        SqlFunctions.SetParam(com, "@BIC", f_bic);
                        SqlFunctions.SetParam(com, "@EMail", f_eMail);
                        SqlFunctions.SetParam(com, "@ContractNumber", contractNumber);
                        SqlFunctions.SetParam(com, "@CompanyID", companyID);
                        SqlFunctions.SetParam(com, "@IsClient", isClient);
                        SqlFunctions.SetParam(com, "@IsAgent", isAgent);
                        SqlFunctions.SetParam(com, "@IsCarrier", isCarrier);
                        SqlFunctions.SetParam(com, "@DefaultDeclaredValue", defaultDeclaredValue);
                        SqlFunctions.SetParam(com, "@LongName", f_longName);
                        SqlFunctions.SetParam(com, "@StartWorkDate", startWorkDate);
                        SqlFunctions.SetParam(com, "@EndWorkDate", endWorkDate);
                        SqlFunctions.SetParam(com, "@IsShipper", isShipper);
                        // The return-value parameter has to be added before execution, and it can
                        // only be read after ExecuteNonQuery has finished; its name is local to
                        // this command.
                        com.Parameters.Add("RETURN_VALUE", SqlDbType.Int).Direction =
                            ParameterDirection.ReturnValue;
                        com.ExecuteNonQuery();
                        // The unboxing cast assumes the procedure returned an integer; any other
                        // value type would throw an InvalidCastException, which the catch then
                        // rewraps.
                        outInt = (int)com.Parameters["RETURN_VALUE"].Value;
                    }
                    catch (Exception err)
                    {
                        // Wrapping keeps only the message text, so callers cannot catch
                        // SqlException or read its error number from calls in this class.
                        throw new Exception(err.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return outInt;
        }

        /// <summary>
        /// Links a user to a contragent by running UserInContragentAdd with the user and contragent
        /// ids. Pairing it with DelContragentToUser, which takes the same two ids, removes the
        /// link.
        /// </summary>
        public static void AddContragentToUser(int userId, int contragentId, int authorId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("UserInContragentAdd", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@UserID", userId);
                        SqlFunctions.SetParam(com, "@ContragentID", contragentId);

                        int row = com.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Runs UserInContragentDel to undo a link made by AddContragentToUser, using the same user
        /// and contragent id pair.
        /// </summary>
        public static void DelContragentToUser(int userId, int contragentId, int authorId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("UserInContragentDel", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@UserID", userId);
                        SqlFunctions.SetParam(com, "@ContragentID", contragentId);

                        int row = com.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Updates the contragent with the given id through ContragentUpd. It applies the same
        /// empty-to-null normalisation as Add and also sends DeleteDate, so the caller sets that
        /// column on every update. It returns nothing, and the affected-row count is not passed
        /// back.
        /// </summary>
        public static void Upd(int id, bool isIndividual, int? contragentTreeId, int? cityId, string passport, string name, string registeredOffice, string physicalAddress, string director, string phone,
            string fax, string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, DateTime? deleteDate, string eMail, string contractNumber, int companyID,
            bool isClient, bool isAgent, bool isCarrier, double? defaultDeclaredValue, string longName, DateTime? startWorkDate, DateTime? endWorkDate, int? parId, bool avalToInvoice, 
            bool isShipper, int userId)
        {
            // Same rule as in Add: only LongName is trimmed before the empty test, and a null
            // value throws.
            string f_longName = null;
            if (longName.Trim() != string.Empty) f_longName = longName;
            string f_passport = null;
            if (passport != string.Empty) f_passport = passport;
            string f_registeredOffice = null;
            if (registeredOffice != string.Empty) f_registeredOffice = registeredOffice;
            string f_director = null;
            if (director != string.Empty) f_director = director;
            string f_phone = null;
            if (phone != string.Empty) f_phone = phone;
            string f_fax = null;
            if (fax != string.Empty) f_fax = fax;
            string f_bin = null;
            if (bin != string.Empty) f_bin = bin;
            string f_inn = null;
            if (inn != string.Empty) f_inn = inn;
            string f_kpp = null;
            if (kpp != string.Empty) f_kpp = kpp;
            string f_okpo = null;
            if (okpo != string.Empty) f_okpo = okpo;
            string f_nace = null;
            if (nace != string.Empty) f_nace = nace;
            string f_pa = null;
            if (pa != string.Empty) f_pa = pa;
            string f_ca = null;
            if (ca != string.Empty) f_ca = ca;
            string f_bic = null;
            if (bic != string.Empty) f_bic = bic;
            string f_eMail = null;
            if (eMail != string.Empty)
            {
                f_eMail = eMail;
            }
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@AvalToInvoice", avalToInvoice);
                        // @ID picks the row to update. It is the one parameter here that Add does
                        // not send, together with @DeleteDate.
                        SqlFunctions.SetParam(com, "@ID", id);
                        SqlFunctions.SetParam(com, "@IsIndividual", isIndividual);
                        SqlFunctions.SetParam(com, "@ContragentTreeID", contragentTreeId);
                        SqlFunctions.SetParam(com, "@CityID", cityId);
                        SqlFunctions.SetParam(com, "@Passport", f_passport);
                        SqlFunctions.SetParam(com, "@Name", name);
                        SqlFunctions.SetParam(com, "@RegisteredOffice", f_registeredOffice);
                        SqlFunctions.SetParam(com, "@PhysicalAddress", physicalAddress);
                        SqlFunctions.SetParam(com, "@Director", f_director);
                        SqlFunctions.SetParam(com, "@Phone", f_phone);
                        SqlFunctions.SetParam(com, "@Fax", f_fax);
                        SqlFunctions.SetParam(com, "@BIN", f_bin);
                        SqlFunctions.SetParam(com, "@INN", f_inn);
                        SqlFunctions.SetParam(com, "@KPP", f_kpp);
                        SqlFunctions.SetParam(com, "@OKPO", f_okpo);
                        SqlFunctions.SetParam(com, "@NACE", f_nace);
                        SqlFunctions.SetParam(com, "@PA", f_pa);
                        SqlFunctions.SetParam(com, "@CA", f_ca);
                        SqlFunctions.SetParam(com, "@BIC", f_bic);
                        // deleteDate is forwarded as given, so passing the value from a loaded
                        // Contragent keeps its current deletion state unchanged.
                        SqlFunctions.SetParam(com, "@DeleteDate", deleteDate);
                        SqlFunctions.SetParam(com, "@EMail", f_eMail);
                        SqlFunctions.SetParam(com, "@ContractNumber", contractNumber);
                        SqlFunctions.SetParam(com, "@CompanyID", companyID);
                        SqlFunctions.SetParam(com, "@IsClient", isClient);
                        SqlFunctions.SetParam(com, "@IsAgent", isAgent);
                        SqlFunctions.SetParam(com, "@IsCarrier", isCarrier);
                        SqlFunctions.SetParam(com, "@DefaultDeclaredValue", defaultDeclaredValue);
                        SqlFunctions.SetParam(com, "@LongName", f_longName);
                        SqlFunctions.SetParam(com, "@StartWorkDate", startWorkDate);
                        SqlFunctions.SetParam(com, "@EndWorkDate", endWorkDate);
                        SqlFunctions.SetParam(com, "@ParID", parId);
                        SqlFunctions.SetParam(com, "@IsShipper", isShipper);
                        // The row count returned is not checked, so an id that matches no row
                        // still completes without an error.
                        int row = com.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Fetches one contragent by id. showDel is passed to ContragentGetByID, which decides
        /// whether rows with a delete date can match. It returns null when no row comes back.
        /// </summary>
        public static Contragent GetById(int id, bool showDel)
        {
            Contragent outRow = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@ID", id);
                        SqlDataReader reader = com.ExecuteReader();
                        // With no rows, GetFromReader is never called and outRow stays null, which
                        // is how callers learn that the id was not found.
                        if (reader.HasRows)
                        {
                            // Only the first row is mapped; if the procedure returned more than
                            // one, the rest are ignored.
                            if (reader.Read())
                            {
                                outRow = GetFromReader(reader);
                            }
                        }
                        // The reader is closed before the connection, since the finally block
                        // closes the connection after this point.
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
            }

            return outRow;
        }

        /// <summary>
        /// Lists the contragents returned by ContragentGetByParID for the given parent id. A null
        /// parId is passed on to the procedure as is, so the procedure decides what a null parent
        /// matches.
        /// </summary>
        public static List<Contragent> GetByParID(int? parId, bool showDel)
        {
            // Starts as null, unlike the other list methods, but a successful call always replaces
            // it with the list from GetCollectionFromReader, so callers get an empty list rather
            // than null when nothing matches.
            List<Contragent> outRow = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByParID", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@ParID", parId);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Lists every contragent that ContragentGetAll returns, including rows with a delete date
        /// only when showDel is true.
        /// </summary>
        public static List<Contragent> GetAll(bool showDel)
        {
            // This initial list is replaced by the one GetCollectionFromReader builds, and it is
            // only returned as is if that assignment never happens, which can only be by an
            // exception that the catch rethrows.
            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Lists the contragents linked to a user, filtered by contragent type, for example the
        /// links made with AddContragentToUser.
        /// </summary>
        public static List<Contragent> GetByUserId(int userId, ContragentType contragentType, bool showDel)
        {
            // The enum is sent as text; ContragentType.All becomes "All", and the procedure
            // decides whether that means no type filter.
            string typeStr = GetConrtagentTypeString(contragentType);
            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByUserID", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@UserID", userId);
                        SqlFunctions.SetParam(com, "@ContragentType", typeStr);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Finds a single contragent by name within a type through ContragentGetByName. It returns
        /// only the first matching row, or null when none matches.
        /// </summary>
        public static Contragent GetByName(string name, ContragentType contragentType, bool showDel)
        {
            string typeStr = GetConrtagentTypeString(contragentType);
            Contragent contragent = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByName", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@Name", name);
                        SqlFunctions.SetParam(com, "@contragentType", typeStr);
                        SqlDataReader reader = com.ExecuteReader();
                        // If the name matches several rows, only the first one in the procedure's
                        // order is returned; an empty result leaves contragent null.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                contragent = GetFromReader(reader);
                            }
                        }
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
            }

            return contragent;
        }

        /// <summary>
        /// Lists contragents of one type through ContragentGetByContragentType. This is the only
        /// list query here without a showDel parameter, so the procedure alone decides whether
        /// deleted rows are included.
        /// </summary>
        public static List<Contragent> GetByContragentType(ContragentType contragentType)
        {
            string typeStr = GetConrtagentTypeString(contragentType);
            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByContragentType", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ContragentType", typeStr);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Runs ContragentSearch with the name text and type and returns every row it finds. Unlike
        /// GetByName, which keeps only the first row, this returns them all as a list, which is
        /// empty when nothing matches.
        /// </summary>
        public static List<Contragent> Search(string name, ContragentType contragentType, bool showDel)
        {
            string typeStr = GetConrtagentTypeString(contragentType);
            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentSearch", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@Name", name);
                        SqlFunctions.SetParam(com, "@contragentType", typeStr);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Lists contragents in a tree node filtered by type and parent. Both ids are nullable and
        /// are forwarded as is, so the meaning of a null id comes from
        /// ContragentGetByContragentTreeID.
        /// </summary>
        public static List<Contragent> GetByContragentTreeID(int? contragentTreeId, ContragentType contragentType, bool showDel, int? contragentParId)
        {
            string typeStr = GetConrtagentTypeString(contragentType);

            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByContragentTreeID", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@ContragentTreeID", contragentTreeId);
                        SqlFunctions.SetParam(com, "@ContragentType", typeStr);
                        // The parent filter is sent as @ContragentParID, a different name from the
                        // @ParID used by Add, Upd and GetByParID.
                        SqlFunctions.SetParam(com, "@ContragentParID", contragentParId);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Lists contragents bound to a place. The place id is given meaning by the scope string,
        /// so the same placeID can select different rows under different scopes.
        /// </summary>
        public static List<Contragent> GetByPlaceID(int placeID, RegionsBindingScope placeScope, bool showDel)
        {
            // The scope is turned into text by RegionsBindingScopeManager, in the same way that
            // the contragent type is turned into text elsewhere in this class.
            string placeTypeStr = RegionsBindingScopeManager.GetScopeString(placeScope);

            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetByPlaceID", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        SqlFunctions.SetParam(com, "@PlaceID", placeID);
                        SqlFunctions.SetParam(com, "@PlaceScope", placeTypeStr);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }

        /// <summary>
        /// Lists the contragents that ContragentGetAvaliableToInvoiceByDateInterval returns for the
        /// given date range.
        /// </summary>
        public static List<Contragent> GetAvaliableToInvoiceByDateInterval(DateTime dateFrom, DateTime dateTo, bool showDel)
        {
            List<Contragent> outRow = new List<Contragent>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand com = new SqlCommand("ContragentGetAvaliableToInvoiceByDateInterval", conn))
                {
                    conn.Open();
                    try
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(com, "@ShowDel", showDel);
                        // Both dates are sent as given, with no check that dateFrom is not after
                        // dateTo, so the procedure alone handles a reversed range.
                        SqlFunctions.SetParam(com, "@DateFrom", dateFrom);
                        SqlFunctions.SetParam(com, "@DateTo", dateTo);
                        SqlDataReader reader = com.ExecuteReader();

                        outRow = GetCollectionFromReader(reader);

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
            }

            return outRow;
        }
    }
}
