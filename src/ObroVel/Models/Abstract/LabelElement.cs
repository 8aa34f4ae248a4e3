/*
 * Abstract base for stored label elements, holding the shared position and size fields. It
 * supports deep copying and loading from a DTO.
 */
using ObroVel.Dtos;

namespace ObroVel.Models.Abstract;

public abstract class LabelElement
{
    public int Id { get; set; }

    public int LabelTemplateId { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public int Z { get; set; }

    public float? Width { get; set; }

    public float? Height { get; set; }

    public bool FullWidth { get; set; }

    public float FontSize { get; set; }

    public List<string>? RequiredFields { get; set; }

    internal abstract object Clone();

    /// <summary>
    /// Subclasses copy their own fields first and then call this. Id and LabelTemplateId are not
    /// copied, and the RequiredFields list is shared rather than copied.
    /// </summary>
    protected virtual LabelElement CloneClassElements(LabelElement target)
    {
        target.X = X;
        target.Y = Y;
        target.Z = Z;
        target.Width = Width;
        target.Height = Height;
        target.FullWidth = FullWidth;
        target.FontSize = FontSize;
        target.RequiredFields = RequiredFields;

        return target;
    }

    /// <summary>
    /// DTO Width and Height are non-null, so after loading both are always set, 0 included.
    /// </summary>
    public virtual void GetValuesFromDto(LabelElementDto source)
    {
        X = source.X;
        Y = source.Y;
        Z = source.Z;
        Width = source.Width;
        Height = source.Height;
        FullWidth = source.FullWidth;
        FontSize = source.FontSize;
        RequiredFields = source.RequiredFields;
    }
}
