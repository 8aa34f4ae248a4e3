/*
 * Type holds T from AddLabelPrinterServices and is null when never configured.
 */
namespace ObroVel.Options;

public class LabelPrinterOptions
{
    public Type? Type { get; set; }
}
