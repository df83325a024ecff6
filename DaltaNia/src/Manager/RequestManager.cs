namespace DaltaNia.Manager {
internal class RequestManager {
    /// <summary>
    /// Builds one Request from the row the reader is currently on. The caller must already have
    /// called Read and got true, because this method never moves the reader. When
    /// maxrequestfencetimeconstant is null, it looks up the MaxRequestFenceTime constant through
    /// ConstantsManager. Passing the value in, as GetCollectionFromReader does, saves one lookup
    /// per row. Whatever value ends up here goes unchanged into the Request constructor.
    /// </summary>
    public static DaltaNia.Data.Request GetFromReader (System.Data.SqlClient.SqlDataReader reader, System.Nullable<int> maxrequestfencetimeconstant = null)
    {
        // After this branch the parameter always has a value, which lets the constructor call
        // below read .Value without a check. GetById reaches this branch by passing null
        // explicitly.
        if (!maxrequestfencetimeconstant.HasValue)
            maxrequestfencetimeconstant = System.Convert.ToInt32(ConstantsManager.GetByArticul(DaltaNia.Data.ConstantsArticul.MaxRequestFenceTime).Value);

        // Each result column gets one local. The local's type, nullable or not, decides which
        // ReaderGet overload the out argument binds to, so changing a local's type changes how
        // that column is read.
        System.Nullable<double> approximateWeight;
        System.Nullable<System.DateTime> updateStatusDate;
        string senderName;
        string lastExecuteStatus;
        int id;
        System.Nullable<int> clientID;
        string clientName;
        System.DateTime createDate;
        int placeFromID;
        string placeFromScopeString;
        string fromName;
        int statusID;
        string statusName;
        string statusColorName;
        int userID;
        int companyID;
        string companyName;
        string contactAddress;
        string contactName;
        string contactPhone;
        string contactEMail;
        string description;
        System.DateTime loadingDateTime;
        bool isHighPriority;
        bool statusIsTrace;
        string statusArticul;
        bool statusIsActive;
        System.Nullable<int> prevStatusID;
        System.Nullable<int> traceID;
        string traceName;
        System.Nullable<System.DateTime> traceDate;
        System.Nullable<int> traceAuthorId;
        string traceDescription;
        System.Nullable<int> agentID;
        string agentName;
        System.Nullable<int> frID;

        // These column names are the contract with every stored procedure in this class whose
        // reader ends up here. All the Get methods below send their readers through this method,
        // so renaming a column in one procedure's result set affects this whole list.
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ApproximateWeight", out approximateWeight);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "UpdateStatusDate", out updateStatusDate);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "SenderName", out senderName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "LastExecuteStatus", out lastExecuteStatus);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ID", out id);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ClientID", out clientID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ClientName", out clientName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CreateDate", out createDate);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceFromID", out placeFromID);
        // PlaceFromScope arrives as a string. It is turned into a RegionsBindingScope below, after
        // all columns have been read.
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PlaceFromScope", out placeFromScopeString);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "FromName", out fromName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusID", out statusID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusName", out statusName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusColor", out statusColorName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "UserID", out userID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CompanyID", out companyID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "CompanyName", out companyName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ContactAddress", out contactAddress);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ContactName", out contactName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ContactPhone", out contactPhone);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "ContactEMail", out contactEMail);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "Description", out description);
        // LoadingDateTime is read into a non-nullable DateTime, while Add and Upd accept a
        // nullable one. How a NULL in this column is handled depends on that ReaderGet overload.
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "LoadingDateTime", out loadingDateTime);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "IsHighPriority", out isHighPriority);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusIsTrace", out statusIsTrace);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusArticul", out statusArticul);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "StatusIsActive", out statusIsActive);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "PrevStatusID", out prevStatusID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceID", out traceID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceName", out traceName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceDate", out traceDate);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceAuthorId", out traceAuthorId);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "TraceDescription", out traceDescription);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "AgentID", out agentID);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "AgentName", out agentName);
        DaltaNia.Utils.SqlFunctions.ReaderGet(reader, "FRID", out frID);

        // The status color is read by name as StatusManager reads it.
        System.Drawing.Color statusColor = StatusManager.GetColor(statusColorName);
        // RegionsBindingScopeManager turns the stored scope string into a RegionsBindingScope
        // here. In the write and filter methods, its GetScopeString goes the other way to fill the
        // scope parameters, so the two must agree on the string form.
        RegionsBindingScope placeFromScope = RegionsBindingScopeManager.GetScope(placeFromScopeString);

        // Null phone, e-mail, description and trace description become empty strings, so these
        // four are non-null text in every Request built here. Contact address, contact name,
        // company name, sender name and the other strings pass through as read, null included.
        if (contactPhone == null)
            contactPhone = string.Empty;
        if (contactEMail == null)
            contactEMail = string.Empty;
        if (description == null)
            description = string.Empty;
        // Only an empty client name is replaced with the fixed label. A null clientName is not
        // equal to string.Empty, so it stays null.
        if (clientName == string.Empty)
            clientName = "Частное лицо";
        if (traceDescription == null)
            traceDescription = string.Empty;

        // The constructor takes its arguments by position, and many neighbouring ones share a type
        // (several strings, several int?), so a swapped pair here still compiles. Check the
        // Request constructor's order when adding or moving a field. Note that
        // maxrequestfencetimeconstant sits between senderName and agentID rather than next to the
        // other read values.
        return new DaltaNia.Data.Request(id, clientID, clientName, createDate, placeFromID, placeFromScope, fromName,
            statusID, statusName, statusColor, userID, companyID, companyName, contactAddress, contactName, contactPhone,
            contactEMail, description, loadingDateTime, isHighPriority, statusIsTrace, statusArticul, statusIsActive,
            prevStatusID, traceID, traceName, traceDate, traceAuthorId, traceDescription, lastExecuteStatus, senderName,
            maxrequestfencetimeconstant.Value, agentID, agentName, updateStatusDate, frID, approximateWeight);
    }

    /// <summary>
    /// Reads every remaining row, so the reader must come fresh from ExecuteReader and not be
    /// advanced yet. The fence-time constant is fetched once for the whole set and passed to each
    /// GetFromReader call. With 200 rows that is one ConstantsManager lookup instead of 200. An
    /// empty result set returns an empty list, not null.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetCollectionFromReader (System.Data.SqlClient.SqlDataReader reader)
    {
        // This lookup runs before the loop, so it happens even when no rows follow.
        int maxRequestFenceTime = System.Convert.ToInt32(ConstantsManager.GetByArticul(DaltaNia.Data.ConstantsArticul.MaxRequestFenceTime).Value);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        // Each Read moves to the next row before GetFromReader runs, which meets its requirement
        // that the reader already sit on a row.
        while (reader.Read())
            result.Add(GetFromReader(reader, maxRequestFenceTime));
        return result;
    }

    /// <summary>
    /// Inserts a request through the RequestAdd stored procedure and returns that procedure's
    /// integer return value. Optional text fields are first reduced to null, so the procedure gets
    /// NULL instead of blank text. Each call opens and closes its own connection; nothing is shared
    /// between calls.
    /// </summary>
    public static int Add (System.Nullable<int> clientID, int placeFromID, RegionsBindingScope placeFromScope, int statusID, int userID, int companyID, string contactAddress, string contactName, string contactPhone, string contactEMail, string description, System.Nullable<System.DateTime> loadingDateTime, bool isHighPriority, string senderName, System.Nullable<double> approximateWeight, System.Nullable<int> agentId)
    {
        // Description, and the phone below, count as absent when null or whitespace only. For
        // example, "  " becomes null, while " 12 " is kept as is, untrimmed.
        string descriptionValue = null;
        if (description != null && description.Trim() != string.Empty)
            descriptionValue = description;

        string phoneValue = null;
        if (contactPhone != null && contactPhone.Trim() != string.Empty)
            phoneValue = contactPhone;

        // The e-mail test has no Trim, so only null and "" become null. A value of " " is sent as
        // it is.
        string emailValue = null;
        if (contactEMail != null && contactEMail != string.Empty)
            emailValue = contactEMail;

        // If execution throws, the method exits through that exception and never returns this
        // initial 0. A successful call replaces it with the procedure's value.
        int result = 0;
        // Computed before the connection opens, so any failure in converting the scope happens
        // outside the wrapping catch below. It surfaces as whatever GetScopeString throws.
        string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestAdd", conn))
        {
            // Open sits outside both try blocks. A failure to connect is therefore not rewrapped
            // by the catch and skips the explicit Close; the using statements still dispose the
            // connection and command.
            conn.Open();
            try
            {
                // The inner catch and outer finally form a pattern repeated in every database
                // method here. Any exception from building or running the command is rethrown as a
                // plain System.Exception carrying only the original message, so callers cannot
                // catch a SqlException or read its error number. The finally closes the connection
                // either way.
                try
                {
                    // The command text is only the procedure name, so this setting is what makes
                    // SqlClient execute it as a procedure call with the parameters attached.
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ClientID", clientID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusID", statusID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@UserID", userID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@CompanyID", companyID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactAddress", contactAddress);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactName", contactName);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactPhone", phoneValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactEMail", emailValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Description", descriptionValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@LoadingDateTime", loadingDateTime);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@IsHighPriority", isHighPriority);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@SenderName", senderName);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@AgentID", agentId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ApproximateWeight", approximateWeight);
                    // The return-value parameter is named RETURN_VALUE so that it can be read back
                    // by that name after execution. SqlClient fills it with the value of the
                    // procedure's RETURN statement.
                    cmd.Parameters.Add("RETURN_VALUE", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    result = (int)cmd.Parameters["RETURN_VALUE"].Value;
                }
                catch (System.Exception ex)
                {
                    // Only the message survives; the original exception type and stack trace are
                    // replaced.
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                // Both this Close and the Dispose from the using run. SqlClient allows Close on a
                // connection that is already closed.
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the FRID value of a request through RequestAddFRID. It uses the same open, wrap and
    /// close pattern as Add but reads no return value.
    /// </summary>
    public static void AddFRID (int id, int frId)
    {
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestAddFRID", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // @ID picks the request and @FRID is the value stored for it. Neither is
                    // checked here, so how an unknown id is handled is up to the procedure.
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", id);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@FRID", frId);
                    cmd.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Rewrites a request through RequestUpd. Every field is sent on each call: contact, place,
    /// status, the previous status, trace fields, agent, status update date and weight. Like Add,
    /// each call uses its own connection, and errors are rewrapped as plain exceptions.
    /// </summary>
    public static void Upd (int requestID, System.Nullable<int> clientID, int placeFromID, RegionsBindingScope placeFromScope, int statusID, int userID, int companyID, string contactAddress, string contactName, string contactPhone, string contactEMail, string description, System.Nullable<System.DateTime> loadingDateTime, bool isHighPriority, int editUserId, System.Nullable<int> prevStatusId, System.Nullable<int> traceId, System.Nullable<System.DateTime> traceDate, System.Nullable<int> traceAuthorId, string traceDescription, string senderName, System.Nullable<int> agentId, System.Nullable<System.DateTime> updateStatusDate, double approximateWeight)
    {
        // Only an exact empty string is turned into null here. A null stays null, while
        // whitespace-only text such as " " is sent unchanged. Description and phone below are
        // trimmed before their test.
        string traceDescriptionValue = null;
        if (traceDescription != string.Empty)
            traceDescriptionValue = traceDescription;

        // As in Add, this is computed before the connection opens, outside the wrapping catch.
        string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);

        // Same reduction as in Add: description and phone become null when blank after Trim,
        // e-mail only when null or "".
        string descriptionValue = null;
        if (description != null && description.Trim() != string.Empty)
            descriptionValue = description;

        string phoneValue = null;
        if (contactPhone != null && contactPhone.Trim() != string.Empty)
            phoneValue = contactPhone;

        string emailValue = null;
        if (contactEMail != null && contactEMail != string.Empty)
            emailValue = contactEMail;

        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestUpd", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // @ID selects the row to change. The remaining parameters repeat Add's set,
                    // minus @ApproximateWeight's nullability, plus the previous status, trace
                    // fields and status update date.
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", requestID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ClientID", clientID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusID", statusID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@UserID", userID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@CompanyID", companyID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactAddress", contactAddress);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactName", contactName);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactPhone", phoneValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ContactEMail", emailValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Description", descriptionValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@LoadingDateTime", loadingDateTime);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@IsHighPriority", isHighPriority);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PrevStatusID", prevStatusId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@TraceID", traceId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@TraceDate", traceDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@TraceAuthorID", traceAuthorId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@TraceDescription", traceDescriptionValue);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@SenderName", senderName);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@AgentID", agentId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@UpdateStatusDate", updateStatusDate);
                    // approximateWeight is a non-nullable double in this method, unlike in Add, so
                    // an update always sends a number. A caller with no weight must still pass
                    // one, for example 0.
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ApproximateWeight", approximateWeight);
                    cmd.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Loads the requests tied to one user through RequestGetByUserID. The reader goes to
    /// GetCollectionFromReader, which consumes every row with a single fence-time lookup. No rows
    /// give an empty list.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByUserID (int userID)
    {
        // Successful execution always replaces this list with the one GetCollectionFromReader
        // builds. On failure the method throws instead of returning it.
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByUserID", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@UserID", userID);
                    // The reader is closed explicitly once the collection is built, before the
                    // finally closes the connection. If building the collection throws, closing
                    // the connection in finally ends the reader.
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Passes both strings unchanged to RequestGetByContragentsAndStatuses. Their list format is
    /// not built here, so callers must produce whatever form that procedure parses. Compare
    /// GetByClientIDAndPlaceFromAndStatuses, which builds its status list from integers.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByContragentsAndStatuses (string contragents, string statuses)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByContragentsAndStatuses", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Contragents", contragents);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Statuses", statuses);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByUserIDAndStatus (int userID, int statusID)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByUserIDAndStatus", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@UserID", userID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@statusID", statusID);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a semicolon-separated status list from statusesIDs. It then filters by client, origin
    /// place and scope, and a loading date range. clientID may be null and is handed to SetParam as
    /// such.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByClientIDAndPlaceFromAndStatuses (System.Nullable<int> clientID, System.Collections.Generic.List<int> statusesIDs, int placeFromID, RegionsBindingScope placeFromScope, System.DateTime loadingDateTimeFrom, System.DateTime loadingDateTimeTo)
    {
        // Each id is appended followed by a semicolon. For [3, 5, 7] the string grows to "3;",
        // then "3;5;", then "3;5;7;", and the Substring below drops the last semicolon to give
        // "3;5;7". An empty list leaves "" and skips the trim, which keeps Substring from getting
        // a length of -1. A null list throws at the foreach, before any connection opens.
        string statuses = string.Empty;
        foreach (int statusId in statusesIDs)
            statuses = string.Concat(statuses, statusId, ";");
        if (statuses.Length > 0)
            statuses = statuses.Substring(0, statuses.Length - 1);

        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByClientIDAndPlaceFromAndStatuses", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    // Unlike most place-filtered methods here, the scope string is computed inside
                    // the try. A failure in GetScopeString is therefore rewrapped as a plain
                    // Exception, and the connection is closed by the finally.
                    string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ClientID", clientID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusesIDs", statuses);
                    // This procedure's place parameters are named @PlaceID and @PlaceScope, not
                    // @PlaceFromID and @PlaceFromScope as in the other methods.
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@LoadingDateTimeFrom", loadingDateTimeFrom);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@LoadingDateTimeTo", loadingDateTimeTo);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Requests of one client with one status at one origin place and scope. As in the previous
    /// method, the scope string is computed inside the wrapped block, and clientID may be null.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByClientIDAndStatusAndPlaceFrom (System.Nullable<int> clientID, int statusID, int placeFromID, RegionsBindingScope placeFromScope)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByClientIDAndStatusAndPlaceFrom", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ClientID", clientID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@statusID", statusID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", scope);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Requests from one origin place and scope within a date range, through RequestGetByPlaceFrom.
    /// Both dates are non-nullable here, so both bounds are always sent.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceFrom (int placeFromID, RegionsBindingScope placeFromScope, System.DateTime startDate, System.DateTime endDate)
    {
        string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceFrom", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StartDate", startDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@EndDate", endDate);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Requests between an origin and a destination, each with its own scope converted separately.
    /// Both dates are nullable here, unlike in GetByPlaceFrom and GetByPlaceTo, and a null goes to
    /// SetParam unchanged.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceFromAndPlaceTo (int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, System.Nullable<System.DateTime> startDate, System.Nullable<System.DateTime> endDate)
    {
        string fromScope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
        string toScope = RegionsBindingScopeManager.GetScopeString(placeToScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceFromAndPlaceTo", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", fromScope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", toScope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StartDate", startDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@EndDate", endDate);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Same origin and destination pair as the previous method, but filtered by one status instead
    /// of a date range.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceFromAndPlaceToAndStatus (int placeFromID, RegionsBindingScope placeFromScope, int placeToID, RegionsBindingScope placeToScope, int statusID)
    {
        string fromScope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
        string toScope = RegionsBindingScopeManager.GetScopeString(placeToScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceFromAndPlaceToAndStatus", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", fromScope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", toScope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusID", statusID);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceTo (int placeToID, RegionsBindingScope placeToScope, System.DateTime startDate, System.DateTime endDate)
    {
        string scope = RegionsBindingScopeManager.GetScopeString(placeToScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceTo", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StartDate", startDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@EndDate", endDate);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetAvaliableToAgentInvoice (int agentId, System.DateTime from, System.DateTime to)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetAvaliableToAgentInvoice", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@AgentID", agentId);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@DateFrom", from);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@DateTo", to);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Takes placeFromID, then statusId, then the scope, an order that differs from
    /// GetByClientIDAndStatusAndPlaceFrom. Both ids are int, so swapped arguments compile and
    /// quietly query the wrong place and status.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceFromAndStatus (int placeFromID, int statusId, RegionsBindingScope placeFromScope)
    {
        string scope = RegionsBindingScopeManager.GetScopeString(placeFromScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceFromAndStatus", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromID", placeFromID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceFromScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusID", statusId);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// The destination-side counterpart of GetByPlaceFromAndStatus, with the same order of two ints
    /// followed by the scope.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByPlaceToAndStatus (int placeToID, int statusId, RegionsBindingScope placeToScope)
    {
        string scope = RegionsBindingScopeManager.GetScopeString(placeToScope);
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByPlaceToAndStatus", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToID", placeToID);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@PlaceToScope", scope);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StatusID", statusId);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Passes the statuses string unchanged to RequestGetByStatuses. This method applies no other
    /// filter, so which rows come back is decided entirely by the procedure.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByStatuses (string statuses)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByStatuses", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Statuses", statuses);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// The procedure called is RequestGetByStatusesAndCreateDateInterval, whose name differs from
    /// this method's, so searching for the method name will not find the procedure. The statuses
    /// string is passed unchanged, as in GetByStatuses.
    /// </summary>
    public static System.Collections.Generic.List<DaltaNia.Data.Request> GetByStatusesAndDateInterval (string statuses, System.DateTime startDate, System.DateTime endDate)
    {
        System.Collections.Generic.List<DaltaNia.Data.Request> result = new System.Collections.Generic.List<DaltaNia.Data.Request>();
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByStatusesAndCreateDateInterval", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@Statuses", statuses);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@StartDate", startDate);
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@EndDate", endDate);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    result = GetCollectionFromReader(reader);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Returns one request, or null when RequestGetByID yields no row, so a missing id does not
    /// throw. Only the first row is read, even if the procedure returns more.
    /// </summary>
    public static DaltaNia.Data.Request GetById (int id)
    {
        DaltaNia.Data.Request result = null;
        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("RequestGetByID", conn))
        {
            conn.Open();
            try
            {
                try
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@ID", id);
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    // HasRows is checked before Read, though Read alone returns false on an empty
                    // set. Either way, result stays null for an id with no row.
                    if (reader.HasRows && reader.Read())
                        result = GetFromReader(reader, null);
                    reader.Close();
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        return result;
    }
}
}
