/*
 * Flat transfer shape for a label element of any kind. It holds the common position and size
 * fields plus the Text, Image and Code128 fields, which stay at their defaults for other kinds.
 * Type says which group of fields applies.
 */
using System.ComponentModel.DataAnnotations;
using ObroVel.Models.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObroVel.Dtos;

public class LabelElementDto
{
    public int Id { get; set; }

    /// <summary>
    /// StringEnumConverter writes enum names, so the JSON carries "Code128" rather than 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public LabelElementType Type { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public int Z { get; set; }

    public float Width { get; set; }

    public float Height { get; set; }

    public bool FullWidth { get; set; }

    /// <summary>
    /// Color is a string here, whereas the element entities hold a Color object.
    /// </summary>
    public string? Color { get; set; }

    public float FontSize { get; set; }

    public List<string>? RequiredFields { get; set; }

    #region Text Element

    public bool Italic { get; set; }

    public bool Bold { get; set; }

    /// <summary>
    /// Same 400 limit as TextElement.Content.
    /// </summary>
    [MaxLength(400)]
    public string? Content { get; set; }

    [MaxLength(100)]
    public string? FontFamilyName { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;

    [JsonConverter(typeof(StringEnumConverter))]
    public VerticalAlignment VerticalAlignment { get; set; }

    #endregion

    #region Image Element

    public string? ImageBase64 { get; set; }

    #endregion

    #region Code128Element

    public float Margin { get; set; }
    
    public int Transform { get; set; }

    public float BarCodeFontSize { get; set; }
    
    public char? Separator { get; set; }
    
    public string? TextSeparator { get; set; }
    
    public List<string>? Ais { get; set; }
    
    public List<string>? AiPropertyNames { get; set; }

    public List<string>? DefaultValues { get; set; }

    #endregion
}
