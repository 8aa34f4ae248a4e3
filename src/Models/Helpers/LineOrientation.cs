/*
 * Two-value choice between horizontal and vertical line direction.
 */
namespace ObroVel.Models.Helpers
{
    public enum LineOrientation
    {
        Horizontal,
        Vertical
    }
}
