/*
 * Static data-access helpers that add, delete and look up links between a contragent and a place,
 * each within a place scope, through stored procedures. Each public method opens its own
 * SqlConnection from SqlFunctions.GetConnString, runs one named procedure and closes the
 * connection before returning, so no connection or state is shared between calls. Lookups send
 * every result row through GetFromReader, directly or via GetCollectionFromReader, to build
 * ContragentInPlace objects. The RegionsBindingScope enum is turned into a string with
 * RegionsBindingScopeManager.GetScopeString for parameters and turned back with GetScope when
 * reading the PlaceScope column, so those two conversions must agree.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using DaltaNia.Utils;

using DaltaNia.Data;
using PostSharp.Aspects;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Has no fields, so its methods can be called in any order with no setup.
    /// </summary>
    public class ContragentInPlaceManager
    {
        /// <summary>
        /// Maps the current row only; the caller must already have called Read and got true, or the
        /// column reads have no row to take values from. It reads six columns by name, so any
        /// procedure whose results pass through here must return ID, ContragentID, PlaceID,
        /// PlaceScope, PlaceName and FullPlaceName.
        /// </summary>
        public static ContragentInPlace GetFromReader(SqlDataReader reader)
        {
            int id;
            SqlFunctions.ReaderGet(reader, "ID", out id);

            int contragentId;
            SqlFunctions.ReaderGet(reader, "ContragentID", out contragentId);

            int placeId;
            SqlFunctions.ReaderGet(reader, "PlaceID", out placeId);

            string placeScope;
            SqlFunctions.ReaderGet(reader, "PlaceScope", out placeScope);

            string placeName;
            SqlFunctions.ReaderGet(reader, "PlaceName", out placeName);

            string fullPlaceName;
            SqlFunctions.ReaderGet(reader, "FullPlaceName", out fullPlaceName);

            // The stored scope text becomes the enum here; it is the reverse of the GetScopeString
            // call the write methods use for @PlaceScope.
            RegionsBindingScope scope = RegionsBindingScopeManager.GetScope(placeScope);

            return new ContragentInPlace(id, contragentId, placeId, scope, placeName, fullPlaceName);
        }

        /// <summary>
        /// Moves the reader forward until Read returns false and maps each row, so a result with no
        /// rows gives an empty list, not null. The reader is left at its end and the caller still
        /// has to close it.
        /// </summary>
        public static List<ContragentInPlace> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ContragentInPlace> coll = new List<ContragentInPlace>();
            while (reader.Read())
            {
                coll.Add(GetFromReader(reader));
            }
            return coll;
        }

        [Logger]
        public static void AddContragentInPlace(int contragentId, int placeId, RegionsBindingScope scope, int userId)
        {
            // The enum is sent as its string form, matching the text that GetFromReader later
            // turns back into a scope.
            string placeScope = RegionsBindingScopeManager.GetScopeString(scope);

            using (var connection = new SqlConnection(SqlFunctions.GetConnString())) {
                using (var command = new SqlCommand("ContragentInPlaceAdd", connection)) {
                    // Open is called before the try, so a failure to connect reaches the caller as
                    // the original exception rather than the wrapped one made in the catch below.
                    connection.Open();
                    
                    try {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlFunctions.SetParam(command, "@PlaceID", placeId);
                        SqlFunctions.SetParam(command, "@PlaceScope", placeScope);
                        
                        var rowsAffected = command.ExecuteNonQuery();
                    } catch (Exception e) {
                        // Callers get a plain Exception that carries only the original message, so
                        // they cannot catch SqlException by type from this method.
                        throw new Exception(e.Message);
                    } finally {
                        // Close here and Dispose from the enclosing using both end the connection;
                        // SqlConnection accepts both calls.
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Removes one link by its own row ID, not by the contragent and place pair.
        /// </summary>
        [Logger]
        public static void DelContragentInPlace(int id, int userId)
        {
            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceDel", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ID", id);

                        var rowsAffected = command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the contragent, an object ID and a scope to a procedure whose name points at
        /// nested objects; which rows it deletes is decided inside that procedure.
        /// </summary>
        [Logger]
        public static void DelAllNestedObjects(int contragentId, int objectId, RegionsBindingScope scope, int userId)
        {
            string placeScope = RegionsBindingScopeManager.GetScopeString(scope);

            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceDelAllNestedObjects", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        // This procedure takes @Scope and @ObjectID, unlike the @PlaceScope and
                        // @PlaceID names the other procedures use, so the names must stay exactly
                        // as written here.
                        SqlFunctions.SetParam(command, "@Scope", placeScope);
                        SqlFunctions.SetParam(command, "@ObjectID", objectId);

                        var rowsAffected = command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

       
        /// <summary>
        /// Returns null when the procedure returns no row, so callers must check the result before
        /// using it.
        /// </summary>
        public static ContragentInPlace GetById(int Id)
        {
            ContragentInPlace cip = null;

            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceGetByID", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ID", Id);

                        SqlDataReader reader = command.ExecuteReader();
                        // HasRows guards the single Read; if more than one row came back, only the
                        // first is mapped and the rest are ignored.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            cip = GetFromReader(reader);
                        }
                        // The reader is closed inside the try so that it is finished before the
                        // finally block closes the connection it reads from.
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return cip;
        }

        /// <summary>
        /// Finds the link for one contragent at one place within the given scope; returns null when
        /// no link exists.
        /// </summary>
        public static ContragentInPlace GetByPlaceAndContragentId(int placeId, int contragentId, RegionsBindingScope placeScope)
        {
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);
            ContragentInPlace cip = null;

            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceGetByPlaceIDAndContragentID", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlFunctions.SetParam(command, "@PlaceID", placeId);
                        SqlFunctions.SetParam(command, "@PlaceScope", scopeString);

                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            cip = GetFromReader(reader);
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return cip;
        }
        
        /// <summary>
        /// Lists every contragent linked to a place in the given scope. A place ID with no links
        /// gives an empty list.
        /// </summary>
        public static List<ContragentInPlace> GetByPlaceId(int placeId, RegionsBindingScope placeScope)
        {
            string scopeString = RegionsBindingScopeManager.GetScopeString(placeScope);
            List<ContragentInPlace> cips = new List<ContragentInPlace>();

            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceGetByPlaceID", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@PlaceID", placeId);
                        SqlFunctions.SetParam(command, "@PlaceScope", scopeString);

                        SqlDataReader reader = command.ExecuteReader();
                        // The empty list set up above is replaced by the one built from the
                        // reader, which is also empty when no rows come back.
                        cips = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return cips;
        }
       

        /// <summary>
        /// Has no scope parameter, so the list can hold this contragent's links across all scopes,
        /// each carrying its own scope from the PlaceScope column.
        /// </summary>
        public static List<ContragentInPlace> GetByContragentId(int contragentId)
        {
            List<ContragentInPlace> cips = new List<ContragentInPlace>();

            using (var connection = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (var command = new SqlCommand("ContragentInPlaceGetByContragentID", connection))
                {
                    connection.Open();

                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);

                        SqlDataReader reader = command.ExecuteReader();
                        cips = GetCollectionFromReader(reader);
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            return cips;
        }

    }
}
