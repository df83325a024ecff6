/*
 * Integration test that starts the built API as a separate dotnet process on a free loopback port,
 * posts one serialized place-search request and checks the JSON reply. The request body comes from
 * ApiTests helpers and ApiModel. The POST is retried until the host is listening, and the host is
 * killed whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GalraVik.Data;
using GalraVik.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalraVik.Tests
{
    /// <summary>The built API started as its own process on 127.0.0.1 and asked over HTTP, as the client's API journal asks it.</summary>
    public class HostTests
    {
        [Fact]
        public async Task StartedHostAnswersAPostedRequest()
        {
            string login = ApiTests.NewUser();
            string token = ApiTests.NewPlaces();
            string body = new ApiModel().GetRequestString(new ApiRequest(login, ApiTests.Password, "PLACESEARCH",
                new Dictionary<string, object> { { "SearchString", token } }, false));

            // Port 0 lets the OS choose a free port; its number is read and the listener stopped
            // so the started host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            // The API's own build output, beside this project's: tests/GalraVik.Tests/bin/<configuration>/net10.0 -> GalraVik/bin/...
            string dir = AppContext.BaseDirectory.Replace(Path.Combine("tests", "GalraVik.Tests"), "GalraVik");
            var start = new ProcessStartInfo("dotnet", "GalraVik.dll " + url) { WorkingDirectory = dir, RedirectStandardOutput = true };
            using (Process host = Process.Start(start))
            using (var http = new HttpClient())
            {
                try
                {
                    HttpResponseMessage resp = null;
                    // Up to 100 tries 300 ms apart, about 30 seconds, while the host starts; if
                    // none connects, resp stays null and the status check throws.
                    for (int i = 0; resp == null && i < 100; i++)
                    {
                        try { resp = await http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")); }
                        catch (HttpRequestException) { await Task.Delay(300); }
                    }
                    Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
                    Assert.Equal("application/json", resp.Content.Headers.ContentType.MediaType);
                    JObject json = JObject.Parse(await resp.Content.ReadAsStringAsync());
                    Assert.Equal(0, (int)json["ErrorCode"]);
                    // The expected city name is the fixed prefix joined to the token that was sent
                    // as SearchString.
                    Assert.Equal("Город" + token, (string)json["ResponseData"]["Cities"][0]["Name"]);
                }
                finally
                {
                    // Passing true ends the whole process tree, so no host outlives the test.
                    host.Kill(true);
                }
            }
        }
    }
}
