/*
 * Returns the full cargo-type and pay-type lists as data responses. Each list is wrapped under one
 * key and handed to the optional cache hook before it is returned.
 */
using DaltaNia.Manager;
using GalraVik.Data;

namespace GalraVik.Manager
{
  class ApiMiscManager
  {
    public delegate void AddToCacheDelegate(ApiRequest req, ApiResponse resp);

    protected AddToCacheDelegate _addToCache;

    public ApiMiscManager(AddToCacheDelegate addToCacheMethod)
    {
      this._addToCache = addToCacheMethod;
    }

    public ApiResponse CargoTypeGetAll(ApiRequest req)
    {
      ApiResponse resp = new ApiResponse(new System.Collections.Generic.Dictionary<string, object>()
      {
        { "CargoTypes", CargoTypeManager.GetAll(false) }
      });

      // A null hook means no caching; the response is still returned.
      if (this._addToCache != null)
      {
        this._addToCache(req, resp);
      }

      return resp;
    }

    public ApiResponse PayTypeGetAll(ApiRequest req)
    {
      ApiResponse resp = new ApiResponse(new System.Collections.Generic.Dictionary<string, object>()
      {
        { "PayTypes", PayTypeManager.GetAll(false) }
      });

      if (this._addToCache != null)
      {
        this._addToCache(req, resp);
      }

      return resp;
    }
  }
}
