// Stand-in for the Jalvavik.Core package: only the member this library calls.
namespace Jalvavik.Core.Utils;

public static class TypeUtils
{
    /// <summary>
    /// Namespace-qualified name, nested types joined with '.', generic arguments in angle brackets.
    /// </summary>
    public static string GetTypeDisplayName(Type type)
    {
        return type.IsGenericParameter ? type.Name : GetDisplayName(type, type.GetGenericArguments());
    }

    // A nested type carries its declaring types' generic arguments first, then its own.
    private static string GetDisplayName(Type type, Type[] arguments)
    {
        var outerCount = type.IsNested ? type.DeclaringType!.GetGenericArguments().Length : 0;
        var prefix = type.IsNested ? GetDisplayName(type.DeclaringType!, arguments[..outerCount]) : type.Namespace;
        var name = type.Name.Split('`')[0];
        if (arguments.Length > outerCount)
        {
            name += $"<{string.Join(", ", arguments[outerCount..].Select(GetTypeDisplayName))}>";
        }
        return prefix == null ? name : $"{prefix}.{name}";
    }
}
