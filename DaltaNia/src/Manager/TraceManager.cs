/*
 * Stores and loads trace definitions through SQL Server stored procedures and converts trace
 * scopes between the enum, the stored string and a display label. Writes (Add, Upd) turn the scope
 * into text with GetScopeString, and reads (GetByID, GetByScope, GetAll) rebuild each Trace row by
 * row through GetFromReader, which parses that text back with GetFromScopeString. Each database
 * method opens its own connection, closes it in a finally block, and rethrows any failure as a new
 * Exception that carries only the original message.
 */
using DaltaNia.Data;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace DaltaNia.Manager
{
	class TraceManager
	{

		/// <summary>
		/// Matching is case-insensitive because the input is upper-cased first, so "bill" and
		/// "Bill" both give Bill. Any unrecognised text falls back to Request rather than failing.
		/// A null argument throws from ToUpper.
		/// </summary>
		public static TraceScope GetFromScopeString(string scopeString)
		{
			var ret = TraceScope.Request;
			switch (scopeString.ToUpper())
			{
				case "REQUEST":
					ret = TraceScope.Request;
					break;
				case "BILL":
					ret = TraceScope.Bill;
					break;
				case "CONSOLIDATION":
					ret = TraceScope.Consolidation;
					break;
				case "INVOICE":
					ret = TraceScope.Invoice;
					break;
				case "AGENTINVOICE":
					ret = TraceScope.AgentInvoice;
					break;
				case "HIDDEN_TRACES":
					ret = TraceScope.HIDDEN_TRACES;
					break;
			}
			return ret;
		}
		/// <summary>
		/// Every string returned here upper-cases to a case label in GetFromScopeString, so a scope
		/// written to the database reads back as the same enum value. An enum value with no case
		/// returns an empty string, which reads back as Request.
		/// </summary>
		public static string GetScopeString(TraceScope scope)
		{
			var ret = string.Empty;
			switch (scope)
			{
				case TraceScope.Request:
					ret = "Request";
					break;
				case TraceScope.Bill:
					ret = "Bill";
					break;
				case TraceScope.Consolidation:
					ret = "Consolidation";
					break;
				case TraceScope.Invoice:
					ret = "Invoice";
					break;
				case TraceScope.AgentInvoice:
					ret = "AgentInvoice";
					break;
				case TraceScope.HIDDEN_TRACES:
					ret = "HIDDEN_TRACES";
					break;
			}
			return ret;
		}

		/// <summary>
		/// Russian labels for the user interface only; they are never parsed back. HIDDEN_TRACES
		/// has no case here, so it gets an empty label.
		/// </summary>
		public static string GetScopeStringDisplay(TraceScope scope)
		{
			var ret = string.Empty;
			switch (scope)
			{
				case TraceScope.Request:
					ret = "Заявка";
					break;
				case TraceScope.Bill:
					ret = "Накладная";
					break;
				case TraceScope.Consolidation:
					ret = "Консолидация";
					break;
				case TraceScope.Invoice:
					ret = "Счет";
					break;
				case TraceScope.AgentInvoice:
					ret = "Счет агенту";
					break;
			}
			return ret;
		}


		/// <summary>
		/// Reads the row the reader is already positioned on, so the caller must call Read first
		/// and get true. A null description becomes an empty string, the same form that Add and Upd
		/// treat as "no description".
		/// </summary>
		public static Trace GetFromReader(SqlDataReader reader)
		{
			int id;
			SqlFunctions.ReaderGet(reader, "ID", out id);
			string scopeString;
			SqlFunctions.ReaderGet(reader, "Scope", out scopeString);
			string name;
			SqlFunctions.ReaderGet(reader, "Name", out name);
			string description;
			SqlFunctions.ReaderGet(reader, "Description", out description);
			bool isActive;
			SqlFunctions.ReaderGet(reader, "IsActive", out isActive);
			int countTracedObjects;
			SqlFunctions.ReaderGet(reader, "CountTracedObjects", out countTracedObjects);

			var scope = GetFromScopeString(scopeString);
			if (description == null)
				description = string.Empty;

			return new Trace(id, scope, name, description, isActive, countTracedObjects);
		}
		/// <summary>
		/// Reads rows until Read returns false, so an empty result set gives an empty list. Closing
		/// the reader is left to the caller.
		/// </summary>
		public static List<Trace> GetCollectionFromReader(SqlDataReader reader)
		{
			List<Trace> tmp = new List<Trace>();
			while (reader.Read())
			{
				tmp.Add(GetFromReader(reader));
			}

			return tmp;
		}


		public static void Add(TraceScope scope, string name, string description, bool isActive, int userId)
		{
			// An empty description is sent as null, so a trace saved with an empty description
			// reads back as an empty string again through GetFromReader.
			string cmdDescription = null;
			if(description != string.Empty)
				cmdDescription = description;

			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceAdd", conn))
				{
					conn.Open();
					try
					{
						var scopeString = GetScopeString(scope);
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@Scope", scopeString);
						SqlFunctions.SetParam(cmd, "@Name", name);
						SqlFunctions.SetParam(cmd, "@Description", cmdDescription);
						SqlFunctions.SetParam(cmd, "@IsActive", isActive);
						var i = cmd.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						// Callers receive a plain Exception with the message only. The original
						// exception type, for example SqlException, and its stack trace are not
						// kept.
						throw new Exception(ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}
		}

		public static void Upd(int id, TraceScope scope, string name, string description, bool isActive, int userId)
		{
			string cmdDescription = null;
				if(description != string.Empty)
					cmdDescription = description;

			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceUpd", conn))
				{
					conn.Open();
					try
					{
						var scopeString = GetScopeString(scope);
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@ID", id);
						SqlFunctions.SetParam(cmd, "@Scope", scopeString);
						SqlFunctions.SetParam(cmd, "@Name", name);
						SqlFunctions.SetParam(cmd, "@Description", cmdDescription);
						SqlFunctions.SetParam(cmd, "@IsActive", isActive);
						var i = cmd.ExecuteNonQuery();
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
		/// Sends only the trace ID to the delete procedure.
		/// </summary>
		public static void Del(int id, int userId)
		{
			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceDel", conn))
				{
					conn.Open();
					try
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@ID", id);
						var i = cmd.ExecuteNonQuery();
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
		/// Returns null when the procedure yields no rows. If it yields several, only the first
		/// becomes the result.
		/// </summary>
		public static Trace GetByID(int Id)
		{
			Trace ret = null;
			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceGetByID", conn))
				{
					conn.Open();
					try
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@ID", Id);
						SqlDataReader reader = cmd.ExecuteReader();
						// HasRows is checked before Read so that an empty result leaves ret null
						// instead of calling GetFromReader on no row.
						if (reader.HasRows)
						{
							reader.Read();
							ret = GetFromReader(reader);
						}

						reader.Close();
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

			return ret;
		}
		/// <summary>
		/// Filtering by scope and by active state happens inside the stored procedure. This method
		/// only passes the scope string and the flag and collects every row returned.
		/// </summary>
		public static List<Trace> GetByScope(TraceScope scope, bool onlyActive)
		{
			List<Trace> ret = new List<Trace>();
			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceGetByScope", conn))
				{
					conn.Open();
					try
					{
						var scopeString = GetScopeString(scope);
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@Scope", scopeString);
						SqlFunctions.SetParam(cmd, "@OnlyActive", onlyActive);
						SqlDataReader reader = cmd.ExecuteReader();
						ret = GetCollectionFromReader(reader);
						reader.Close();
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

			return ret;
		}
		
		/// <summary>
		/// Works like GetByScope but sends no scope, so only the onlyActive flag limits the rows
		/// the procedure returns.
		/// </summary>
		public static List<Trace> GetAll(bool onlyActive)
		{
			List<Trace> ret = new List<Trace>();
			using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("TraceGetAll", conn))
				{
					conn.Open();
					try
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@OnlyActive", onlyActive);
						SqlDataReader reader = cmd.ExecuteReader();
						ret = GetCollectionFromReader(reader);
						reader.Close();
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

			return ret;
		}
	}
}
