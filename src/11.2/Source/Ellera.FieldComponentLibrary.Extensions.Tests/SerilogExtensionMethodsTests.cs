/*
 * Checks that both bootstrap loggers enable Debug but not Verbose. It also checks that the
 * instance and unhandled-exception helpers log at the expected level, with the same exception and
 * an application property.
 */
using Ellera.FieldComponentLibrary.Extensions.Serilog;
using Serilog;
using Serilog.Events;

namespace Ellera.FieldComponentLibrary.Extensions.Tests;

public class SerilogExtensionMethodsTests
{
  [Fact]
  public void BootstrapLoggers_EnableDebugButNotVerbose()
  {
    using var bootstrapLogger = SerilogExtensionMethods.CreateBootstrapLogger("Tests", false);
    using var moduleLogger = SerilogExtensionMethods.CreateModuleBootstrapLogger();

    Assert.True(bootstrapLogger.IsEnabled(LogEventLevel.Debug));
    Assert.False(bootstrapLogger.IsEnabled(LogEventLevel.Verbose));
    Assert.True(moduleLogger.IsEnabled(LogEventLevel.Debug));
    Assert.False(moduleLogger.IsEnabled(LogEventLevel.Verbose));
  }

  [Fact]
  public void InstanceAndUnhandledExceptionHelpers_LogFatalOrErrorWithApplicationAndException()
  {
    var sink = new CollectingSink();
    using var logger = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
    var exception = new InvalidOperationException("Boom");

    logger.LogAnotherInstanceRunning("App", exception);
    logger.LogUnhandledException(new UnhandledExceptionEventArgs(exception, true), "App");
    logger.LogUnhandledException("App", exception);

    // Events arrive in call order: the instance helper and the event-args form log at Fatal, the
    // application-and-exception form at Error.
    Assert.Equal([LogEventLevel.Fatal, LogEventLevel.Fatal, LogEventLevel.Error], sink.Events.Select(e => e.Level));
    Assert.All(sink.Events, e =>
    {
      Assert.Same(exception, e.Exception);
      // A string scalar property renders in quotes, so the expected text includes them.
      Assert.Equal("\"App\"", e.Properties["application"].ToString());
    });
  }
}
