// Stand-in for the Jalvavik.Core package: only the member this library calls.
namespace Jalvavik.Core.Extensions;

public static class StringExtensions
{
    public static bool IsValidStr(this string? str) => !string.IsNullOrWhiteSpace(str);
}
