/*
 * Fills a template string with values from a PrintingJob. Each placeholder property that
 * PrintingJobHelper finds replaces its "{Name}" token. Then each member of a class-typed
 * placeholder property replaces its "{Name.Member}" token. FormatValue turns each value into text,
 * using the given pattern for dates. A null value leaves its token untouched in the text.
 */
using ObroVel.DataAnnotations;
using ObroVel.Helpers;
using ObroVel.Models;
using System.Reflection;

namespace ObroVel.Extensions
{
    public static class StringExtensions
    {
        public static string ReplacePlaceholders(this string text, PrintingJob printingJob, string dateFormat)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (string.IsNullOrWhiteSpace(dateFormat))
            {
                // A blank format falls back to a dot-separated two-digit day, two-digit month and
                // four-digit year.
                dateFormat = "dd.MM.yyyy";
            }

            foreach (PropertyInfo property in PrintingJobHelper.GetPlaceholderProperties())
            {
                string? newValue = FormatValue(property, property.GetValue(printingJob), dateFormat);
                if (newValue != null)
                {
                    text = text.Replace(PrintingJobHelper.GetPlaceholder(property), newValue);
                }
            }

            // Class tokens are replaced after simple ones, and a null class object skips all of
            // its member tokens.
            foreach ((PropertyInfo property, PropertyInfo item) in PrintingJobHelper.GetPlaceholderClassProperties())
            {
                object? classObject = property.GetValue(printingJob);
                if (classObject != null)
                {
                    // The member is looked up again by name on the object's runtime type, so a
                    // missing member yields null and its token stays in the text.
                    object? valueObject = classObject.GetType().GetProperty(item.Name)?.GetValue(classObject);
                    string? newValue = FormatValue(item, valueObject, dateFormat);
                    if  (newValue != null)
                    {
                        text = text.Replace(PrintingJobHelper.GetPlaceholder(property, item), newValue);
                    }
                }
            }
            return text;
        }


        private static string? FormatValue(PropertyInfo property, object? valueObject, string dateFormat)
        {
            if (valueObject == null)
            {
                return null;
            }
            // DateTime and DateTime? properties both use the date format, because a boxed DateTime
            // also unboxes through the DateTime? cast.
            if (property.PropertyType == typeof(DateTime?) || property.PropertyType == typeof(DateTime))
            {
                var dateValue = (DateTime?)valueObject;
                if (!dateValue.HasValue)
                {
                    return null;
                }
                return dateValue.Value.ToString(dateFormat);
            }
            // Non-date values use plain ToString, which for numbers follows the current culture.
            return valueObject.ToString();
        }
    }
}
