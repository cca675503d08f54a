// Stand-in for the NuGet package Serilog.Sinks.EventLog, which is not served here: writes each event to the
// Windows Event Log through System.Diagnostics.EventLog, which throws PlatformNotSupportedException off Windows.
using Serilog.Core;
using Serilog.Events;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Serilog.Sinks.EventLog;

[SupportedOSPlatform("windows")]
public class EventLogSink : ILogEventSink
{
  private readonly string _source;

  public EventLogSink(string source)
  {
    _source = source;
  }

  public void Emit(LogEvent logEvent)
  {
    var message = logEvent.RenderMessage();
    if (logEvent.Exception is not null)
    {
      message += Environment.NewLine + logEvent.Exception;
    }

    var entryType = logEvent.Level switch
    {
      LogEventLevel.Error or LogEventLevel.Fatal => EventLogEntryType.Error,
      LogEventLevel.Warning => EventLogEntryType.Warning,
      _ => EventLogEntryType.Information
    };

    System.Diagnostics.EventLog.WriteEntry(_source, message, entryType);
  }
}
