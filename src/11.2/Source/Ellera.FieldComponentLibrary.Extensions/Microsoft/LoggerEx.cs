/*
 * Implements ILogger<T> by forwarding every call to a logger made from the factory. The category
 * is the short type name, typeof(T).Name, rather than the full namespace-qualified name.
 */
using Microsoft.Extensions.Logging;
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Extensions.Microsoft;

[ObfuscateTo("LoggerEx")]
public class LoggerEx<T> : ILogger<T>
{
    private readonly ILogger _logger;

    public LoggerEx(ILoggerFactory factory)
    {
        if (factory == null)
        {
            throw new ArgumentNullException(nameof(factory));
        }

        // For a type Ns.Worker the category is "Worker", so namespace-based level overrides will
        // not match it.
        _logger = factory.CreateLogger(typeof(T).Name);
    }
     
    IDisposable ILogger.BeginScope<TState>(TState state)
    {
       return _logger.BeginScope(state);
    }

    bool ILogger.IsEnabled(LogLevel logLevel)
    {
        return _logger.IsEnabled(logLevel);
    }

    void ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        _logger.Log(logLevel, eventId, state, exception, formatter);
    }
}
