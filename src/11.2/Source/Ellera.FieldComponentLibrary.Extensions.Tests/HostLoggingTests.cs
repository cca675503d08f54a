/*
 * Builds a real host through UseFieldComponentLogging with the event-log sink off and events
 * collected in a CollectingSink. It then checks level filtering, the source context LoggerEx
 * writes, scoped properties and the events LogApplicationDetails emits. xUnit creates a new
 * instance for each test, so every test starts with an empty sink.
 */
using Ellera.FieldComponentLibrary.Extensions.Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog.Events;

namespace Ellera.FieldComponentLibrary.Extensions.Tests;

public class HostLoggingTests
{
  private readonly CollectingSink _sink = new();

  /// <summary>
  /// Registering LoggerEx&lt;&gt; as the open generic ILogger&lt;&gt; means every typed logger
  /// resolved from this host is a LoggerEx.
  /// </summary>
  private IHost BuildHost() => new HostBuilder()
    .UseFieldComponentLogging("Tests", configurator: c => c.WriteTo.Sink(_sink), useEventLogLogging: false)
    .ConfigureServices(services => services.AddSingleton(typeof(ILogger<>), typeof(LoggerEx<>)))
    .Build();

  /// <summary>
  /// Returns the raw value of a scalar property, or null when the property is missing or is not a
  /// scalar.
  /// </summary>
  private static object? Property(LogEvent logEvent, string name) =>
    logEvent.Properties.TryGetValue(name, out var value) ? (value as ScalarValue)?.Value : null;

  [Fact]
  public void UseFieldComponentLogging_KeepsInformationAndDropsDebugAndMicrosoftInformation()
  {
    using var host = BuildHost();
    var factory = host.Services.GetRequiredService<ILoggerFactory>();
    var logger = factory.CreateLogger("Field.Component");

    logger.LogInformation("Kept");
    logger.LogDebug("Debug");
    factory.CreateLogger("Microsoft.Extensions.Test").LogInformation("Microsoft");

    // Single holds because the Debug event and the Information event from the Microsoft category
    // are both filtered out.
    var logEvent = Assert.Single(_sink.Events);
    Assert.Equal("Kept", logEvent.MessageTemplate.Text);
    Assert.Equal("Field.Component", Property(logEvent, "SourceContext"));
    Assert.Throws<ArgumentException>(() => new HostBuilder().UseFieldComponentLogging(""));
  }

  [Fact]
  public void LoggerEx_ResolvesAsILoggerOfT_WithShortTypeNameAsSourceContext()
  {
    using var host = BuildHost();
    var logger = host.Services.GetRequiredService<ILogger<HostLoggingTests>>();

    logger.LogInformation("Hello");

    Assert.IsType<LoggerEx<HostLoggingTests>>(logger);
    // The source context is the short type name, without its namespace.
    Assert.Equal(nameof(HostLoggingTests), Property(Assert.Single(_sink.Events), "SourceContext"));
    Assert.Throws<ArgumentNullException>(() => new LoggerEx<HostLoggingTests>(null!));
  }

  [Fact]
  public void AddScopedProperty_AttachesPropertyOnlyInsideScope()
  {
    using var host = BuildHost();
    var logger = host.Services.GetRequiredService<ILogger<HostLoggingTests>>();
    var plainLogger = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Plain");

    // The scope works through both the typed LoggerEx and a plain factory logger.
    using (logger.AddScopedProperty("Job", 42))
    using (plainLogger.AddScopedProperty("Plain", "yes"))
    {
      logger.LogInformation("Inside");
      plainLogger.LogInformation("Inside plain");
    }

    logger.LogInformation("Outside");

    var events = _sink.Events.ToArray();
    Assert.Equal(42, Property(events[0], "Job"));
    Assert.Equal("yes", Property(events[1], "Plain"));
    // Events are read in emission order: two inside the scopes, then one after them, which no
    // longer carries Job.
    Assert.Null(Property(events[2], "Job"));
  }

  [Fact]
  public void LogApplicationDetails_LogsThreeEvents_AndSevenInLongForm()
  {
    using var host = BuildHost();
    var logger = host.Services.GetRequiredService<ILogger<HostLoggingTests>>();
    var sessionId = Guid.NewGuid();

    logger.LogApplicationDetails("App", "1.2", sessionId, 7);
    // The short form writes three events; the long form adds seven more, so the sink then holds 3
    // + 7 = 10.
    Assert.Equal(3, _sink.Events.Count);

    logger.LogApplicationDetails("App", "1.2", Guid.NewGuid(), "Profile", sessionId, 7, "Machine", new Version(10, 0));

    var events = _sink.Events.ToArray();
    Assert.Equal(10, events.Length);
    Assert.Equal("App", Property(events[0], "name"));
    Assert.Equal(sessionId, Property(events[1], "sessionId"));
    Assert.Equal(7, Property(events[2], "processId"));
    // Indexes 7 and 8 are the fifth and sixth events of the long form, which starts at index 3.
    Assert.Equal("Profile", Property(events[7], "profile"));
    Assert.Equal("Machine", Property(events[8], "machineName"));
  }
}
