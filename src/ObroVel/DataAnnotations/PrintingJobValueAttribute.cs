/*
 * Public property attribute holding a description, which PrintingJob puts on its plain value
 * properties.
 */
namespace ObroVel.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class PrintingJobValueAttribute: Attribute
{
    public PrintingJobValueAttribute (string description)
    {
        Description = description;
    }
    
    public string Description { get; set; }
}
