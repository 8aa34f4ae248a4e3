/*
 * Barcode label element holding a margin, transform, separators and the Ais, AiPropertyNames and
 * DefaultValues lists, with a Clone that deep-copies them.
 */
using ObroVel.Models.Abstract;

namespace ObroVel.Models.Elements;

public class Code128Element : LabelElement
{
    public float Margin { get; set; }

    public int Transform { get; set; }

    public float? BarCodeFontSize { get; set; }
    
    public char? Separator { get; set; }
    
    public string? TextSeparator { get; set; }
    
    public List<string>? AiPropertyNames { get; set; }

    public List<string>? DefaultValues { get; set; }
    
    public List<string>? Ais { get; set; }

    internal override object Clone()
    {
        // CloneClassElements fills the subclass fields and then the base fields on the new
        // instance.
        return CloneClassElements(new Code128Element());
    }

    protected override LabelElement CloneClassElements(LabelElement target)
    {
        var cloned = (Code128Element)target;

        cloned.Margin = Margin;
        cloned.Transform = Transform;
        cloned.BarCodeFontSize = BarCodeFontSize;
        cloned.Separator = Separator;
        cloned.TextSeparator = TextSeparator;
        // ToList gives the clone its own lists, so editing them leaves the source untouched; null
        // stays null.
        cloned.AiPropertyNames = AiPropertyNames?.ToList();
        cloned.DefaultValues = DefaultValues?.ToList();
        cloned.Ais = Ais?.ToList();
        return base.CloneClassElements(target);
    }
}
