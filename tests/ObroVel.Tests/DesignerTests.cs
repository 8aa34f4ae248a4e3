/*
 * Drives LabelDesignerService against in-memory SQLite. A DTO without an id creates a template,
 * saving it again with the id replaces its elements, and GetDto reads them back. An unknown id is
 * refused, and CloneTemplate must give a copy that shares no element or list with its source. Most
 * steps use a new TestDbContext, so values come from the database. The last test maps colours both
 * ways with only the AutoMapper profile configured.
 */
using AutoMapper;
using Newtonsoft.Json;
using ObroVel.Dtos;
using ObroVel.Helpers.Entities;
using ObroVel.Models;
using ObroVel.Models.Abstract;
using ObroVel.Models.Elements;
using ObroVel.Models.Helpers;
using Xunit;

namespace ObroVel.Tests;

public class DesignerTests
{
    private readonly LabelDesignerService _designer = new();

    /// <summary>
    /// Z values are 30, 10, 40 and 20 on purpose: the first test expects them back as 0 to 3 in the
    /// same order, so Line gets 0, Code128 1, Text 2 and Image 3. Each call builds new objects, so
    /// no two saves share a DTO.
    /// </summary>
    private static List<LabelElementDto> FourElements() =>
    [
        new() { Type = LabelElementType.Text, Z = 30, X = 2, Y = 3, FontSize = 3, Color = "#FF8000", Content = "{ProductName}", FontFamilyName = "Arial" },
        new() { Type = LabelElementType.Line, Z = 10, X = 1, Y = 20, Width = 50, Height = 1, Color = "#FF0000" },
        new() { Type = LabelElementType.Image, Z = 40, Width = 10, Height = 10, ImageBase64 = "iVBORw0KGgo=" },
        new() { Type = LabelElementType.Code128, Z = 20, FontSize = 2, AiPropertyNames = ["Gtin", "Lot"], DefaultValues = ["00012345678905", "LOT1"] }
    ];

    [Fact]
    public async Task SaveDtoCreatesAndReplacesElementsAndGetDtoReadsThemBack()
    {
        using var connection = TestDbContext.CreateDatabase();
        int id;
        using (var context = new TestDbContext(connection))
        {
            // The DTO has no Id, so this is the create path; the returned id is used for every
            // later save.
            var created = await _designer.SaveDto(context, new LabelTemplateDto { Name = "Caixa", Width = 100, Height = 50, Elements = FourElements() });
            Assert.True(created.success);
            id = created.templateId!.Value;
        }
        using (var context = new TestDbContext(connection))
            Assert.Equal(4, context.Set<LabelTemplate>().Single(t => t.Id == id).Elements.Count);

        var dto = new LabelTemplateDto { Id = id, Name = "Caixa grande", Width = 120, Height = 60, Elements = FourElements() };
        // The same DTO is saved twice, and the 4 rows counted below show that each save replaces
        // the elements instead of adding more.
        for (var i = 0; i < 2; i++)
        {
            using var context = new TestDbContext(connection);
            Assert.Equal((true, id, null), await _designer.SaveDto(context, dto));
        }

        using (var context = new TestDbContext(connection))
        {
            Assert.Equal(4, context.Set<LabelElement>().Count());
            var result = _designer.GetDto(context.Set<LabelTemplate>().Single(t => t.Id == id));

            Assert.Equal("Caixa grande", result.Name);
            // The elements are sorted by Z, so the test does not depend on the order GetDto
            // returns.
            var elements = result.Elements.OrderBy(e => e.Z).ToList();
            Assert.Equal([0, 1, 2, 3], elements.Select(e => e.Z));
            Assert.Equal([LabelElementType.Line, LabelElementType.Code128, LabelElementType.Text, LabelElementType.Image], elements.Select(e => e.Type));
            Assert.Equal("#FF0000", elements[0].Color);
            Assert.Equal(["00012345678905", "LOT1"], elements[1].DefaultValues!);
            Assert.Equal(["Gtin", "Lot"], elements[1].AiPropertyNames!);
            Assert.Equal("#FF8000", elements[2].Color);
            Assert.Equal("{ProductName}", elements[2].Content);
            Assert.Equal("iVBORw0KGgo=", elements[3].ImageBase64);
        }
    }

    [Fact]
    public async Task SaveDtoOfAnUnknownTemplateIsNotFound()
    {
        using var connection = TestDbContext.CreateDatabase();
        using var context = new TestDbContext(connection);

        Assert.Equal((false, null, "Not found"), await _designer.SaveDto(context, new LabelTemplateDto { Id = 999, Name = "x" }));
    }

    [Fact]
    public async Task CloneTemplateIsAnIndependentCopy()
    {
        using var connection = TestDbContext.CreateDatabase();
        using var context = new TestDbContext(connection);
        var id = (await _designer.SaveDto(context, new LabelTemplateDto { Name = "Caixa", Width = 100, Height = 50 })).templateId;
        // The template is first created empty, then filled by a second save that carries its id.
        await _designer.SaveDto(context, new LabelTemplateDto { Id = id, Name = "Caixa", Width = 100, Height = 50, Elements = FourElements() });
        var original = context.Set<LabelTemplate>().Single();
        var before = Values(original);

        var clone = _designer.CloneTemplate(original);

        // Zip pairs elements by position, so this also needs the clone to keep the element order.
        Assert.All(clone.Elements.Zip(original.Elements), pair => Assert.NotSame(pair.First, pair.Second));
        Assert.Equal(before, Values(clone));
        // Changing X and appending to both Code128 lists of the clone must leave the original's
        // snapshot unchanged, which fails if any object or list is shared.
        foreach (var element in clone.Elements)
        {
            element.X += 5;
            (element as Code128Element)?.AiPropertyNames!.Add("Count");
            (element as Code128Element)?.DefaultValues!.Add("12");
        }
        Assert.Equal(before, Values(original));
    }

    /// <summary>The template's values as the designer shows them, ids left out.</summary>
    private string Values(LabelTemplate template)
    {
        var dto = _designer.GetDto(template);
        dto.Id = 0;
        dto.Elements.ForEach(e => e.Id = 0);
        return JsonConvert.SerializeObject(dto);
    }

    [Fact]
    public void AutoMapperProfileMapsColoursBothWays()
    {
        var mapper = new MapperConfiguration(c => c.AddProfile<AutoMapperProfiles>()).CreateMapper();

        var text = mapper.Map<TextElement>(new LabelElementDto { Type = LabelElementType.Text, Color = "#FF8000", Content = "x" });

        // Each hex pair is one channel: FF is 255, 80 is 128 and 00 is 0.
        Assert.Equal((255, 128, 0), (text.Color.Red, text.Color.Green, text.Color.Blue));
        Assert.Equal("#FF8000", mapper.Map<LabelElementDto>(text).Color);
        // Mapping back sets Type from the element's class, here Line, and writes the colour as
        // upper-case hex.
        var line = mapper.Map<LabelElementDto>(new LineElement { Color = new Color(0, 0, 255) });
        Assert.Equal((LabelElementType.Line, "#0000FF"), (line.Type, line.Color));
    }
}
