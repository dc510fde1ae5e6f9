/*
 * Query helpers for paging with a total count, for running a query and then adjusting each loaded
 * item, and for joining two predicates into one.
 */
using System.Linq.Expressions;
using LANBERO.Shared.Models;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Common.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Page numbers start at 1.
    /// </summary>
    public static async Task<PaginatedList<T>> PaginatedListAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        // The count covers the whole query before paging; page 2 of size 10 then skips 10 rows and
        // takes up to 10.
        var count = await query.CountAsync();
        var items = await query.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
        return new PaginatedList<T>(items, count, pageNumber, pageSize);
    }

    /// <summary>
    /// Runs the query and applies the projection to each item loaded.
    /// </summary>
    public static async Task<List<T>> ProjectToListAsync<T>(this IQueryable<T> query, Action<T> projection)
    {
        var items = await query.ToListAsync();
        // The projection runs in memory on the loaded objects, after the database query.
        items.ForEach(projection);
        return items;
    }
}

public static class ExpressionExtension
{
    /// <summary>
    /// Both predicates must hold, over one parameter.
    /// </summary>
    public static Expression<Func<T, bool>> Merge<T>(Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
    {
        var parameter = first.Parameters[0];
        // The second lambda's parameter is replaced by the first's, because the combined body may
        // refer to only one parameter.
        var body = new ParameterReplacer(second.Parameters[0], parameter).Visit(second.Body);
        return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body), parameter);
    }

    private class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
    }
}
