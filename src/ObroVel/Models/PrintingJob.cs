/*
 * Stored request to print a label template on a named printer. It holds copies, timestamps,
 * product and supplier values, a Code128 value and optional extra fields.
 */
using System.ComponentModel.DataAnnotations;
using BrivonorBarCodes.Models;
using ObroVel.DataAnnotations;

namespace ObroVel.Models;

public class PrintingJob
{
    public int Id { get; set; }

    public string PrinterName { get; set; } = null!;

    public int LabelTemplateId { get; set; }

    public virtual LabelTemplate LabelTemplate { get; set; } = null!;

    public string Origin { get; set; } = null!;

    public string OriginId { get; set; } = null!;

    public short Copies { get; set; }

    /// <summary>
    /// Set to the current UTC time when the object is constructed.
    /// </summary>
    public DateTimeOffset CreatedTime { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset? PrintedDate { get; set; }
    
    public string? CreatedUser { get; set; }
    
    /// <summary>
    /// PrintingJobValue tags plain values with a description, while Code128 carries
    /// PrintingJobClass instead.
    /// </summary>
    [PrintingJobValue("Referência de produto")]
    public string? ProductReference { get; set; }
    
    [PrintingJobValue("Nome de produto")]
    public string? ProductName { get; set; }
    
    [PrintingJobValue("Nº Fornecedor")]
    public int SupplierNumber { get; set; }
    
    [PrintingJobValue("Nome Fornecedor")]
    public string? SupplierName { get; set; }

    [PrintingJobClass("Code 128")]
    [Required]
    public Code128 Code128 { get; set; } = null!;
    
    /// <summary>
    /// Owned value whose concrete type is chosen in ConfigureLabelPrinter.
    /// </summary>
    public PrintingJobExtraFields? PrintingJobExtraFields { get; set; }
}
