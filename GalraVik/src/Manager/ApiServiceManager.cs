/*
 * Serves two API operations: listing the services of a client contragent, and computing a delivery
 * tariff. Each method reads named parameters from req.Parameters by case-insensitive key, converts
 * them, and checks the current user's access through ContragentModel and ServiceModel before
 * building an ApiResponse from a dictionary. Validation failures throw ApiModelEvalException, and
 * the catch at the end of the same method turns it into an error ApiResponse with the code and
 * parameter name. A successful response is passed to the cache callback given to the constructor,
 * when that callback is not null. Error responses are never passed to it.
 */
using GalraVik.Data;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using GalraVik.Model;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

namespace GalraVik.Manager
{
    /// <summary>
    /// Holds no state besides the cache callback, so one instance can serve both methods in any
    /// order.
    /// </summary>
    internal class ApiServiceManager
    {
        /// <summary>
        /// Signature of the cache callback. It receives the original request together with the
        /// successful response built for it.
        /// </summary>
        public delegate void AddToCacheDelegate(ApiRequest req, ApiResponse resp);
        /// <summary>
        /// When null, both methods skip caching and still return their response.
        /// </summary>
        protected AddToCacheDelegate _addToCache;//метод, добавляющий результат выполнения запроса в кэш.

        /// <summary>
        /// Null is accepted and simply turns caching off.
        /// </summary>
        public ApiServiceManager(AddToCacheDelegate addToCacheMethod)
        {
            this._addToCache = addToCacheMethod;
        }

        /// <summary>
        /// Метод, возвращающий список услуг компании-сервиса по ID контерагента
        /// </summary>
        /// <param name="req"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public ApiResponse ServiceGetAllByContragentID(ApiRequest req, User currentUser)
        {
            try
            {
                string contragentIdStr = String.Empty;
                try
                {
                    // Single throws when no key matches, or when two keys differ only in case,
                    // such as "ContragentID" and "CONTRAGENTID". A null value makes ToString
                    // throw. Each of these cases lands in the catch below.
                    var pair = req.Parameters.Single(p => p.Key.ToUpper() == "CONTRAGENTID");
                    contragentIdStr = pair.Value.ToString();
                }
                catch
                {
                    // The bare catch reports every lookup failure as ParameterNotFound, including
                    // a duplicated key.
                    throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "ContragentID");
                }

                int contragentId = 0;
                try
                {
                    // Convert.ToInt32 on a string uses the current culture. "42" gives 42, while
                    // "", "4.2", "abc" or a value beyond the int range throw and become
                    // IncorrectParameterFormat.
                    contragentId = Convert.ToInt32(contragentIdStr);
                }
                catch
                {
                    throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "ContragentID");
                }

                //проверка, что юзер может получить список услуг для запрошенного контерагента
                var allowedContragents = ContragentModel.GetByUserId(currentUser.UserID, ContragentType.Client, false, false);
                // Only client-type contragents returned for this user are allowed. Find returns
                // null when the ID is absent, which means the user has no rights to it.
                if (allowedContragents.Find(p => p.ID == contragentId) == null)
                {
                    throw new ApiModelEvalException(ApiResponseError.InsufficientRights, "ContragentID");
                }

                // The service list goes into the response under the single key "Services".
                ApiResponse resp = new ApiResponse(new Dictionary<String, Object>()
                    {
                        { "Services", ServiceModel.GetAllByContragentID(contragentId, false) }
                    }
                    );


                //кэширование. сохраняем ответ в кэш
                if (_addToCache != null)
                {
                    // This runs only on the success path. Every throw above skips it.
                    _addToCache(req, resp);
                }


