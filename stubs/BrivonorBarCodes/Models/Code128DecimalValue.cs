// Stand-in for the maker's BrivonorBarCodes package (no registry serves it): only the members ObroVel calls.
namespace BrivonorBarCodes.Models;

public class Code128DecimalValue
{
    public decimal? Value { get; set; }

    public int? DecimalPlaces { get; set; }
}
