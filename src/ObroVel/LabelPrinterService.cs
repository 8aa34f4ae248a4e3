/*
 * Renders label templates to a Windows printer with System.Drawing. Print sets up a PrintDocument,
 * and its PrintPage handler gathers placeholder values from the job by reflection, then draws each
 * template element (image, filled rectangle, text or Code128 barcode) onto the page Graphics.
 * Placeholders come from three sources: PrintingJob properties marked with
 * PrintingJobValueAttribute, properties of the extra-fields type supplied by options, and members
 * of properties marked with PrintingJobClassAttribute. The same lists feed both the value lookup
 * and the public placeholder listings. The Draw methods share page state held in fields, which
 * Print and the PrintPage handler set before any drawing happens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using BrivonorBarCodes;
using BrivonorBarCodes.Models;
using ObroVel.DataAnnotations;
using ObroVel.Extensions;
using ObroVel.Models;
using ObroVel.Options;
using ObroVel.Models.Elements;
using BrivonorLogger;
using Code128Element = ObroVel.Models.Elements.Code128Element;
using Color = ObroVel.Models.Helpers.Color;
using HorizontalAlignment = ObroVel.Models.Helpers.HorizontalAlignment;
using VerticalAlignment = ObroVel.Models.Helpers.VerticalAlignment;
using Newtonsoft.Json;
using Microsoft.Extensions.Options;

namespace ObroVel
{
	/// <summary>
	/// Per-page drawing state is kept in instance fields rather than passed as parameters, and each
	/// PrintPage overwrites it, so overlapping Print calls on one instance would share it.
	/// </summary>
	[SupportedOSPlatform("windows")]
    public class LabelPrinterService
    {
        /// <summary>
        /// Builds the encoded string and the caption string for each Code128 barcode element.
        /// </summary>
        private readonly Code128Service _code128Service;
        private readonly Logger? _logger;
        /// <summary>
        /// Supplies the type whose properties act as extra-field placeholders.
        /// </summary>
        private readonly IOptions<LabelPrinterOptions> _options;

        /// <summary>
        /// Starting DPI used by MillimetersToPixels until a page's DpiX replaces it.
        /// </summary>
        private const int DefaultDpis = 96;
        /// <summary>
        /// Resolved against AppContext.BaseDirectory; DrawBarCode loads this file on every call and
        /// uses the first font family in it.
        /// </summary>
        private const string BarCodeFontPath = @"contentFiles/fonts/advc128b.ttf";

        /// <summary>
        /// Set from PrintPageEventArgs.Graphics; every Draw method dereferences it without a check,
        /// so drawing only works inside the PrintPage handler.
        /// </summary>
        private Graphics? _graphics;
        /// <summary>
        /// Template height and width after AdjustUnit, in the Graphics page units; full-width
        /// elements span _widthPx, and text falls back to the room below y within _heightPx.
        /// </summary>
        private float _heightPx;
        private float _widthPx;
        private float _currentDpis;
        /// <summary>
        /// Fallback font for text whose family is empty or can't be created, and the font used for
        /// barcode captions.
        /// </summary>
        private string? _defaultFontName;

        public LabelPrinterService(Code128Service code128Service, Logger logger, IOptions<LabelPrinterOptions> options)
        {
            _code128Service = code128Service;
            _logger = logger;
            _options = options;
            _currentDpis = DefaultDpis;
        }

        /// <summary>
        /// Uses the template carried by the job itself.
        /// </summary>
        public void Print(PrintingJob printingJob, string defaultFontName = "Arial")
        {
            Print(printingJob.LabelTemplate, printingJob, defaultFontName);
        }

        public void Print(LabelTemplate template, PrintingJob printingJob, string defaultFontName = "Arial")
        {
            // Stored before PrintPage fires so the Draw methods can fall back to it.
            _defaultFontName = defaultFontName;

            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(printingJob);

            using PrintDocument printDocument = new();

            printDocument.PrinterSettings.PrinterName = printingJob.PrinterName;
            printDocument.PrinterSettings.DefaultPageSettings.Landscape = false;
            printDocument.PrinterSettings.DefaultPageSettings.Margins.Left = 0;
            printDocument.PrinterSettings.DefaultPageSettings.Margins.Top = 0;
            // Page range and copy count both equal Copies; the handler sets HasMorePages to false,
            // so one page is rendered and the duplicates come from the printer's copy setting.
            printDocument.PrinterSettings.FromPage = 1;
            printDocument.PrinterSettings.ToPage = printingJob.Copies;
            printDocument.PrinterSettings.MaximumPage = printingJob.Copies;
            printDocument.PrinterSettings.Copies = printingJob.Copies;

            printDocument.PrintPage += (_, e) =>
            {
                _logger?.Debug("Start configuring print page event");
                _graphics = e.Graphics;
                // Without a Graphics the page is left blank.
                if (_graphics == null) return;
                // The device DPI sets the pixel size of resized images in DrawImage.
                _currentDpis = _graphics.DpiX;
                _widthPx = AdjustUnit(template.Width);
                _heightPx = AdjustUnit(template.Height);

                // Coordinates handed to the Draw methods are read as millimetres, so a template X
                // of 1.5 becomes 15 after AdjustUnit and is drawn 15 mm from the left.
                _graphics.PageUnit = GraphicsUnit.Millimeter;
                _graphics.SmoothingMode = SmoothingMode.HighQuality;
                _graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                _graphics.CompositingQuality = CompositingQuality.HighQuality;
                _graphics.Clear(System.Drawing.Color.Transparent);

                // Built once per page; it holds only non-null values, in this order: job
                // properties, extra fields, then class members.
                var valuesForText = GetValuesForText(printingJob);

                foreach (var element in template.Elements)
                {
                    
                    // RequiredFields entries are compared verbatim with placeholder strings such
                    // as "{Lot}" or "{Code128.Lot}", so an element is skipped when any listed
                    // value is null or the name is unknown.
                    var canPrint = true;
                    foreach (var field in element.RequiredFields ?? [])
                    {
                        if (valuesForText.FirstOrDefault(p => p.Placeholder == field) == null)
                        {
                            canPrint = false;
                            break;
                        }
                    }
                    if (!canPrint)
                        continue;

                    // Elements are dispatched by runtime type, and any other type is ignored. A
                    // missing image size becomes 0, which makes DrawImage fail quietly and draw
                    // nothing.
                    if (element is ImageElement img)                                               
                        DrawImage(img.GetImageBase64(), img.X, img.Y, img.Width ?? 0, img.Height ?? 0);                    
                    else if (element is LineElement line)                    
                        DrawLine(line.X, line.Y, line.Width, line.Height, line.FullWidth, line.Color);                    
                    else if (element is TextElement text)                   
                        DrawString(ReplacePlaceholders(text.Content, valuesForText), 
                            text.FontSize, 
                            text.X, 
                            text.Y, 
                            text.Width, 
                            text.Height, 
                            text.FullWidth,
                            text.VerticalAlignment, 
                            text.HorizontalAlignment, 
                            text.Bold, 
                            text.Italic, 
                            text.Color,
                            text.FontFamilyName);
                    else if (element is Code128Element code128) {
                        // A fresh Code128 is filled only with the AIs the element lists, so the
                        // barcode carries just those fields even when the job's Code128 has more.
                        Code128 code = new Code128();
                        if (code128.AiPropertyNames != null) {
                          // AiPropertyNames, DefaultValues and Ais are parallel lists matched by
                          // index; a shorter DefaultValues or Ais list yields null for the
                          // trailing names.
                          for (int i = 0; i < code128.AiPropertyNames.Count; i++) {
                            var aiPropertyName = code128.AiPropertyNames[i];
                            var defaultValue = code128.DefaultValues != null && i < code128.DefaultValues.Count ? code128.DefaultValues[i] : null;
                            var ai = code128.Ais != null && i < code128.Ais.Count ? code128.Ais[i] : null;

                            // Names that match no public Code128 property are skipped.
                            PropertyInfo? prop = typeof(Code128).GetProperty(aiPropertyName);
                            if (prop != null) {

                              // Decimal AIs need a value and a decimal-place count. The count is
                              // taken from the job value, else from the digits after '.' in the
                              // default text, else from the AI's JSON, else 0.
                              if (prop.PropertyType == typeof(Code128DecimalValue)) {
                                int? requestedDecimalCount = null;
                                decimal requestedValue = 0;
                                if (defaultValue != null) {
                                  string requestedValueStr = defaultValue;
                                  if (requestedValueStr.Contains('.')) {
                                    string[] split = requestedValueStr.Split('.');
                                    // For a default of "1.250" this gives 3, and requestedValue
                                    // becomes 1.250; if parsing fails, requestedValue stays 0.
                                    requestedDecimalCount = split[1].Length;
                                    decimal.TryParse(requestedValueStr, NumberStyles.Number, CultureInfo.InvariantCulture, out requestedValue);
                                  } else {
                                    decimal.TryParse(requestedValueStr, NumberStyles.Number, CultureInfo.InvariantCulture, out requestedValue);
                                  }
                                }

                                int aiDecimalCount = 0;
                                if (ai != null) {
                                  // Ai holds a JSON object and only its decimalPlaces member is
                                  // read, so {"decimalPlaces":2} gives 2 and a missing member
                                  // gives 0.
                                  aiDecimalCount = JsonConvert.DeserializeAnonymousType(ai, new { decimalPlaces = new int?() })?.decimalPlaces ?? 0;
                                }

                                Code128DecimalValue? code128DecimalValue = prop.GetValue(printingJob.Code128) as Code128DecimalValue;

                                // When the job has a Code128DecimalValue, its Value wins even if
                                // it is null; otherwise the parsed default is used. Example: a job
                                // NetWeight of 79.84 with no DecimalPlaces and a default of
                                // "1.250" yields 79.84 with 3 places.
                                decimal? value = code128DecimalValue != null ? code128DecimalValue.Value : requestedValue;
                                int? decimalCount = code128DecimalValue?.DecimalPlaces;

                                int decimalPlaces = decimalCount ?? requestedDecimalCount ?? aiDecimalCount;

                                prop.SetValue(code, new Code128DecimalValue { Value = value, DecimalPlaces = decimalPlaces });

                              }
                              else {
                                // Other types copy the job's value. The default text is converted
                                // only when the job value is null, and a default that can't be
                                // converted leaves the property unset.
                                var propValue = prop.GetValue(printingJob.Code128);
                                if (propValue != null) {
                                  prop.SetValue(code, propValue);
                                }
                                else if (defaultValue != null) {
                                  var convertedValue = ConvertToPropertyType(defaultValue, prop.PropertyType);

                                  if (convertedValue != null) {
                                    prop.SetValue(code, convertedValue);
                                  }
                                }
                              }
                            }
                          }
                        }
                        // The result is a nullable pair: the string to render in the barcode font
                        // and the human-readable caption.
                        var barCode = _code128Service.GetBarCodeStrings(code, code128.Separator, code128.TextSeparator, code128.AiPropertyNames, false);
                        if (barCode != null && !string.IsNullOrEmpty(barCode.Value.barCodeAsPrint)) {
                            string barCodeString = barCode.Value.barCodeAsPrint;
                            if (code128.Separator != null) {
                                // Leading separator characters are trimmed off the printed string.
                                barCodeString = barCodeString.TrimStart(code128.Separator.Value);
                            }
                        
                            DrawBarCode(barCodeString, barCode.Value.barCodeAsText, code128.FontSize, code128.X, code128.Y, code128.FullWidth, code128.Margin, code128.Transform, code128.BarCodeFontSize);
                        }
                    }
                }

                e.HasMorePages = false;
            };

            // Raises PrintPage, so all drawing happens during this call.
            printDocument.Print();
        }

        /// <summary>
        /// Builds a fixed sample job for previewing a template. Its dates are relative to today
        /// (due today, produced yesterday), and NetWeight has no DecimalPlaces, so in a barcode its
        /// precision comes from the template's default or AI settings.
        /// </summary>
        public PrintingJob GetExamplePrintingJob(string printerName, LabelTemplate template)
        {
            return new PrintingJob
            {
                PrinterName = printerName,
                Origin = "Tabela",
                OriginId = "-1",
                Copies = 1,
                Code128 = new Code128
                {
                    Count = 12,
                    Content = "123456789",
                    CountryProcess = "Portugal",
                    DueDate = DateOnly.FromDateTime(DateTimeOffset.Now.Date),
                    Gtin = "00012345678905",
                    Internal = "123456789",
                    Lot = "LOT1",
                    NetWeight = new Code128DecimalValue()
                    {
                      Value = 79.84M
                    },
                    OrderNumber = "45",
                    Origin = "620",
                    ProductionDate = DateOnly.FromDateTime(DateTimeOffset.Now.Date.AddDays(-1)),
                    Sscc = "123456789013245783",
                    VariableCount = 65,
                },
                ProductName = "Produto 1",
                ProductReference = "01.23456789",
                SupplierName = "Fornecedor 1",
                SupplierNumber = 6873,
            };
        }

        /// <summary>
        /// Draws a filled rectangle rather than a stroked line, so Height is the thickness, and a
        /// null width or height becomes 0 and nothing visible is drawn. FullWidth moves it to x = 0
        /// and stretches it across the label; the colour defaults to opaque black.
        /// </summary>
        private void DrawLine(float x1, float y1, float? width, float? height, bool? fullWidth, Color? color = null)
        {
            x1 = AdjustUnit(x1);
            y1 = AdjustUnit(y1);
            width = AdjustUnit(width);
            height = AdjustUnit(height);

            var heightToSet = 0f;
            var widthToSet = 0f;

            if (height != null)
                heightToSet = height.Value;

            if (width != null)
                widthToSet = width.Value;

            if (fullWidth == true)
            {
                x1 = 0;
                widthToSet = _widthPx;
            }

            var c = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            if (color != null)
                c = System.Drawing.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

            using var brush = new SolidBrush(c);
            _graphics!.FillRectangle(brush, x1, y1, widthToSet, heightToSet);
        }

        /// <summary>
        /// The image is first redrawn into a bitmap sized in device pixels and then placed into the
        /// page-unit rectangle. Example: a width of 3 becomes 30 after AdjustUnit, and at 300 DPI
        /// that is (int)(30 × 300 / 25.4) = 354 pixels. Any exception, such as from an empty or
        /// undecodable string or a zero size, is swallowed and the image is skipped.
        /// </summary>
        private void DrawImage(string base64Image, float x, float y, float width, float height)
        {
            try
            {
                x = AdjustUnit(x);
                y = AdjustUnit(y);
                width = AdjustUnit(width);
                height = AdjustUnit(height);

                using var img = Base64ToBitmap(base64Image);
                var targetWidthPx = MillimetersToPixels(width);
                var targetHeightPx = MillimetersToPixels(height);

                using Bitmap resized = new(
                    targetWidthPx,
                    targetHeightPx,
                    PixelFormat.Format32bppArgb);

                // Setting the bitmap to the device resolution ties its physical size to its pixel
                // count.
                resized.SetResolution(_currentDpis, _currentDpis);

                using (Graphics gr = Graphics.FromImage(resized))
                {
                    gr.SmoothingMode = SmoothingMode.AntiAlias;
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gr.CompositingQuality = CompositingQuality.HighQuality;

                    gr.Clear(System.Drawing.Color.Transparent);
                    gr.DrawImage(img!, 0, 0, targetWidthPx, targetHeightPx);
                    _graphics!.DrawImage(resized,
                        new RectangleF(x, y, width, height));
                }
            }
            catch { }
        }

        /// <summary>
        /// Font size passes through AdjustUnit like the coordinates and is read in millimetres.
        /// Text is laid out in one of three ways: at a point when no width, height or full width is
        /// given; in a box spanning the whole label from x = 0 when fullWidth is set, which ignores
        /// x; or in a box at x, y whose missing side is measured from the text.
        /// </summary>
        private void DrawString(string text, float fontSize, float x, float y, float? width = null, float? height = null,
            bool? fullWidth = null, VerticalAlignment? verticalAlignment = null, HorizontalAlignment? horizontalAlignment = null,
            bool? bold = false, bool? italic = false, Color? color = null, string? fontFamilyName = null,
            FontFamily? fontFamily = null)
        {
            x = AdjustUnit(x);
            y = AdjustUnit(y);
            width = AdjustUnit(width);
            height = AdjustUnit(height);
            fontSize = AdjustUnit(fontSize);

            var fw = fullWidth ?? false;

            // Bold and italic combine, so both true gives Bold | Italic.
            var fStyle = FontStyle.Regular;
            if (bold == true)
                fStyle = FontStyle.Bold;
            if (italic == true)
                fStyle |= FontStyle.Italic;

            if (string.IsNullOrEmpty(fontFamilyName))
                fontFamilyName = _defaultFontName;

            // A family name that can't be created throws here, and the default font is used
            // instead; a caller-supplied fontFamily skips this step.
            try
            {
                fontFamily ??= new FontFamily(fontFamilyName!);
            }
            catch
            {
                fontFamily = new FontFamily(_defaultFontName!);
            }

            using var font = new Font(fontFamily, fontSize, fStyle, GraphicsUnit.Millimeter);
            var c = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            if (color != null)
                c = System.Drawing.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

            using var brush = new SolidBrush(c);
            var sf = new StringFormat();
            // Alignment defaults to left horizontally and centred vertically.
            if (!horizontalAlignment.HasValue)
            {
                horizontalAlignment = HorizontalAlignment.Left;
            }
            sf.Alignment = horizontalAlignment == HorizontalAlignment.Right ? StringAlignment.Far
                : horizontalAlignment == HorizontalAlignment.Center ? StringAlignment.Center
                : StringAlignment.Near;

            if (!verticalAlignment.HasValue)
            {
                verticalAlignment = VerticalAlignment.Middle;
            }
            sf.LineAlignment = verticalAlignment == VerticalAlignment.Top ? StringAlignment.Near
                : verticalAlignment == VerticalAlignment.Bottom ? StringAlignment.Far
                : StringAlignment.Center;

            var textSizeY = 0f;
            var textSizeX = 0f;
            // Measuring happens only when a box side is missing, and the unbounded layout width
            // keeps the text on one line while it is measured. If measuring throws, the height
            // falls back to the space left below y, never below 0, and the width stays 0.
            if (height == null || width == null)
            {
                try
                {
                    var textSize = _graphics!.MeasureString(text, font, int.MaxValue,
                        StringFormat.GenericTypographic);
                    textSizeX = textSize.Width;
                    textSizeY = textSize.Height;
                }
                catch
                {
                    textSizeY = _heightPx - y;
                    if (textSizeY < 0)
                        textSizeY = 0;
                }
            }

            // Given sizes override measured ones, so with only a width given, the height is the
            // measured text height.
            if (width != null)
                textSizeX = (float)width;
            if (height != null)
                textSizeY = (float)height;

            if (width == null && height == null && fw == false)
            {
                _graphics!.DrawString(text, font, brush, new PointF(x, y), sf);
            }
            else if (fw)
            {
                _graphics!.DrawString(text, font, brush, new RectangleF(0, y, _widthPx, textSizeY), sf);
            }
            else
            {
                _graphics!.DrawString(text, font, brush, new RectangleF(x, y, textSizeX, textSizeY), sf);
            }
        }

        /// <summary>
        /// Draws the barcode by rendering the encoded string in the Code128 font, repeating the row
        /// transform times, and then writes the caption below it. All sizes pass through
        /// AdjustUnit.
        /// </summary>
        private void DrawBarCode(string barCode, string barCodeAsText, float fontSize, float x, float y,
                bool fullWidth = false, float margin = 0, int? transform = 3, float? barCodeFontSize = 20f)
        {
            x = AdjustUnit(x);
            y = AdjustUnit(y);
            fontSize = AdjustUnit(fontSize);
            margin = AdjustUnit(margin);

            // t stands in for a null transform only in the height calculation; the repeat loops
            // compare against transform itself, so a null transform draws a single row.
            var t = transform ?? 3;

            // A null barCodeFontSize falls back to 0.423 before scaling. With the default of 20,
            // the print size becomes 200 and the canvas size 200 / 0.94 ≈ 212.8.
            float codeFontPrintSize = barCodeFontSize ?? 0.423f;
            codeFontPrintSize = AdjustUnit(codeFontPrintSize);

            var codeFontCanvasSize = codeFontPrintSize / 0.94f;

            // singleHeightSize includes y, so it is the page position where the caption starts
            // (plus margin), and it also serves as the box height for the rows. Example: y = 5,
            // adjusted to 50, with t = 3 gives 50 + 212.8 × 3 ≈ 688.3.
            var singleHeightSize = y + (codeFontCanvasSize * t);

            using var privateFonts = new PrivateFontCollection();
            _logger?.Debug("Font path: " + Path.Combine(AppContext.BaseDirectory, BarCodeFontPath));
            privateFonts.AddFontFile(Path.Combine(AppContext.BaseDirectory, BarCodeFontPath));

            using (var barCodeFont = new Font(privateFonts.Families[0], codeFontPrintSize, FontStyle.Regular, GraphicsUnit.Millimeter))
            {
                var sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;
                // NoWrap keeps the encoded string on a single line even when it is wider than the
                // box.
                sf.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;

                if (fullWidth)
                {
                    var rectangleWidth = _widthPx - x;
                    sf.Alignment = StringAlignment.Center;
                    _graphics!.DrawString(barCode, barCodeFont, Brushes.Black, new RectangleF(x, y, rectangleWidth, singleHeightSize), sf);
                    // Each extra row is offset by 0.83 of the canvas size, so the rows overlap;
                    // with transform 3 they start at y, y + 0.83c and y + 1.66c.
                    if (transform > 0)
                        for (var i = 1; i < transform; i++)
                            _graphics!.DrawString(barCode, barCodeFont, Brushes.Black, new RectangleF(x, y + codeFontCanvasSize * 0.83f * i, rectangleWidth, singleHeightSize), sf);
                }
                else
                {
                    _graphics!.DrawString(barCode, barCodeFont, Brushes.Black, new PointF(x, y), sf);
                    for (var i = 1; i < transform; i++)
                        _graphics!.DrawString(barCode, barCodeFont, Brushes.Black, new PointF(x, y + codeFontCanvasSize * 0.83f * i), sf);
                }
            }

            // funkcja rysuje tekst, zawsze podczas kreski 128 więc do niej drukuję bezpośrednio
            using var sfText = new StringFormat();
            sfText.Alignment = StringAlignment.Near;
            sfText.LineAlignment = StringAlignment.Near;
            sfText.FormatFlags = StringFormatFlags.NoWrap;
            // The caption uses the default font by name at the scaled fontSize; in full-width mode
            // it is centred in a box twice the font size tall.
            using (var barCodeTextFont = new Font(_defaultFontName!, fontSize, FontStyle.Regular, GraphicsUnit.Millimeter))
            {
                if (fullWidth)
                {
                    var rectangleWidth = _widthPx - x;
                    sfText.Alignment = StringAlignment.Center;
                    _graphics!.DrawString(barCodeAsText, barCodeTextFont, Brushes.Black, new RectangleF(x, singleHeightSize + margin, rectangleWidth, fontSize * 2), sfText);
                }
                else
                    _graphics!.DrawString(barCodeAsText, barCodeTextFont, Brushes.Black, new PointF(x, singleHeightSize + margin), sfText);
            }
        }

        /// <summary>
        /// Every coordinate and size is multiplied by ten before drawing, so 2.5 becomes 25.
        /// </summary>
        private float AdjustUnit(float value)
        {
            return value * 10;
        }

        /// <summary>
        /// Null stays null, so callers can still tell an unset width or height apart.
        /// </summary>
        private float? AdjustUnit(float? value)
        {
            return value * 10;
        }

        /// <summary>
        /// Anything up to the first comma is dropped, so a data-URI prefix decodes the same as the
        /// bare payload, and an empty string returns null. The MemoryStream stays open because a
        /// GDI+ Bitmap created from a stream needs that stream for its lifetime.
        /// </summary>
        private Bitmap Base64ToBitmap(string base64String)
        {
            if (string.IsNullOrEmpty(base64String)) return null!;
            var commaIndex = base64String.IndexOf(",", StringComparison.InvariantCultureIgnoreCase);
            if (commaIndex >= 0)
                base64String = base64String.Substring(commaIndex + 1);
            var imageBytes = Convert.FromBase64String(base64String);
            var ms = new MemoryStream(imageBytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// Converts millimetres to device pixels at _currentDpis, truncating the result; 25.4 mm at
        /// 96 DPI is 96 pixels.
        /// </summary>
        private int MillimetersToPixels(float mm) => (int)(mm * _currentDpis / 25.4f);

        /// <summary>
        /// Lists every placeholder a template can use: plain job properties, extra-field
        /// properties, then each member of Code128-typed class properties. IsDate marks DateOnly?
        /// properties. The last flag is set for decimal? properties in the first two groups and for
        /// Code128DecimalValue members in the class group. Class descriptions join the attribute
        /// description and the member's display name with " - ".
        /// </summary>
        public List<(string Placeholder, string? Description, bool IsDate, bool IsCode128)> GetPlaceholders()
        {
            var values = GetPlaceholderProperties().Select(p => (GetPlaceholder(p), p.GetCustomAttribute<PrintingJobValueAttribute>()?.Description, p.PropertyType == typeof(DateOnly?), p.PropertyType == typeof(decimal?))).ToList();
            values.AddRange(GetPlaceholderExtraProperties().Select(p => (GetPlaceholder(p), p.GetCustomAttribute<PrintingJobValueAttribute>()?.Description, p.PropertyType == typeof(DateOnly?), p.PropertyType == typeof(decimal?))).ToList());
            values.AddRange(GetPlaceholderClassProperties()
                .Where(p => p.prop.PropertyType == typeof(Code128))
                .Select(p => (GetPlaceholder(p.prop, p.prop2), p.prop.GetCustomAttribute<PrintingJobClassAttribute>()?.Description + " - " + p.prop.PropertyType.GetDisplayName(p.prop2.Name), p.prop2.PropertyType == typeof(DateOnly?), p.prop2.PropertyType == typeof(Code128DecimalValue))));
            return values;
        }

        /// <summary>
        /// Returns one entry per member of Code128-typed class properties, with the AI, length
        /// limits and display name read from the member's Code128 attribute; isDecimal marks
        /// Code128DecimalValue members.
        /// </summary>
        public List<(string PropertyName, string Placeholder, string? Description, string? Ai, int? MinLength, int? MaxLength, bool isDecimal)> GetCode128Placeholders()
        {
            var values = GetPlaceholderClassProperties()
                .Where(p => p.prop.PropertyType == typeof(Code128))
                .Select(p =>
                {
                    var attr = p.prop.PropertyType.GetCode128Attribute(p.prop2.Name);
                    return (p.prop2.Name, GetPlaceholder(p.prop, p.prop2), p.prop.PropertyType.GetDisplayName(p.prop2.Name), attr?.Ai, attr?.MinLength, attr?.MaxLength, p.prop2.PropertyType == typeof(Code128DecimalValue));

                });
            return values.ToList();
        }

        public List<PropertyInfo> GetPlaceholderProperties()
        {
            return typeof(PrintingJob).GetProperties().Where(p => p.GetCustomAttribute<PrintingJobValueAttribute>() != null).ToList();
        }

        /// <summary>
        /// Pairs each PrintingJobClassAttribute property with every public property of its type,
        /// giving pairs such as (Code128, Lot).
        /// </summary>
        public List<(PropertyInfo prop, PropertyInfo prop2)> GetPlaceholderClassProperties()
        {
            return typeof(PrintingJob).GetProperties().Where(p => p.GetCustomAttribute<PrintingJobClassAttribute>() != null).Select(p => new { prop = p, properties = p.PropertyType.GetProperties() }).SelectMany(prop => prop.properties.Select(p => (prop.prop, p))).ToList();
        }

        /// <summary>
        /// Reads the properties of the type configured in options; GetValuesForText takes their
        /// values from PrintingJobExtraFields.
        /// </summary>
        public List<PropertyInfo> GetPlaceholderExtraProperties()
        {
            return _options.Value.Type.GetProperties().Where(p => p.GetCustomAttribute<PrintingJobValueAttribute>() != null).ToList();
        }

        /// <summary>
        /// Gives "{Name}" for a direct property and "{Class.Member}" for a member, such as
        /// "{Code128.Lot}"; these strings are the keys matched in RequiredFields and
        /// ReplacePlaceholders.
        /// </summary>
        public static string GetPlaceholder(PropertyInfo property, PropertyInfo? propertyOfClass = null)
        {
            return "{" + property.Name + (propertyOfClass == null ? "" : ("." + propertyOfClass.Name)) + "}";
        }

        /// <summary>
        /// Keeps the PropertyInfo next to the value so ReplacePlaceholders can format it by
        /// declared type.
        /// </summary>
        private class PlaceholderPropertyValue
        {
          public PlaceholderPropertyValue(PropertyInfo property, string placeholder, object value)
          {
            Property = property;
            Placeholder = placeholder;
            Value = value;
          }

          public PropertyInfo Property { get; set; }
          public string Placeholder { get; set; }
          public object Value { get; set; }
        }

        /// <summary>
        /// Null values are left out, so those placeholders render as empty and also fail
        /// RequiredFields. Lookups take the first match, so a name in an earlier group shadows the
        /// same name in a later one.
        /// </summary>
        private List<PlaceholderPropertyValue> GetValuesForText(PrintingJob printingJob)
        {
          List<PlaceholderPropertyValue> keyValues = [];

          foreach (var prop in GetPlaceholderProperties())
          {
            var value = prop.GetValue(printingJob);
            if (value != null)
              keyValues.Add(new PlaceholderPropertyValue(prop, GetPlaceholder(prop), value));
          }

          foreach (var prop in GetPlaceholderExtraProperties())
          {
            // Extra fields are optional; without an extra-fields object, none of their
            // placeholders get values.
            if (printingJob.PrintingJobExtraFields == null)
              continue;

            var value = prop.GetValue(printingJob.PrintingJobExtraFields);
            if (value != null)
              keyValues.Add(new PlaceholderPropertyValue(prop, GetPlaceholder(prop), value));
          }

          foreach (var prop in GetPlaceholderClassProperties())
          {
            var propValue = prop.prop.GetValue(printingJob);
            // The member is looked up again on the runtime type of the class value, and a null
            // class value yields no entries.
            var value = propValue?.GetType().GetProperty(prop.prop2.Name)?.GetValue(propValue);
            if (value != null)
              keyValues.Add(new PlaceholderPropertyValue(prop.prop2, GetPlaceholder(prop.prop, prop.prop2), value));
          }

          return keyValues;
        }

        /// <summary>
        /// Converts only to string, int and DateOnly, or their nullable forms; other types or
        /// unparsable text return null. Parsing uses the current culture.
        /// </summary>
        private static object? ConvertToPropertyType(string value, Type targetType)
        {
            var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;

            if (underlyingType == typeof(string))
                return value;
            if (underlyingType == typeof(int) && int.TryParse(value, out var intValue))
                return intValue;
            if (underlyingType == typeof(DateOnly) && DateOnly.TryParse(value, out var dateValue))
                return dateValue;
            
            return null;
        } 
        /// <summary>
        /// Replaces {Name} or {Name:Format}, and unknown or null placeholders become empty. For
        /// decimals the format is a decimal-place count: {Code128.NetWeight:3} with 79.84 gives
        /// "79.840", and with no format and no DecimalPlaces it gives "80". Dates default to
        /// dd.MM.yyyy; other values use ToString.
        /// </summary>
        private string ReplacePlaceholders(string text, List<PlaceholderPropertyValue> values)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Format {Property} i {Property:Format}
            string pattern = @"\{([^}:]+)(?::([^}]+))?\}";

            return Regex.Replace(text, pattern, match =>
            {
                string placeholder = match.Groups[1].Value;  // "Date"
                string? format = match.Groups[2].Success
                    ? match.Groups[2].Value              // "yyyyMMdd"
                    : null;

                var found = values.FirstOrDefault(p => p.Placeholder == "{" + placeholder + "}");

                if (found?.Value == null)
                    return string.Empty;

                if (found.Property.PropertyType == typeof(Code128DecimalValue))
                {
                  var value = (Code128DecimalValue)found.Value;

                  // A missing or non-numeric format falls back to the value's own DecimalPlaces.
                  if (!int.TryParse(format, out int decimalPlaces))
                    decimalPlaces = value.DecimalPlaces ?? 0;

                  // A null Value prints as 0.
                  decimal decValue = value.Value ?? 0;

                  if (decimalPlaces <= 0)
                    return decValue.ToString("0");

                  return decValue.ToString("0." + new string('0', decimalPlaces));
                }

                else if (found.Property.PropertyType == typeof(DateOnly?))
                {
                    var dateValue = (DateOnly?)found.Value;
                    if (dateValue == null)
                        return "";
                    if (format == null)
                        format = "dd.MM.yyyy";
                    // Formatting uses the current culture.
                    return dateValue.Value.ToString(format);
                }

                return found.Value.ToString()!;
            });
        }
    }
}
