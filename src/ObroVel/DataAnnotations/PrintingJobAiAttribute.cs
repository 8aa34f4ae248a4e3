/*
 * Internal property attribute holding a single description string, exposed as a settable
 * Description.
 */
namespace ObroVel.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
internal class PrintingJobAiAttribute : Attribute
{
    public PrintingJobAiAttribute(string description)
    {
        Description = description;
    }

    public string Description { get; set; }
}
