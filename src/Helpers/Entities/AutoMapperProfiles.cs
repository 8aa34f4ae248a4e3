/*
 * Registers AutoMapper mappings in both directions between label DTOs and label models. Template
 * maps skip the element list, so elements have to be mapped one by one and attached separately.
 * All four element kinds share one LabelElementDto, and mapping a model back to it fills Type from
 * the element's class. Text and line colours travel as HTML colour strings in the DTO and as
 * colour components in the model.
 */
using AutoMapper;
using ObroVel.Dtos;
using ObroVel.Models;
using ObroVel.Models.Abstract;
using ObroVel.Models.Elements;
using ObroVel.Models.Helpers;

namespace ObroVel.Helpers.Entities;

/// <summary>
/// A class to create AutoMapper profiles for DTO classes.
/// </summary>
public class AutoMapperProfiles : Profile
{
    public AutoMapperProfiles()
    {
        // Id and Elements are ignored here, so a template built from a DTO has whatever Id and
        // Elements its constructor gives until the caller fills them.
        CreateMap<LabelTemplateDto, LabelTemplate>()
            .ForMember(
                a => a.Elements,
                b => { b.Ignore(); })
            .ForMember(
                a => a.Id,
                b => { b.Ignore(); });
        
        // Elements stay unset on the DTO, so the caller must map and attach them separately.
        CreateMap<LabelTemplate, LabelTemplateDto>()
            .ForMember(a => a.Elements, b =>
            {
                b.Ignore();
            });


        CreateMap<LabelElementDto, ImageElement>();
        // Type comes from the source class, not from any source member.
        CreateMap<ImageElement, LabelElementDto>()
            .ForMember(a => a.Type, opt => opt.MapFrom(a => LabelElementType.Image));


        CreateMap<LabelElementDto, Code128Element>();
        CreateMap<Code128Element, LabelElementDto>()
            .ForMember(a => a.Type, opt => opt.MapFrom(a => LabelElementType.Code128));


        // The string is parsed once per component and alpha is dropped; for example "#FF8000"
        // gives 255, 128, 0.
        CreateMap<LabelElementDto, TextElement>()
            .ForMember(
                dest => dest.Color,
                opt => opt.MapFrom(
                    src => new Color(
                    System.Drawing.ColorTranslator.FromHtml(src.Color).R,
                    System.Drawing.ColorTranslator.FromHtml(src.Color).G,
                    System.Drawing.ColorTranslator.FromHtml(src.Color).B)));

        // X2 writes each component as two uppercase hex digits, so 255, 128, 0 becomes "#FF8000",
        // which the reverse map reads back to the same values.
        CreateMap<TextElement, LabelElementDto>()
            .ForMember(a => a.Type, opt => opt.MapFrom(a => LabelElementType.Text))
            .ForMember(
                dest => dest.Color,
                opt => opt.MapFrom(src => $"#{src.Color.Red:X2}{src.Color.Green:X2}{src.Color.Blue:X2}"));


        // Uses the same colour parsing as the text element map.
        CreateMap<LabelElementDto, LineElement>()
            .ForMember(
                dest => dest.Color,
                opt => opt.MapFrom(
                    src => new Color(
                    System.Drawing.ColorTranslator.FromHtml(src.Color).R,
                    System.Drawing.ColorTranslator.FromHtml(src.Color).G,
                    System.Drawing.ColorTranslator.FromHtml(src.Color).B)));

        // Uses the same hex formatting as the text element map.
        CreateMap<LineElement, LabelElementDto>()
            .ForMember(a => a.Type, opt => opt.MapFrom(a => LabelElementType.Line))
            .ForMember(
                dest => dest.Color,
                opt => opt.MapFrom(src => $"#{src.Color.Red:X2}{src.Color.Green:X2}{src.Color.Blue:X2}"));
    }
}
