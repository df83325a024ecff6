/*
 * Carries one API call: the credentials, the command name, optional named parameters, and a flag
 * that lets the result be cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace GalraVik.Data
{
  public class ApiRequest
  {
    [JsonIgnore()]
    protected const string _cacheKeyDelimeter = "_";

    public Boolean AllowCaching { get; set; }
    public String Login { get; set; }
    public String Password { get; set; }
    public String Command { get; set; }
    public Dictionary<String, Object> Parameters { get; set; }

    /// <summary>
    /// JsonIgnore keeps this derived key out of the serialized request.
    /// </summary>
    [JsonIgnore()]
    public String CacheKey
    {
      // Builds the key as Login_Command_ followed by key_value_ for each parameter, in dictionary
      // enumeration order. For example, login "u", command "C" and {a: 1} give "u_C_a_1_".
      // Password is not part of the key.
      get
      {
        StringBuilder cacheKey = new StringBuilder();
        cacheKey.Append(this.Login).Append(_cacheKeyDelimeter);
        cacheKey.Append(this.Command).Append(_cacheKeyDelimeter);

        if (this.Parameters != null)
        {
          foreach (KeyValuePair<String, Object> parameter in this.Parameters)
          {
            // A null value appends nothing, so a null value gives the same key as one whose
            // ToString is empty.
            cacheKey.Append(parameter.Key).Append(_cacheKeyDelimeter).
              Append(parameter.Value).Append(_cacheKeyDelimeter);
          }
        }

        return cacheKey.ToString();
      }
    }

    public ApiRequest(String login, String password, String command, 
      Dictionary<String, Object> parameters, Boolean allowCaching)
    {
      this.Login = login;
      this.Password = password;
      this.Command = command;
      this.Parameters = parameters;
      this.AllowCaching = allowCaching;
    }
  }
}
