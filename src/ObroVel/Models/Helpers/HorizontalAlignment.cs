/*
 * Horizontal text placement, where Left is the default value 0.
 */
namespace ObroVel.Models.Helpers;

public enum HorizontalAlignment
{
    Left,
    Center,
    Right
}
