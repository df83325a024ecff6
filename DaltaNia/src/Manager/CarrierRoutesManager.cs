/*
 * Maps carrier route records between SQL Server stored procedures and CarrierRoutes objects, and
 * computes a price from a shipment's weight. Each write or query method turns the from and to
 * RegionsBindingScope values into strings with RegionsBindingScopeManager, opens its own
 * SqlConnection, calls one stored procedure with named parameters and closes the connection in a
 * finally block. Query methods map result rows through GetCollectionFromReader or GetFromReader,
 * which turn each row's scope strings back into enum values with GetScope. Errors raised after the
 * connection opens reach the caller as a plain Exception carrying only the original message. The
 * class holds no fields, so calls share no state and need no particular order.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Data;
using System.Data.SqlClient;
using System.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    /// <summary>
    /// All members are static and stateless; each database call creates, opens and closes its own
    /// connection, so methods can be called independently.
    /// </summary>
    public class CarrierRoutesManager
    {
        /// <summary>
        /// Prices a shipment as minWeightPrice for weight up to minWeight, plus stepPrice for each
        /// step of extra weight. The step count is rounded to the nearest whole number with ties
        /// going to even, not rounded up. Example: weight 7.5, minWeight 5, step 1 gives 2.5 steps,
        /// rounded to 2, so with minWeightPrice 100 and stepPrice 20 the result is 140; weight 8.5
        /// gives 3.5, rounded to 4, so the result is 180.
        /// </summary>
        public static double ComputePrice(double weight, int minWeight, double minWeightPrice, double step, double stepPrice)
        {
            int nIter = 0;

            // Weight at or below minWeight keeps nIter at 0 and yields minWeightPrice alone. Just
            // above it, extra weight under half a step also rounds to 0: weight 5.4 with minWeight
            // 5 and step 1 gives 0.4, so the price is still minWeightPrice.
            if (weight > minWeight)
                nIter = Convert.ToInt32(Math.Round((weight - minWeight) / step, MidpointRounding.ToEven));

            return minWeightPrice + nIter * stepPrice;
        }

        /// <summary>
        /// Builds one CarrierRoutes from the row the reader is currently on, so the caller must
        /// already have called Read and got true. It reads seventeen columns by name through
        /// SqlFunctions.ReaderGet, so every procedure whose rows pass through here must return
        /// columns with these names.
        /// </summary>
        public static CarrierRoutes GetFromReader(SqlDataReader reader)
        {
            int nID;
            SqlFunctions.ReaderGet(reader, "ID", out nID);
            int nContragentID;
            SqlFunctions.ReaderGet(reader, "ContragentID", out nContragentID);
            int nPlaceFromID;
            SqlFunctions.ReaderGet(reader, "PlaceFromID", out nPlaceFromID);
            string sPlaceFromScope;
            SqlFunctions.ReaderGet(reader, "PlaceFromScope", out sPlaceFromScope);
            string sPlaceFromName;
            SqlFunctions.ReaderGet(reader, "PlaceFromName", out sPlaceFromName);
            int nPlaceToID;
            SqlFunctions.ReaderGet(reader, "PlaceToID", out nPlaceToID);
            string sPlaceToScope;
            SqlFunctions.ReaderGet(reader, "PlaceToScope", out sPlaceToScope);
            string sPlaceToName;
            SqlFunctions.ReaderGet(reader, "PlaceToName", out sPlaceToName);
            // MinWeight is read as an int while Step and both prices are doubles, the same types
            // ComputePrice takes for these values.
            int nMinWeight;
            SqlFunctions.ReaderGet(reader, "MinWeight", out nMinWeight);
            double fMinWeightPrice;
            SqlFunctions.ReaderGet(reader, "MinWeightPrice", out fMinWeightPrice);
            double fStep;
            SqlFunctions.ReaderGet(reader, "Step", out fStep);
            double fStepPrice;
            SqlFunctions.ReaderGet(reader, "StepPrice", out fStepPrice);
            int nDeliveryTimeMin;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out nDeliveryTimeMin);
            int nDeliveryTimeMax;
            SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out nDeliveryTimeMax);
            string sRouteTypeName;
            SqlFunctions.ReaderGet(reader, "RouteTypeName", out sRouteTypeName);
            int nRouteTypeID;
            SqlFunctions.ReaderGet(reader, "RouteTypeID", out nRouteTypeID);
            string sContragentName;
            SqlFunctions.ReaderGet(reader, "ContragentName", out sContragentName);

            // Scopes come back from the database as strings; GetScope turns them into the enum
            // CarrierRoutes holds, the reverse of the GetScopeString calls made before each
            // procedure call.
            RegionsBindingScope enPlaceFromScope = RegionsBindingScopeManager.GetScope(sPlaceFromScope);
            RegionsBindingScope enPlaceToScope = RegionsBindingScopeManager.GetScope(sPlaceToScope);
            // The constructor's argument order differs from the read order: ContragentName goes
            // third, right after the contragent ID, and RouteTypeName comes before RouteTypeID at
            // the end. Any change to the constructor's parameters has to be mirrored in this call.
            return new CarrierRoutes(
                nID, nContragentID, sContragentName, nPlaceFromID, enPlaceFromScope, sPlaceFromName, nPlaceToID, 
                enPlaceToScope, sPlaceToName, nMinWeight, fMinWeightPrice, fStep, fStepPrice, nDeliveryTimeMin, 
                nDeliveryTimeMax, sRouteTypeName, nRouteTypeID);
        }

        /// <summary>
        /// Advances the reader until Read returns false and maps every row, so for a reader with no
        /// rows it returns an empty list. The reader is left at its end and cannot be walked again.
        /// </summary>
        public static List<CarrierRoutes> GetCollectionFromReader(SqlDataReader reader)
        {
            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            while (reader.Read())
            {
                lstRes.Add(GetFromReader(reader));
            }

            return lstRes;
        }

        /// <summary>
        /// Inserts a route through the CarrierRoutesAdd procedure and returns the integer that
        /// procedure gives back as its return value.
        /// </summary>
        public static int Add(
            int contragentId, int routeTypeId, int placeFromId, RegionsBindingScope placeFromScope, int placeToId,
            RegionsBindingScope placeToScope, int minWeight, double minWeightPrice, double step, double stepPrice, 
            int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            // The scope strings are computed before the connection is created, so if
            // GetScopeString throws, no connection is opened.
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesAdd", conn))
                {
                    // Open is called outside the try, so a failure to connect reaches the caller
                    // as the original exception type rather than the rewrapped Exception; the
                    // using blocks still dispose the command and connection.
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlFunctions.SetParam(command, "@RouteTypeID", routeTypeId);
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlFunctions.SetParam(command, "@MinWeight", minWeight);
                        SqlFunctions.SetParam(command, "@MinWeightPrice", minWeightPrice);
                        SqlFunctions.SetParam(command, "@Step", step);
                        SqlFunctions.SetParam(command, "@StepPrice", stepPrice);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);

                        // The procedure's return value is read through a parameter with
                        // ReturnValue direction; SQL Server sets it only once the call has run, so
                        // the read must come after ExecuteNonQuery.
                        command.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                        command.ExecuteNonQuery();
                        int nRes = (int)command.Parameters["RETURN_VALUE"].Value;
                        return nRes;
                    }
                    catch (Exception exc)
                    {
                        // Rethrowing as a new Exception keeps only the message: callers catching
                        // SqlException will not see it here, and no inner exception or original
                        // stack trace is attached.
                        throw new Exception(exc.Message);
                   }
                   finally
                   {
                        // Runs on both the success and the exception path, closing the connection
                        // before the enclosing using disposes it.
                        conn.Close();
                   }
                }
            }
        }

        public static void Upd(
            int id, int contragentId, int routeTypeId, int placeFromId, RegionsBindingScope placeFromScope,
            int placeToId, RegionsBindingScope placeToScope, int minWeight, double minWeightPrice, double step,
            double stepPrice, int deliveryTimeMin, int deliveryTimeMax, int userId)
        {
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesUpd", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlFunctions.SetParam(command, "@RouteTypeID", routeTypeId);
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlFunctions.SetParam(command, "@MinWeight", minWeight);
                        SqlFunctions.SetParam(command, "@MinWeightPrice", minWeightPrice);
                        SqlFunctions.SetParam(command, "@Step", step);
                        SqlFunctions.SetParam(command, "@StepPrice", stepPrice);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMin", deliveryTimeMin);
                        SqlFunctions.SetParam(command, "@DeliveryTimeMax", deliveryTimeMax);
                        // The affected-row count returned by ExecuteNonQuery is discarded.
                        command.ExecuteNonQuery();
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
        }

        public static void Del(int id, int userId)
        {
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesDel", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        command.ExecuteNonQuery();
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
        }

        /// <summary>
        /// Fetches one route through CarrierRoutesGetByID and returns null when the procedure
        /// yields no row; if it yields several, only the first is mapped and the rest are ignored.
        /// </summary>
        public static CarrierRoutes GetById(int id)
        {
            CarrierRoutes cRes = null;
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ID", id);
                        SqlDataReader reader = command.ExecuteReader();
                        // Both HasRows and Read must be true before a row is mapped; if either is
                        // false, cRes stays null and null is returned.
                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                cRes  = GetFromReader(reader);
                            }
                        }
                        // The reader is closed here after mapping; the finally block then closes
                        // the connection.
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
            }
            return cRes;
        }

        /// <summary>
        /// Returns every route for one contragent through CarrierRoutesGetByContragentID; the
        /// result is never null, only empty when no rows come back.
        /// </summary>
        public static List<CarrierRoutes> GetByContragentId(int contragentId)
        {
            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByContragentID", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlDataReader reader = command.ExecuteReader();
                        // This check only skips a call: GetCollectionFromReader would return an
                        // empty list for an empty reader anyway, and lstRes already holds an empty
                        // list, so the result is the same either way.
                        if (reader.HasRows)
                        {
                            lstRes = GetCollectionFromReader(reader);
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
            }
            return lstRes;
        }

        /// <summary>
        /// Lists routes between two places, each given as an id plus a scope, through
        /// CarrierRoutesGetByPlaceFromAndPlaceTo; both parts of each endpoint are sent, and the
        /// matching is done by the procedure.
        /// </summary>
        public static List<CarrierRoutes> GetByPlaceFromAndPlaceTo(
            int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope)
        {
            // Scopes go to the procedure in the same string form that GetFromReader later turns
            // back into enum values with GetScope.
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByPlaceFromAndPlaceTo", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            lstRes = GetCollectionFromReader(reader);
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
            }
            // Empty when the procedure returns no rows, never null.
            return lstRes;
        }

        public static List<CarrierRoutes> GetByPlaceFromAndPlaceToAndContragent(
            int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope, int contragentId)
        {
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByPlaceFromAndPlaceToAndContragent", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlDataReader reader = command.ExecuteReader();
                        // With no rows the list created above is returned unchanged, so callers
                        // can iterate the result without a null check.
                        if (reader.HasRows)
                        {
                            lstRes = GetCollectionFromReader(reader);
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
            }
            return lstRes;
        }

        public static List<CarrierRoutes> GetByPlaceFromAndPlaceToAndRouteType(
            int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope, int routeTypeId)
        {
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByPlaceFromAndPlaceToAndRouteType", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlFunctions.SetParam(command, "@RouteTypeID", routeTypeId);
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            lstRes = GetCollectionFromReader(reader);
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
            }
            return lstRes;
        }

        /// <summary>
        /// Applies every filter at once, both endpoints with their scopes, the route type and the
        /// contragent, by calling CarrierRoutesGetByPlaceFromAndPlaceToAndRouteTypeAndContragent.
        /// </summary>
        public static List<CarrierRoutes> GetByPlaceFromAndPlaceToAndRouteTypeAndConragent(
            int placeFromId, RegionsBindingScope placeFromScope, int placeToId, RegionsBindingScope placeToScope, int routeTypeId, int contragentId)
        {
            string sScopeFrom = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string sScopeTo = RegionsBindingScopeManager.GetScopeString(placeToScope);

            List<CarrierRoutes> lstRes = new List<CarrierRoutes>();
            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand command = new SqlCommand("CarrierRoutesGetByPlaceFromAndPlaceToAndRouteTypeAndContragent", conn))
                {
                    conn.Open();
                    try
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(command, "@PlaceFromID", placeFromId);
                        SqlFunctions.SetParam(command, "@PlaceFromScope", sScopeFrom);
                        SqlFunctions.SetParam(command, "@PlaceToID", placeToId);
                        SqlFunctions.SetParam(command, "@PlaceToScope", sScopeTo);
                        SqlFunctions.SetParam(command, "@RouteTypeID", routeTypeId);
                        SqlFunctions.SetParam(command, "@ContragentID", contragentId);
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            lstRes = GetCollectionFromReader(reader);
                        }
                        reader.Close();
                    }
                    catch (Exception exc)
                    {
                        // As in the other methods, only the message of any error raised while
                        // running the procedure or mapping rows reaches the caller.
                        throw new Exception(exc.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            // lstRes is still the empty list created above when the procedure returns no rows, so
            // the result is never null.
            return lstRes;
        }

    }
}
