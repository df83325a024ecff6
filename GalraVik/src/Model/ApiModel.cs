/*
 * Turns an API request into a JSON response string. Eval requires login, password and command,
 * authenticates the user, and only then may look up an earlier response in the process-wide cache
 * under the request's CacheKey. On a miss it dispatches on the upper-cased command to a manager,
 * passing AddToCache so the manager can store its own result. ApiModelEvalException failures
 * become an error response, and the resulting response is serialized.
 */
using System;
using GalraVik.Data;
using GalraVik.Manager;
using Newtonsoft.Json;
using DaltaNia.Data;
using GalraVik.AspnetDB;
using System.Runtime.Caching;

namespace GalraVik.Model
{
  public class ApiModel
  {
    /// <summary>
    /// Points at MemoryCache.Default, so every ApiModel instance reads and writes the same entries.
    /// </summary>
    MemoryCache Cache;

    public ApiModel()
    {
      Cache = MemoryCache.Default;
    }

    protected void AddToCache(ApiRequest req, ApiResponse resp)
    {
      CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
      // Sliding expiration: an entry is dropped after one hour without being read.
      cacheItemPolicy.SlidingExpiration = new TimeSpan(1, 0, 0);
      // MemoryCache.Add keeps an existing entry for the same key rather than replacing it.
      Cache.Add(req.CacheKey, resp, cacheItemPolicy);
    }

    protected ApiResponse ReadFromCache(ApiRequest req)
    {
      object resp = Cache.Get(req.CacheKey);
      if (resp != null)
      {
        ApiResponse apiResp = resp as ApiResponse;
        // The flag is set on the instance held in the cache, so it stays true there.
        apiResp.IsCachedData = true;
        return apiResp;
      }
      else
      {
        return null;
      }
    }

    public string Eval(ApiRequest req)
    {
      ApiResponse resp = null;
      try
      {

        //проверка параметров и авторизация
        if (String.IsNullOrEmpty(req.Login) || String.IsNullOrEmpty(req.Password) ||
          String.IsNullOrEmpty(req.Command))
        {
          throw new ApiModelEvalException(ApiResponseError.InvalidRequestFormat);
        }

        // Login happens before the cache lookup, so cached responses are served only to
        // authenticated users.
        User loginUser = new AspnetDBManager().TryToLogin(req.Login, req.Password);
        if (loginUser == null)
        {
          throw new ApiModelEvalException(ApiResponseError.AuthorizationError);
        }

        //заглядываем в кэш
        if (req.AllowCaching)
        {
          resp = ReadFromCache(req);
        }

        //запрос не был закэширован - запускаем на выполнение
        if (resp == null)
        {
          // Upper-casing makes command matching case-insensitive, e.g. "placeSearch" selects
          // PLACESEARCH.
          switch (req.Command.ToUpper())
          {
            #region placeManager
            case "PLACESEARCH":
              resp = new ApiPlaceManager(AddToCache).PlaceSearch(req);
              break;
            case "PLACEGETALL":
              resp = new ApiPlaceManager(AddToCache).PlaceGetAll(req);
              break;
            #endregion placeManager

            #region contragentManager
            case "CONTRAGENTGETALL":
              // Contragent and service commands also receive the logged-in user.
              resp = new ApiContragentManager(AddToCache).ContragentGetAll(req, loginUser);
              break;
            case "CONTRAGENTPROJECTSGETBYCONTRAGENTID":
              resp = new ApiContragentManager(AddToCache).ContragentProjectsGetByContragentID(req, loginUser);
              break;
            #endregion contragentManager

            #region miscManager
            case "CARGOTYPEGETALL":
              resp = new ApiMiscManager(AddToCache).CargoTypeGetAll(req);
              break;
            case "PAYTYPEGETALL":
              resp = new ApiMiscManager(AddToCache).PayTypeGetAll(req);
              break;
            #endregion miscManager

            #region serviceManager
            case "SERVICEGETALLBYCONTRAGENTID":
              resp = new ApiServiceManager(AddToCache).ServiceGetAllByContragentID(req, loginUser);
              break;
            case "SERVICECOMPUTETARIFF":
              resp = new ApiServiceManager(AddToCache).ServiceComputeTariff(req, loginUser);
              break;
            #endregion serviceManager
            default:
              resp = new ApiResponse(ApiResponseError.CommandNotFound, null);
              break;
          }
        }
      }
      catch (ApiModelEvalException ex)
      {
        // Carries the error code and, where set, the name of the offending parameter.
        resp = new ApiResponse(ex.Error, ex.ParameterName);
      }

      string result = JsonConvert.SerializeObject(resp);

      return result;
    }

    /// <summary>
    /// функция для вычисления строки запроса из объекта
    /// для вычисления хэша запроса
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    public string GetRequestString(ApiRequest req)
    {
      try
      {
        return JsonConvert.SerializeObject(req);
      }
      catch
      {
        // A request that fails to serialize yields null rather than an exception.
        return null;
      }
    }
  }
}
