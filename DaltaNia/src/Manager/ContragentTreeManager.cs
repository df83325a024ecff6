/*
 * Reads and writes the nodes of a contragent tree kept in SQL Server, calling one stored procedure
 * per operation and mapping result rows to ContragentTree objects. Each method that touches the
 * database opens its own connection, sets parameters through SqlFunctions.SetParam, runs the
 * procedure, and closes the connection in a finally block. Errors raised inside the try are
 * rethrown as a plain Exception that carries only the message. Single-row lookups map the row with
 * GetFromReader, and list queries go through GetCollectionFromReader. GetFullBranch builds the
 * path from the root down to a node by following ParID links through repeated GetById calls, and
 * nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Utils;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Data;
using PostSharp.Patterns.Diagnostics;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Holds no state and has only static members, so callers use it without creating an instance.
    /// </summary>
    public class ContragentTreeManager
    {

        /// <summary>
        /// Создание объекта контрагент дерева из результата запроса
        /// </summary>
        public static ContragentTree GetFromReader(SqlDataReader reader)
        {
            int id;
            int? parId;
            string name;
            string description;
            string fullName;
            int position;
            int totalCont;
            int contInBranch;
            // Each column is read by its exact name into a typed local; ParID goes into an int? so
            // that a row without a parent can carry null, which _GetFullBranch treats as the top
            // of a branch.
            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "ParID", out parId);
            SqlFunctions.ReaderGet(reader, "Name", out name);
            SqlFunctions.ReaderGet(reader, "Description", out description);
            SqlFunctions.ReaderGet(reader, "FullName", out fullName);
            SqlFunctions.ReaderGet(reader, "Position", out position);
            SqlFunctions.ReaderGet(reader, "TotalContragents", out totalCont);
            SqlFunctions.ReaderGet(reader, "ContragentsInBranch", out contInBranch);
            // A null description becomes an empty string, so readers never see null here; Add and
            // Upd reverse this by turning an empty string back into null before saving.
            if (description == null) description = string.Empty;
            // contInBranch is passed before totalCont, the reverse of the order they were read
            // above; keep this argument order if the columns change.
            return new ContragentTree(id, parId, name, description, fullName, position, contInBranch, totalCont);
        }

        /// <summary>
        /// Создание коллекции объектов типа контрагент-дерево из результата запроса
        /// </summary>
        public static List<ContragentTree> GetCollectionFromReader(SqlDataReader reader)
        {
            // Always returns a list, which is empty when the query yields no rows, so callers
            // never get null from here.
            List<ContragentTree> res = new List<ContragentTree>();
            // The reader must still be positioned before its first row; this loop consumes it to
            // the end but leaves closing it to the caller.
            while (reader.Read())
            {
                res.Add(GetFromReader(reader));
            }
            return res;
        }


        /// <summary>
        /// Добавление контрагента в дерево
        /// </summary>
        public static void Add(int? parId, string name, string description, int position, int userId)
        {
            // An empty description is sent as null so the database gets NULL rather than ''; a
            // null description also stays null, because null differs from string.Empty.
            string descr = null;
            if (description != string.Empty) descr = description;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeAdd", conn))
                {
                    // Open is outside the try, so a failure to connect propagates as the original
                    // exception rather than the rewrapped one below.
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Description", descr);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        int res = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Only the message survives this rethrow; the original exception type,
                        // such as SqlException, and its stack trace are dropped, so callers can
                        // only catch Exception.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // The explicit Close runs before the using blocks dispose the command and
                        // connection; closing an already closed connection does no harm.
                        conn.Close();
                    }

                }
            }
        }


        /// <summary>
        /// Обновление записи в дерева
        /// </summary>
        public static void Upd(int id, int? parId, string name, string description, int position, int userId)
        {
            // Same empty-to-null rule for the description as in Add, so empty and missing
            // descriptions are stored alike.
            string descr = null;
            if (description != string.Empty) descr = description;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // @ID picks the row to change; the other parameters carry the new values
                        // exactly as given.
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlFunctions.SetParam(cmd, "@Description", descr);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        int res = cmd.ExecuteNonQuery();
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
        /// Удаление записи в дереве
        /// </summary>
        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeDel", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Only the node id is passed to the procedure.
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        int res = cmd.ExecuteNonQuery();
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
        /// Поиск записи дерева по id
        /// </summary>
        public static ContragentTree GetById(int id)
        {
            ContragentTree res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetById", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        // HasRows is checked before Read; only the first row is mapped and any
                        // further rows are ignored, so an unknown id leaves res null and callers
                        // must check for it.
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                res = GetFromReader(rdr);
                            }
                        }
                        // If an exception is thrown before this line, the reader is not closed
                        // here; closing the connection in the finally block ends it.
                        rdr.Close();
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
            return res;
        }

        /// <summary>
        /// Поиск по имени и Id родительской
        /// </summary>
        public static ContragentTree GetByName(string name, int? parId)
        {
            ContragentTree res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetByName", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Both the parent id and the name are sent; parId may be null, which
                        // SetParam passes on to the procedure.
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlFunctions.SetParam(cmd, "@Name", name);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            // Returns the first matching row, or null when the procedure returns
                            // none.
                            if (rdr.Read())
                            {
                                res = GetFromReader(rdr);
                            }
                        }
                        rdr.Close();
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
            return res;
        }


        /// <summary>
        /// Поиск по позиции и родителю
        /// </summary>
        public static ContragentTree GetByPosition(int? parId, int position)
        {
            ContragentTree res = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetByPosition", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Looks up the node occupying a given position under a parent; null comes
                        // back when no row is found.
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlFunctions.SetParam(cmd, "@Position", position);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                res = GetFromReader(rdr);
                            }
                        }
                        rdr.Close();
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
            return res;
        }


        /// <summary>
        /// Поиск записи по ID родительской записи
        /// </summary>
        public static List<ContragentTree> GetByParID(int? parId)
        {
            List<ContragentTree> res = new List<ContragentTree>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetByParId", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        // The empty list created above is replaced by the collected rows, so a
                        // parent with no matching rows yields an empty list, never null.
                        res = GetCollectionFromReader(rdr);
                        rdr.Close();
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
            return res;
        }


        /// <summary>
        /// Получение всех записей из дерева
        /// </summary>
        public static List<ContragentTree> GetAll()
        {
            List<ContragentTree> res = new List<ContragentTree>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetAll", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataReader rdr = cmd.ExecuteReader();
                        // Every row the procedure returns is mapped in the order the procedure
                        // returns it; no sorting is done here.
                        res = GetCollectionFromReader(rdr);
                        rdr.Close();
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
            return res;
        }




        /// <summary>
        /// Поиск максимальной позиции
        /// </summary>
        public static int GetMaxPosition(int? parId)
        {
            // Starts at 0 and stays 0 when no row is returned.
            int res = 0;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand cmd = new SqlCommand("ContragentTreeGetMaxPosition", conn))
                {
                    conn.Open();
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ParID", parId);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                // The column name must match what the procedure returns, here
                                // spelled in lowercase.
                                SqlFunctions.ReaderGet(rdr, "maxposition", out res);
                            }
                        }
                        rdr.Close();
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
            return res;
        }

        /// <summary>
        /// Получить ветку ннужного контрагента
        /// </summary>
        public static List<ContragentTree> GetFullBranch(int id)
        {
            // The list is filled root first and the requested node last; for example, id 7 whose
            // parent is 3, whose parent 1 has no parent, yields the nodes 1, 3, 7.
            List<ContragentTree> res = new List<ContragentTree>();
            _GetFullBranch(id, res);
            return res;
        }

        /// <summary>
        /// Получить ветку ннужного контрагента
        /// </summary>
        protected static void _GetFullBranch(int id, List<ContragentTree> cColl)
        {
            // Every id on the chain must exist, since the GetById result is used without a null
            // check; each level costs one database round trip.
            ContragentTree cont = ContragentTreeManager.GetById(id);
            // Recursing to the parent before adding the current node puts ancestors earlier in the
            // list; recursion depth equals the node's depth, and a cycle in ParID links would
            // never reach the null that stops it.
            if (cont.ParID != null)
            {
                _GetFullBranch((int)cont.ParID, cColl);
                cColl.Add(cont);
            }
            else
            {
                // A node with no parent ends the recursion and becomes the first element of the
                // branch.
                cColl.Add(cont);
            }
        }
    }
}
