// The caller's part: its own DbContext and extra fields, a template designed and saved, a label printed.
using BrivonorBarCodes;
using BrivonorLogger;
using Microsoft.EntityFrameworkCore;
using ObroVel;
using ObroVel.Data.Configuration;
using ObroVel.DataAnnotations;
using ObroVel.Dtos;
using ObroVel.Models;
using ObroVel.Options;

// The printer name comes from the first command-line argument, falling back to "LabelPrinter" when
// none is given.
var printerName = args.Length > 0 ? args[0] : "LabelPrinter";

using var context = new ExampleDbContext();
// EnsureCreated does nothing when the database already exists, so deleting it first makes every
// run start with a schema built from the current model, extra fields included.
context.Database.EnsureDeleted();
context.Database.EnsureCreated();

var designer = new LabelDesignerService();
// The first save has no Id and yields the new template's Id as the tuple's second item; the second
// call passes that Id back together with the elements.
var (_, templateId, _) = await designer.SaveDto(context, new LabelTemplateDto { Name = "Caixa", Width = 10, Height = 6 });
await designer.SaveDto(context, new LabelTemplateDto
{
    Id = templateId,
    Name = "Caixa",
    Width = 10,
    Height = 6,
    Elements =
    [
        new() { Type = LabelElementType.Text, X = 0.2f, Y = 0.5f, FontSize = 0.35f, Color = "#000080", FontFamilyName = "DejaVu Sans",
            HorizontalAlignment = ObroVel.Models.Helpers.HorizontalAlignment.Left,
            Content = "{ProductName} - lote do cliente {CustomerLot} - validade {Code128.DueDate:yyyyMMdd}" },
        new() { Type = LabelElementType.Line, X = 0.2f, Y = 1.2f, Width = 9.6f, Height = 0.1f, Color = "#FF0000" },
        new() { Type = LabelElementType.Image, X = 0.2f, Y = 1.5f, Width = 1, Height = 1,
            ImageBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAD0lEQVR42mNgaGBAIOI4ANA0CAHA9WkWAAAAAElFTkSuQmCC" },
        new() { Type = LabelElementType.Code128, X = 2, Y = 1.5f, FontSize = 0.25f, BarCodeFontSize = 0.6f, Transform = 1, TextSeparator = " ",
            AiPropertyNames = ["Gtin", "Lot", "NetWeight"], Ais = ["", "", "{\"decimalPlaces\":2}"] }
    ]
});
// The template is read back through the context so the printer gets the stored entity rather than
// the DTO.
var template = context.Set<LabelTemplate>().Single(t => t.Id == templateId);

// This type must match the one given to ConfigureLabelPrinter in ExampleDbContext.
var printer = new LabelPrinterService(new Code128Service(), new Logger(),
    Microsoft.Extensions.Options.Options.Create(new LabelPrinterOptions { Type = typeof(ExampleExtraFields) }));
var job = printer.GetExamplePrintingJob(printerName, template);
// The extra fields are set after the example job is built and before Print.
job.PrintingJobExtraFields = new ExampleExtraFields { CustomerLot = "C-2026-12" };
printer.Print(template, job);
Console.WriteLine($"Printed template '{template.Name}' to {printerName}. Placeholders:");
// Each placeholder is a four-item tuple; only the first two items are printed.
foreach (var (placeholder, description, _, _) in printer.GetPlaceholders())
    Console.WriteLine($"  {placeholder}  {description}");

public class ExampleExtraFields : PrintingJobExtraFields
{
    /// <summary>
    /// The attribute's text is the description for the {CustomerLot} placeholder used in the
    /// template.
    /// </summary>
    [PrintingJobValue("Lote do cliente")]
    public string? CustomerLot { get; set; }
}

public class ExampleDbContext : DbContext
{
    /// <summary>
    /// The SQLite file lives in the temporary folder, and lazy loading proxies load navigation
    /// properties on first access.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseLazyLoadingProxies().UseSqlite($"Data Source={Path.Combine(Path.GetTempPath(), "obrovel-example.db")}");

    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.ConfigureLabelPrinter(typeof(ExampleExtraFields));
}