                return resp;
            }
            catch (ApiModelEvalException ex)
            {
                // Only ApiModelEvalException is caught here. Other exceptions, such as one raised
                // by the model calls, leave the method.
                return new ApiResponse(ex.Error, ex.ParameterName);
            }
        }


        /// <summary>
        /// Метод, осуществляющий расчет тарифа на доставку
        /// </summary>
        /// <param name="req"></param>
        /// <param name="uObj"></param>
        /// <returns></returns>
        public ApiResponse ServiceComputeTariff(ApiRequest req, User uObj)
        {
            // The parameters are checked in a fixed order, and the first failure decides which
            // error and parameter name the caller sees.
            try
            {
                //Проверка параметров запроса
                string clientIdStr = String.Empty;
                // ClientID is optional. A missing key, a duplicated key or an empty value all
                // leave clientIdStr empty, so clientId stays null and the rights check below is
                // skipped.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "CLIENTID"); clientIdStr = pair.Value.ToString(); } catch { }
                int? clientId = null;
                if (!String.IsNullOrEmpty(clientIdStr))
                {
                    // When ClientID is given, it must parse as an int and belong to one of the
                    // user's client contragents.
                    try { clientId = Convert.ToInt32(clientIdStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "ClientID"); }
                    //проверка, что юзер в принципе может рассчитывать тариф для своего юрлица
                    var allowedContragents = ContragentModel.GetByUserId(uObj.UserID, ContragentType.Client, false, false);
                    if (allowedContragents.Find(p => p.ID == clientId.Value) == null)
                    {
                        throw new ApiModelEvalException(ApiResponseError.InsufficientRights, "ClientID");
                    }
                }
                // ServiceID is required. After parsing, it must appear in the service list for
                // clientId, which is passed even when clientId is null.
                string serviceIdStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "SERVICEID"); serviceIdStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "SERVICEID"); }
                int serviceId = 0;
                try { serviceId = Convert.ToInt32(serviceIdStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "SERVICEID"); }
                //проверка, что юзер может получить расчет тарифов по данной услуге
                if (ServiceModel.GetAllByContragentID(clientId, false).Find(p => p.ID == serviceId) == null)
                {
                    // The parameter names from here on are reported in upper case, unlike
                    // "ClientID" above.
                    throw new ApiModelEvalException(ApiResponseError.InsufficientRights, "SERVICEID");
                }

                string payTypeIdStr = String.Empty;
                // PayTypeID and CargoTypeID are required ints with no rights check here.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "PAYTYPEID"); payTypeIdStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "PAYTYPEID"); }
                int payTypeId = 0;
                try { payTypeId = Convert.ToInt32(payTypeIdStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "PAYTYPEID"); }

                string cargoTypeIdStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "CARGOTYPEID"); cargoTypeIdStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "CARGOTYPEID"); }
                int cargoTypeId = 0;
                try { cargoTypeId = Convert.ToInt32(cargoTypeIdStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "CARGOTYPEID"); }

                string placeFromStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "PLACEFROMID"); placeFromStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "PLACEFROMID"); }
                int placeFrom = 0;
                try { placeFrom = Convert.ToInt32(placeFromStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "PLACEFROMID"); }

                string placeFromScopeStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "PLACEFROMSCOPE"); placeFromScopeStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "PLACEFROMSCOPE"); }
                RegionsBindingScope placeFromScope = RegionsBindingScope.City;
                // The comparison ignores case, so "region" maps to Region. Any other text,
                // including an empty value, is rejected. The initial City is replaced in every
                // accepted case.
                switch (placeFromScopeStr.ToUpper())
                {
                    case "CITY": placeFromScope = RegionsBindingScope.City; break;
                    case "REGION": placeFromScope = RegionsBindingScope.Region; break;
                    case "COUNTRY": placeFromScope = RegionsBindingScope.Country; break;
                    default: throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "PLACEFROMSCOPE");
                }
                string placeToStr = String.Empty;
                // The destination follows the same rules as the origin: a required int ID and a
                // required scope word.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "PLACETOID"); placeToStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "PLACETOID"); }
                int placeTo = 0;
                try { placeTo = Convert.ToInt32(placeToStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "PLACETOID"); }

                string placeToScopeStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "PLACETOSCOPE"); placeToScopeStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "PLACETOSCOPE"); }
                RegionsBindingScope placeToScope = RegionsBindingScope.City;
                switch (placeToScopeStr.ToUpper())
                {
                    case "CITY": placeToScope = RegionsBindingScope.City; break;
                    case "REGION": placeToScope = RegionsBindingScope.Region; break;
                    case "COUNTRY": placeToScope = RegionsBindingScope.Country; break;
                    default: throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "PLACETOSCOPE");
                }

                string weightStr = String.Empty;
                // The WEIGHT key must be present, but an empty value is allowed and leaves weight
                // null. For example "" gives null, and "1,5" or "1.5" is parsed with the current
                // culture's decimal separator.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "WEIGHT"); weightStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "WEIGHT"); }
                double? weight = null;
                if (!String.IsNullOrEmpty(weightStr))
                {
                    try { weight = Convert.ToDouble(weightStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "WEIGHT"); }
                }
                string cargoWidthStr = String.Empty;
                // WIDTH, HEIGHT and LENGTH follow the same rule as WEIGHT: the key is required,
                // and an empty value means null.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "WIDTH"); cargoWidthStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "WIDTH"); }
                double? cargoWidth = null;
                if (!String.IsNullOrEmpty(cargoWidthStr))
                {
                    try { cargoWidth = Convert.ToDouble(cargoWidthStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "WIDTH"); }
                }
                string cargoHeightStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "HEIGHT"); cargoHeightStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "HEIGHT"); }
                double? cargoHeight = null;
                if (!String.IsNullOrEmpty(cargoHeightStr))
                {
                    try { cargoHeight = Convert.ToDouble(cargoHeightStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "HEIGHT"); }
                }
                string cargoLengthStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "LENGTH"); cargoLengthStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "LENGTH"); }
                double? cargoLength = null;
                if (!String.IsNullOrEmpty(cargoLengthStr))
                {
                    try { cargoLength = Convert.ToDouble(cargoLengthStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "LENGTH"); }
                }
                string declaredValueStr = String.Empty;
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "DECLAREDVALUE"); declaredValueStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "DECLAREDVALUE"); }
                double declaredValue = 0;
                try { declaredValue = Convert.ToDouble(declaredValueStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "DECLAREDVALUE"); }

                string numberOfSeatsStr = String.Empty;
                // The key is matched as "NUMBERSOFSEATS". An empty value leaves the count null.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "NUMBERSOFSEATS"); numberOfSeatsStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "NUMBERSOFSEATS"); }
                int? numbersOfSeats = null;
                if (!String.IsNullOrEmpty(numberOfSeatsStr))
                {
                    try { numbersOfSeats = Convert.ToInt32(numberOfSeatsStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "NUMBERSOFSEATS"); }
                }

                string codSummStr = String.Empty;
                // CODSUMM is another required key whose empty value means null.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "CODSUMM"); codSummStr = pair.Value.ToString(); } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "CODSUMM"); }
                double? codSumm = null;
                if (!String.IsNullOrEmpty(codSummStr))
                {
                    try { codSumm = Convert.ToDouble(codSummStr); } catch { throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "CODSUMM"); }
                }

                List<ExServiceArticul> exServiceArraicul = new List<ExServiceArticul>();
                object exServicesObj = null;
                // The raw value object is kept here rather than its string form, because it is
                // cast to a JArray below.
                try { var pair = req.Parameters.Single(p => p.Key.ToUpper() == "EXSERVICES"); exServicesObj = pair.Value; } catch { throw new ApiModelEvalException(ApiResponseError.ParameterNotFound, "EXSERVICES"); }
                // If the value is not a JArray, the cast gives null and the request gets
                // IncorrectParameterFormat. An empty array means no extras.
                var jarray = exServicesObj as JArray;
                if (jarray == null) throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "EXSERVICES");
                foreach (var j in jarray)
                {
                    // The element's text is compared directly with the enum member names.
                    var exServiceArraiculName = j.ToString();
                    bool eaFound = false;
                    // This Pallet value is only a placeholder. It is used only when eaFound is
                    // true, and by then it has been replaced.
                    ExServiceArticul ea = ExServiceArticul.Pallet;
                    // The match against enum member names is exact and case-sensitive, so
                    // "pallet" is rejected. Duplicate names are added again.
                    foreach (ExServiceArticul current in Enum.GetValues(typeof(ExServiceArticul)))
                    {
                        if (current.ToString() == exServiceArraiculName)
                        {
                            ea = current;
                            eaFound = true;
                            break;
                        }
                    }
                    if (eaFound)
                    {
                        exServiceArraicul.Add(ea);
                    }
                    else
                    {
                        // A single unknown name rejects the whole request, even when earlier
                        // elements matched.
                        throw new ApiModelEvalException(ApiResponseError.IncorrectParameterFormat, "EXSERVICES");
                    }
                }

                //Расчет тарифа
                try
                {
                    //ответ
                    var resp = new Dictionary<String, Object>();

                    //расчет
                    double price;
                    // termMin and termMax receive the delivery time range that ComputeTarif writes
                    // through its out parameters.
                    int termMin;
                    int termMax;
                    Dictionary<ExServiceArticul, double> servicePrices;
                    // ComputeTarif writes text into this builder, and that text is returned under
                    // "Report".
                    StringBuilder debugReport = new StringBuilder();
                    // Besides the price and term range, ComputeTarif fills servicePrices, the
                    // price of each extra service, which is returned under "ExServicePrices".
                    ServiceTarifModel.ComputeTarif(clientId, placeFrom, placeFromScope, placeTo, placeToScope, serviceId, cargoTypeId, weight, out price, out termMin, out termMax,
                        declaredValue, cargoWidth, cargoHeight, cargoLength, debugReport, exServiceArraicul, numbersOfSeats, 
                        codSumm, payTypeId, out servicePrices);

                    // InitialPrice, DeliveryTimeMin, DeliveryTimeMax, Report and ExServicePrices
                    // are the five keys of a successful tariff response.
                    resp.Add("InitialPrice", price);
                    resp.Add("DeliveryTimeMin", termMin);
                    resp.Add("DeliveryTimeMax", termMax);
                    resp.Add("Report", debugReport.ToString());
                    resp.Add("ExServicePrices", servicePrices);

                    ApiResponse finalResponse = new ApiResponse(resp);

                    //кэширование. сохраняем ответ в кэш
                    if (_addToCache != null)
                    {
                        // This call sits inside the try, so an exception from the cache callback
                        // also becomes a MethodExecutionError.
                        _addToCache(req, finalResponse);
                    }


                    return finalResponse;
                }
                catch (Exception ex)
                {
                    // Every exception from the computation, including an ApiModelEvalException, is
                    // rewrapped as MethodExecutionError. The exception message travels in the
                    // ParameterName slot.
                    throw new ApiModelEvalException(ApiResponseError.MethodExecutionError, ex.Message);
                }
            }
            catch (ApiModelEvalException ex)
            {
                // Parameter errors and the rewrapped computation errors both end here as an error
                // response.
                return new ApiResponse(ex.Error, ex.ParameterName);
            }
        }

    }
}
