/*
 * Line label element with a color; cloning gives the copy its own Color object.
 */
using ObroVel.Models.Abstract;
using ObroVel.Models.Helpers;

namespace ObroVel.Models.Elements;

public class LineElement : LabelElement
{
    public Color Color { get; set; } = null!;
    
    internal override object Clone()
    {
        return CloneClassElements(new LineElement());
    }

    protected override LabelElement CloneClassElements(LabelElement target)
    {
        var cloned = (LineElement)target;

        // A new Color keeps the two elements' owned colors separate. With no source color, the
        // clone's Color stays null.
        if (Color is not null)
            cloned.Color = new Color(
                Color.Red,
                Color.Green,
                Color.Blue,
                Color.Alpha);

        return base.CloneClassElements(target);
    }
}
