/*
 * Holds a settings file path and a list of IP strings to exclude, both empty by default.
 */
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace DetectChangeIp
{
    public class AppSettingsConfig
    {
        public string AppSettingsPath { get; set; } = string.Empty;

        public List<string> ExcludeIps { get; set; } = new List<string>();
    }
}
