/*
 * Maps each WindowsService enum value to two fixed strings: a cloud role name and a Windows
 * service name. The logging setup code also uses the service name as the Windows Event Log source.
 */
using Ellera.FieldComponentLibrary.Abstractions.Enumerations;

namespace Ellera.FieldComponentLibrary.Extensions.FieldManagement;

public static class WindowsServiceEnumExtensionMethods
{
  public static string ToRoleName(this WindowsService windowsService)
  {
    // Only FieldController and FieldAgent are mapped. Any other value, including an undefined cast
    // integer, throws ArgumentOutOfRangeException.
    return windowsService switch
    {
      WindowsService.FieldController => "onsite-fm-field-controller",
      WindowsService.FieldAgent => "onsite-fm-field-recovery-agent",
      _ => throw new ArgumentOutOfRangeException(nameof(windowsService), windowsService,
        "No mapping between a Windows service and a cloud role name has been defined.")
    };
  }

  public static string ToServiceName(this WindowsService windowsService)
  {
    return windowsService switch
    {
      WindowsService.FieldController => "Best Practice Field Controller",
      WindowsService.FieldAgent => "Best Practice Field Recovery Agent",
      _ => throw new ArgumentOutOfRangeException(nameof(windowsService), windowsService,
        "No mapping between a Windows service and a service name has been defined.")
    };
  }
}
