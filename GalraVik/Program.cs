// The API's host: one POST route that hands the request's JSON to ApiModel.Eval and answers its JSON.
using System.Configuration;
using System.IO;
using GalraVik.Data;
using GalraVik.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

WebApplication app = WebApplication.Create();
app.MapPost("/", async (HttpRequest http) =>
{
    ApiRequest request = JsonConvert.DeserializeObject<ApiRequest>(await new StreamReader(http.Body).ReadToEndAsync());
    return Results.Content(new ApiModel().Eval(request), "application/json");
});
app.Run(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["GalraVikURL"]);
