// Stand-in for the maker's BrivonorBarCodes package (no registry serves it): only the members ObroVel calls.
using System.ComponentModel.DataAnnotations;
using BrivonorBarCodes.DataAnnotations;

namespace BrivonorBarCodes.Models;

/// <summary>The GS1 data of a Code 128 barcode, one property per application identifier.</summary>
public class Code128
{
    [Display(Name = "SSCC")]
    [Code128Ai("00", 18, 18)]
    public string? Sscc { get; set; }

    [Display(Name = "GTIN")]
    [Code128Ai("01", 14, 14)]
    public string? Gtin { get; set; }

    [Display(Name = "Conteúdo")]
    [Code128Ai("02", 14, 14)]
    public string? Content { get; set; }

    [Display(Name = "Lote")]
    [Code128Ai("10", 1, 20)]
    public string? Lot { get; set; }

    [Display(Name = "Data de produção")]
    [Code128Ai("11", 6, 6)]
    public DateOnly? ProductionDate { get; set; }

    [Display(Name = "Data de validade")]
    [Code128Ai("17", 6, 6)]
    public DateOnly? DueDate { get; set; }

    [Display(Name = "Quantidade variável")]
    [Code128Ai("30", 1, 8)]
    public int? VariableCount { get; set; }

    [Display(Name = "Peso líquido (kg)")]
    [Code128Ai("310", 6, 6)]
    public Code128DecimalValue? NetWeight { get; set; }

    [Display(Name = "Quantidade")]
    [Code128Ai("37", 1, 8)]
    public int? Count { get; set; }

    [Display(Name = "Nº de encomenda")]
    [Code128Ai("400", 1, 30)]
    public string? OrderNumber { get; set; }

    [Display(Name = "País de origem")]
    [Code128Ai("422", 3, 3)]
    public string? Origin { get; set; }

    [Display(Name = "País de processamento")]
    [Code128Ai("423", 3, 15)]
    public string? CountryProcess { get; set; }

    [Display(Name = "Informação interna")]
    [Code128Ai("91", 1, 90)]
    public string? Internal { get; set; }
}
