/*
 * Names the two services that the field-management extensions map to service and role names, as
 * the tests check.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

public enum WindowsService
{
  FieldController,
  FieldAgent
}
