/*
 * The element kinds, which the DTO serializes by name rather than by number.
 */
namespace ObroVel.Dtos;

public enum LabelElementType
{
    Text,
    Code128,
    Image,
    Line
}
