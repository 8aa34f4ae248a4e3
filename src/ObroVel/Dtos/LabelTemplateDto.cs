/*
 * Transfer shape for a label template and its element DTOs.
 */
using System.ComponentModel.DataAnnotations;

namespace ObroVel.Dtos;

public class LabelTemplateDto
{
    public int? Id { get; set; }

    [Required(ErrorMessage = "Campo obrigatório")]
    public string Name { get; set; } = null!;
    
    [Required(ErrorMessage = "Campo obrigatório")]
    public float Width { get; set; }

    [Required(ErrorMessage = "Campo obrigatório")]
    public float Height { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so callers can iterate it directly.
    /// </summary>
    public List<LabelElementDto> Elements { get; set; } = [];
}
