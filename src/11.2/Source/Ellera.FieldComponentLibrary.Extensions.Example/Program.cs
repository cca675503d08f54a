/*
 * Starts a minimal host on the library's logging. It sets up a bootstrap logger first, then host
 * logging under the name Example, with LoggerEx serving every ILogger<T>. It then writes
 * application details inside a scope that carries an Example property.
 */
using Ellera.FieldComponentLibrary.Extensions.Microsoft;
using Ellera.FieldComponentLibrary.Extensions.Serilog;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

const string applicationName = "Field Component Example";

Log.Logger = SerilogExtensionMethods.CreateBootstrapLogger(applicationName);

using var host = Host.CreateDefaultBuilder(args)
  .UseFieldComponentLogging("Example")
  .ConfigureServices(services => services.AddSingleton(typeof(ILogger<>), typeof(LoggerEx<>)))
  .Build();

var logger = host.Services.GetRequiredService<ILogger<Program>>();
using (logger.AddScopedProperty("Example", applicationName))
{
  logger.LogApplicationDetails(applicationName, "11.2", Guid.NewGuid());
}

// Flushes the global logger before exit so buffered events get written.
Log.CloseAndFlush();
