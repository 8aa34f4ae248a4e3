/*
 * Renders one label page to a named Windows printer with GDI+. Print sets up a single-page
 * PrintDocument. Its PrintPage handler stores the page Graphics in _graphics, then walks the
 * template's elements in order and sends each one to a private helper for images, lines, text or
 * Code 128 barcodes. Every helper draws through _graphics and converts template values from a
 * 96-DPI design space to the printer's DPI through AdjustDpis. The helpers therefore depend on a
 * page being in progress when they run.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.Versioning;

using BrivonorBarCodes;
using BrivonorBarCodes.Models;

using ObroVel.Models.Abstract;
using ObroVel.Extensions;
using ObroVel.Models.Elements;

using BrivonorLogger;

using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;

using ObroVel.Models.Helpers;

namespace ObroVel.Models
{
    [SupportedOSPlatform("windows")]
    public class LabelToPrint
    {
        /// <summary>
        /// Label size in design pixels at 96 DPI. WidthPx and HeightPx scale it to the current
        /// device; the Cm properties always use the 96-DPI value.
        /// </summary>
        private float _widthPx;
        private float _heightPx;
        private Code128Service _code128Service;
        /// <summary>
        /// Design resolution in which every template coordinate, size and font size is expressed.
        /// </summary>
        private const int DefaultDpis = 96;
        /// <summary>
        /// Font file used to render the barcode bars, resolved against AppContext.BaseDirectory and
        /// loaded again on each barcode draw.
        /// </summary>
        private const string BarCodeFontPath = "contentFiles\\fonts\\advc128b.ttf";

        private Logger _logger;

        private string _defaultFontName;
        /// <summary>
        /// Page surface of the print job. It stays null until the PrintPage handler sets it, and
        /// every Draw helper reads it.
        /// </summary>
        private Graphics _graphics;

        public LabelToPrint(float widthPx, float heightPx, Code128Service code128Service, Logger logger, string defaultFontName = "Arial")
        {
            this._widthPx = widthPx;
            this._heightPx = heightPx;
            this._code128Service = code128Service;
            this._logger = logger;
            this._defaultFontName = defaultFontName;
        }

        /// <summary>
        /// Horizontal DPI of the active page Graphics, used for both axes. Before any page has
        /// started it is 96, which turns AdjustDpis into an identity.
        /// </summary>
        public float CurrentDpis => this._graphics?.DpiX ?? DefaultDpis;

        public float WidthPx => AdjustDpis(this._widthPx);

        public float HeightPx => AdjustDpis(this._heightPx);

        /// <summary>
        /// Converts 96-DPI pixels through inches; for example, 378 / 96 * 2.54 is about 10 cm.
        /// </summary>
        public float WidthCm => this._widthPx / DefaultDpis * 2.54F;

        public float HeightCm => this._heightPx / DefaultDpis * 2.54F;

        public void Print(string printerName, LabelTemplate template, PrintingJob printingJob) 
        {
            
            using (PrintDocument printDocument = new PrintDocument())
            {
                // Portrait orientation, zero left and top margins and a one-page range, with the
                // copy count taken from the job.
                printDocument.PrinterSettings.PrinterName = printerName;
                printDocument.PrinterSettings.DefaultPageSettings.Landscape = false;
                printDocument.PrinterSettings.DefaultPageSettings.Margins.Left = 0;
                printDocument.PrinterSettings.DefaultPageSettings.Margins.Top = 0;
                printDocument.PrinterSettings.FromPage = 1;
                printDocument.PrinterSettings.ToPage = 1;
                printDocument.PrinterSettings.MaximumPage = 1;
                printDocument.PrinterSettings.Copies = printingJob.Copies;
                // The handler runs during printDocument.Print below. It captures template and
                // printingJob and draws the whole label on one page.
                printDocument.PrintPage += (_, e) =>
                {
                    this._logger.Debug("Start configuring print page event");
                    this._graphics = e.Graphics;
                    // Without a Graphics nothing can be drawn, so the handler returns before
                    // touching any element.
                    if (this._graphics == null) return;

                    // Pixel units let the device-pixel values produced by AdjustDpis map directly
                    // onto the printer's dots.
                    this._graphics.PageUnit = GraphicsUnit.Pixel;
                    this._graphics.SmoothingMode = SmoothingMode.HighQuality;
                    this._graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    this._graphics.CompositingQuality = CompositingQuality.HighQuality;

                    this._graphics.Clear(Color.Transparent);

                    // Elements are drawn in template order, so later ones paint over earlier ones.
                    // An element that matches none of the four types is skipped.
                    foreach (var item in template.Elements)
                    {
                        if (item is ImageElement imageElement)
                        {
                            // A missing width or height becomes 0.
                            this.DrawImage(imageElement.ImageBase64, imageElement.X, imageElement.Y, imageElement.Width ?? 0, imageElement.Height ?? 0);
                            continue;
                        }

                        if (item is LineElement lineElement)
                        {
                            this.DrawLine(lineElement.Thickness, lineElement.X, lineElement.Y, lineElement.Width ?? 0, lineElement.Height ?? 0, lineElement.FullWidth, lineElement.Color);
                            continue;
                        }

                        if (item is TextElement textElement)
                        {
                            this.DrawString(
                                text: textElement.Content.ReplacePlaceholders(printingJob),
                                fontSize: textElement.FontSize,
                                x: textElement.X,
                                y: textElement.Y,
                                width: textElement.Width,
                                height: textElement.Height,
                                fullWidth: textElement.FullWidth,
                                verticalAlignment: textElement.VerticalAlignment,
                                horizontalAlignment: textElement.HorizontalAlignment,
                                bold: textElement.Bold,
                                italic: textElement.Italic,
                                color: textElement.Color,
                                fontFamilyName: textElement.FontFamilyName
                            );
                            continue;
                        }

                        if (item is Code128Element code128Element)
                        {
                            // Builds a fresh Code128 holding only the properties named in Ais,
                            // copied by reflection from the job's Code128 data. Names that match
                            // no public property, and null values, are skipped, so those fields
                            // keep their defaults.
                            var code128 = new Code128();
                            if(code128Element.Ais != null)
                            {
                                foreach (var ai in code128Element.Ais)
                                {
                                    PropertyInfo property = typeof(Code128)
                                        .GetProperty(ai);

                                    if (property == null) continue;

                                    var value = property.GetValue(printingJob.Code128);

                                    if (value == null) continue;

                                    property.SetValue(code128, value);
                                }
                            }

                            // The service returns a nullable pair: Item1 is the string drawn in
                            // the barcode font, and Item2 is the readable text printed under it.
                            var result = _code128Service
                                .GetBarCodeStrings(code128, code128Element.Separator, code128Element.TextSeparator, code128Element.Ais);

                            // A null result or an empty barcode string draws nothing for this
                            // element.
                            if (result != null && string.IsNullOrEmpty(result.Value.Item1) == false)
                            {
                                this.DrawBarCode(
                                    barCode: result.Value.Item1,
                                    barCodeAsText: result.Value.Item2,
                                    fontSize: code128Element.FontSize,
                                    x: code128Element.X,
                                    y: code128Element.Y,
                                    fullWidth: code128Element.FullWidth,
                                    margin: code128Element.Margin,
                                    transform: code128Element.Transform == null ? null : (float)code128Element.Transform,
                                    barCodeFontSize: code128Element.BarCodeFontSize == null ? null : (float)code128Element.BarCodeFontSize
                                );
                            }
                            continue;
                        }
                    }
                    
                    // One page per job; repeats come only from PrinterSettings.Copies.
                    e.HasMorePages = false;
                };
                // Sends the document to the printer, which raises the PrintPage handler above.
                printDocument.Print();
            }
        }

        /// <summary>
        /// Draws a straight line from (x1, y1) to (x1 + width, y1 + height) after DPI scaling. A
        /// missing width or height leaves that axis unchanged, so x 10, y 20, width 100 and no
        /// height at 96 DPI give a horizontal line from (10, 20) to (110, 20).
        /// </summary>
        private void DrawLine(
            float thickness,
            float x1,
            float y1,
            float? width = null,
            float? height = null,
            bool? fullWidth = null,
            Models.Helpers.Color color = null) 
        {
            x1 = this.AdjustDpis(x1);
            y1 = this.AdjustDpis(y1);
            width = this.AdjustDpis(width);
            height = this.AdjustDpis(height);
            float x2 = x1;
            float y2 = y1;

            if(height != null)
            {
                y2 = y1 + (float)height;
            }
                
            if (width != null)
            {
                x2 = x1 + (float)width;
            }

            // Full width keeps both y values but stretches the line from the left edge to the
            // scaled label width.
            if (fullWidth == true)
            {
                x1 = 0;
                x2 = this.WidthPx;
            }

            // The default is opaque black; when an element colour is present it supplies all four
            // ARGB channels.
            Color drawColor = Color.FromArgb(255, 0, 0, 0);
            if (color != null)
                drawColor = Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

            // Thickness is not DPI-scaled, and it is raised to 1 when it is zero or negative.
            if (thickness <= 0)
                thickness = 1;

            using (Pen pen = new Pen(drawColor, thickness))
            {
                this._graphics.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Draws an already-decoded bitmap stretched into the DPI-scaled destination rectangle.
        /// </summary>
        private void DrawImage(Bitmap bitmap, float x, float y, float width, float height) 
        {
            x = this.AdjustDpis(x);
            y = this.AdjustDpis(y);
            width = this.AdjustDpis(width);
            height = this.AdjustDpis(height);

            this._graphics.DrawImage(bitmap, new System.Drawing.RectangleF(x, y, width, height));
        }

        /// <summary>
        /// Decodes a base64 image and resamples it into an intermediate bitmap of the scaled size.
        /// This way the resize uses bicubic interpolation rather than the nearest-neighbor mode set
        /// on the page Graphics. The result is then drawn at the scaled position.
        /// </summary>
        private void DrawImage(string base64Image, float x, float y, float width, float height)
        {
            x = this.AdjustDpis(x);
            y = this.AdjustDpis(y);
            width = this.AdjustDpis(width);
            height = this.AdjustDpis(height);

            using (Bitmap tempBitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(base64Image))))
            {
                // Sizes are truncated to whole pixels, so 100.7 becomes 100. A size that truncates
                // to 0 makes the Bitmap constructor throw.
                Bitmap bitmap = new Bitmap((int)width, (int)height);
                bitmap.SetResolution(this.CurrentDpis, this.CurrentDpis);
                using (Graphics tempGraphics = Graphics.FromImage(bitmap))
                {
                    tempGraphics.PageUnit = GraphicsUnit.Pixel;
                    tempGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    tempGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    tempGraphics.CompositingQuality = CompositingQuality.HighQuality;

                    tempGraphics.Clear(Color.Transparent);
                    tempGraphics.DrawImage(tempBitmap, 0, 0, width, height);

                    this._graphics.DrawImage(bitmap, new System.Drawing.RectangleF(x, y, width, height));
                }
            }
        }

        /// <summary>
        /// Draws text in DPI-scaled pixel units. It anchors at a point or lays out in a rectangle
        /// depending on which of width, height and fullWidth are given.
        /// </summary>
        private void DrawString(
            string text,
            float fontSize,
            float x,
            float y,
            float? width = null,
            float? height = null,
            bool? fullWidth = null,
            VerticalAlignment? verticalAlignment = null,
            HorizontalAlignment? horizontalAlignment = null,
            bool? bold = false,
            bool? italic = false,
            Models.Helpers.Color color = null,
            string? fontFamilyName = null,
            FontFamily? fontFamily = null)
        {
            x = this.AdjustDpis(x);
            y = this.AdjustDpis(y);
            width = this.AdjustDpis(width);
            height = this.AdjustDpis(height);
            // Font size is scaled as well, because the font is created in pixel units.
            fontSize = this.AdjustDpis(fontSize);
            bool fullWidthValue = fullWidth ?? false;

            var fontStyle = FontStyle.Regular;
            // Bold and italic combine into a single style flag set.
            if (bold == true)
            {
                fontStyle = FontStyle.Bold;
            }
            if (italic == true)
            {
                fontStyle |= FontStyle.Italic;
            }

            if (string.IsNullOrEmpty(fontFamilyName))
            {
                fontFamilyName = this._defaultFontName;
            }
            // An unknown family name makes the FontFamily constructor throw. The text then falls
            // back to the default font instead of failing the page.
            try
            {
                if(fontFamily == null)
                {
                    fontFamily = new FontFamily(fontFamilyName);
                }
            }
            catch (Exception)
            {
                fontFamily = new FontFamily(this._defaultFontName);
            }

            using (Font font = new Font(fontFamily, fontSize, fontStyle, GraphicsUnit.Pixel))
            {
                Color drawColor = Color.FromArgb(255, 0, 0, 0);
                if (color != null)
                    drawColor = Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

                using (SolidBrush brush = new SolidBrush(drawColor))
                {
                    var mainDrawFormat = new StringFormat();

                    // Defaults are left horizontally and middle vertically. The enum values map
                    // onto StringAlignment Near, Center and Far.
                    if (horizontalAlignment == null)
                        horizontalAlignment = HorizontalAlignment.Left;

                    mainDrawFormat.Alignment = horizontalAlignment == HorizontalAlignment.Right ? StringAlignment.Far
                        : horizontalAlignment == HorizontalAlignment.Center ? StringAlignment.Center
                        : StringAlignment.Near;

                    if (verticalAlignment == null)
                        verticalAlignment = VerticalAlignment.Middle;

                    mainDrawFormat.LineAlignment = verticalAlignment == VerticalAlignment.Top ? StringAlignment.Near
                        : verticalAlignment == VerticalAlignment.Bottom ? StringAlignment.Far
                        : StringAlignment.Center;

                    float stringHeight = 0;
                    float stringWidth = 0;

                    // A missing dimension is taken from the measured size of the text laid out on
                    // one unwrapped line.
                    if (height == null || width == null)
                    {
                        try
                        {
                            SizeF sizeF = this._graphics.MeasureString(text, font, int.MaxValue, StringFormat.GenericTypographic);
                            stringWidth = sizeF.Width;
                            stringHeight = sizeF.Height;
                        }
                        catch (Exception)
                        {
                            // If measuring fails, the height becomes the space left below y,
                            // clamped at 0, and the width stays 0.
                            stringHeight = this.HeightPx - y;
                            if(stringHeight < 0)
                            {
                                stringHeight = 0;
                            }
                        }
                    }

                    if (width != null)
                    {
                        stringWidth = (float)width;
                    }
                    if (height != null)
                    {
                        stringHeight = (float)height;
                    }

                    // With no size and no full width, the text is anchored at (x, y) and laid out
                    // from that point.
                    if (width == null && height == null && fullWidthValue == false)
                    {
                        this._graphics.DrawString(text, font, brush, new PointF(x, y), mainDrawFormat);
                        return;
                    }

                    // Full width ignores x and any given width. The rectangle runs from 0 to the
                    // scaled label width, with the given or measured height.
                    if (fullWidthValue)
                    {
                        this._graphics.DrawString(text, font, brush, new System.Drawing.RectangleF(0, y, this.WidthPx, stringHeight), mainDrawFormat);
                        return;
                    }

                    // Otherwise given sizes override measured ones. For example, width 200 and no
                    // height at 96 DPI draw into a box 200 wide and as tall as the measured text.
                    this._graphics.DrawString(text, font, brush, new System.Drawing.RectangleF(x, y, stringWidth, stringHeight), mainDrawFormat);
                }
            }
        }

        /// <summary>
        /// Draws a Code 128 barcode in two passes. First the bars are drawn as text in the bundled
        /// barcode font, stretched vertically by a scale transform. Then the readable text is drawn
        /// in the default font just below the bars.
        /// </summary>
        private void DrawBarCode(string barCode, string barCodeAsText, float fontSize, float x, float y, bool fullWidth = false, float margin = 0, float? transform = 3, float? barCodeFontSize = 20)
        {
            x = this.AdjustDpis(x);
            y = this.AdjustDpis(y);
            fontSize = this.AdjustDpis(fontSize);
            margin = this.AdjustDpis(margin);

            // A null transform falls back to 3 and a null barcode font size to 16. The parameter
            // defaults apply only when a caller omits the arguments.
            float verticalScale = transform == null ? 3 : (float)transform;
            float codeFontSize = barCodeFontSize == null ? 16 : (float)barCodeFontSize;
            codeFontSize = this.AdjustDpis(codeFontSize);

            // The scale transform multiplies y by verticalScale, so y is divided first to keep the
            // top of the bars at the requested position. For example, y 30 with scale 3 is drawn
            // at 10 and lands at 30.
            float scaledY = y / verticalScale;
            // The bottom of the stretched bars is estimated as the font size minus one scaled
            // pixel, times the scale. At 96 DPI with font size 16 and scale 3, that gives y + 15 *
            // 3 = y + 45.
            float shift = codeFontSize - this.AdjustDpis(1);
            float barCodeBottom = y + shift * verticalScale;

            using (PrivateFontCollection pfc = new PrivateFontCollection())
            {
                this._logger.Debug("Font path: " + Path.Combine(AppContext.BaseDirectory, BarCodeFontPath));
                // The font file is read from disk on every call, and its first family is used.
                pfc.AddFontFile(Path.Combine(AppContext.BaseDirectory, BarCodeFontPath));
                FontFamily fontFamily = pfc.Families[0];
                // The transform must be in place before the bars are drawn and reset afterwards.
                // Otherwise later elements and the caption would be stretched too.
                this._graphics.ScaleTransform(1, verticalScale);
                using (Font font = new Font(fontFamily, codeFontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    var drawFormat = new StringFormat()
                    {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Near,
                        FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                    };

                    // Full width centres the bars between x and the right edge of the label.
                    if (fullWidth)
                    {
                        float newWidth = this.WidthPx - x;
                        drawFormat.Alignment = StringAlignment.Center;
                        this._graphics.DrawString(barCode, font, Brushes.Black, new RectangleF(x, scaledY, newWidth, barCodeBottom), drawFormat);
                    }
                    else
                    {
                        this._graphics.DrawString(barCode, font, Brushes.Black, new PointF(x, scaledY), drawFormat);
                    }

                    this._graphics.ResetTransform();
                }
            }

            // The caption is drawn without the transform, at barCodeBottom plus the scaled margin.
            using (StringFormat drawFormat = new StringFormat())
            {
                drawFormat.Alignment = StringAlignment.Near;
                drawFormat.LineAlignment = StringAlignment.Near;
                drawFormat.FormatFlags = StringFormatFlags.NoWrap;
                using (Font font = new Font(this._defaultFontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    // Full width centres the caption in a box that runs from x to the label's
                    // right edge and is two font sizes tall.
                    if (fullWidth)
                    {
                        float newWidth = this.WidthPx - x;
                        drawFormat.Alignment = StringAlignment.Center;
                        this._graphics.DrawString(barCodeAsText, font, Brushes.Black, new RectangleF(x, barCodeBottom + margin, newWidth, fontSize * 2), drawFormat);
                    }
                    else
                    {
                        this._graphics.DrawString(barCodeAsText, font, Brushes.Black, new PointF(x, barCodeBottom + margin), drawFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a 96-DPI design value to device pixels as value * DPI / 96; for example, 100 at
        /// 300 DPI gives 312.5.
        /// </summary>
        private float AdjustDpis(float value) 
        {
            return value * this.CurrentDpis / DefaultDpis;
        }

        /// <summary>
        /// Nullable form used for optional sizes. Null stays null, so callers can still tell a
        /// missing size from zero.
        /// </summary>
        private float? AdjustDpis(float? value)
        {
            if (value != null)
                return value * this.CurrentDpis / DefaultDpis;
            return null;
        }
    }
}
