/*
 * An Entity Framework context that also serves as IUnitOfWork. Its model is built by reflection:
 * every class with properties in the model namespace becomes an entity. Each such entity is mapped
 * to a table of its own name, or, for Sp_ classes, to keyless rows with no table. Every foreign
 * key is then set to no action on delete, so deleting a parent never cascades. The transaction
 * helpers begin a transaction, run the caller's work, and commit only if that work returns without
 * throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using PelteRia.Entities.Model;

namespace PelteRia.Data.Context;

public class TalroVanContext : DbContext, IUnitOfWork
{
    public TalroVanContext(DbContextOptions<TalroVanContext> options) : base(options)
    {
    }

    public DbSet<User> User { get; set; } = null!;

    public DbSet<Role> Role { get; set; } = null!;

    public DbSet<ArvanSyncState> ArvanSyncState { get; set; } = null!;

    public DbSet<ArvanVideoSnapshot> ArvanVideoSnapshot { get; set; } = null!;

    public DbSet<ArvanChannelSnapshot> ArvanChannelSnapshot { get; set; } = null!;

    public int ExecuteSqlCommand(string query, params object[] parameters) =>
        Database.ExecuteSqlRaw(query, parameters);

    public Task<int> ExecuteSqlCommandAsync(string query, params object[] parameters) =>
        Database.ExecuteSqlRawAsync(query, parameters);

    public void ExecuteInTransaction(Action action)
    {
        // Disposing the transaction without Commit, as happens when action throws, ends it without
        // committing, so the work's changes roll back.
        using var transaction = Database.BeginTransaction();
        action();
        transaction.Commit();
    }

    public async Task ExecuteInTransactionAsync(Func<Task> action)
    {
        await using var transaction = await Database.BeginTransactionAsync();
        await action();
        await transaction.CommitAsync();
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Precision 10 with scale 2 allows up to 8 digits before the point and 2 after, for
        // example 99999999.99.
        configurationBuilder.Properties<decimal>().HavePrecision(10, 2);
        // Columns are NULL where the code saves rows without them (PaymentInit.TransId, SlideShow.Url, ...).
        configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Every class of the model is a table named after it; the Sp_ classes are the rows of stored procedures.
        foreach (var type in typeof(Cartoon).Assembly.GetTypes()
                     .Where(t => t.IsClass && t.Namespace == typeof(Cartoon).Namespace && t.GetProperties().Any()))
        {
            var entity = modelBuilder.Entity(type);
            // HasNoKey with ToView(null) maps the type to no table or view, so it is read only
            // through raw SQL, and EnsureCreated creates nothing for it.
            if (type.Name.StartsWith("Sp_"))
                entity.HasNoKey().ToView(null);
            else
                entity.ToTable(type.Name);
        }

        modelBuilder.Entity<ArvanSyncState>().Property(x => x.Id).ValueGeneratedNever();
        modelBuilder.Entity<Report>().HasOne(x => x.UserReview).WithMany().HasForeignKey(x => x.ReviewerUserId);

        foreach (var foreignKey in modelBuilder.Model.GetEntityTypes().SelectMany(x => x.GetForeignKeys()))
            foreignKey.DeleteBehavior = DeleteBehavior.NoAction;
    }
}
