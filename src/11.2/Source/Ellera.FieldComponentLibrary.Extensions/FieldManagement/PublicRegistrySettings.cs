/*
 * Reads one value from a subkey under HKEY_LOCAL_MACHINE and turns it into a flag that switches
 * verbose logging on. Any failure on the way gives false.
 */
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Ellera.FieldComponentLibrary.Abstractions.Services;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace Ellera.FieldComponentLibrary.Extensions.FieldManagement;

[SupportedOSPlatform("windows")]
public static class PublicRegistrySettings
{
  private static readonly string _cloudConnectorPublicRegistrySetting =
    "SOFTWARE\\Best Practice Cloud\\Connector\\Public";

  private static readonly string _verboseLoggingSettingKey = "VerboseLogging";

  public static bool GetVerboseLoggingRegistrySetting()
  {
    try
    {
      using var localMachineKey = new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
        RegistryView.Default));
      using IRegistryKey? publicKey = localMachineKey?.OpenSubKey(_cloudConnectorPublicRegistrySetting);
      var value =
        publicKey?.GetValue(_verboseLoggingSettingKey)?.ToString(); //using null-conditional in case key is still null

      // bool.TryParse ignores case and surrounding whitespace, so " TRUE " parses as true. A
      // numeric value such as 1 becomes the string "1", which does not parse, so the method falls
      // through to false.
      if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out var parsedResult))
        return parsedResult;
    }
    catch
    {
      //swallow all exceptions
    }

    // Reached when the key or value is missing, the value is blank or unparsable, or any call
    // above threw.
    return false;
  }
}
