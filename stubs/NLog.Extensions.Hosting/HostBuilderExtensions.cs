// Stand-in for the NLog.Extensions.Hosting package, which the package registry does not serve:
// only the UseNLog extension that Program calls, handing logging on to NLog.Extensions.Logging.
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace NLog.Extensions.Hosting
{
    public static class HostBuilderExtensions
    {
        /// <summary>
        /// Adds NLog as a logging provider; registered after Program's ClearProviders, so it is the
        /// only one.
        /// </summary>
        public static IHostBuilder UseNLog(this IHostBuilder builder)
        {
            return builder.ConfigureLogging(logging => logging.AddNLog());
        }
    }
}
