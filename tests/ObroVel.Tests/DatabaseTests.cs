/*
 * Saves one PrintingJob with its template, Code128 data, decimal net weight and TestExtraFields
 * through one TestDbContext. It then reads the job back in a second context over the same SQLite
 * connection and checks each value and the set of tables.
 */
using BrivonorBarCodes.Models;
using Microsoft.EntityFrameworkCore;
using ObroVel.Models;
using Xunit;

namespace ObroVel.Tests;

public class DatabaseTests
{
    [Fact]
    public void PrintingJobIsStoredWithItsTemplateCode128DataAndExtraFields()
    {
        // Both contexts share this connection, so the second one reads the rows the first one
        // wrote.
        using var connection = TestDbContext.CreateDatabase();
        using (var context = new TestDbContext(connection))
        {
            context.Add(new PrintingJob
            {
                PrinterName = "LabelPrinter",
                Origin = "Encomenda",
                OriginId = "7",
                Copies = 2,
                ProductName = "Queijo",
                LabelTemplate = new LabelTemplate { Name = "Caixa", Width = 100, Height = 50 },
                Code128 = new Code128
                {
                    Lot = "L42",
                    DueDate = new DateOnly(2027, 3, 1),
                    NetWeight = new Code128DecimalValue { Value = 12.345m, DecimalPlaces = 3 }
                },
                PrintingJobExtraFields = new TestExtraFields { CustomerLot = "C-7" }
            });
            context.SaveChanges();
        }

        // A fresh context has nothing tracked, so the values below come from the database, not
        // from the objects added above.
        using (var context = new TestDbContext(connection))
        {
            var job = context.Set<PrintingJob>().Single();
            Assert.Equal("Caixa", job.LabelTemplate.Name);
            Assert.Equal("L42", job.Code128.Lot);
            Assert.Equal(new DateOnly(2027, 3, 1), job.Code128.DueDate);
            Assert.Equal(12.345m, job.Code128.NetWeight!.Value);
            Assert.Equal(3, job.Code128.NetWeight.DecimalPlaces);
            Assert.Equal("C-7", ((TestExtraFields)job.PrintingJobExtraFields!).CustomerLot);
        }

        // Lists the user tables in name order, skipping SQLite's own sqlite_ tables. The three
        // expected names mean the Code128 data and the extra fields get no table of their own.
        var tables = connection.CreateCommand();
        tables.CommandText = "SELECT group_concat(name) FROM (SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name)";
        Assert.Equal("LabelElements,LabelTemplates,PrintingJobs", tables.ExecuteScalar());
    }
}
