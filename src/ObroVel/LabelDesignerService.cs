/*
 * Converts label templates between their database entities and transfer objects, and stores them
 * through an Entity Framework context. SaveDto either inserts a new template or loads an existing
 * one by id, marks its old elements for deletion, and rebuilds the element list through
 * MapFromDto. MapFromDto renumbers Z by sort order and picks the concrete element class from the
 * DTO's Type. GetDto goes the other way, using type tests to fill type-specific fields and writing
 * colours as hex strings. CloneTemplate copies a template with cloned elements.
 */
using System;
using System.Linq;
using ObroVel.Dtos;
using ObroVel.Models;
using Microsoft.EntityFrameworkCore;
using ObroVel.Models.Elements;
using Newtonsoft.Json;
using ObroVel.Models.Abstract;
using ObroVel.Models.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace ObroVel
{
    public class LabelDesignerService
    {
        /// <summary>
        /// A null DTO id means insert. A failure result with "Not found" is returned only when an
        /// id is given but no stored template matches it.
        /// </summary>
        public async Task<(bool success, int? templateId, string? message)> SaveDto(DbContext dbContext, LabelTemplateDto dto)
        {
            if (dto.Id is null)
            {
                var template = new LabelTemplate
                {
                    Height = dto.Height,
                    Width = dto.Width,
                    Name = dto.Name
                };
                template.Elements.Clear();
                this.MapFromDto(dto, template);
                dbContext.Set<LabelTemplate>().Add(template);
                // The template's Id is read only after saving, so the result carries the key set
                // when the row is stored.
                await dbContext.SaveChangesAsync();

                return (true, template.Id, null);
            }
            else
            {
                var template = await dbContext.Set<LabelTemplate>().FirstOrDefaultAsync(l => l.Id == dto.Id);

                if (template is null)
                    return (false, null, "Not found");
                else
                {
                    // Old element rows are marked for removal before MapFromDto replaces the
                    // collection, so the following save deletes them while writing the new ones.
                    if (template.Elements.Count > 0)
                        dbContext.Set<LabelElement>().RemoveRange(template.Elements);

                    this.MapFromDto(dto, template);
                    await dbContext.SaveChangesAsync();

                    return (true, template.Id, null);
                }
            }
        }

        public LabelTemplateDto GetDto(LabelTemplate template)
        {
            var result = new LabelTemplateDto()
            {
                Height = template.Height,
                Width = template.Width,
                Name = template.Name,
                Id = template.Id
            };

            // Each element is tested against the four concrete classes in order. One matching none
            // keeps only the shared fields and the default Type.
            foreach (var element in template.Elements)
            {
                var imageElement = element as ImageElement;
                var barCodeElement = element as Code128Element;
                var textElement = element as TextElement;
                var lineElement = element as LineElement;

                var dtoElement = new LabelElementDto
                {
                    Height = element.Height ?? 0,
                    Width = element.Width ?? 0,
                    FullWidth = element.FullWidth,
                    Id = element.Id,
                    FontSize = element.FontSize,
                    RequiredFields = element.RequiredFields,
                    X = element.X,
                    Y = element.Y,
                    Z = element.Z
                };

                if (imageElement is not null)
                {
                    dtoElement.Type = LabelElementType.Image;
                    dtoElement.ImageBase64 = imageElement.ImageBase64;
                }
                else if (barCodeElement is not null)
                {
                    dtoElement.Type = LabelElementType.Code128;
                    dtoElement.BarCodeFontSize = barCodeElement.BarCodeFontSize ?? 0;
                    dtoElement.Transform = barCodeElement.Transform;
                    dtoElement.TextSeparator = barCodeElement.TextSeparator;
                    dtoElement.Margin = barCodeElement.Margin;
                    dtoElement.Separator = barCodeElement.Separator;
                    dtoElement.AiPropertyNames = barCodeElement.AiPropertyNames;
                    dtoElement.DefaultValues = barCodeElement.DefaultValues;
                    dtoElement.Ais = barCodeElement.Ais;
                }
                else if (textElement is not null)
                {
                    dtoElement.Type = LabelElementType.Text;
                    // Each channel becomes two upper-case hex digits. For example, red 255, green
                    // 16, blue 0 gives "#FF1000", which MapFromDto parses back to the same values.
                    dtoElement.Color = $"#{textElement.Color.Red:X2}{textElement.Color.Green:X2}{textElement.Color.Blue:X2}";
                    dtoElement.Italic = textElement.Italic;
                    dtoElement.Bold = textElement.Bold;
                    dtoElement.Content = textElement.Content;
                    dtoElement.FontFamilyName = textElement.FontFamilyName;
                    dtoElement.HorizontalAlignment = textElement.HorizontalAlignment;
                    dtoElement.VerticalAlignment = textElement.VerticalAlignment;
                }
                else if (lineElement is not null)
                {
                    dtoElement.Type = LabelElementType.Line;
                    dtoElement.Color = $"#{lineElement.Color.Red:X2}{lineElement.Color.Green:X2}{lineElement.Color.Blue:X2}";
                }

                result.Elements.Add(dtoElement);
            }

            return result;
        }

        /// <summary>
        /// Overwrites the size, name and whole element list of the template passed in, using the
        /// DTO's values.
        /// </summary>
        private void MapFromDto(LabelTemplateDto templateDto, LabelTemplate? labelTemplate = null)
        {
            if (labelTemplate is null)
                labelTemplate = new LabelTemplate();

            labelTemplate.Width = templateDto.Width;
            labelTemplate.Height = templateDto.Height;
            labelTemplate.Name = templateDto.Name;

            int i = 0;
            labelTemplate.Elements.Clear();
            // Elements are sorted by Z and renumbered from 0, and the DTO's own Z values are
            // changed too. For example, elements with Z 5, 2, 9 get 1, 0, 2 respectively.
            foreach (var element in templateDto.Elements.OrderBy(e => e.Z))
            {
                element.Z = i;
                i++;
                // A Type outside the four handled cases adds no element, so that element is left
                // out of the template.
                switch (element.Type)
                {
                    case LabelElementType.Image:
                        var imageElement = new ImageElement();
                        // The values handled by GetValuesFromDto are filled first, then the
                        // type-specific fields are set.
                        imageElement.GetValuesFromDto(element);
                        imageElement.ImageBase64 = element.ImageBase64;

                        labelTemplate.Elements.Add(imageElement);
                        break;
                    case LabelElementType.Code128:
                        var barCodeElement = new Code128Element();
                        barCodeElement.GetValuesFromDto(element);
                        barCodeElement.BarCodeFontSize = element.BarCodeFontSize;
                        barCodeElement.Transform = element.Transform;
                        barCodeElement.TextSeparator = element.TextSeparator;
                        barCodeElement.Margin = element.Margin;
                        barCodeElement.Separator = element.Separator;
                        barCodeElement.AiPropertyNames = element.AiPropertyNames;
                        barCodeElement.DefaultValues = element.DefaultValues;
                        barCodeElement.Ais = element.Ais;

                        labelTemplate.Elements.Add(barCodeElement);
                        break;
                    case LabelElementType.Text:
                        var textElement = new TextElement();
                        textElement.GetValuesFromDto(element);
                        // The hex string from the DTO is parsed into red, green and blue. For
                        // example, "#FF1000" gives 255, 16, 0.
                        textElement.Color = new Models.Helpers.Color(System.Drawing.ColorTranslator.FromHtml(element.Color).R,
                            System.Drawing.ColorTranslator.FromHtml(element.Color).G,
                            System.Drawing.ColorTranslator.FromHtml(element.Color).B);
                        textElement.Italic = element.Italic;
                        textElement.Bold = element.Bold;
                        textElement.Content = element.Content;
                        textElement.FontFamilyName = element.FontFamilyName;
                        textElement.HorizontalAlignment = element.HorizontalAlignment;
                        textElement.VerticalAlignment = element.VerticalAlignment;
                        textElement.FontSize = element.FontSize;

                        labelTemplate.Elements.Add(textElement);
                        break;
                    case LabelElementType.Line:
                        var lineElement = new LineElement();
                        lineElement.GetValuesFromDto(element);
                        lineElement.Color = new Models.Helpers.Color(System.Drawing.ColorTranslator.FromHtml(element.Color).R,
                            System.Drawing.ColorTranslator.FromHtml(element.Color).G,
                            System.Drawing.ColorTranslator.FromHtml(element.Color).B);

                        labelTemplate.Elements.Add(lineElement);
                        break;
                }
            }

        }

        /// <summary>
        /// The copy leaves Id at its default and gets a new list of cloned elements, so changes to
        /// the copy's list do not touch the source template's list.
        /// </summary>
        public LabelTemplate CloneTemplate(LabelTemplate template)
        {
            return new LabelTemplate
            {
                Name = template.Name,
                Height = template.Height,
                Width = template.Width,
                Elements = template.Elements.Select(l => (LabelElement)l.Clone()).ToList()
            };
        }

    }
}
