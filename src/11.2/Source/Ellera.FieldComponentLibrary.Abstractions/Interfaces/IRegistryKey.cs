/*
 * Describes a disposable key that can open a named subkey and read a named value; either call may
 * return null.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IRegistryKey : IDisposable
{
  IRegistryKey? OpenSubKey(string name);

  object? GetValue(string name);
}
