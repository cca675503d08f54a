/*
 * Adds an IHostBuilder extension that installs Serilog for a host. The callback sets minimum
 * levels, which depend on the registry verbose flag. It then lets the caller adjust the
 * configuration, and adds three sinks: async console, a rate-limited daily rolling file, and an
 * optional Event Log sink for fatal events only. Finally it applies destructuring limits.
 */
using Ellera.FieldComponentLibrary.Abstractions.Constants;
using Ellera.FieldComponentLibrary.Extensions.FieldManagement;
using Ellera.FieldComponentLibrary.Extensions.Serilog;
using Destructurama;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;
using System.Runtime.Versioning;
using System.Text;
using Ellera.FieldComponentLibrary.Abstractions.Enumerations;
using Light.GuardClauses;

namespace Ellera.FieldComponentLibrary.Extensions.Microsoft;

[SupportedOSPlatform("windows")]
public static class HostBuilderExtensionMethods
{
  private const string _outputTemplate =
    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}";

  /// <summary>
  /// With these values, each distinct message passes to the file at most twice in any 3-minute
  /// window. Suppressed repeats are summarised every 10 minutes. The sample window must not exceed
  /// the interval, or the sink constructor throws.
  /// </summary>
  private static readonly int LogRateMaxLimit = 3;
  private static readonly TimeSpan LogRateSampleWindow = TimeSpan.FromMinutes(3);
  private static readonly TimeSpan RateLimitedLoggingInterval = TimeSpan.FromMinutes(10);

  public static IHostBuilder UseFieldComponentLogging(this IHostBuilder builder, string ipcCode,
    int? processId = null, Action<LoggerConfiguration>? configurator = null, bool useEventLogLogging = true)
  {
    builder.MustNotBeNull();
    ipcCode.MustNotBeNullOrEmpty();

    builder.UseSerilog((context, configuration) =>
    {
      // These values are read inside the callback, so the registry flag is checked when Serilog
      // builds the logger, not when this method is called.
      var rootFolder = CommonSettings.ProgramDataRootFolder;
      var verboseLoggingEnabled = PublicRegistrySettings.GetVerboseLoggingRegistrySetting();
      var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      // For ipcCode "X" and process 1234 the base name is X_1234_.log. The daily rolling interval
      // inserts the date before the extension, so it follows the trailing underscore.
      var logPath = $"{programData}\\{rootFolder}\\Logs\\{ipcCode}_{processId ?? Environment.ProcessId}_.log";

      configuration.MinimumLevel.Is(verboseLoggingEnabled ? LogEventLevel.Verbose : LogEventLevel.Information)
        .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Warning)
        .MinimumLevel.Override("System.Net.Http.HttpClient", LogEventLevel.Information)
        .MinimumLevel.Override("Grpc", LogEventLevel.Warning);

      // The caller's configurator runs after the minimum levels are set, so it can override them.
      // It runs before the sinks below are added.
      configurator?.Invoke(configuration);

      // Only the file sink is wrapped in the rate limiter; the console sees every event. The file
      // sink uses shared mode so several processes can write to the same file. It rolls at 25 ×
      // 1024 × 1024 = 26,214,400 bytes or at each day, and keeps 31 files.
      configuration
        .WriteTo.Async(x => x.Console(outputTemplate: _outputTemplate))
        .WriteTo.BatchedDuplicateLimitedSinkWrapper(LogRateMaxLimit, LogRateSampleWindow, RateLimitedLoggingInterval, true,
          TimeProvider.System, writeTo => writeTo.File(path: logPath, outputTemplate: _outputTemplate, fileSizeLimitBytes: 25 * 1024 * 1024,
            shared: true, rollOnFileSizeLimit: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31, encoding: Encoding.UTF8));

      if (useEventLogLogging)
      {
        // The Event Log source is always the field controller's service name, whatever ipcCode is.
        configuration.WriteTo.EventLog(source: WindowsService.FieldController.ToServiceName(),
          restrictedToMinimumLevel: LogEventLevel.Fatal);
      }

      configuration.Enrich.FromLogContext().Destructure.UsingAttributes()
        .Destructure.ToMaximumDepth(4)
        .Destructure.ToMaximumStringLength(256)
        .Destructure.ToMaximumCollectionCount(10);
    });

    return builder;
  }

}
