/*
 * Runs DetectChangeIpService end to end against a local HttpListener and a temporary settings
 * file. The listener answers exactly one lookup with a chosen status and body. The settings file
 * is both the configuration source and the file the pass rewrites. Each test writes the settings,
 * runs a pass, then compares the file's text or LastIp.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using JalveTra.DataServices;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace DetectChangeIp.Tests
{
    public class DetectChangeIpServiceTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file on disk; Dispose deletes it.
        /// </summary>
        private readonly string _appSettingsPath = Path.GetTempFileName();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public DetectChangeIpServiceTests()
        {
            // Binding port 0 lets the system pick a free port, which is released just before
            // HttpListener claims it.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            // HttpListener prefixes must end in a slash.
            _url = $"http://127.0.0.1:{((IPEndPoint)portFinder.LocalEndpoint).Port}/";
            portFinder.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Close();
            File.Delete(_appSettingsPath);
        }

        /// <summary>
        /// Writes the settings file the pass reads and returns its text.
        /// </summary>
        private string WriteSettings(string lastIp, string excludeIp = "")
        {
            // The default excludeIp of "" yields the array [""], which matches no address returned
            // by the lookup.
            var text = new JsonObject
            {
                ["IpLookupUrl"] = _url,
                ["LastIp"] = lastIp,
                ["AppSettingsConfig"] = new JsonObject { ["ExcludeIps"] = new JsonArray(excludeIp) },
            }.ToJsonString();
            File.WriteAllText(_appSettingsPath, text);
            return text;
        }

        /// <summary>
        /// Runs one pass over the settings file, its lookup answered with the status and body.
        /// </summary>
        private async Task RunAgainst(int status, string body)
        {
            // The configuration is built after WriteSettings, so it reads that test's LastIp and
            // exclusions.
            var configuration = new ConfigurationBuilder().AddJsonFile(_appSettingsPath).Build();
            var service = new DetectChangeIpService(NullLogger<DetectChangeIpService>.Instance, configuration,
                new CacheService(new MemoryCache(new MemoryCacheOptions())),
                new AppSettingsConfig { AppSettingsPath = _appSettingsPath });

            // The answer runs concurrently, because Run awaits the response while the listener
            // waits for the request.
            var answer = Task.Run(async () =>
            {
                var context = await _listener.GetContextAsync();
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            });
            try
            {
                await service.Run();
            }
            finally
            {
                // Awaiting in finally lets the listener task finish even when Run throws, for
                // example on a 500 status.
                await answer;
            }
        }

        [Fact]
        public async Task Run_WritesANewIpAsLastIp()
        {
            WriteSettings("198.51.100.1");
            await RunAgainst(200, """{"ip": "203.0.113.7"}""");
            Assert.Equal("203.0.113.7", (string?)JsonNode.Parse(File.ReadAllText(_appSettingsPath))!["LastIp"]);
        }

        [Theory]
        [InlineData("203.0.113.7", "")]
        [InlineData("198.51.100.1", "203.0.113.7")]
        public async Task Run_WritesNothingForTheSameOrAnExcludedIp(string lastIp, string excludeIp)
        {
            var settings = WriteSettings(lastIp, excludeIp);
            await RunAgainst(200, """{"ip": "203.0.113.7"}""");
            // Comparing the whole text catches any rewrite, since a rewrite would also change
            // indentation.
            Assert.Equal(settings, File.ReadAllText(_appSettingsPath));
        }

        [Fact]
        public async Task Run_ThrowsAndWritesNothingWhenTheLookupFails()
        {
            var settings = WriteSettings("198.51.100.1");
            // On a 500 status, GetFromJsonAsync throws HttpRequestException before anything is
            // written.
            await Assert.ThrowsAsync<HttpRequestException>(() => RunAgainst(500, ""));
            Assert.Equal(settings, File.ReadAllText(_appSettingsPath));
        }
    }
}
