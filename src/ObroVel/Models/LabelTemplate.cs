/*
 * Stored label template with a size and an element list that can mix element subclasses.
 */
using ObroVel.Models.Abstract;

namespace ObroVel.Models;

public class LabelTemplate
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public float Width { get; set; }

    public float Height { get; set; }

    public virtual List<LabelElement> Elements { get; set; } = [];
}
