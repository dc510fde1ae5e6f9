using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.Domain.Common;
using Microsoft.EntityFrameworkCore.Storage;

namespace LANBERO.Application.Common;

public interface IUnitOfWork
{
    /// <summary>
    /// With cached, the repository of this unit of work for T; without, a fresh one.
    /// </summary>
    IRepository<T> GetRepository<T>(bool cached = true) where T : BaseEntity;

    IGenericRepository<T> GetGenericRepository<T>() where T : class;

    IDbContextTransaction BeginTransaction();

    Task<int> SaveChangesAsync();
}

public interface IRepository<T> where T : BaseEntity
{
    Task Add(T entity);
    void Update(T entity);
    void RemoveRange(IEnumerable<T> entities);
    Task<T?> SingleAsync(Guid id);
    Task<T?> SingleAsync(Expression<Func<T, bool>> predicate);
    Task<T?> SingleAsync(BaseSpecification<T> specification);
    Task<T?> FirstAsync(BaseSpecification<T> specification);
    Task<List<T>> Find(Expression<Func<T, bool>> predicate);
    Task<List<T>> Find(BaseSpecification<T> specification);
    IQueryable<T> GetQuery(BaseSpecification<T> specification);
}

/// <summary>
/// For rows without a Guid id.
/// </summary>
public interface IGenericRepository<T> where T : class
{
    Task<List<T>> Find(Expression<Func<T, bool>> predicate);
}
