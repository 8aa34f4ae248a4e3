/*
 * Builds the Entity Framework model for label templates, their elements and printing jobs.
 * ConfigureLabelPrinter applies the entity configurations and then maps a caller-chosen type as
 * each printing job's owned extra fields.
 */
using ObroVel.Models;
using ObroVel.Models.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ObroVel.Data.Configuration;

public static class LabelPrinterModelsConfiguration
{
    public static void ConfigureLabelPrinter(this ModelBuilder builder, Type extraFieldsType)
    {
        builder.ApplyConfiguration(new LabelTemplateConfiguration());
        builder.ApplyConfiguration(new LabelElementConfiguration());
        builder.ApplyConfiguration(new PrintingJobConfiguration());
        // extraFieldsType fills the abstract PrintingJobExtraFields navigation, so its properties
        // are stored as part of the printing job.
        builder.Entity<PrintingJob>().OwnsOne(extraFieldsType, nameof(PrintingJob.PrintingJobExtraFields));
    }
}

internal class LabelTemplateConfiguration : IEntityTypeConfiguration<LabelTemplate>
{
    public void Configure(EntityTypeBuilder<LabelTemplate> builder)
    {
        builder.ToTable("LabelTemplates");
        
        // Elements have no navigation back to the template, and deleting a template deletes its
        // elements.
        builder
            .HasMany(t => t.Elements)
            .WithOne()
            .HasForeignKey(e => e.LabelTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

internal class LabelElementConfiguration : IEntityTypeConfiguration<LabelElement>
{
    public void Configure(EntityTypeBuilder<LabelElement> builder)
    {
        builder.ToTable("LabelElements");
        // All element kinds share one table, and the ElementType text column picks the subclass a
        // row loads as.
        builder.HasDiscriminator<string>("ElementType")
            .HasValue<Models.Elements.TextElement>("Text")
            .HasValue<Models.Elements.Code128Element>("Code128")
            .HasValue<Models.Elements.LineElement>("Line")
            .HasValue<Models.Elements.ImageElement>("Image");
    }
}
