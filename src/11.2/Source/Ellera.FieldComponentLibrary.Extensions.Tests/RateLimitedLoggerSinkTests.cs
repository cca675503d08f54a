/*
 * Drives BatchedDuplicateLimitedSinkWrapper with a limit of three duplicates, a 50 ms sample
 * window and a FakeTimeProvider, writing through to a CollectingSink. The tests cover holding back
 * repeats, disabling the limit, a passed sample window, the timer's summary event and rejecting a
 * sample window longer than the interval.
 */
using Ellera.FieldComponentLibrary.Extensions.Serilog;
using Microsoft.Extensions.Time.Testing;
using Serilog;
using Serilog.Core;

namespace Ellera.FieldComponentLibrary.Extensions.Tests;

public class RateLimitedLoggerSinkTests
{
  private readonly CollectingSink _sink = new();
  private readonly FakeTimeProvider _timeProvider = new();

  /// <summary>
  /// With the default one-hour interval the summary timer does not fire during these short tests,
  /// so the sink holds only events that passed.
  /// </summary>
  private Logger CreateLogger(bool rateLimitEnabled = true, TimeSpan? interval = null) => new LoggerConfiguration()
    .WriteTo.BatchedDuplicateLimitedSinkWrapper(3, TimeSpan.FromMilliseconds(50), interval ?? TimeSpan.FromHours(1),
      rateLimitEnabled, _timeProvider, writeTo => writeTo.Sink(_sink))
    .CreateLogger();

  private string[] Messages() => _sink.Events.Select(e => e.MessageTemplate.Text).ToArray();

  [Fact]
  public void Duplicates_AreHeldBackPastTheLimit_WhileOtherMessagesPass()
  {
    using var logger = CreateLogger();
    var exception = new InvalidOperationException("Boom");

    logger.Information("Retry 1 failed");
    logger.Information("Retry 2 failed");
    logger.Information("Retry 3-4 failed");
    logger.Information("Retry 4 failed");
    logger.Information("Other");
    logger.Warning("Retry 5 failed");
    logger.Information(exception, "Retry 6 failed");

    // Messages differing only in their numbers count as duplicates, so with a limit of three the
    // first two pass and the third and fourth are held. The Warning and the event carrying an
    // exception still pass.
    Assert.Equal(["Retry 1 failed", "Retry 2 failed", "Other", "Retry 5 failed", "Retry 6 failed"], Messages());
  }

  [Fact]
  public void EveryEventPasses_WhenRateLimitIsDisabled()
  {
    using var logger = CreateLogger(rateLimitEnabled: false);

    for (var i = 0; i < 5; i++)
    {
      logger.Information("Same");
    }

    Assert.Equal(5, _sink.Events.Count);
  }

  [Fact]
  public void Duplicate_PassesAgain_OnceTheSampleWindowHasPassed()
  {
    using var logger = CreateLogger();
    for (var i = 0; i < 3; i++)
    {
      logger.Information("Same");
    }

    // One second exceeds the 50 ms sample window, so this Same passes: two passed earlier, plus
    // this one, gives 3.
    _timeProvider.Advance(TimeSpan.FromSeconds(1));
    logger.Information("Same");

    Assert.Equal(3, _sink.Events.Count);
  }

  [Fact]
  public async Task Timer_EmitsMaximumRateEvent_WithLatestSampleProperties()
  {
    using var logger = CreateLogger(interval: TimeSpan.FromMilliseconds(100));
    for (var attempt = 1; attempt <= 3; attempt++)
    {
      logger.Information("Retry {Attempt} failed", attempt);
    }

    // The summary arrives asynchronously, so the test polls up to 50 times at 100 ms, about five
    // seconds.
    for (var wait = 0; wait < 50 && _sink.Events.Count < 3; wait++)
    {
      await Task.Delay(100);
    }

    // Two events passed before the limit, so the third sink event is the summary, carrying the
    // last sample's Attempt value 3.
    var reached = _sink.Events.Skip(2).First();
    Assert.StartsWith("Reached maximum log rate of [3] duplicates with [3] duplicates", reached.MessageTemplate.Text);
    Assert.Equal("3", reached.Properties["Attempt"].ToString());
  }

  [Fact]
  public void SampleWindowLongerThanInterval_Throws()
  {
    Assert.Throws<ArgumentException>(() => new LoggerConfiguration().WriteTo.BatchedDuplicateLimitedSinkWrapper(3,
      TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(1), true, TimeProvider.System, writeTo => writeTo.Sink(_sink)));
  }
}
