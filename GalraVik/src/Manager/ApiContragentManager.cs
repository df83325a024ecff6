/*
 * Serves the contragent commands for an authenticated user. The project lookup reads CONTRAGENTID,
 * parses it, and checks that the user owns that contragent before loading its projects. Each
 * failure is thrown as ApiModelEvalException and turned into an error response in one catch. Only
 * successful responses go to the optional cache delegate, which the caller passes in at
 * construction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Model;
using GalraVik.Data;
using GalraVik.Model;

namespace GalraVik.Manager
{
  class ApiContragentManager
  {
    /// <summary>
    /// The caller's cache hook receives the request and the response; when it is null, nothing is
    /// cached.
    /// </summary>
    public delegate void AddToCacheDelegate(ApiRequest req, ApiResponse resp);

    protected AddToCacheDelegate _addToCache;

    public ApiContragentManager(AddToCacheDelegate addToCacheMethod)
    {
      this._addToCache = addToCacheMethod;
    }

    public ApiResponse ContragentProjectsGetByContragentID(ApiRequest req, User currentUser)
    {
      ApiResponse resp;

      try
      {
        String contragentIdStr = String.Empty;
        try
        {
          // The key match ignores case. Single throws if Parameters is null, or if zero or several
          // keys match (for example "ContragentId" and "CONTRAGENTID"). A null value throws on
          // ToString. The catch maps every one of these cases to ParameterNotFound.
          KeyValuePair<String, Object> parameter = req.Parameters.Single(p => p.Key.ToUpper() == "CONTRAGENTID");
          contragentIdStr = parameter.Value.ToString();
        }
        catch
        {
          throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "CONTRAGENTID");
        }

        Int32 contragentId = 0;
        try
        {
          // "42" gives 42. "abc", an empty string, or a value outside Int32 range throws here and
          // is reported as IncorrectParameterFormat.
          contragentId = Convert.ToInt32(contragentIdStr);
        }
        catch
        {
          throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "CONTRAGENTID");
        }

        List<Contragent> contragents = ContragentModel.GetByUserId(currentUser.UserID, ContragentType.All, false, false);
        // The rights check: the ID must be in the list of contragents returned for the current
        // user, or InsufficientRights is thrown.
        if (contragents.Find(p => p.ID == contragentId) != null)
        {
          resp = new ApiResponse(new Dictionary<String, Object>()
          {
            { "ContragentProjects", ContragentModel.ContragentProjectGetByContragentID(contragentId) }
          });
          
          if (this._addToCache != null)
          {
            this._addToCache(req, resp);
          }
        }
        else
        {
          throw new ApiModelEvalException(ApiResponseError.InsufficientRights, "CONTRAGENTID");
        }
      }
      catch (ApiModelEvalException e)
      {
        // The parameter name becomes the error description, so the client learns which parameter
        // failed.
        resp = new ApiResponse(e.Error, e.ParameterName);
      }

      return resp;
    }

    /// <summary>
    /// Needs no parameters and has no failure path of its own, so when a cache hook is set the
    /// result is always cached.
    /// </summary>
    public ApiResponse ContragentGetAll(ApiRequest req, User currentUser)
    {
      ApiResponse resp = new ApiResponse(new Dictionary<String, Object>()
      {
        { "Contragents", ContragentModel.GetByUserId(currentUser.UserID, ContragentType.All, false, false) }
      });

      if (this._addToCache != null)
      {
        this._addToCache(req, resp);
      }

      return resp;
    }
  }
}
