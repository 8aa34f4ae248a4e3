/*
 * RGBA color stored as an owned value inside its entity, validated so each channel stays within 0
 * to 255.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace ObroVel.Models.Helpers;

[Owned]
public class Color
{
    [Range(0, 255)]
    public int Red { get; private set; }
    
    [Range(0, 255)]
    public int Green { get; private set; }
    
    [Range(0, 255)]
    public int Blue { get; private set; }
    
    [Range(0, 255)]
    public int Alpha { get; private set; }

    /// <summary>
    /// The parameterless and three-channel constructors use alpha 255, so new Color() is opaque
    /// black.
    /// </summary>
    public Color() : this(0, 0, 0, 255) { }

    public Color(int red, int green, int blue) : this(red, green, blue, 255) { }

    public Color(int red, int green, int blue, int alpha)
    {
        // Any channel outside 0..255 throws an ArgumentException naming that channel; for example,
        // new Color(256, 0, 0) fails with "red".
        if (red > 255 || red < 0)
            throw new ArgumentException("red");
        if (green > 255 || green < 0)
            throw new ArgumentException("green");
        if(blue > 255 || blue < 0)
            throw new ArgumentException("blue");
        if(alpha > 255 || alpha < 0)
            throw new ArgumentException("alpha");

        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
    }
    
}
