/*
 * Carries an ApiResponseError code and an optional parameter name, or message text, from
 * validation code to the error response.
 */
using GalraVik.Data;
using System;

namespace GalraVik.Model
{
    public class ApiModelEvalException : Exception
    {
        public ApiResponseError Error;
        public string ParameterName;
        public ApiModelEvalException(ApiResponseError error, string parameterName = null)
            : base()
        {
            this.Error = error;
            this.ParameterName = parameterName;
        }
    }
}
