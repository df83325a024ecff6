/*
 * Writes one log entry per call by running the LogAdd stored procedure with a message and an
 * optional user ID, on a fresh connection that is closed in finally.
 */
using DaltaNia.Utils;
using System;
using System.Data.SqlClient;

namespace DaltaNia.Manager
{
    public class LogManager
    {
        /// <summary>
        /// A failure to open the connection propagates unchanged. Any later error is rethrown as a
        /// plain Exception that carries only its message.
        /// </summary>
        public static void Add(string message, int? userId)
        {
            using (SqlConnection con = new SqlConnection(SqlFunctions.GetConnString()))
            using (SqlCommand com = new SqlCommand("LogAdd", con))
            {
                con.Open();
                try
                {
                    com.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlFunctions.SetParam(com, "@Message", message);
                    SqlFunctions.SetParam(com, "@UserID", userId);
                    int s = com.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
        }
    }
}
