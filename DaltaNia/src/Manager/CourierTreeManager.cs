/*
 * Static data-access helpers that read, create, update and delete CourierTree rows through named
 * stored procedures and map result rows to CourierTree objects. Each public method opens its own
 * connection, runs one procedure, and closes the connection before returning, so no state is
 * shared between calls. Every reading method sends its reader through GetFromReader, directly or
 * by way of GetCollectionFromReader. Add and Upd send a blank description as null, and
 * GetFromReader turns a null Description back into an empty string. Errors raised after the
 * connection opens reach callers as a plain Exception that carries only the original message.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Utils;
using DaltaNia.Data;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    public class CourierTreeManager
    {
        /// <summary>
        /// Builds one CourierTree from the row the reader is on now, so the caller must already
        /// have called Read and got true. Each column is read by name through the ReaderGet
        /// overload that matches the out variable's type, and ParID is read as a nullable int so a
        /// row without a parent gives null.
        /// </summary>
        public static CourierTree GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);
            int? parId;
            SqlFunctions.ReaderGet(reader, "ParID", out parId);
            string name;
            SqlFunctions.ReaderGet(reader, "Name", out name);
            string description;
            SqlFunctions.ReaderGet(reader, "Description", out description);
            int position;
            SqlFunctions.ReaderGet(reader, "Position", out position);
            int couriersInBranch;
            SqlFunctions.ReaderGet(reader, "CouriersInBranch", out couriersInBranch);
            int totalCouriers;
            SqlFunctions.ReaderGet(reader, "TotalCouriers", out totalCouriers);
            string fullName;
            SqlFunctions.ReaderGet(reader, "FullName", out fullName);

            // A null Description becomes an empty string, so callers always get a non-null
            // description. This undoes the mapping in Add and Upd, where a blank description is
            // stored as null.
            if (description == null){
                description = string.Empty;
            }

            return new CourierTree(id, parId,name, description, position, fullName, couriersInBranch , totalCouriers);
        }

        /// <summary>
        /// Reads rows until Read returns false, so an empty result set gives an empty list, never
        /// null. It leaves the reader open, and each caller closes it.
        /// </summary>
        public static List<CourierTree> GetCollectionFromReader(SqlDataReader reader)
        {
            List<CourierTree> trees = new List<CourierTree>();

            while (reader.Read())
            {
                trees.Add(GetFromReader(reader));
            }

            return trees;
        }

        /// <summary>
        /// Inserts a node under parId at the given position through CourierTreeAdd. The description
        /// must not be null, because Trim is called on it before anything else.
        /// </summary>
        [Logger]
        public static void Add(int? parId, string name, string description, int position,  int userId)
        {
            // A description that is empty or only whitespace is sent as null. For example, "   "
            // trims to empty and is sent as null, while " Box A " is sent unchanged and untrimmed.
            string desc = null;

            if (description.Trim()!=string.Empty){
                desc = description;
            }

            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeAdd", sqlConn))
                {
                    // Open runs before the try, so a failed Open escapes as the original
                    // exception, without the rewrap below and without the finally.
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);
                        SqlFunctions.SetParam(sqlCmd, "@Name", name);
                        SqlFunctions.SetParam(sqlCmd, "@Description", desc);
                        SqlFunctions.SetParam(sqlCmd, "@Position", position);
                        int retval = sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The rethrow keeps only the message. Callers see a plain Exception, not
                        // the original exception type.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Closing here and then disposing in the enclosing using both run on every
                        // path. Calling Close on a connection that is already closed does nothing.
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn
        }

        [Logger]
        public static void Del(int id, int userId)
        {
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeDel", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ID", id);
                        int retval = sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn
        }

        /// <summary>
        /// Rewrites the node's parent, name, description and position through CourierTreeUpd, with
        /// id choosing the row. Blank descriptions are handled as in Add, and the description must
        /// not be null.
        /// </summary>
        [Logger]
        public static void Upd(int id, int? parId, string name, string description, int position, int userId)
        {
            string desc = null;

            if (description.Trim() != string.Empty)
            {
                desc = description;
            }

            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeUpd", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ID", id);
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);
                        SqlFunctions.SetParam(sqlCmd, "@Name", name);
                        SqlFunctions.SetParam(sqlCmd, "@Description", desc);
                        SqlFunctions.SetParam(sqlCmd, "@Position", position);
                        int retval = sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn
        }

        /// <summary>
        /// Returns the node with the given id, or null when the procedure returns no row.
        /// </summary>
        public static CourierTree GetByID(int id)
        {
            CourierTree item = null;
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetByID", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ID", id);

                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        // A row is mapped only when HasRows is true and Read succeeds. When either
                        // fails, item stays null.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                item = CourierTreeManager.GetFromReader(reader);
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
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return item;
        }

        public static List<CourierTree> GetByName(int? parId, string name)
        {
            List<CourierTree> list = new List<CourierTree>();
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetByName", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@Name", name);
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);

                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        // A query that matches nothing gives an empty list, not null, because
                        // GetCollectionFromReader starts from a new list.
                        list = CourierTreeManager.GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return list;
        }

        /// <summary>
        /// Returns every row from CourierTreeGetAll in the order the procedure yields them. No
        /// parameters are sent.
        /// </summary>
        public static List<CourierTree> GetAll()
        {
            List<CourierTree> list = new List<CourierTree>();
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetAll", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        list = CourierTreeManager.GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return list;
        }

        /// <summary>
        /// Returns the rows that CourierTreeGetByParID gives for this parent value, mapped in
        /// reader order.
        /// </summary>
        public static List<CourierTree> GetByParID(int? parId)
        {
            List<CourierTree> list = new List<CourierTree>();
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetByParID", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);

                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        list = CourierTreeManager.GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return list;
        }

        /// <summary>
        /// Returns the first row that CourierTreeGetByPosition gives for this parent and position,
        /// or null when there are no rows. Any later rows are ignored.
        /// </summary>
        public static CourierTree GetByPosition(int? parId, int position)
        {
            CourierTree item = null;
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetByPosition", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);
                        SqlFunctions.SetParam(sqlCmd, "@Position", position);

                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        // The row is read and mapped only when the procedure returned rows.
                        // Otherwise item stays null.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            item = GetFromReader(reader);
                            reader.Close();

                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return item;
        }

        /// <summary>
        /// Returns the integer in the maxposition column of the first row from
        /// CourierTreeGetMaxPosition for this parent. It returns 0 when the procedure yields no
        /// row.
        /// </summary>
        public static int GetMaxPosition(int? parId)
        {
            // The 0 start value is what callers get back when the result set is empty, because
            // ReaderGet is reached only after a successful Read.
            int position = 0;
            using (SqlConnection sqlConn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand sqlCmd = new SqlCommand("CourierTreeGetMaxPosition", sqlConn))
                {
                    sqlConn.Open();
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(sqlCmd, "@ParID", parId);

                        SqlDataReader reader = sqlCmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                // The column name is lowercase "maxposition", so the procedure's
                                // result column must carry that name for ReaderGet to find it.
                                SqlFunctions.ReaderGet(reader, "maxposition", out position);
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
                        sqlConn.Close();
                    }
                }//using sqlCmd
            }//using sqlConn

            return position;
        }
    }
}
