/*
 * Reads and writes consolidation records in SQL Server through stored procedures, opening a new
 * connection for each call. The write methods (Add, Upd, and the special marking and FRID helpers)
 * turn their arguments into procedure parameters. Along the way they convert RegionsBindingScope
 * values to strings with RegionsBindingScopeManager.GetScopeString and send empty strings as null.
 * The read methods set their filter parameters, run a procedure and pass the open SqlDataReader to
 * GetCollectionFromReader, or straight to GetFromReader for a single row, which maps one row's
 * columns into a Consolidation. Every method that touches the database catches exceptions inside
 * its try block and throws a new Exception carrying only the message, and no state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DaltaNia.Utils;
using DaltaNia.Data;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Has no instance members and is used only through its static methods; with no access modifier
    /// it is internal to its assembly.
    /// </summary>
    class ConsolidationManager
    {
        /// <summary>
        /// Builds a Consolidation from the row the reader is currently on, so the caller must
        /// already have called Read and got true. Each column is fetched by name with
        /// SqlFunctions.ReaderGet, and the overload is picked by the type of the out variable:
        /// nullable locals take columns such as CarrierID or TraceDate, and non-nullable ones take
        /// ID, Weight or the dimensions.
        /// </summary>
        public static Consolidation GetFromReader(SqlDataReader reader)
        {
            //----------Consolidation
            int ID, PlaceFromID, PlaceToID, NumberOfSeats, StorekeeperID, StatusID;
            double Weight;
            DateTime CreateDate;
            string SealNumber, PlaceFromName, ToName, Description, StatusName;
            string PlaceFromScopeStr, PlaceToScopeStr;
            string StatusColor;
            bool StatusIsActive, StatusIsTrace;
			string StatusArticul;
            int AgentID;
			string AgentName;
            //----------carrierBillId
			string carrierBillId;
            int? prevStatusId;
            int? traceId;
			string traceName;
            DateTime? traceDate;
            int? traceAuthorId;
            string traceDescription;
            //----------
            int? CarrierID;
            string CarrierName;
            double? Price;
            int? RouteTypeID;
            string RouteTypeName;
            int? DeliveryTimeMin;
            int? DeliveryTimeMax;
            //----------run = 1
            int? MinWeight;
            double? MinWeightPrice;
            double? Step;
            double? StepPrice;
            DateTime? transitDateTime;
            double width, height, length;
            DateTime? closeDate;
            int? frid;
            int? shipperId;

            //----------run = 2
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CloseDate", out closeDate);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ShipperID", out shipperId);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TransitDateTime", out transitDateTime);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CarrierID", out CarrierID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CarrierName", out CarrierName);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "RouteTypeID", out RouteTypeID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "RouteTypeName", out RouteTypeName);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Price", out Price);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "DeliveryTimeMin", out DeliveryTimeMin);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "DeliveryTimeMax", out DeliveryTimeMax);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "MinWeight", out MinWeight);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "MinWeightPrice", out MinWeightPrice);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Step", out Step);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StepPrice", out StepPrice);
            //----------run=3
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "FromName", out PlaceFromName);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ToName", out ToName);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ID", out ID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "SealNumber", out SealNumber);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceFromID", out PlaceFromID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceFromScope", out PlaceFromScopeStr);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceToID", out PlaceToID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceToScope", out PlaceToScopeStr);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CreateDate", out CreateDate);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Weight", out Weight);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "NumberOfSeats", out NumberOfSeats);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StorekeeperID", out StorekeeperID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Description", out Description);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusID", out StatusID);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusName", out StatusName);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusColor", out StatusColor);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusIsActive", out StatusIsActive);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusIsTrace", out StatusIsTrace);
			DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusArticul", out StatusArticul);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "AgentID", out AgentID);
			DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "AgentName", out AgentName);
			DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CarrierBillID", out carrierBillId);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PrevStatusID", out prevStatusId);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceID", out traceId);
			DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceName", out traceName);
			DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceDate", out traceDate);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceAuthorID", out traceAuthorId);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceDescription", out traceDescription);
            // Width, Height and Length go into plain doubles, unlike most of the optional tariff
            // and trace fields above, which use nullable types.
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Width", out width);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Height", out height);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Length", out length);
            DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "FRID", out frid);
            
            // StatusColor is treated as a color name. System.Drawing.Color.FromName given a name
            // that is not a known color still returns a Color carrying that name, but with all
            // ARGB components zero, so it draws as transparent.
            System.Drawing.Color color = System.Drawing.Color.FromName(StatusColor);
            // carrierBillId, Description and traceDescription are never null in the built object:
            // when ReaderGet leaves them null they become empty strings here. Upd turns an empty
            // string back into null before sending, so a value read as null and saved unchanged
            // reaches the procedure as null again.
            if (carrierBillId == null) carrierBillId = string.Empty;
            if (Description == null) Description = string.Empty;
            if (traceDescription == null) traceDescription = string.Empty;
            // The scope strings are mapped to RegionsBindingScope values; the write and search
            // methods use GetScopeString to go the other way, from value to string.
            RegionsBindingScope PlaceFromScope = RegionsBindingScopeManager.GetScope(PlaceFromScopeStr);
            RegionsBindingScope PlaceToScope = RegionsBindingScopeManager.GetScope(PlaceToScopeStr);
            // The constructor takes its arguments by position, so this order must follow its
            // parameter list. Several neighbours share a type (the int IDs, the nullable doubles,
            // the three dimensions), so a swap among them would still compile but fill the wrong
            // fields.
            return new Consolidation(ID, SealNumber, PlaceFromID, PlaceFromScope, PlaceFromName, PlaceToID, PlaceToScope, ToName, Weight,
                                     CreateDate, StorekeeperID, Description, NumberOfSeats, StatusID, StatusName, color, StatusIsActive, StatusIsTrace, StatusArticul,
                                     AgentID, AgentName, CarrierID, CarrierName, Price, RouteTypeID, RouteTypeName, DeliveryTimeMin, DeliveryTimeMax,
                                     MinWeight, MinWeightPrice, Step, StepPrice, carrierBillId, prevStatusId, traceId, traceName, traceDate, traceAuthorId, traceDescription,
                                     transitDateTime, width, height, length, closeDate, frid, shipperId);
        }

        /// <summary>
        /// Maps every remaining row into a list, in the order the procedure returns them. It starts
        /// from the reader's current position, so the callers pass a freshly executed reader; a
        /// result with no rows gives an empty list, not null. The reader is left open, and each
        /// caller closes it.
        /// </summary>
        public static List<Consolidation> GetCollectionFromReader(SqlDataReader reader)
        {
            //Converts Collection
            List<Consolidation> list = new List<Consolidation>();
            while (reader.Read())
            {
                list.Add(GetFromReader(reader));
            }
            return list;
        }

        /// <summary>
        /// Links a consolidation to a special marking chosen by its SpecialMarkingTypes value. The
        /// marking record is looked up first to get its database ID, then
        /// ConsolidationInSpecialMarkingAdd runs with the consolidation ID and that marking ID.
        /// </summary>
        public static void AddSpecialMarking(int id, SpecialMarkingTypes type, int updateUserId)
        {
            // This lookup runs before the connection opens and outside the try block, so an
            // exception from it reaches the caller unwrapped. If it returns null, reading csm.ID
            // inside the try fails and surfaces as the wrapped Exception.
            ConsolidationSpecialMarking csm = ConsolidationSpecialMarkingManager.GetByArticul(type);
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationInSpecialMarkingAdd", conn))
            {
                // Open is called before the try, so a failure to connect is not caught below and
                // reaches the caller as the original exception; the same holds in every method
                // here.
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ConsolidationID", id);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@SpecialMarkingID", csm.ID);
                    // The affected-row count from ExecuteNonQuery is ignored, so a call that
                    // changes no row still returns normally.
                    dbcmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The caller gets a plain Exception with the same message; neither the
                    // original exception type nor the original as InnerException is passed on.
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Closing here and again through the using block's Dispose does no harm, since
                    // Close on an already closed SqlConnection does nothing.
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Removes the link between a consolidation and a special marking through
        /// ConsolidationInSpecialMarkingDel. Unlike AddSpecialMarking, the marking is given by its
        /// database ID rather than its type, so no lookup happens first.
        /// </summary>
        public static void DelSpecialMarking(int consolidationId, int specialMarkingId, int updateUserId)
        {
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationInSpecialMarkingDel", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ConsolidationID", consolidationId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@SpecialMarkingID", specialMarkingId);
                    dbcmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Stores a FRID value on the consolidation with the given ID through ConsolidationAddFRID;
        /// GetFromReader reads it back from the FRID column, and Upd has no FRID parameter, so this
        /// is the only writer of that value here.
        /// </summary>
        public static void AddFRID(int id, int frId)
        {
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationAddFRID", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The consolidation key is sent as @ID here, not @ConsolidationID as in the
                    // special marking procedures.
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ID", id);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@FRID", frId);
                    dbcmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        //=========================================
        public static int Add(string sealNumber, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope,
            double weight, int numberOfSeats, int storekeeperID, string description, int agentId, int? carrierId, int? routeTypeId,
            double? price, int? deliveryTimeMin, int? deliveryTimeMax,
            List<Bill> billsInConsolidation, int currUserId, double width, double height, double length)
        {
            // Creates a consolidation and returns the value ConsolidationAdd gives through its
            // RETURN statement. The status is not a parameter: the status with articul create in
            // the Consolidation scope is looked up here, before the try, and every new record gets
            // its ID. Tariff, trace, carrier bill, transit and close date values are not sent at
            // all, and Upd carries those later.
            Status st = StatusManager.GetByArticul("create", StatusScope.Consolidation);
            string description_ = null;
            // An empty description is sent as null; a non-empty one is sent as is, and a null
            // argument stays null. Example: "" gives null, and "fragile" gives "fragile".
            if (description != string.Empty) description_ = description;
            // Scopes are converted to strings before the connection opens, so an exception from
            // this conversion is not wrapped by the catch.
            string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
            // The initial 0 can never be returned: on an exception the method throws instead. Any
            // result the caller sees, including 0, therefore comes from the procedure.
            int ret = 0;
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationAdd", conn)) //Creating CMD object
            {
                conn.Open(); //Opening connection
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@SealNumber", sealNumber);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Weight", weight);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@NumberOfSeats", numberOfSeats);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StorekeeperID", storekeeperID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Description", description_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", st.ID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@AgentID", agentId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@CarrierID", carrierId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@RouteTypeID", routeTypeId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Price", price);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DeliveryTimeMin", deliveryTimeMin);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DeliveryTimeMax", deliveryTimeMax);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Width", width);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Height", height);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Length", length);
                    // The parameter's name is only a key for reading it back; Direction
                    // ReturnValue is what binds it to the procedure's RETURN value, and it is
                    // added after the inputs.
                    dbcmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    // No rows are read; the return value is filled once ExecuteNonQuery completes.
                    // The int cast below fails if the value is not an int, and that error is
                    // wrapped by the catch like any other.
                    dbcmd.ExecuteNonQuery();
                    //-----------Getting return value
                    ret = (int)dbcmd.Parameters["RETURN_VALUE"].Value;
                }
                catch (Exception e) //Catching errors
                {
                    throw new Exception(e.Message); //Re-throwing error as our own
                }
                finally
                {
                    conn.Close(); //Closing connection
                }
            }
            return ret;
        }

        //Same as Add, only we are updating
        public static void Upd(int id, string sealNumber, int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope,
            double weight, int numberOfSeats, int storekeeperID, string description, int statusId, int updateUserId,
            int agentId, int? carrierId, int? routeTypeId, double? price,
            int? deliveryTimeMin, int? deliveryTimeMax, int? minWeight, double? minWeightPrice, double? step, double? stepPrice,
            string carrierBillId, int? prevStatusId, int? traceId, DateTime? traceDate,
            int? traceAuthorId, string traceDescription, DateTime? transitDateTime, double width, double height, double length, DateTime? closeDate, int? shipperId)
        {
            // Sends every field of a consolidation to ConsolidationUpd in one call and returns
            // nothing. The parameter set mirrors the columns read in GetFromReader, except for the
            // display names, status details, CreateDate and FRID. Each value goes to the procedure
            // exactly as given, so a caller changing one field still passes all the others.
            string traceDescription_ = null;
            // traceDescription, carrierBillId and description follow the same rule as in Add:
            // empty becomes null, and anything else, null included, passes through. This undoes
            // the null-to-empty step in GetFromReader.
            if (traceDescription != string.Empty) traceDescription_ = traceDescription;
            string carrierBillId_ = null;
            if (carrierBillId != string.Empty) carrierBillId_ = carrierBillId;
            string description_ = null;
            if (description != string.Empty) description_ = description;
            // Scope conversion happens before Open, outside the try, like the status lookup in
            // Add.
            string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
            string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationUpd", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ID", id);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@SealNumber", sealNumber);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Weight", weight);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@NumberOfSeats", numberOfSeats);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StorekeeperID", storekeeperID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Description", description_);
                    // Unlike Add, the status ID comes from the caller, as does PrevStatusID; no
                    // lookup or check of either happens here.
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", statusId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@AgentID", agentId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@CarrierID", carrierId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@RouteTypeID", routeTypeId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Price", price);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DeliveryTimeMin", deliveryTimeMin);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DeliveryTimeMax", deliveryTimeMax);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@MinWeight", minWeight);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@MinWeightPrice", minWeightPrice);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Step", step);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StepPrice", stepPrice);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@CarrierBillID", carrierBillId_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PrevStatusID", prevStatusId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@TraceID", traceId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@TraceDate", traceDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@TraceAuthorID", traceAuthorId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@TraceDescription", traceDescription_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@TransitDateTime", transitDateTime);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Width", width);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Height", height);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@Length", length);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@CloseDate", closeDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ShipperID", shipperId);
                    dbcmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the consolidation that ConsolidationGetByID yields for the ID, or null when the
        /// procedure returns no rows. If several rows come back, only the first is mapped.
        /// </summary>
        public static Consolidation GetByID(int id)
        {
            Consolidation item = null;
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByID", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@ID", id);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    // HasRows and Read both guard the mapping; with no rows item stays null, and
                    // that null is what the caller receives.
                    if (reader.HasRows)
                    {
                        if (reader.Read())
                        {
                            item = GetFromReader(reader);
                        }
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return item;
        }

        //Same as GetByID, but searches by StatusID
        public static List<Consolidation> GetByStatusID(int statusId)
        {
            // Returns the rows that ConsolidationGetByStatusID gives for the status ID, mapped by
            // GetCollectionFromReader; no match gives an empty list.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByStatusID", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", statusId);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    // The empty list created above is replaced here. If mapping throws, the method
                    // throws too, so the returned list always comes from the reader.
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        //Same as GetByID, but searches by StorekeeperID
        public static List<Consolidation> GetByStorekeeperID(int storekeeperId)
        {
            // Same pattern with the storekeeper ID as the only parameter, through
            // ConsolidationGetByStorekeeperID.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByStorekeeperID", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StorekeeperID", storekeeperId);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        //Same as GetByID, but searches by StorekeeperID and Status
        public static List<Consolidation> GetByStorekeeperIDAndStatus(int storekeeperId, int statusId)
        {
            // Sends both the storekeeper ID and the status ID to
            // ConsolidationGetByStorekeeperIDAndStatus in a single call.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByStorekeeperIDAndStatus", conn))
            {
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StorekeeperID", storekeeperId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", statusId);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }

        //For Forwarder
        public static List<Consolidation> GetByPlaceFromAndPlaceToAndStatus(int placeFromId, RegionsBindingScope placeFromScope,
            int placeToId, RegionsBindingScope placeToScope, int statusId)
        {
            // Filters by origin, destination and status through
            // ConsolidationGetByPlaceFromAndPlaceToAndStatus. Each place is passed as an ID
            // together with its scope string, the same pairing read from the
            // PlaceFromID/PlaceFromScope and PlaceToID/PlaceToScope columns.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceFromAndPlaceToAndStatus", conn))
            {
                // The scope strings are built inside the using block but before Open, so a
                // conversion error escapes unwrapped, as a connection failure does.
                string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", statusId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        /// <summary>
        /// Same as GetByPlaceFromAndPlaceToAndStatus, with the agent ID as an extra parameter to
        /// its own procedure.
        /// </summary>
        public static List<Consolidation> GetByPlaceFromAndPlaceToAndStatusAndAgent(int placeFromId, RegionsBindingScope placeFromScope,
            int placeToId, RegionsBindingScope placeToScope, int statusId, int agentId)
        {
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceFromAndPlaceToAndStatusAndAgent", conn))
            {
                string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StatusID", statusId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@AgentID", agentId);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        //For Forwarder
        public static List<Consolidation> GetByPlaceFromAndPlaceTo(int placeFromId, RegionsBindingScope placeFromScope,
            int placeToId, RegionsBindingScope placeToScope)
        {
            // Origin and destination only, with no status filter, through
            // ConsolidationGetByPlaceFromAndPlaceTo.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceFromAndPlaceTo", conn))
            {
                string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        /// <summary>
        /// Fetches consolidations for a storekeeper journal view. Its inputs are a date range, one
        /// place with its scope, a row-number range, and strings carrying allowed status IDs,
        /// search text and the user's agent IDs, plus the storekeeper and a sort key. How the
        /// strings are parsed and how the single place is matched is decided by the procedure.
        /// </summary>
        public static List<Consolidation> GetByPlaceFromAndPlaceTo_StorekeeperJournal(DateTime dateFrom, DateTime dateTo,
            int placeID, RegionsBindingScope placeScope, int? rowNumberStart, int? rowNumberEnd,
            string avaliableStatusIDsStr, string searchStr, string userAgentsIDsStr, int storekeeperId, string orderBy)
        {
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceFromAndPlaceTo_StorekeeperJournal", conn))
            {
                string placeScope_ = RegionsBindingScopeManager.GetScopeString(placeScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DateFrom", dateFrom);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@DateTo", dateTo);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceID", placeID);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceScope", placeScope_);
                    // Both row-number bounds are nullable and are sent as given; the meaning of a
                    // null bound is left to the procedure.
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@RowNumberStart", rowNumberStart);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@RowNumberEnd", rowNumberEnd);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@AvaliableStatusIDsStr", avaliableStatusIDsStr);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@SearchStr", searchStr);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@UserAgentsIDsStr", userAgentsIDsStr);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@StorekeeperID", storekeeperId);
                    // orderBy is upper-cased before sending, so callers may use any case: "Weight"
                    // arrives as "WEIGHT". A null orderBy throws NullReferenceException here,
                    // which the catch wraps like a database error.
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@OrderBy", orderBy.ToUpper());
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
        /// <summary>
        /// Lists the consolidations for one origin place, given as an ID and scope, through
        /// ConsolidationGetByPlaceFrom.
        /// </summary>
        public static List<Consolidation> GetByPlaceFrom(int placeFromId, RegionsBindingScope placeFromScope)
        {
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceFrom", conn))
            {
                string placeFromScope_ = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromID", placeFromId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceFromScope", placeFromScope_);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }

        //For Payment
        public static List<Consolidation> GetByPlaceTo(int placeToId, RegionsBindingScope placeToScope)
        {
            // Destination counterpart of GetByPlaceFrom, sending the destination ID and scope
            // string to ConsolidationGetByPlaceTo.
            List<Consolidation> list = new List<Consolidation>();
            using (SqlConnection conn = new SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (SqlCommand dbcmd = new SqlCommand("ConsolidationGetByPlaceTo", conn))
            {
                string placeToScope_ = RegionsBindingScopeManager.GetScopeString(placeToScope);
                conn.Open();
                try
                {
                    dbcmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToID", placeToId);
                    DaltaNia.Utils.SqlFunctions.SetParam(dbcmd, "@PlaceToScope", placeToScope_);
                    SqlDataReader reader = dbcmd.ExecuteReader();
                    list = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return list;
        }
    }
}
