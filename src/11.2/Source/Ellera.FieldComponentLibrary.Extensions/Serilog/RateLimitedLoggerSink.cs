/*
 * Wraps another Serilog sink and suppresses repeated events. Events are grouped by a hash of their
 * template or exception, plus their level, and each group keeps the timestamps seen in a sliding
 * window. Emit forwards an event only while its group's count stays under the limit. A periodic
 * timer then writes a summary copy of each group that hit the limit, and drops groups that have
 * gone quiet. With rate limiting off, no timer is created and every event passes straight through.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog.Parsing;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Light.GuardClauses;

namespace Ellera.FieldComponentLibrary.Extensions.Serilog;

public class RateLimitedLoggerSink : ILogEventSink, IDisposable
{
  private readonly ILogEventSink _innerSink;
  private readonly int _logRateMaxLimit;
  private readonly bool _rateLimitEnabled;
  private readonly Timer? _timer;
  private readonly TimeSpan _logRateSampleWindow;
  private readonly TimeProvider _timeProvider;

  /// <summary>
  /// Keyed by the hash from GetHashCode. Each value holds the latest event, the timestamps still
  /// inside the window, and the time of the last occurrence.
  /// </summary>
  private readonly ConcurrentDictionary<int, (LogEvent LogEvent, List<DateTimeOffset> LogTimestamps, DateTimeOffset LastLoggedTimestamp)>
    _logEventBuffer = new();

  public RateLimitedLoggerSink(ILogEventSink innerSink, int logRateMaxLimit, TimeSpan logRateSampleWindow,
    TimeSpan rateLimitedLoggingInterval, bool rateLimitEnabled, TimeProvider timeProvider)
  {
    _innerSink = innerSink.MustNotBeNull();
    _rateLimitEnabled = rateLimitEnabled;
    _logRateMaxLimit = logRateMaxLimit;
    _timeProvider = timeProvider.MustNotBeNull();
    // Equal lengths are accepted; only a window longer than the interval throws.
    if (logRateSampleWindow > rateLimitedLoggingInterval)
    {
      throw new ArgumentException(
        "The logRateSampleWindow must be shorter than the rateLimitedLoggingInterval");
    }

    _logRateSampleWindow = logRateSampleWindow;

    if (rateLimitEnabled)
    {
      // The first tick comes one interval after construction, then one every interval.
      _timer = new Timer(EmitBufferedLogsTimerTick, null,
        rateLimitedLoggingInterval, rateLimitedLoggingInterval);
    }
  }

  public void Emit(LogEvent logEvent)
  {
    if (!_rateLimitEnabled)
    {
      _innerSink.Emit(logEvent);
      return;
    }

    var hashCode = GetHashCode(logEvent);
    var nowTime = _timeProvider.GetUtcNow();
    // The update delegate builds a new list instead of changing the stored one, so lists the timer
    // already read are never modified. Timestamps older than the window are dropped before the new
    // one is added.
    _logEventBuffer.AddOrUpdate(hashCode, (logEvent, [nowTime], nowTime),
      (_, currentLogState) =>
      {
        var updatedNowTime = _timeProvider.GetUtcNow();
        var sampleWindowStart = updatedNowTime.Subtract(_logRateSampleWindow);
        var updatedLogTimestamps = currentLogState.LogTimestamps.Where(ts => ts >= sampleWindowStart).ToList();
        updatedLogTimestamps.Add(updatedNowTime);
        return (logEvent, updatedLogTimestamps, updatedNowTime);
      });

    if (_logEventBuffer.TryGetValue(hashCode, out var logState))
    {
      // The count already includes this event. With a limit of 3, the first and second events in a
      // window are forwarded and the third onward are held.
      if (logState.LogTimestamps.Count < _logRateMaxLimit)
      {
        _innerSink.Emit(logEvent);
      }
    }
  }

  private static int GetHashCode(LogEvent logEvent, bool includeLogPropertiesInHash = false)
  {
    var hashCode = new HashCode();
    if (includeLogPropertiesInHash)
    {
      foreach (var logProp in logEvent.Properties.Values.Where(p => p is not null))
      {
        hashCode.Add($"{logProp}");
      }
    }

    // Removing every digit and dash lets templates that differ only in embedded numbers or
    // identifiers share a hash. For example, "Retry 1 failed" and "Retry 2 failed" both become
    // "Retry  failed".
    if (logEvent.Exception is null)
    {
      var messageTemplateWithoutDigitsAndDashes =
        Regex.Replace(logEvent.MessageTemplate.Text, @"[\d-]", string.Empty);
      hashCode.Add(messageTemplateWithoutDigitsAndDashes);
    }
    else
    {
      // When an exception is present, the template is not hashed; the exception's message and
      // stack trace identify the group instead.
      hashCode.Add(logEvent.Exception.Message);
      hashCode.Add(logEvent.Exception.StackTrace);
    }

    hashCode.Add(logEvent.Level); // We want to include the log level in the hash so that so we get one Critical, Error, and Warning log close after the batch but not 4 Warnings which would be rate limited.

    return hashCode.ToHashCode();
  }

  private void EmitBufferedLogsTimerTick(object? state)
  {
    var now = _timeProvider.GetUtcNow();
    var sampleWindowStart = now.Subtract(_logRateSampleWindow);

    // Avoid enumerator invalidation by looping through keys and checking the current value.
    foreach (var hashCode in _logEventBuffer.Keys)
    {
      if (!_logEventBuffer.TryGetValue(hashCode, out var logState))
      {
        continue;
      }

      // The summary is only written for groups at or over the limit. The count is read from the
      // stored timestamps, which are only pruned by later calls to Emit.
      if (logState.LogTimestamps.Count >= _logRateMaxLimit)
      {
        var messagePrefix =
          $"Reached maximum log rate of [{_logRateMaxLimit}] duplicates with [{logState.LogTimestamps.Count}] duplicates in a sample period [{_logRateSampleWindow}]. Latest sample ->";
        var logEvent = CopyLogEventWithMessagePrefix(logState.LogEvent, messagePrefix);
        _innerSink.Emit(logEvent);
      }

      // A group whose last occurrence is older than one sample window is removed, so the next
      // matching event starts a fresh count.
      if (logState.LastLoggedTimestamp < sampleWindowStart)
      {
        //messages have stopped, time to clear buffer
        _logEventBuffer.TryRemove(hashCode, out _);
      }
    }
  }

  private static LogEvent CopyLogEventWithMessagePrefix(LogEvent logEvent, string messagePrefix)
  {
    // The prefix is prepended to the template text and the result is re-parsed. The original
    // properties are copied, so the placeholders in the old template still render.
    var messageTemplate = new MessageTemplateParser().Parse($"{messagePrefix} {logEvent.MessageTemplate.Text}");
    return new LogEvent(
      logEvent.Timestamp,
      logEvent.Level,
      logEvent.Exception,
      messageTemplate,
      logEvent.Properties.Select(x => new LogEventProperty(x.Key, x.Value)));
  }

  public void Dispose()
  {
    _timer?.Dispose();
    GC.SuppressFinalize(this);
  }
}
