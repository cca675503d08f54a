/*
 * Builds Serilog bootstrap loggers for use before the host starts, and provides logging helpers
 * for start-up failures. It also adds the sink-configuration extension that wraps sinks in
 * RateLimitedLoggerSink.
 */
using Ellera.FieldComponentLibrary.Extensions.FieldManagement;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Extensions.Hosting;
using System.Runtime.Versioning;
using Ellera.FieldComponentLibrary.Abstractions.Enumerations;
using Light.GuardClauses;

namespace Ellera.FieldComponentLibrary.Extensions.Serilog;

[SupportedOSPlatform("windows")]
public static class SerilogExtensionMethods
{
  public static ReloadableLogger CreateBootstrapLogger(string applicationName, bool useEventLogLogging = true)
  {
    // Without the registry flag, the bootstrap level is Debug, which is lower than the host's
    // Information default.
    var verboseLoggingEnabled = PublicRegistrySettings.GetVerboseLoggingRegistrySetting();

    var loggerConfiguration = new LoggerConfiguration();

    (verboseLoggingEnabled ? loggerConfiguration.MinimumLevel.Verbose() : loggerConfiguration.MinimumLevel.Debug())
      .Enrich.FromLogContext()
      .WriteTo.Console();

    if (useEventLogLogging)
    {
      // The application name becomes the Event Log source, and only Error and Fatal events are
      // sent there.
      loggerConfiguration.WriteTo.EventLog(source: applicationName, restrictedToMinimumLevel: LogEventLevel.Error);
    }

    // The returned ReloadableLogger can be reconfigured in place once the host's Serilog setup
    // runs.
    return loggerConfiguration.CreateBootstrapLogger();
  }

  public static ReloadableLogger CreateModuleBootstrapLogger()
  {
    return CreateBootstrapLogger(WindowsService.FieldController.ToServiceName());
  }

  public static void LogAnotherInstanceRunning(this ILogger logger, string applicationName,
    Exception? exception = null)
  {
    logger.Fatal(exception, "Exiting as another instance of {application} is already running.", applicationName);
  }

  public static void LogUnhandledException(this ILogger logger, UnhandledExceptionEventArgs args, string applicationName)
  {
    // ExceptionObject is not always an Exception; any other object becomes null here, so the entry
    // is written without exception details.
    var exception = args.ExceptionObject as Exception;
    logger.LogUnhandledException(applicationName, exception, args.IsTerminating);
  }

  public static void LogUnhandledException(this ILogger logger, string applicationName, Exception? exception = null,
    bool isTerminating = false)
  {
    logger.Write(isTerminating ? LogEventLevel.Fatal : LogEventLevel.Error, exception,
      "An unhandled exception occurred in {application}.", applicationName);
  }

  public static LoggerConfiguration BatchedDuplicateLimitedSinkWrapper(
    this LoggerSinkConfiguration sinkConfiguration, int logRateMaxLimit, TimeSpan logRateSampleWindow,
    TimeSpan rateLimitedLoggingInterval, bool rateLimitEnabled, TimeProvider timeProvider,
    Action<LoggerSinkConfiguration> configureWrappedSink)
  {
    // Wrap collects the sinks configured by configureWrappedSink and passes them to the factory as
    // one sink. All of them therefore share a single RateLimitedLoggerSink and a single timer.
    var wrapper = LoggerSinkConfiguration.Wrap(
      sink => new RateLimitedLoggerSink(sink, logRateMaxLimit, logRateSampleWindow, rateLimitedLoggingInterval,
        rateLimitEnabled, timeProvider), configureWrappedSink);

    return sinkConfiguration.Sink(wrapper);
  }
}
