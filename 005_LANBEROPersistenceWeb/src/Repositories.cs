/*
 * Entity Framework Core repositories over AppDbContext, and the evaluator that turns a
 * BaseSpecification into a query. Add, Update and RemoveRange only change what the context tracks,
 * and those changes are written on its next save. The reads run at once, either directly or
 * through SpecificationEvaluator.GetQuery, and GetQuery also hands out that query unexecuted.
 * GenericRepository serves classes that are not BaseEntity.
 */
using System.Linq.Expressions;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Specifications;
using LANBERO.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Persistence.Web;

public class Repository<T>(AppDbContext context) : IRepository<T> where T : BaseEntity
{
    /// <summary>
    /// Nothing reaches the database until the context is saved.
    /// </summary>
    public async Task Add(T entity) => await context.Set<T>().AddAsync(entity);

    public void Update(T entity) => context.Set<T>().Update(entity);

    public void RemoveRange(IEnumerable<T> entities) => context.Set<T>().RemoveRange(entities);

    /// <summary>
    /// FindAsync returns an already tracked entity without querying.
    /// </summary>
    public async Task<T?> SingleAsync(Guid id) => await context.Set<T>().FindAsync(id);

    /// <summary>
    /// Returns null when nothing matches; more than one match throws.
    /// </summary>
    public Task<T?> SingleAsync(Expression<Func<T, bool>> predicate) => context.Set<T>().SingleOrDefaultAsync(predicate);

    public Task<T?> SingleAsync(BaseSpecification<T> specification) => GetQuery(specification).SingleOrDefaultAsync();

    /// <summary>
    /// Unlike SingleAsync, several matches are fine, and the specification's order decides which
    /// comes first.
    /// </summary>
    public Task<T?> FirstAsync(BaseSpecification<T> specification) => GetQuery(specification).FirstOrDefaultAsync();

    public Task<List<T>> Find(Expression<Func<T, bool>> predicate) => context.Set<T>().Where(predicate).ToListAsync();

    public Task<List<T>> Find(BaseSpecification<T> specification) => GetQuery(specification).ToListAsync();

    public IQueryable<T> GetQuery(BaseSpecification<T> specification) => SpecificationEvaluator.GetQuery(context, specification);
}

public class GenericRepository<T>(AppDbContext context) : IGenericRepository<T> where T : class
{
    public Task<List<T>> Find(Expression<Func<T, bool>> predicate) => context.Set<T>().Where(predicate).ToListAsync();
}

/// <summary>
/// Applies a specification: criteria, filter text, includes, order, paging (recording the unpaged
/// count in Total) and no-tracking.
/// </summary>
public static class SpecificationEvaluator
{
    public static IQueryable<T> GetQuery<T>(AppDbContext context, BaseSpecification<T> specification) where T : class
    {
        IQueryable<T> query = context.Set<T>();
        // Criteria and filter text are separate Where calls, so a row must pass both.
        if (specification.Criteria is not null) query = query.Where(specification.Criteria);
        if (!string.IsNullOrWhiteSpace(specification.QueryFilter)) query = query.Where(FilterText<T>(context, specification.QueryFilter));
        query = specification.Includes.Aggregate(query, (current, include) => current.Include(include));
        query = specification.IncludeStrings.Aggregate(query, (current, include) => current.Include(include));
        if (specification.OrderBy is not null) query = Order(query, specification.OrderBy, nameof(Queryable.OrderBy));
        if (specification.OrderByDescending is not null) query = Order(query, specification.OrderByDescending, nameof(Queryable.OrderByDescending));
        if (specification.IsPagingEnabled)
        {
            // Counted synchronously after filtering and before Skip/Take. With 45 matches, page 2
            // of 20 sets Total to 45 and returns rows 21 to 40.
            specification.Total = query.Count();
            query = query.Skip(specification.Skip).Take(specification.Take);
        }
        // No-tracking is applied last and covers the whole query.
        return specification.AsNoTracking ? query.AsNoTracking() : query;
    }

    /// <summary>
    /// Keeps the rows where any of T's string columns contains the text.
    /// </summary>
    private static Expression<Func<T, bool>> FilterText<T>(AppDbContext context, string text)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var contains = typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!;
        // Only mapped string properties backed by a CLR property take part. With columns A and B
        // and the text "ann", the body is false || x.A.Contains("ann") || x.B.Contains("ann").
        // With no such column the body stays false and no row matches.
        var body = context.Model.FindEntityType(typeof(T))!.GetProperties()
            .Where(p => p.ClrType == typeof(string) && p.PropertyInfo is not null)
            .Select(p => (Expression)Expression.Call(Expression.Property(parameter, p.PropertyInfo!), contains, Expression.Constant(text)))
            .Aggregate((Expression)Expression.Constant(false), Expression.OrElse);
        return Expression.Lambda<Func<T, bool>>(body, parameter);
    }

    /// <summary>
    /// Orders by the key without its conversion to object, so the provider sees the column's own type.
    /// </summary>
    private static IQueryable<T> Order<T>(IQueryable<T> query, Expression<Func<T, object>> key, string method)
    {
        // A key such as x => (object)x.Date wraps a value type in a Convert; removing it lets the
        // order use the property's own type.
        var body = key.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : key.Body;
        var lambda = Expression.Lambda(body, key.Parameters);
        // Builds Queryable.OrderBy or OrderByDescending with T and the key's type as type
        // arguments; Quote passes the lambda as an expression tree for the provider.
        var call = Expression.Call(typeof(Queryable), method, [typeof(T), body.Type], query.Expression, Expression.Quote(lambda));
        return query.Provider.CreateQuery<T>(call);
    }
}
