/*
 * Checks that each WindowsService value maps to its service and role names. It also checks that an
 * undefined value makes both mappings throw ArgumentOutOfRangeException, and that the
 * verbose-logging setting reads false where no registry value can be read.
 */
using Ellera.FieldComponentLibrary.Abstractions.Enumerations;
using Ellera.FieldComponentLibrary.Extensions.FieldManagement;

namespace Ellera.FieldComponentLibrary.Extensions.Tests;

public class FieldManagementTests
{
  [Theory]
  [InlineData(WindowsService.FieldController, "Best Practice Field Controller", "onsite-fm-field-controller")]
  [InlineData(WindowsService.FieldAgent, "Best Practice Field Recovery Agent", "onsite-fm-field-recovery-agent")]
  public void WindowsService_MapsToServiceAndRoleName(WindowsService service, string serviceName, string roleName)
  {
    Assert.Equal(serviceName, service.ToServiceName());
    Assert.Equal(roleName, service.ToRoleName());
  }

  [Fact]
  public void UndefinedWindowsService_Throws()
  {
    // 99 matches neither defined member, so both mapping calls must throw.
    Assert.Throws<ArgumentOutOfRangeException>(() => ((WindowsService)99).ToServiceName());
    Assert.Throws<ArgumentOutOfRangeException>(() => ((WindowsService)99).ToRoleName());
  }

  [Fact]
  public void VerboseLoggingSetting_IsFalse_WhereTheRegistryCannotBeRead()
  {
    Assert.False(PublicRegistrySettings.GetVerboseLoggingRegistrySetting());
  }
}
