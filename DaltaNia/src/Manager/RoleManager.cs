/*
 * Maps role names between database strings, enum values and Russian display labels, and reads and
 * writes roles and user-role links through stored procedures. Each data method opens its own
 * connection, sets the command to stored-procedure mode, binds parameters through SqlFunctions and
 * runs the call. Reads go through GetCollectionFromReader or GetFromReader, which turn each row
 * into a Role by parsing its Articul column back into the enum with GetRoleArticul. Writes use
 * GetRoleArticulString for the stored text, so the two string mappings must stay consistent.
 * Failures are rethrown as a plain Exception that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Data;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    class RoleManager
    {
        /// <summary>
        /// Parses a stored role name into the enum, ignoring surrounding whitespace and letter
        /// case, so " manager " and "Manager" both give Manager. Any text not listed, including an
        /// empty string, falls through to the Agent default set before the switch. A null argument
        /// throws at Trim.
        /// </summary>
        public static RoleArticul GetRoleArticul(string roleArticulStr)
        {
            RoleArticul roleArticul = RoleArticul.Agent;
            // Comparing against upper-case literals is what lets the mixed-case names from
            // GetRoleArticulString round-trip; a new role needs a case here and in both string
            // methods.
            switch (roleArticulStr.Trim().ToUpper())
            {
                case "AGENT": roleArticul = RoleArticul.Agent; break;
                case "MANAGER": roleArticul = RoleArticul.Manager; break;
                case "STOREKEEPER": roleArticul = RoleArticul.Storekeeper; break;
                case "FINANCE": roleArticul = RoleArticul.Finance; break;
                case "CLIENT": roleArticul = RoleArticul.Client; break;
                case "ADMINISTRATOR": roleArticul = RoleArticul.Administrator; break;
                case "OFFICEMANAGER": roleArticul = RoleArticul.OfficeManager; break;
                case "BILLCONTROLLER": roleArticul = RoleArticul.BillController; break;
                case "BILLINGMANAGER": roleArticul = RoleArticul.BillingManager; break;
                case "CLIENTMANAGER": roleArticul = RoleArticul.ClientManager; break;
                case "OPERATOR": roleArticul = RoleArticul.Operator; break;
            }
            return roleArticul;
        }

        /// <summary>
        /// Produces the exact text written to and looked up in the Articul column by Add and
        /// GetByArticul. An enum value with no case returns an empty string, which GetRoleArticul
        /// would read back as Agent.
        /// </summary>
        public static string GetRoleArticulString(RoleArticul roleArticul)
        {
            string roleArticulStr = String.Empty;
            switch (roleArticul)
            {
                case RoleArticul.Agent: roleArticulStr = "Agent"; break;
                case RoleArticul.Finance: roleArticulStr = "Finance"; break;
                case RoleArticul.Manager: roleArticulStr = "Manager"; break;
                case RoleArticul.Storekeeper: roleArticulStr = "Storekeeper"; break;
                case RoleArticul.Client: roleArticulStr = "Client"; break;
                case RoleArticul.Administrator: roleArticulStr = "Administrator"; break;
                case RoleArticul.OfficeManager: roleArticulStr = "OfficeManager"; break;
                case RoleArticul.BillController: roleArticulStr = "BillController"; break;
                case RoleArticul.BillingManager: roleArticulStr = "BillingManager"; break;
                case RoleArticul.ClientManager: roleArticulStr = "ClientManager"; break;
                case RoleArticul.Operator: roleArticulStr = "Operator"; break;
            }
            return roleArticulStr;
        }

        /// <summary>
        /// Gives the Russian label shown to users for a role, for example Storekeeper becomes
        /// "Склад и логистика". Like the storage mapping, an enum value without a case yields an
        /// empty string.
        /// </summary>
        public static string GetRoleArticulStringDisplay(RoleArticul roleArticul)
        {
            string roleArticulStr = String.Empty;
            switch (roleArticul)
            {
                case RoleArticul.Agent: roleArticulStr = "Агент"; break;
                case RoleArticul.Finance: roleArticulStr = "Финансы"; break;
                case RoleArticul.Manager: roleArticulStr = "Менеджер"; break;
                case RoleArticul.Storekeeper: roleArticulStr = "Склад и логистика"; break;
                case RoleArticul.Client: roleArticulStr = "Клиент"; break;
                case RoleArticul.Administrator: roleArticulStr = "Администратор"; break;
                case RoleArticul.OfficeManager: roleArticulStr = "Офис-менеджер"; break;
                case RoleArticul.BillController: roleArticulStr = "Контролер накладных"; break;
                case RoleArticul.BillingManager: roleArticulStr = "Менеджер по расчетам"; break;
                case RoleArticul.ClientManager: roleArticulStr = "Менеджер по работе с клиентами"; break;
                case RoleArticul.Operator: roleArticulStr = "Оператор"; break;
            }
            return roleArticulStr;
        }
        #region Utils
        /// <summary>
        /// Builds one Role from the reader's current row, so the caller must already have called
        /// Read and got true. Only the ID and Articul columns are used; the articul text passes
        /// through GetRoleArticul, so unknown values become Agent rather than failing.
        /// </summary>
        protected static Role GetFromReader(SqlDataReader reader)
        {
            int ID;
            SqlFunctions.ReaderGet(reader, "ID", out ID);

            string articulStr;
            SqlFunctions.ReaderGet(reader, "Articul", out articulStr);
            RoleArticul articul = GetRoleArticul(articulStr);

            return new Role(ID, articul);
        }

        /// <summary>
        /// Advances the reader to its end, converting every row in order; a result set with no rows
        /// gives an empty list, not null.
        /// </summary>
        protected static List<Role> GetCollectionFromReader(SqlDataReader reader)
        {
            List<Role> roles = new List<Role>();
            while (reader.Read())
            {
                roles.Add(GetFromReader(reader));
            }

            return roles;
        }
        #endregion
        #region Single_Method
        [Logger]
        public static void Add(RoleArticul articul, int userId)
        {
            // The enum is stored as its PascalCase name, for example RoleArticul.BillController is
            // sent as "BillController".
            String articulStr = GetRoleArticulString(articul);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleAdd", conn))
            {
                // The connection is opened before the try, so a failure to connect escapes without
                // the message-only rewrap used below.
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@Articul", articulStr);


                    // The affected-row count is not checked, so the method returns normally
                    // whatever the procedure reports.
                    int iRecordsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    // Callers receive a new Exception with the same message; the original
                    // exception type and its inner details are not carried over.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Closing here and disposing in the using block both act on the same
                    // connection; closing an already closed SqlConnection does nothing.
                    conn.Close();
                }
            }

        }
        /// <summary>
        /// Links an existing user to an existing role by their IDs through UserInRoleAdd; only
        /// UserID and RoleID are bound as parameters.
        /// </summary>
        [Logger]
        public static void AddRoleToUser(int userID, int roleID, int authorId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("UserInRoleAdd", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@UserID", userID);
                    SqlFunctions.SetParam(cmd, "@RoleID", roleID);


                    int iRecordsAffected = cmd.ExecuteNonQuery();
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
        /// Removes the link between a user and a role through UserInRoleDel, binding the same two
        /// IDs as AddRoleToUser.
        /// </summary>
        [Logger]
        public static void DelRoleToUser(int userId, int roleId, int authorId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("UserInRoleDel", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlFunctions.SetParam(cmd, "@UserID", userId);
                    SqlFunctions.SetParam(cmd, "@RoleID", roleId);

                    int iRecordsAffected = cmd.ExecuteNonQuery();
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

        #endregion

        #region Get_Methods
        /// <summary>
        /// Returns every role row the procedure yields; the list assigned before the query is
        /// replaced by the one built from the reader.
        /// </summary>
        public static List<Role> GetAll()
        {
            List<Role> roles = new List<Role>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleGetAll", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The reader uses the open connection, so it is read fully and closed inside
                    // the try before the finally closes the connection.
                    SqlDataReader reader = cmd.ExecuteReader();
                    roles = GetCollectionFromReader(reader);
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
            return roles;
        }

        /// <summary>
        /// Returns the roles linked to the given user, one Role per row returned by
        /// RoleGetByUserID, or an empty list when the user has none.
        /// </summary>
        public static List<Role> GetByUserID(int userId)
        {
            List<Role> roles = new List<Role>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleGetByUserID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The parameter name is written here without the leading @ that the single-row
                    // lookups use.
                    SqlFunctions.SetParam(cmd, "UserID", userId);
                    SqlDataReader reader = cmd.ExecuteReader();
                    roles = GetCollectionFromReader(reader);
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
            return roles;
        }

        /// <summary>
        /// Returns the roles that RoleGetNotBindedRolesByUserID yields for the user, mapped row by
        /// row in the same way as GetByUserID.
        /// </summary>
        public static List<Role> GetNonBindedRolesByUserID(int userId)
        {
            List<Role> roles = new List<Role>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleGetNotBindedRolesByUserID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "UserID", userId);
                    SqlDataReader reader = cmd.ExecuteReader();
                    roles = GetCollectionFromReader(reader);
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
            return roles;
        }

        /// <summary>
        /// Looks up one role by its key and returns null when no row comes back, so callers must
        /// check for null.
        /// </summary>
        public static Role GetByID(int id)
        {
            Role role = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleGetByID", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@ID", id);

                    SqlDataReader reader = cmd.ExecuteReader();

                    // HasRows guards the single Read; if the procedure returns several rows, only
                    // the first becomes the result.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        role = GetFromReader(reader);
                    }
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

            return role;
        }

        /// <summary>
        /// Finds a role by its stored name, converting the enum with GetRoleArticulString first, so
        /// the database text must match that spelling.
        /// </summary>
        public static Role GetByArticul(RoleArticul articul)
        {
            String articulStr = GetRoleArticulString(articul);
            Role role = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand cmd = new SqlCommand("RoleGetByArticul", conn))
            {
                conn.Open();
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlFunctions.SetParam(cmd, "@Articul", articulStr);

                    SqlDataReader reader = cmd.ExecuteReader();

                    // Same single-row pattern as GetByID: the first row wins and null is returned
                    // when nothing matches.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        role = GetFromReader(reader);
                    }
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

            // A null here means no row carried the requested articul.
            return role;
        }
        #endregion
    }
}
