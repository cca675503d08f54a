/*
 * Holds one constant relative folder path; the escaped backslash makes it a two-level Windows
 * path.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

public static class CommonSettings
{
  public const string ProgramDataRootFolder = "Best Practice Cloud\\Connector";
}
