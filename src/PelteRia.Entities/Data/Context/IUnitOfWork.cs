/*
 * Gives services the database context's abilities without the concrete type: entity sets, saving,
 * raw SQL commands, and running work inside a transaction that commits when the work finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace PelteRia.Data.Context;

public interface IUnitOfWork : IDisposable
{
    DbSet<TEntity> Set<TEntity>() where TEntity : class;

    int SaveChanges();

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

    int ExecuteSqlCommand(string query, params object[] parameters);

    Task<int> ExecuteSqlCommandAsync(string query, params object[] parameters);

    void ExecuteInTransaction(Action action);

    Task ExecuteInTransactionAsync(Func<Task> action);
}
