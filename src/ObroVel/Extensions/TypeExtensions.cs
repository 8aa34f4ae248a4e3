/*
 * Reflection helpers that read attributes from a public property found by name.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using BrivonorBarCodes.DataAnnotations;

namespace ObroVel.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// Yields an empty string when the property, its DisplayAttribute or its name is missing.
    /// </summary>
    public static string GetDisplayName(this Type type, string property) =>
        type.GetProperty(property)?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? string.Empty;

    public static Code128AiAttribute? GetCode128Attribute(this Type type, string property) =>
        type.GetProperty(property)?.GetCustomAttribute<Code128AiAttribute>();
}
