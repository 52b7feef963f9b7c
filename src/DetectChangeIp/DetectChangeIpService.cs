/*
 * Performs one public IP check: it fetches JSON from the configured lookup URL, logs the address
 * with its network and location, and stops if the address is excluded or matches the last known
 * one. The last known address is read from the cache, and configuration's LastIp is used only when
 * the cache has no entry. On a change, the cache is updated and the settings file on disk is
 * rewritten with the new LastIp.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalveTra.DataServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace DetectChangeIp
{
    /// <summary>
    /// Looks up this machine's public IP and records it as LastIp when it has changed.
    /// </summary>
    public class DetectChangeIpService
    {
        private readonly ILogger<DetectChangeIpService> _logger;
        private readonly IConfiguration _configuration;
        private readonly CacheService _cacheService;
        private readonly AppSettingsConfig _appSettingsConfig;

        public DetectChangeIpService(ILogger<DetectChangeIpService> logger, IConfiguration configuration,
            CacheService cacheService, AppSettingsConfig appSettingsConfig)
        {
            _logger = logger;
            _configuration = configuration;
            _cacheService = cacheService;
            _appSettingsConfig = appSettingsConfig;
            // Only properties present in the AppSettingsConfig section overwrite the caller's
            // object, so values the section lacks, such as AppSettingsPath in the tests, keep what
            // the caller set.
            _configuration.GetSection(nameof(AppSettingsConfig)).Bind(_appSettingsConfig);
        }

        /// <summary>
        /// One detection pass; a failed lookup throws.
        /// </summary>
        public async Task Run()
        {
            using var httpClient = new HttpClient();
            // The web defaults match field names case-insensitively.
            var ipInfo = await httpClient.GetFromJsonAsync<IpInfo>(_configuration["IpLookupUrl"]);
            // A JSON null body gives a null ipInfo, so ip is null; the exclusion check then skips
            // it.
            var ip = ipInfo?.Ip;
            _logger.LogInformation("Public IP {Ip}, network {Cidr} {Organization}, location {City} {Country}",
                ip, ipInfo?.Network?.Cidr, ipInfo?.Network?.Autonomous_System?.Organization,
                ipInfo?.Location?.City, ipInfo?.Location?.Country);

            if (ip != null && _appSettingsConfig.ExcludeIps.Contains(ip))
            {
                _logger.LogInformation("IP {Ip} is excluded", ip);
                return;
            }

            // Once the key is cached, later passes in this process compare against the cached
            // value and no longer read configuration.
            var lastIp = _cacheService.GetOrSet("LastIp", () => _configuration["LastIp"]);
            // Ordinal string equality, so a null ip and a null lastIp also count as unchanged.
            if (ip == lastIp)
            {
                _logger.LogInformation("IP {Ip} is unchanged", ip);
                return;
            }

            _logger.LogWarning("IP changed from {LastIp} to {Ip}", lastIp, ip);
            _cacheService.Set("LastIp", ip);
            var settings = JsonNode.Parse(await File.ReadAllTextAsync(_appSettingsConfig.AppSettingsPath))!;
            // Only LastIp is replaced and other keys survive, but the file is written back
            // indented, so a compact original file changes layout too.
            settings["LastIp"] = ip;
            await File.WriteAllTextAsync(_appSettingsConfig.AppSettingsPath,
                settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
