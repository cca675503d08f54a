/*
 * Queues each emitted Serilog event in arrival order, thread-safely, so tests can inspect what a
 * logger wrote.
 */
using Serilog.Core;
using Serilog.Events;
using System.Collections.Concurrent;

namespace Ellera.FieldComponentLibrary.Extensions.Tests;

public class CollectingSink : ILogEventSink
{
  public ConcurrentQueue<LogEvent> Events { get; } = new();

  public void Emit(LogEvent logEvent) => Events.Enqueue(logEvent);
}
