/*
 * Returns place data (countries, regions, cities), either all of it or filtered by a search
 * string. Each list is added under its key only when it is non-empty, so clients must treat a
 * missing key as no results. Successful responses go to the optional cache hook. A missing
 * SEARCHSTRING gives an uncached error response.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Manager;
using GalraVik.Data;

namespace GalraVik.Manager
{
  class ApiPlaceManager
  {
    public delegate void AddToCacheDelegate(ApiRequest req, ApiResponse resp);

    protected AddToCacheDelegate _addToCache;

    public ApiPlaceManager(AddToCacheDelegate addToCacheMethod)
    {
      this._addToCache = addToCacheMethod;
    }

    public ApiResponse PlaceGetAll(ApiRequest req)
    {
      Dictionary<String, Object> returnDictionary = new Dictionary<String, Object>();

      //Загрузка всех стран
      List<Country> countries = CountryManager.GetAll(false);
      if (countries.Count > 0)
      {
        returnDictionary.Add("Countries", countries);
      }

      //Загрузка всех регионов
      List<Region> regions = RegionManager.GetByCountryId(null, false);
      if (regions.Count > 0)
      {
        returnDictionary.Add("Regions", regions);
      }

      //Загрузка всех городов
      List<City> cities = new List<City>();
      // Cities are gathered per country, with one query per country, so cities of a country that
      // is not returned above are not included.
      foreach (Country country in countries)
      {
        cities.AddRange(CityManager.GetByCountryId(country.ID, false));
      }
      if (cities.Count > 0)
      {
        returnDictionary.Add("Cities", cities);
      }

      ApiResponse resp = new ApiResponse(returnDictionary);

      if (this._addToCache != null)
      {
        this._addToCache(req, resp);
      }

      return resp;
    }

    public ApiResponse PlaceSearch(ApiRequest req)
    {
      ApiResponse resp = null;

      String searchString = String.Empty;
      try
      {
        // Single needs exactly one key that matches with case ignored. A null Parameters, a
        // missing or duplicated key, or a null value all land in the catch.
        KeyValuePair<String, Object> parameter = req.Parameters.Single(p => p.Key.ToUpper() == "SEARCHSTRING");
        searchString = parameter.Value.ToString();
      }
      catch
      {
        resp = new ApiResponse(ApiResponseError.ParameterNotFound, "SEARCHSTRING");
      }

      // A null resp means the parameter was read. The search runs only then, so an error response
      // is never cached.
      if (resp == null)
      {
        Dictionary<String, Object> returnDictionary = new Dictionary<String, Object>();

        //Загрузка всех стран по подстроке
        List<Country> countries = CountryManager.Search(searchString, false);
        if (countries.Count > 0)
        {
          returnDictionary.Add("Countries", countries);
        }

        //Загрузка всех регионов по подстроке
        List<Region> regions = RegionManager.Search(searchString, false);
        if (regions.Count > 0)
        {
          returnDictionary.Add("Regions", regions);
        }

        //Загрузка всех городов по подстроке
        List<City> cities = CityManager.Search(searchString, false);
        if (cities.Count > 0)
        {
          returnDictionary.Add("Cities", cities);
        }

        resp = new ApiResponse(returnDictionary);

        if (this._addToCache != null)
        {
          this._addToCache(req, resp);
        }
      }

      return resp;
    }
  }
}
