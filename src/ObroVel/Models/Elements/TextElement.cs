/*
 * Text label element with color, style, content, font family and alignment, plus a Clone that
 * copies all of them.
 */
using System.ComponentModel.DataAnnotations;
using ObroVel.Models.Abstract;
using ObroVel.Models.Helpers;

namespace ObroVel.Models.Elements;

public class TextElement : LabelElement
{
    public Color Color { get; set; } = null!;

    public bool Italic { get; set; }

    public bool Bold { get; set; }

    [MaxLength(400)]
    public string Content { get; set; } = null!;

    [MaxLength(100)]
    public string FontFamilyName { get; set; } = null!;

    /// <summary>
    /// Defaults to Left, the first member, unlike the DTO's Center default.
    /// </summary>
    public HorizontalAlignment HorizontalAlignment { get; set; }

    public VerticalAlignment VerticalAlignment { get; set; }
    
    internal override object Clone()
    {
        return CloneClassElements(new TextElement());
    }

    protected override LabelElement CloneClassElements(LabelElement target)
    {
        var cloned = (TextElement)target;

        // Builds a separate Color from the four channels; a null source color leaves the clone's
        // Color null.
        if (Color is not null)
            cloned.Color = new Color(
                Color.Red,
                Color.Green,
                Color.Blue,
                Color.Alpha);

        cloned.Italic = Italic;
        cloned.Bold = Bold;
        cloned.Content = Content;
        cloned.FontFamilyName = FontFamilyName;
        cloned.HorizontalAlignment = HorizontalAlignment;
        cloned.VerticalAlignment = VerticalAlignment;

        // The base call then copies position, size, font size and required fields.
        return base.CloneClassElements(target);
    }
}
