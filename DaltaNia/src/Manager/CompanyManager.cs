/*
 * Loads and saves company records through SQL Server stored procedures and turns result rows into
 * Data.Company objects. Each public operation opens its own connection, marks the command as a
 * stored procedure, binds its values through SqlFunctions.SetParam or Parameters.Add, and closes
 * the connection in a finally block. Single-record reads map the first returned row with
 * GetFromReader, and GetAll loops over every row through GetCollectionFromReader. Add, Upd and Del
 * run ExecuteNonQuery and drop the affected-row count. The only thing the calls share is the
 * connection string from SqlFunctions.GetConnString, and each of the read methods sends its
 * showDel flag to its procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Utils;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
	public class CompanyManager
	{
		/// <summary>
		/// Maps only the row the reader is currently on, so the caller must already have called
		/// Read and got true. The 18 column names must match the ones the procedures return
		/// exactly. DeleteDate is read as a nullable DateTime so that a missing date can be stored.
		/// </summary>
		public static Data.Company GetFromReader( SqlDataReader reader )
		{
			int id;				SqlFunctions.ReaderGet( reader, "ID", out id );
			string name;			SqlFunctions.ReaderGet( reader, "Name", out name );
			string registeredOffice;	SqlFunctions.ReaderGet( reader, "RegisteredOffice", out registeredOffice );
			string physicalAddress;	SqlFunctions.ReaderGet( reader, "PhysicalAddress", out physicalAddress );
			string director;		SqlFunctions.ReaderGet( reader, "Director", out director );
			string phone; SqlFunctions.ReaderGet( reader, "Phone", out phone );
			string fax; SqlFunctions.ReaderGet( reader, "Fax", out fax );
			string bin;	SqlFunctions.ReaderGet( reader, "BIN", out bin );
			string inn;		SqlFunctions.ReaderGet( reader, "INN", out inn );
			string kpp;	SqlFunctions.ReaderGet( reader, "KPP", out kpp );
			string okpo;		SqlFunctions.ReaderGet( reader, "OKPO", out okpo );
			string nace;		SqlFunctions.ReaderGet( reader, "NACE", out nace );
			string pa;		SqlFunctions.ReaderGet( reader, "PA", out pa );
			string ca;		SqlFunctions.ReaderGet( reader, "CA", out ca );
			string bic;		SqlFunctions.ReaderGet( reader, "BIC", out bic );
			DateTime? deleteDate;	SqlFunctions.ReaderGet( reader, "DeleteDate", out deleteDate );
			int position;		SqlFunctions.ReaderGet( reader, "Position", out position );
			bool isDefault;		SqlFunctions.ReaderGet( reader, "IsDefault", out isDefault );

			// The arguments must follow the Data.Company constructor order, where deleteDate comes
			// before position. Upd takes them the other way round (position, then deleteDate), so
			// keep them straight when copying fields across.
			return new Data.Company( id, name, registeredOffice, physicalAddress, director, phone, fax, bin, inn, kpp, okpo, nace, pa, ca, bic, deleteDate, position, isDefault );
		}

		/// <summary>
		/// Reads from the current position to the end and returns an empty list when there are no
		/// rows. It leaves the reader open, so closing it is the caller's job, as GetAll does.
		/// </summary>
		public static List<Data.Company> GetCollectionFromReader( SqlDataReader reader )
		{
			List<Data.Company> list = new List<Data.Company>();
			while( reader.Read() )
				list.Add( GetFromReader( reader ) );

			return list;
		}

		/// <summary>
		/// Binds 16 values to CompanyAdd. No ID is sent and none is read back, so a caller that
		/// needs the new ID has to fetch the record afterwards, for example with GetByName or
		/// GetByPosition.
		/// </summary>
		[Logger]
		public static void Add( string name, string registeredOffice, string physicalAddress, string director, string phone, string fax,
			string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, int position, bool isDefault, int userId )
		{
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyAdd", conn ) )
				{
					// Open sits outside the try, so a failed connection throws its own exception
					// unwrapped. The using blocks still dispose the command and the connection.
					conn.Open();
					// Every failure inside is rethrown as a plain Exception that carries only the
					// message. Callers therefore cannot catch SqlException by type, and the
					// original stack and error number are gone.
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam( cmd, "@Name", name );
						SqlFunctions.SetParam( cmd, "@RegisteredOffice", registeredOffice );
						SqlFunctions.SetParam( cmd, "@PhysicalAddress", physicalAddress );
						SqlFunctions.SetParam( cmd, "@Director", director );
						SqlFunctions.SetParam( cmd, "@Phone", phone );
						SqlFunctions.SetParam( cmd, "@Fax", fax );
						SqlFunctions.SetParam( cmd, "@BIN", bin );
						SqlFunctions.SetParam( cmd, "@INN", inn );
						SqlFunctions.SetParam( cmd, "@KPP", kpp );
						SqlFunctions.SetParam( cmd, "@OKPO", okpo );
						SqlFunctions.SetParam( cmd, "@NACE", nace );
						SqlFunctions.SetParam( cmd, "@PA", pa );
						SqlFunctions.SetParam( cmd, "@CA", ca );
						SqlFunctions.SetParam( cmd, "@BIC", bic );
						SqlFunctions.SetParam( cmd, "@Position", position );
						SqlFunctions.SetParam( cmd, "@IsDefault", isDefault );
						// Zero affected rows raises no error here, because the count is never
						// checked.
						int executed = cmd.ExecuteNonQuery();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}
		}

		/// <summary>
		/// Every column is bound, including ID and DeleteDate, so callers must pass the current
		/// values of fields they are not changing, not only the ones they edit.
		/// </summary>
		[Logger]
		public static void Upd( int id, string name, string registeredOffice, string physicalAddress, string director, string phone, string fax,
			string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, int position, DateTime? deleteDate, bool isDefault, int userId )
		{
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyUpd", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam( cmd, "@ID", id );
						SqlFunctions.SetParam( cmd, "@Name", name );
						SqlFunctions.SetParam( cmd, "@RegisteredOffice", registeredOffice );
						SqlFunctions.SetParam( cmd, "@PhysicalAddress", physicalAddress );
						SqlFunctions.SetParam( cmd, "@Director", director );
						SqlFunctions.SetParam( cmd, "@Phone", phone );
						SqlFunctions.SetParam( cmd, "@Fax", fax );
						SqlFunctions.SetParam( cmd, "@BIN", bin );
						SqlFunctions.SetParam( cmd, "@INN", inn );
						SqlFunctions.SetParam( cmd, "@KPP", kpp );
						SqlFunctions.SetParam( cmd, "@OKPO", okpo );
						SqlFunctions.SetParam( cmd, "@NACE", nace );
						SqlFunctions.SetParam( cmd, "@PA", pa );
						SqlFunctions.SetParam( cmd, "@CA", ca );
						SqlFunctions.SetParam( cmd, "@BIC", bic );
						SqlFunctions.SetParam( cmd, "@Position", position );
						SqlFunctions.SetParam( cmd, "@DeleteDate", deleteDate );
						SqlFunctions.SetParam( cmd, "@IsDefault", isDefault );
						int executed = cmd.ExecuteNonQuery();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}
		}

		/// <summary>
		/// Returns null when the procedure yields no row. If it yields several, only the first is
		/// mapped.
		/// </summary>
		public static Data.Company GetById( int id, bool showDel )
		{
			Data.Company result = null;
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyGetById", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						// Parameters are matched by name because the command is a stored
						// procedure, so their binding order differs between methods without
						// effect.
						SqlFunctions.SetParam( cmd, "@ShowDel", showDel );
						SqlFunctions.SetParam( cmd, "@ID", id );
						// The reader is not in a using block. If GetFromReader throws, Close below
						// is skipped, but the finally still closes the connection and the reader
						// with it.
						SqlDataReader reader = cmd.ExecuteReader();
						// HasRows only guards; Read on an empty result would return false anyway
						// and leave result null.
						if( reader.HasRows )
						{
							if( reader.Read() )
							{
								result = GetFromReader( reader );
							}
						}
						reader.Close();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}

			return result;
		}

		/// <summary>
		/// Same lookup pattern keyed by position. When several companies share a position,
		/// whichever row the procedure returns first wins.
		/// </summary>
		public static Data.Company GetByPosition( int position, bool showDel )
		{
			Data.Company result = null;
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyGetByPosition", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam( cmd, "@Position", position );
						SqlFunctions.SetParam( cmd, "@ShowDel", showDel );
						SqlDataReader reader = cmd.ExecuteReader();
						if( reader.HasRows )
						{
							if( reader.Read() )
							{
								result = GetFromReader( reader );
							}
						}
						reader.Close();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}

			return result;
		}

		/// <summary>
		/// Same lookup pattern keyed by name, returning null when nothing matches.
		/// </summary>
		public static Data.Company GetByName( string name, bool showDel )
		{
			Data.Company result = null;
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyGetByName", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam( cmd, "@ShowDel", showDel );
						SqlFunctions.SetParam( cmd, "@Name", name );
						SqlDataReader reader = cmd.ExecuteReader();
						if( reader.HasRows )
						{
							if( reader.Read() )
							{
								result = GetFromReader( reader );
							}
						}
						reader.Close();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}

			return result;
		}

		/// <summary>
		/// Sends only the ID. An ID with no matching record raises no error, because the
		/// affected-row count is ignored.
		/// </summary>
		[Logger]
		public static void Del( int id, int userId )
		{
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyDel", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam( cmd, "@ID", id );
						int executed = cmd.ExecuteNonQuery();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}
		}

		/// <summary>
		/// Returns 0 when the procedure gives back no row. If it returns one row whose maxposition
		/// is 7, the result is 7.
		/// </summary>
		public static int GetMaxPosition( bool showDel )
		{
			int result = 0;
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyGetMaxPosition", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						// Binds @ShowDel directly as a bit instead of going through SetParam.
						cmd.Parameters.Add( "@ShowDel", SqlDbType.Bit ).Value = showDel;
						SqlDataReader reader = cmd.ExecuteReader();
						if( reader.HasRows )
						{
							if( reader.Read() )
							{
								// The column alias must be exactly "maxposition" as the procedure
								// returns it.
								SqlFunctions.ReaderGet( reader, "maxposition", out result );
							}
						}
						reader.Close();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}

			return result;
		}

		/// <summary>
		/// Returns an empty list when the procedure yields no rows. On failure the exception
		/// propagates, so the pre-built list is never returned then.
		/// </summary>
		public static List<Data.Company> GetAll( bool showDel )
		{
			List<Data.Company> list = new List<Data.Company>();
			using( SqlConnection conn = new SqlConnection( SqlFunctions.GetConnString() ) )
			{
				using( SqlCommand cmd = new SqlCommand( "CompanyGetAll", conn ) )
				{
					conn.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.Parameters.Add( "@ShowDel", SqlDbType.Bit ).Value = showDel;
						SqlDataReader reader = cmd.ExecuteReader();
						list = GetCollectionFromReader( reader );
						reader.Close();
					}
					catch( Exception ex ) { throw new Exception( ex.Message ); }
					finally { conn.Close(); }
				}
			}

			return list;
		}
	}
}
