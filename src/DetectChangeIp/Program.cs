/*
 * Builds a generic host that reads the JSON settings file next to the executable and then
 * environment variables, registers a memory cache and three singletons, and sends logging through
 * NLog. It resolves DetectChangeIpService and awaits its Run before calling RunAsync, so the host
 * only starts once Run completes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JalveTra.DataServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Extensions.Hosting;

namespace DetectChangeIp
{
    public class Program
    {
        static async Task Main(string[] args)
        {
            var logger = LogManager.GetCurrentClassLogger();
            // The path is built from the executable's folder, not the working directory, and the
            // same value feeds both configuration and AppSettingsConfig.
            var appSettingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            
            try
            {
                logger.Info("Application starting...");
                var builder = Host.CreateDefaultBuilder(args)
                    .ConfigureAppConfiguration((context, config) =>
                    {
                        config.AddJsonFile(appSettingsPath, optional: false, reloadOnChange: true)
                            .AddEnvironmentVariables();
                    })
                    .ConfigureServices((context, services) =>
                    {
                        services.AddMemoryCache();
                        services.AddSingleton<CacheService>();
                        services.AddSingleton(new AppSettingsConfig { AppSettingsPath = appSettingsPath });
                        services.AddSingleton<DetectChangeIpService>();
                    })
                    .ConfigureLogging(logging =>
                    {
                        // Clearing the default providers and setting a Trace floor means NLog's
                        // own rules decide what gets written.
                        logging.ClearProviders();
                        logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
                    })
                    .UseNLog();
                
                var host = builder.Build();
                var detectChangeIpService = host.Services.GetRequiredService<DetectChangeIpService>();
                await detectChangeIpService.Run();
                await host.RunAsync();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unhandled exception occurred! " + ex.Message);
                // The exception is logged and then rethrown so the process still fails, while the
                // finally block flushes NLog before exit.
                throw;
            }
            finally
            {
                LogManager.Shutdown();
            }
        }
    }
}
