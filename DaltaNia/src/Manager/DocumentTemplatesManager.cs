/*
 * Converts document-template kinds, scopes and file types between enum values and the strings
 * stored in the database, and wraps the DocumentTemplates* stored procedures for insert, update,
 * delete and lookup. Write paths turn the enums into strings with GetArticulStr, GetScopeStr and
 * GetFileTypeStr before passing them as procedure parameters. Read paths run a procedure, hand its
 * reader to GetFromReader or GetCollectionFromReader, and parse the strings back with GetArticul,
 * GetScope and GetFileType. Each database method opens its own connection from
 * SqlFunctions.GetConnString and closes it in a finally block, so calls share no connection. The
 * Display methods return Russian captions for users and are not called by the database methods
 * here.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Utils;
using DaltaNia.Data;
using System.Collections.Generic;
namespace DaltaNia.Manager
{
    /// <summary>
    /// All members are static and the class has no fields, so the methods can be called in any
    /// order.
    /// </summary>
    class DocumentTemplatesManager
    {
        /// <summary>
        /// Returns the Russian caption for a template kind. Any value without a case here,
        /// including an undefined numeric enum value, falls through and yields an empty string, so
        /// a newly added enum member shows a blank caption until a case is added.
        /// </summary>
        public static string GetArticulStrDisplay(DocumentTemplatesArticul articul)
        {
            string res = string.Empty;
            switch (articul)
            {
                case DocumentTemplatesArticul.BillLabel:
                    res = "Накладная марка места";
                    break;
                case DocumentTemplatesArticul.Bill:
                    res = "Накладная";
                    break;
                case DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery:
                    res = "Маршрутный лист курьера - доставка";
                    break;
                case DocumentTemplatesArticul.CourierTaskRoutingSheetFence:
                    res = "Маршрутный лист курьера - забор";
                    break;
                case DocumentTemplatesArticul.CalculatorReport:
                    res = "Тарифный калькулятор. Результаты расчета";
                    break;
                case DocumentTemplatesArticul.ConsolidationManifest:
                    res = "Манифест консолидации";
                    break;
                case DocumentTemplatesArticul.Invoice:
                    res = "Счет - фактура";
                    break;
                    case DocumentTemplatesArticul.ClientReportBills:
                    res = "Отчет по грузам клиента";
                    break;
                    case DocumentTemplatesArticul.ReportPayByReciver:
                    res = "Отчет по грузам, с формой оплаты Оплата получателем";
                    break;
                case DocumentTemplatesArticul.ReportSendToAgent: 
                    res = "Отчет по грузам, переданным агентам";
                    break;
                    case DocumentTemplatesArticul.BillAddFromFile:
                    res = "Загрузка накладных из файла";
                    break;
                case DocumentTemplatesArticul.ReportEmptyBills:
                    res = "Отчет по незаполненным накладным";
                    break;
                case DocumentTemplatesArticul.ConsolidationTTN:
                    res = "ТТН консолидации";
                    break;
                case DocumentTemplatesArticul.ConsolidationLabel:
                    res = "Ярлык консолидации";
                    break;
                case DocumentTemplatesArticul.ConsolidationVnukovoCargo:
                    res = "Накладная для Внуково Карго";
                    break;
                case DocumentTemplatesArticul.AgentInvoice:
                    res = "Счет агенту";
                    break;
                case DocumentTemplatesArticul.BillDouble:
                    res = "Накладная (сдвоенная)";
                    break;
                case DocumentTemplatesArticul.BillShippingExpired:
                    res = "Отчет о просроченных грузах";
                    break;
                case DocumentTemplatesArticul.BillShippingDeliveryExpired:
                    res = "Отчет о просроченных сроках доставки груза";
                    break;
                case DocumentTemplatesArticul.CountryRegionCityCatalog:
                    res = "Список кодов и наименований стран, городов и регионов системы";
                    break;
                case DocumentTemplatesArticul.AddressBookAddFromFile:
                    res = "Шаблон для загрузки адресов в адресную книгу из файла";
                    break;
                case DocumentTemplatesArticul.ReportActiveBills:
                    res = "Отчет по активным накланым";
                    break;
                    case DocumentTemplatesArticul.MassRequestToSingleReceiver:
                    res = "Массовый сбор грузов";
                    break;
            }
            return res;
        }

        /// <summary>
        /// Produces the string stored in the Articul column, which is the enum member name:
        /// ConsolidationTTN gives "ConsolidationTTN". GetArticul reverses it by name, so renaming
        /// an enum member stops rows saved under the old name from matching.
        /// </summary>
        public static string GetArticulStr(DocumentTemplatesArticul articul)
        {
            string res = string.Empty;
            // For a value that is not a defined member, Enum.ToString returns its number, such as
            // "99", which GetArticul cannot match.
            res = articul.ToString();
            return res;
        }

        /// <summary>
        /// Finds the enum member whose name equals the string exactly and case-sensitively, unlike
        /// GetScope and GetFileType, which upper-case their input. Unmatched or null input yields
        /// Bill: "consolidationttn" gives Bill rather than ConsolidationTTN.
        /// </summary>
        public static DocumentTemplatesArticul GetArticul(string articulStr)
        {
            DocumentTemplatesArticul res = DocumentTemplatesArticul.Bill;
            // A linear scan over every defined member; the break keeps the first match.
            foreach (DocumentTemplatesArticul art in Enum.GetValues(typeof(DocumentTemplatesArticul)))
            {
                if (articulStr == art.ToString())
                {
                    res = art; break;
                }
            }
            return res;
        }

        /// <summary>
        /// Parses the FileType column case-insensitively: "word" becomes "WORD" and matches Word.
        /// Any other text, such as "pdf" or an empty string, keeps the Excel default. A null
        /// argument makes ToUpper throw NullReferenceException.
        /// </summary>
        public static DocumentTemplatesFileType GetFileType(string fileTypeStr)
        {
            DocumentTemplatesFileType res = DocumentTemplatesFileType.Excel;
            switch (fileTypeStr.ToUpper())
            {
                case "EXCEL":
                    res = DocumentTemplatesFileType.Excel;
                    break;
                case "WORD":
                    res = DocumentTemplatesFileType.Word;
                    break;
                case "CSV":
                    res = DocumentTemplatesFileType.CSV;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Inverse of GetFileType. Each string written here upper-cases to one of the case labels
        /// there, so every defined file type round-trips. An undefined value gives an empty string,
        /// which GetFileType reads back as Excel.
        /// </summary>
        public static string GetFileTypeStr(DocumentTemplatesFileType fileType)
        {
            string res = string.Empty;
            switch (fileType)
            {
                case DocumentTemplatesFileType.Excel:
                    res = "Excel";
                    break;
                case DocumentTemplatesFileType.Word:
                    res = "Word";
                    break;
                case DocumentTemplatesFileType.CSV:
                    res = "CSV";
                    break;
            }
            return res;
        }

        /// <summary>
        /// Parses the Scope column case-insensitively. Unmatched text, such as "misc", keeps the
        /// Request default, and null input throws from ToUpper.
        /// </summary>
        public static DocumentTemplatesScope GetScope(string scopeStr)
        {
            DocumentTemplatesScope res = DocumentTemplatesScope.Request;

            switch (scopeStr.ToUpper())
            {
                case "REQUEST":
                    res = DocumentTemplatesScope.Request;
                    break;
                case "BILL":
                    res = DocumentTemplatesScope.Bill;
                    break;
                // BILLLABEL is accepted as an alias and folded into Bill. GetScopeStr never writes
                // it, so a template read with "BillLabel" and saved again through Add or Upd is
                // written as "Bill".
                case "BILLLABEL":
                    res = DocumentTemplatesScope.Bill;
                    break;
                case "CONSOLIDATION":
                    res = DocumentTemplatesScope.Consolidation;
                    break;
                case "COURIERTASK":
                    res = DocumentTemplatesScope.CourierTask;
                    break;
                case "REPORT":
                    res = DocumentTemplatesScope.Report;
                    break;
                case "OTHER":
                    res = DocumentTemplatesScope.Other;
                    break;
                case "INVOICE":
                    res = DocumentTemplatesScope.Invoice;
                    break;
                case "AGENTINVOICE":
                    res = DocumentTemplatesScope.AgentInvoice;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Gives the string stored in the Scope column and sent by GetByScope. Each string
        /// upper-cases to a case label in GetScope, so every defined scope round-trips. An
        /// undefined value yields an empty string.
        /// </summary>
        public static string GetScopeStr(DocumentTemplatesScope scope)
        {
            string res = string.Empty;

            switch (scope)
            {
                case DocumentTemplatesScope.Request:
                    res = "Request";
                    break;
                case DocumentTemplatesScope.Bill:
                    res = "Bill";
                    break;
                case DocumentTemplatesScope.Consolidation:
                    res = "Consolidation";
                    break;
                case DocumentTemplatesScope.CourierTask:
                    res = "CourierTask";
                    break;
                case DocumentTemplatesScope.Report:
                    res = "Report";
                    break;
                case DocumentTemplatesScope.Other:
                    res = "Other";
                    break;
                case DocumentTemplatesScope.Invoice:
                    res = "Invoice";
                    break;
                case DocumentTemplatesScope.AgentInvoice:
                    res = "AgentInvoice";
                    break;
            }
            return res;
        }


        /// <summary>
        /// Russian caption for a scope, used only for display; an undefined value gives an empty
        /// string.
        /// </summary>
        public static string GetScopeStrDisplay(DocumentTemplatesScope scope)
        {
            string res = string.Empty;

            switch (scope)
            {
                case DocumentTemplatesScope.Request:
                    res = "Заявка";
                    break;
                case DocumentTemplatesScope.Bill:
                    res = "Накладная";
                    break;
                case DocumentTemplatesScope.Consolidation:
                    res = "Консолидация";
                    break;
                case DocumentTemplatesScope.CourierTask:
                    res = "Задание курьеру";
                    break;
                case DocumentTemplatesScope.Report:
                    res = "Отчет";
                    break;
                case DocumentTemplatesScope.Other:
                    res = "Прочее";
                    break;
                case DocumentTemplatesScope.Invoice:
                    res = "Счет";
                    break;
                case DocumentTemplatesScope.AgentInvoice:
                    res = "Счет агенту";
                    break;
            }
            return res;
        }

        /// <summary>
        /// Builds one DocumentTemplates from the row the reader is already positioned on, so the
        /// caller must have called Read first. It reads the ID, Description, Articul, FileType,
        /// Scope and FileData columns by name through SqlFunctions.ReaderGet.
        /// </summary>
        public static DocumentTemplates GetFromReader(SqlDataReader reader)
        {
            int id;
            string description;
            string articulStr;
            string fileTypeStr;
            string scopeStr;
            byte[] fileData;

            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "Description", out description);
            SqlFunctions.ReaderGet(reader, "Articul", out articulStr);
            SqlFunctions.ReaderGet(reader, "FileType", out fileTypeStr);
            SqlFunctions.ReaderGet(reader, "Scope", out scopeStr);
            SqlFunctions.ReaderGet(reader, "FileData", out fileData);

            // Parsing never fails on unknown text: unrecognised Scope becomes Request, FileType
            // becomes Excel, and Articul becomes Bill, so an odd row still loads with those
            // defaults.
            DocumentTemplatesScope scope = GetScope(scopeStr);
            DocumentTemplatesFileType fileType = GetFileType(fileTypeStr);
            // A null description becomes an empty string. This mirrors Add and Upd, which send an
            // empty description as null, so an empty description survives a save and reload.
            if (description == null) description = string.Empty;
            DocumentTemplatesArticul articul = GetArticul(articulStr);            


            return new DocumentTemplates(id, description, articul, scope, fileData, fileType);
        }

        /// <summary>
        /// Calls Read before each row, so the reader must be passed before any Read. An empty
        /// result gives an empty list, never null. An exception from GetFromReader stops the loop
        /// and propagates, discarding the rows collected so far.
        /// </summary>
        public static List<DocumentTemplates> GetCollectionFromReader(SqlDataReader reader)
        {
            List<DocumentTemplates> data = new List<DocumentTemplates>();
            while (reader.Read())
            {
                data.Add(GetFromReader(reader));
            }
            return data;
        }

        /// <summary>
        /// Inserts a template through the DocumentTemplatesAdd procedure. Enum arguments are first
        /// converted to the strings GetFromReader parses back, so the new row reloads as the same
        /// kind, scope and file type.
        /// </summary>
        public static void Add(
            string description,
            DocumentTemplatesArticul articul,
            DocumentTemplatesScope scope,
            DocumentTemplatesFileType fileType,
            byte[] fileData,
            int userId
            )
        {            

            string descriptionStr;
            string scopeStr;
            string fileTypeStr;
            string articulStr;


            // An empty description is sent as null, so the column stores null rather than "";
            // GetFromReader turns it back into "". A null argument also stays null.
            descriptionStr = null;
            if (description != string.Empty) descriptionStr = description;

            scopeStr = GetScopeStr(scope);
            fileTypeStr = GetFileTypeStr(fileType);
            articulStr = GetArticulStr(articul);

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("DocumentTemplatesAdd", cn))
            {
                // The connection is opened before the try, so a failure to open reaches the caller
                // as the original exception. Errors inside the try are rethrown as a plain
                // Exception carrying only the original message.
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@Description", descriptionStr);
                    SqlFunctions.SetParam(cmd, "@Articul", articulStr);
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                    SqlFunctions.SetParam(cmd, "@FileType", fileTypeStr);
                    SqlFunctions.SetParam(cmd, "@FileData", fileData);

                    int rowsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Close in finally runs on both success and failure; the using blocks then
                    // dispose the command and connection.
                    cn.Close();
                }

            }
        }


        /// <summary>
        /// Updates the template with the given ID through DocumentTemplatesUpd. It converts values
        /// exactly as Add does and sends every field, including FileData, as a parameter.
        /// </summary>
        public static void Upd(
            int id,
             string description,
             DocumentTemplatesArticul articul,
             DocumentTemplatesScope scope,
             DocumentTemplatesFileType fileType,
             byte[] fileData,
             int userId
             )
        {

            
            string descriptionStr;
            string scopeStr;
            string fileTypeStr;
            string articulStr;


            // Same rule as Add: an empty description is sent as null.
            descriptionStr = null;
            if (description != string.Empty) descriptionStr = description;

            scopeStr = GetScopeStr(scope);
            fileTypeStr = GetFileTypeStr(fileType);
            articulStr = GetArticulStr(articul);

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("DocumentTemplatesUpd", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // @ID selects the row; the remaining parameters have the same names and string
                    // forms as in Add.
                    SqlFunctions.SetParam(cmd, "@ID", id);
                    SqlFunctions.SetParam(cmd, "@Description", descriptionStr);
                    SqlFunctions.SetParam(cmd, "@Articul", articulStr);
                    SqlFunctions.SetParam(cmd, "@Scope", scopeStr);
                    SqlFunctions.SetParam(cmd, "@FileType", fileTypeStr);
                    SqlFunctions.SetParam(cmd, "@FileData", fileData);

                    int rowsAffected = cmd.ExecuteNonQuery();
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
        /// Deletes the template with the given ID through DocumentTemplatesDel. It uses the same
        /// pattern as Add: open before the try, rethrow inside it, and close in finally.
        /// </summary>
        public static void Del(
            int id,
            int userId
            )
        {
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("DocumentTemplatesDel", cn))
            {
                cn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@ID", id);

                    int rowsAffected = cmd.ExecuteNonQuery();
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
        /// Returns the template with the given ID, or null when the procedure returns no rows.
        /// </summary>
        public static DocumentTemplates GetByID(int Id)
        {
            DocumentTemplates data = null;

            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmdGetData = new SqlCommand("DocumentTemplatesGetByID", cn))
            {
                cn.Open();
                try
                {
                    cmdGetData.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmdGetData, "@ID", Id);

                    SqlDataReader reader = cmdGetData.ExecuteReader();

                    // HasRows is checked before Read so that an empty result leaves data null. If
                    // the procedure returns several rows, only the first is used.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        data = GetFromReader(reader);                       
                    }
                    // The reader is closed before the finally block closes the connection.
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
            return data;
        }

        /// <summary>
        /// Returns the templates the procedure finds for the scope's stored string. An empty list
        /// means none matched.
        /// </summary>
        public static List<DocumentTemplates> GetByScope(DocumentTemplatesScope scope)
        {
            // The scope is sent in its stored form, so Report becomes "Report" and Bill becomes
            // "Bill".
            string scopeStr = GetScopeStr(scope);
            List<DocumentTemplates> data = new List<DocumentTemplates>();
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmdGetData = new SqlCommand("DocumentTemplatesGetByScope", cn))
            {
                cn.Open();
                try
                {
                    cmdGetData.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmdGetData, "@Scope", scopeStr);

                    SqlDataReader reader = cmdGetData.ExecuteReader();

                    // GetCollectionFromReader advances the reader itself, which is why Read is not
                    // called here first.
                    data = GetCollectionFromReader(reader);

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
            return data;

        }

        /// <summary>
        /// Returns the first template the procedure returns for the given kind, or null if there is
        /// none. The kind is sent as its enum name, so Invoice becomes "Invoice".
        /// </summary>
        public static DocumentTemplates GetByArticul(DocumentTemplatesArticul articul)
        {
            string articulStr = GetArticulStr(articul);
            DocumentTemplates data = null;
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmdGetData = new SqlCommand("DocumentTemplatesGetByArticul", cn))
            {
                cn.Open();
                try
                {
                    cmdGetData.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmdGetData, "@Articul", articulStr);

                    SqlDataReader reader = cmdGetData.ExecuteReader();

                    // As in GetByID, only the first row is read, and any further templates for the
                    // same kind are ignored.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        data = GetFromReader(reader);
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
            return data;

        }

        /// <summary>
        /// Loads every row the procedure returns, with no parameters, parsing each through
        /// GetFromReader including its file data. An empty table gives an empty list.
        /// </summary>
        public static List<DocumentTemplates> GetAll()
        {
            List<DocumentTemplates> data = new List<DocumentTemplates>();
            using (SqlConnection cn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmdGetData = new SqlCommand("DocumentTemplatesGetAll", cn))
            {
                cn.Open();
                try
                {
                    cmdGetData.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = cmdGetData.ExecuteReader();

                    data = GetCollectionFromReader(reader);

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
            return data;
        }
    }
}
