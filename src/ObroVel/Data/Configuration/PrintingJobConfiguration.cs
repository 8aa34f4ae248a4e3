/*
 * Maps PrintingJob to the PrintingJobs table and stores its Code128 value, with that value's
 * NetWeight, as owned types inside the job's row.
 */
using ObroVel.Extensions;
using ObroVel.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ObroVel.Data.Configuration
{
    internal class PrintingJobConfiguration : IEntityTypeConfiguration<PrintingJob>
    {
        public void Configure(EntityTypeBuilder<PrintingJob> builder)
        {
            builder.ToTable("PrintingJobs");
            builder.OwnsOne(j => j.Code128, c => c.OwnsOne(n => n.NetWeight));
        }
    }
}
