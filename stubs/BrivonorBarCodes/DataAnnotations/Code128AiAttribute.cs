// Stand-in for the maker's BrivonorBarCodes package (no registry serves it): only the members ObroVel calls.
namespace BrivonorBarCodes.DataAnnotations;

/// <summary>The GS1 application identifier of a Code128 property and the length of its data.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class Code128AiAttribute : Attribute
{
    public Code128AiAttribute(string ai, int minLength, int maxLength)
    {
        Ai = ai;
        MinLength = minLength;
        MaxLength = maxLength;
    }

    public string Ai { get; }

    public int MinLength { get; }

    public int MaxLength { get; }
}
