/*
 * Uses reflection to find which PrintingJob properties act as template placeholders, and builds
 * their tokens. Properties marked with PrintingJobValueAttribute give "{Name}" tokens. Properties
 * marked with PrintingJobClassAttribute give one "{Name.Member}" token for each public member of
 * their declared type. The same lists drive substitution in StringExtensions and the descriptive
 * listings here.
 */
using ObroVel.DataAnnotations;
using ObroVel.Extensions;
using ObroVel.Models;
using System.Reflection;

namespace ObroVel.Helpers
{
    public static class PrintingJobHelper
    {
        public static List<(string Placeholder, string? Description)> GetPlaceholders()
        {
            List<(string Placeholder, string? Description)> list = [.. GetPlaceholderProperties().Select(p => (GetPlaceholder(p), p.GetCustomAttribute<PrintingJobValueAttribute>()?.Description))];
            // Only Code128-typed class properties are listed. Each is described as the class
            // attribute's description, a dash, then the member's display name. A missing
            // description still leaves " - " before the display name.
            list.AddRange(GetPlaceholderClassProperties().Where(p => p.Property.PropertyType == typeof(BrivonorBarCodes.Models.Code128)).Select(p => (GetPlaceholder(p.Property, p.Item), p.Property.GetCustomAttribute<PrintingJobClassAttribute>()?.Description + " - " + p.Property.PropertyType.GetDisplayName(p.Item.Name))));
            return list;
        }

        public static List<(string Name, string Placeholder, string DisplayName, string? AppIdentifier)> GetCode128Placeholders()
        {
            // AppIdentifier is the Ai of the member's Code128 attribute, and it is null when that
            // attribute lookup returns null.
            return GetPlaceholderClassProperties()
                .Where(p => p.Property.PropertyType == typeof(BrivonorBarCodes.Models.Code128))
                .Select(p => (p.Item.Name, GetPlaceholder(p.Property, p.Item), p.Property.PropertyType.GetDisplayName(p.Item.Name), p.Property.PropertyType.GetCode128Attribute(p.Item.Name)?.Ai))
                .ToList();
        }

        public static List<PropertyInfo> GetPlaceholderProperties()
        {
            return [.. typeof(PrintingJob).GetProperties().Where(p => p.GetCustomAttribute<PrintingJobValueAttribute>() != null)];
        }

        public static List<(PropertyInfo Property, PropertyInfo Item)> GetPlaceholderClassProperties()
        {
            // Members come from the declared property type, so a Code128 property yields a token
            // for every public property of Code128, NetWeight included.
            return [.. typeof(PrintingJob).GetProperties()
                .Where(p => p.GetCustomAttribute<PrintingJobClassAttribute>() != null)
                .Select(p => new { property = p, properties = p.PropertyType.GetProperties() })
                .SelectMany(prop => prop.properties.Select(p => (prop.property, p)))];
        }

        public static string GetPlaceholder(PropertyInfo property, PropertyInfo? propertyOfClass = null)
        {
            // For example, property Code128 with member NetWeight gives "{Code128.NetWeight}", and
            // with no member it gives "{Code128}".
            return "{" + property.Name + (propertyOfClass == null ? "" : "." + propertyOfClass.Name) + "}";
        }
    }
}
