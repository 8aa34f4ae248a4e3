/*
 * Prints real labels through LabelPrinterService and inspects the resulting PDFs. PrintToPdf notes
 * the existing PDFs, runs the print and polls until a new PDF appears and the queue is empty. Run
 * starts a command-line tool and returns its standard output, which the tests check with
 * pdftotext, pdfimages and pdftoppm. The service gets TestExtraFields as its extra-fields type, so
 * {CustomerLot} can be filled and listed.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Drawing;
using BrivonorBarCodes;
using BrivonorBarCodes.Models;
using BrivonorLogger;
using ObroVel.Models;
using ObroVel.Models.Elements;
using ObroVel.Options;
using Xunit;
using Color = ObroVel.Models.Helpers.Color;
using HorizontalAlignment = ObroVel.Models.Helpers.HorizontalAlignment;
using VerticalAlignment = ObroVel.Models.Helpers.VerticalAlignment;

namespace ObroVel.Tests;

/// <summary>Prints through the CUPS queue LabelPrinter that stubs/printer/start.sh sets up, and reads its PDFs back.</summary>
public class PrintingTests
{
    private const string PdfFolder = "/var/spool/cups-pdf/out";
    /// <summary>
    /// A base64 PNG; the test only checks that the PDF holds an image.
    /// </summary>
    private const string GreenPng = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAD0lEQVR42mNgaGBAIOI4ANA0CAHA9WkWAAAAAElFTkSuQmCC";

    private readonly LabelPrinterService _service = new(new Code128Service(), new Logger(),
        Microsoft.Extensions.Options.Options.Create(new LabelPrinterOptions { Type = typeof(TestExtraFields) }));

    private static LabelTemplate Template(params List<Models.Abstract.LabelElement> elements) =>
        new() { Name = "Caixa", Width = 10, Height = 6, Elements = elements };

    private static TextElement Text(string content, float y, params List<string> requiredFields) =>
        new() { Content = content, X = 0.2f, Y = y, FontSize = 0.35f, FontFamilyName = "DejaVu Sans", Color = new Color(), RequiredFields = requiredFields };

    [Fact]
    public void PrintFillsTextLineImageAndBarCode()
    {
        // The job has no Lot, so the default LOT1 is expected, while Gtin's empty default gives
        // way to the job's value. With the 3 decimal places of NetWeight's Ais entry,
        // Code128Service makes the AI 310 + 3 = 3103 and the data 12.5 × 1000 = 12500. Because the
        // data is fixed-length 6, it is padded to 012500, and the space TextSeparator joins the
        // three parts.
        var template = Template(
            Text("{ProductName} {CustomerLot} {Code128.DueDate:yyyyMMdd} {Code128.NetWeight:3}", 0.5f),
            Text("Fornecedor {SupplierName}", 1f, "{SupplierName}"),
            new LineElement { X = 0.2f, Y = 1.4f, Width = 9, Height = 0.3f, Color = new Color(255, 0, 0) },
            new ImageElement { X = 0.2f, Y = 2, Width = 1, Height = 1, ImageBase64 = GreenPng },
            new Code128Element
            {
                X = 2, Y = 2, FontSize = 0.25f, BarCodeFontSize = 0.6f, Transform = 1, TextSeparator = " ",
                AiPropertyNames = ["Gtin", "Lot", "NetWeight"], DefaultValues = ["", "LOT1"], Ais = [null!, null!, "{\"decimalPlaces\":3}"]
            });
        var job = new PrintingJob
        {
            PrinterName = "LabelPrinter",
            Copies = 1,
            ProductName = "Queijo",
            PrintingJobExtraFields = new TestExtraFields { CustomerLot = "C-7" },
            Code128 = new Code128 { Gtin = "00012345678905", DueDate = new DateOnly(2027, 3, 1), NetWeight = new Code128DecimalValue { Value = 12.5m } }
        };

        var pdf = PrintToPdf(() => _service.Print(template, job));

        var text = Run("pdftotext", $"-layout {pdf} -");
        // DueDate with yyyyMMdd gives 20270301, and NetWeight with :3 gives three decimals,
        // 12.500; C-7 comes from the extra fields.
        Assert.Contains("Queijo C-7 20270301 12.500", text);
        Assert.Contains("(01)00012345678905 (10)LOT1 (3103)012500", text);
        // The second text needs {SupplierName}, which the job leaves unset, so nothing of that
        // element may be printed.
        Assert.DoesNotContain("Fornecedor", text);
        // Matches a pdfimages -list row for page 1, image number 0, of type image.
        Assert.Matches(@"\n\s*1\s+0\s+image\s", Run("pdfimages", $"-list {pdf}"));
        var png = Path.Combine(Path.GetTempPath(), Path.GetFileName(pdf));
        // At 30 dpi the page is small enough to scan every pixel for the red line; -singlefile
        // writes to the given name plus .png.
        Run("pdftoppm", $"-r 30 -png -singlefile {pdf} {png}");
        using var page = new Bitmap(png + ".png");
        Assert.Contains(Enumerable.Range(0, page.Width * page.Height).Select(i => page.GetPixel(i % page.Width, i / page.Width)),
            c => c.R > 200 && c.G < 60 && c.B < 60);
    }

    [Fact]
    public void PrintAlignsTextOnItsPoint()
    {
        // Both words start from the same point, x 5 and y 3, with opposite alignments.
        TextElement Aligned(string content, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            var text = Text(content, 3f);
            (text.X, text.HorizontalAlignment, text.VerticalAlignment) = (5, horizontal, vertical);
            return text;
        }
        var job = new PrintingJob { PrinterName = "LabelPrinter", Copies = 1, Code128 = new Code128() };

        var pdf = PrintToPdf(() => _service.Print(Template(Aligned("Alfa", HorizontalAlignment.Left, VerticalAlignment.Top),
            Aligned("Omega", HorizontalAlignment.Right, VerticalAlignment.Bottom)), job));

        var words = Run("pdftotext", $"-bbox {pdf} -");
        float Edge(string word, string side) =>
            float.Parse(Regex.Match(words, $@"{side}=""([\d.]+)""[^>]*>{word}<").Groups[1].Value, CultureInfo.InvariantCulture);
        // Right and bottom alignment put Omega left of and above the point, while Alfa extends
        // right and below. So Omega's right and bottom edges must lie before Alfa's left and top
        // edges, with 2 units of slack.
        Assert.True(Edge("Omega", "xMax") < Edge("Alfa", "xMin") + 2, words);
        Assert.True(Edge("Omega", "yMax") < Edge("Alfa", "yMin") + 2, words);
    }

    [Fact]
    public void PrintReadsDefaultDecimalsWithADotInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // German formatting uses a comma for decimals, so a culture-dependent parse of "12.5"
        // would not give 12.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var template = Template(new Code128Element { X = 0.2f, Y = 0.5f, FontSize = 0.25f, AiPropertyNames = ["NetWeight"], DefaultValues = ["12.5"] });
            var job = new PrintingJob { PrinterName = "LabelPrinter", Copies = 1, Code128 = new Code128() };

            var pdf = PrintToPdf(() => _service.Print(template, job));

            // (3101)000125 is 12.5 with one decimal place: 125 padded to six digits.
            Assert.Contains("(3101)000125", Run("pdftotext", $"{pdf} -"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void PrintToAnUnknownPrinterFails()
    {
        var job = new PrintingJob { PrinterName = "NoSuchPrinter", Copies = 1, Code128 = new Code128() };

        Assert.Throws<System.Drawing.Printing.InvalidPrinterException>(() => _service.Print(Template(Text("x", 0.5f)), job));
    }

    [Fact]
    public void ExamplePrintingJobPrintsItsProductName()
    {
        var template = Template(Text("{ProductName} {Code128.Lot}", 0.5f));

        // The example job must fill ProductName with Produto 1 and Code128.Lot with LOT1.
        var pdf = PrintToPdf(() => _service.Print(template, _service.GetExamplePrintingJob("LabelPrinter", template)));

        Assert.Contains("Produto 1 LOT1", Run("pdftotext", $"{pdf} -"));
    }

    [Fact]
    public void PlaceholdersListExtraFieldsAndCode128Data()
    {
        var placeholders = _service.GetPlaceholders();

        // The description Lote do cliente comes from CustomerLot's PrintingJobValue attribute in
        // TestExtraFields.
        Assert.Contains(("{CustomerLot}", "Lote do cliente", false, false), placeholders);
        Assert.Contains(placeholders, p => p.Placeholder == "{Code128.DueDate}" && p.IsDate);
        Assert.Contains(placeholders, p => p.Placeholder == "{Code128.NetWeight}" && p.IsCode128 && !p.IsDate);
        var code128 = _service.GetCode128Placeholders();
        // The lengths 1 to 20 and 6 to 6 match the Code128Ai attributes of Lot and NetWeight. The
        // final flag is false for Lot and true for NetWeight.
        Assert.Contains(("Lot", "{Code128.Lot}", "Lote", "10", 1, 20, false), code128);
        Assert.Contains(("NetWeight", "{Code128.NetWeight}", "Peso líquido (kg)", "310", 6, 6, true), code128);
    }

    /// <summary>Runs the print and waits (bounded) for the PDF that cups-pdf writes for it.</summary>
    private static string PrintToPdf(Action print)
    {
        // PDFs from earlier prints are remembered, so only a new file counts as this print's
        // output.
        var before = Directory.GetFiles(PdfFolder, "*.pdf");
        print();
        for (var wait = Stopwatch.StartNew(); wait.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(250))
        {
            var pdf = Directory.GetFiles(PdfFolder, "*.pdf").Except(before).FirstOrDefault();
            // A new file alone is not enough: the loop also waits until lpstat lists no jobs on
            // LabelPrinter, checking every 250 ms for up to 60 seconds.
            if (pdf is not null && Run("lpstat", "-o LabelPrinter").Length == 0)
                return pdf;
        }
        throw new TimeoutException("No PDF from the LabelPrinter queue");
    }

    private static string Run(string command, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true })!;
        // Standard output is read to its end before WaitForExit, so a full pipe cannot block the
        // child process.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
