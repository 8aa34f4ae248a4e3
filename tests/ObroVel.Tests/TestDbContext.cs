using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ObroVel.Data.Configuration;
using ObroVel.DataAnnotations;
using ObroVel.Models;

namespace ObroVel.Tests;

public class TestExtraFields : PrintingJobExtraFields
{
    /// <summary>
    /// The description given here is the one listed for the {CustomerLot} placeholder.
    /// </summary>
    [PrintingJobValue("Lote do cliente")]
    public string? CustomerLot { get; set; }
}

/// <summary>A caller's DbContext: SQLite in memory, lazy-loading proxies, the label model mapped in.</summary>
public class TestDbContext(SqliteConnection connection) : DbContext
{
    /// <summary>An open in-memory database with the schema created; it lives while the connection is open.</summary>
    public static SqliteConnection CreateDatabase()
    {
        // An in-memory SQLite database exists only while its connection is open, so the connection
        // is kept open and returned, and every context in a test shares it.
        var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var context = new TestDbContext(connection);
        context.Database.EnsureCreated();
        return connection;
    }

    /// <summary>
    /// Lazy loading lets the tests read navigations such as Elements and LabelTemplate without
    /// Include.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseLazyLoadingProxies().UseSqlite(connection);

    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.ConfigureLabelPrinter(typeof(TestExtraFields));
}
