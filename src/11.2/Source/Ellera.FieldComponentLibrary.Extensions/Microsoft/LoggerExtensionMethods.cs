/*
 * Adds ILogger helpers: one attaches a single named value as a disposable scope, and the others
 * write a fixed block of startup details at a chosen level.
 */
using Microsoft.Extensions.Logging;

namespace Ellera.FieldComponentLibrary.Extensions.Microsoft;

public static class LoggerExtensionMethods
{
  public static IDisposable AddScopedProperty(this ILogger logger, string name, object value)
  {
    // The one-entry dictionary is passed as the scope state. Providers that read key/value scope
    // state can expose it as a named property until the returned handle is disposed.
    var properties = new Dictionary<string, object>
    {
      [name] = value
    };

    return logger.BeginScope(properties);
  }
  
  public static IDisposable AddScopedProperty<T>(this ILogger<T> logger, string name, object value) where T : class
  {
    // The cast selects the non-generic overload. Without it, overload resolution would pick this
    // generic method again and recurse forever.
    return ((ILogger)logger).AddScopedProperty(name, value);
  }

  public static void LogApplicationDetails(this ILogger logger, string applicationName, string applicationVersion,
    Guid sessionId, int? processId = null, LogLevel logLevel = LogLevel.Information)
  {
    logger.Log(logLevel, "Application: {name} v{version}", applicationName, applicationVersion);
    // The B format writes the Guid inside braces.
    logger.Log(logLevel, "Session Id: {sessionId:B}", sessionId);
    logger.Log(logLevel, "Process Id: {processId}", processId ?? Environment.ProcessId);
  }

  public static void LogApplicationDetails(this ILogger logger, string applicationName, string applicationVersion,
    Guid cloudConnectorId, string profile, Guid sessionId, int processId,
    string machineName, Version operatingSystemVersion, LogLevel logLevel = LogLevel.Information)
  {
    // Writes the three base lines first, then four more, so one call writes seven log entries.
    LogApplicationDetails(logger, applicationName, applicationVersion, sessionId, processId, logLevel);
    logger.Log(logLevel, "Cloud Connector Id: {cloudConnectorId:B}", cloudConnectorId);
    logger.Log(logLevel, "Cloud Connector Profile: {profile}", profile);
    logger.Log(logLevel, "Machine Name: {machineName}", machineName);
    logger.Log(logLevel, "Operating System Version: {operatingSystemVersion}", operatingSystemVersion);
  }
}
