/*
 * Numeric error codes carried in API responses, with zero meaning no error.
 */
namespace GalraVik.Data
{
  public enum ApiResponseError
  {
    NoErrors = 0,
    InvalidRequestFormat= 1,
    CommandNotFound=2,
    ParameterNotFound=3,
    AuthorizationError = 4,
    IncorrectParameterFormat=5,
    InsufficientRights=6,
    MethodExecutionError=7
  }
}
