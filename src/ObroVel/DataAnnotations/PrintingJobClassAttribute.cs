/*
 * Internal property attribute holding a description, which PrintingJob puts on its Code128
 * property.
 */
namespace ObroVel.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
internal class PrintingJobClassAttribute : Attribute
{
    public PrintingJobClassAttribute(string description)
    {
        Description = description;
    }

    public string Description { get; set; }
}
