/*
 * Image label element that stores its picture as Base64 text of at most 8000 characters.
 */
using System.ComponentModel.DataAnnotations;
using ObroVel.Models.Abstract;

namespace ObroVel.Models.Elements;

public class ImageElement : LabelElement
{
    [MaxLength(8000)]
    public string ImageBase64 { get; set; } = null!;
    
    public string GetImageBase64() => ImageBase64;

    internal override object Clone()
    {
        return CloneClassElements(new ImageElement());
    }

    protected override LabelElement CloneClassElements(LabelElement target)
    {
        var cloned = (ImageElement)target;

        // The string is shared, but strings are immutable, so the clone stays independent.
        cloned.ImageBase64 = ImageBase64;
        return base.CloneClassElements(target);
    }
}
