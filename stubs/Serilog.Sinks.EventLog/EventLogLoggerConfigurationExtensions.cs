// Stand-in for the NuGet package Serilog.Sinks.EventLog, which is not served here: the one configuration
// method that the library calls. It touches no event source while the logger is configured.
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Sinks.EventLog;
using System.Runtime.Versioning;

namespace Serilog;

[SupportedOSPlatform("windows")]
public static class EventLogLoggerConfigurationExtensions
{
  public static LoggerConfiguration EventLog(this LoggerSinkConfiguration sinkConfiguration, string source,
    LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum)
  {
    return sinkConfiguration.Sink(new EventLogSink(source), restrictedToMinimumLevel);
  }
}
