/*
 * Subclasses fill a specification through the protected helpers. From outside, every property is
 * read-only except Total, which the evaluator writes.
 */
using System.Linq.Expressions;

namespace LANBERO.Application.Common.Specifications;

/// <summary>
/// What a query asks for: criteria, filter text, includes, order and paging. The persistence's
/// evaluator applies it and records the unpaged count in Total.
/// </summary>
public class BaseSpecification<T>
{
    public BaseSpecification() { }

    public BaseSpecification(Expression<Func<T, bool>> criteria, string? queryFilter = null)
    {
        Criteria = criteria;
        QueryFilter = queryFilter;
    }

    public BaseSpecification(string? queryFilter)
    {
        QueryFilter = queryFilter;
    }

    /// <summary>
    /// Criteria and filter text are set only by the constructors and stay null when not passed.
    /// </summary>
    public Expression<Func<T, bool>>? Criteria { get; }
    public string? QueryFilter { get; }
    /// <summary>
    /// Includes accumulate, so adding the same path twice lists it twice.
    /// </summary>
    public List<Expression<Func<T, object>>> Includes { get; } = [];
    public List<string> IncludeStrings { get; } = [];
    /// <summary>
    /// Each order helper replaces the earlier value of its own kind.
    /// </summary>
    public Expression<Func<T, object>>? OrderBy { get; private set; }
    public Expression<Func<T, object>>? OrderByDescending { get; private set; }
    public int Skip { get; private set; }
    public int Take { get; private set; }
    public bool IsPagingEnabled { get; private set; }
    public bool AsNoTracking { get; private set; }
    /// <summary>
    /// Has a public setter so the evaluator can record the unpaged count here.
    /// </summary>
    public int Total { get; set; }

    protected void AddInclude(Expression<Func<T, object>> include) => Includes.Add(include);
    protected void AddInclude(string include) => IncludeStrings.Add(include);
    protected void ApplyOrderBy(Expression<Func<T, object>> orderBy) => OrderBy = orderBy;
    protected void ApplyOrderByDescending(Expression<Func<T, object>> orderBy) => OrderByDescending = orderBy;
    protected void ApplyNoTracking() => AsNoTracking = true;

    /// <summary>
    /// Page numbers start at 1.
    /// </summary>
    protected void ApplyPaging(int page, int quantity)
    {
        // Page 3 with quantity 20 gives Skip 40 and Take 20.
        Skip = (page - 1) * quantity;
        Take = quantity;
        IsPagingEnabled = true;
    }
}

