/*
 * API result that carries either data and no error, or an error code with a description; numeric
 * and named forms are derived from one enum.
 */
using System;
using System.Collections.Generic;

namespace GalraVik.Data
{
  public class ApiResponse
  {
    protected ApiResponseError ErrorEnum;

    public Int32 ErrorCode
    {
      get 
      {
        // The numeric code is the enum's underlying value.
        return (Int32)this.ErrorEnum;
      }
    }
    
    public String ErrorName
    {
      get 
      {
        return this.ErrorEnum.ToString();
      }
    }

    public String ErrorDescription { get; set; }
    public Boolean IsCachedData { get; set; }
    public Dictionary<String, Object> ResponseData { get; set; }

    public ApiResponse(Dictionary<String, Object> responseData)
    {
      this.ResponseData = responseData;
      this.ErrorEnum = ApiResponseError.NoErrors;
      this.IsCachedData = false;
    }

    /// <summary>
    /// This path leaves ResponseData null, so callers must check ErrorCode before reading data.
    /// </summary>
    public ApiResponse(ApiResponseError error, String errorDescription)
    {
      this.ErrorEnum = error;
      this.ErrorDescription = errorDescription;
      this.IsCachedData = false;
    }
  }
}
