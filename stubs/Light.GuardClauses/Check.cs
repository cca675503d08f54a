// Stand-in for the NuGet package Light.GuardClauses, which is not served here: only the guards that the library calls.
using System.Runtime.CompilerServices;

namespace Light.GuardClauses;

public static class Check
{
  public static T MustNotBeNull<T>(this T? parameter,
    [CallerArgumentExpression(nameof(parameter))] string? parameterName = null) where T : class
  {
    return parameter ?? throw new ArgumentNullException(parameterName);
  }

  public static string MustNotBeNullOrEmpty(this string? parameter,
    [CallerArgumentExpression(nameof(parameter))] string? parameterName = null)
  {
    var value = parameter.MustNotBeNull(parameterName);
    if (value.Length == 0)
    {
      throw new ArgumentException($"{parameterName} must not be an empty string.", parameterName);
    }

    return value;
  }
}
