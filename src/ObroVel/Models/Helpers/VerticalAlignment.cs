/*
 * Vertical text placement, where Top is the default value 0.
 */
namespace ObroVel.Models.Helpers;

public enum VerticalAlignment
{
    Top,
    Middle,
    Bottom
}
