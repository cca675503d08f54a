/*
 * Adapts a Windows RegistryKey to IRegistryKey by forwarding each call. Each opened subkey is
 * wrapped in a new wrapper that owns that key and disposes it.
 */
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

[SupportedOSPlatform("windows")]
public class RegistryKeyWrapper : IRegistryKey
{
  private readonly RegistryKey _registryKey;

  public RegistryKeyWrapper(RegistryKey registryKey)
  {
    _registryKey = registryKey;
  }

  public IRegistryKey? OpenSubKey(string name)
  {
    var subKey = _registryKey.OpenSubKey(name);
    // A missing subkey gives null rather than a wrapper around null, so callers check for null
    // before reading.
    return subKey is null ? null : new RegistryKeyWrapper(subKey);
  }

  public object? GetValue(string name)
  {
    return _registryKey.GetValue(name);
  }

  public void Dispose()
  {
    _registryKey.Dispose();
    GC.SuppressFinalize(this);
  }
}
