/*
 * A specification built by chaining. Build creates one, and each Add or Set method calls the
 * matching protected helper of BaseSpecification and returns the same instance, as in
 * Build(criteria).AddIncludes(path).AddPaging(1, 20).
 */
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;

namespace LANBERO.Application.Common;

public class GenericSpecification<T> : BaseSpecification<T>
{
    public GenericSpecification() { }

    /// <summary>
    /// No filter-text constructor is exposed, so QueryFilter stays null for these.
    /// </summary>
    public GenericSpecification(Expression<Func<T, bool>> criteria) : base(criteria) { }

    public static GenericSpecification<T> Build() => new();

    public static GenericSpecification<T> Build(Expression<Func<T, bool>> criteria) => new(criteria);

    public GenericSpecification<T> AddIncludes(params string[] includes)
    {
        // String paths go to IncludeStrings, not to the expression list.
        foreach (var include in includes) AddInclude(include);
        return this;
    }

    public GenericSpecification<T> AddPaging(int page, int quantity)
    {
        ApplyPaging(page, quantity);
        return this;
    }

    public GenericSpecification<T> AddOrderBy(Expression<Func<T, object>> orderBy)
    {
        ApplyOrderBy(orderBy);
        return this;
    }

    public GenericSpecification<T> AddOrderByDesc(Expression<Func<T, object>> orderBy)
    {
        ApplyOrderByDescending(orderBy);
        return this;
    }

    public GenericSpecification<T> SetNoTracking()
    {
        ApplyNoTracking();
        return this;
    }
}
