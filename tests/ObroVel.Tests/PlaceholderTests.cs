/*
 * Checks that ReplacePlaceholders fills job and Code128 fields, and that PrintingJobHelper lists
 * Code128 placeholders with their identifier and display name.
 */
using BrivonorBarCodes.Models;
using ObroVel.Extensions;
using ObroVel.Helpers;
using ObroVel.Models;
using Xunit;

namespace ObroVel.Tests;

public class PlaceholderTests
{
    [Fact]
    public void ReplacePlaceholdersFillsJobAndCode128FieldsAndLeavesUnknownOnes()
    {
        var job = new PrintingJob { ProductName = "Queijo", Code128 = new Code128 { Lot = "L42" } };

        var text = "{ProductName} {Code128.Lot} {Code128.Gtin} {SupplierName}".ReplacePlaceholders(job, "");

        // Code128.Gtin is null and SupplierName is never set, so both placeholders stay as written
        // instead of becoming empty.
        Assert.Equal("Queijo L42 {Code128.Gtin} {SupplierName}", text);
    }

    [Fact]
    public void Code128PlaceholdersCarryTheirApplicationIdentifier()
    {
        var placeholders = PrintingJobHelper.GetCode128Placeholders();

        // Exactly one Lot entry must exist. Its "10" and "Lote" are the values on Code128.Lot's
        // Code128Ai and Display attributes.
        var lot = Assert.Single(placeholders, p => p.Name == nameof(Code128.Lot));
        Assert.Equal("{Code128.Lot}", lot.Placeholder);
        Assert.Equal("10", lot.AppIdentifier);
        Assert.Equal("Lote", lot.DisplayName);
        Assert.Contains(PrintingJobHelper.GetPlaceholders(), p => p.Placeholder == "{ProductName}" && p.Description == "Nome de produto");
    }
}
