// Stand-in for the NuGet package SmartAssembly.Attributes, which is not served here: the obfuscator's marker
// that names a type after obfuscation. Nothing here obfuscates, so nothing acts on it.
namespace SmartAssembly.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public sealed class ObfuscateToAttribute : Attribute
{
  public ObfuscateToAttribute(string newName)
  {
  }
}
