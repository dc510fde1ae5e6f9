/*
 * A page of items with its page number and the totals derived from the full count and page size.
 */
namespace LANBERO.Shared.Models;

public class PaginatedList<T>(IReadOnlyCollection<T> items, int count, int pageNumber, int pageSize)
{
    public IReadOnlyCollection<T> Items { get; } = items;
    public int PageNumber { get; } = pageNumber;
    public int TotalCount { get; } = count;
    /// <summary>
    /// 45 items at size 10 give 5 pages; a size of 0 or less gives 0.
    /// </summary>
    public int TotalPages { get; } = pageSize > 0 ? (int)Math.Ceiling(count / (double)pageSize) : 0;
    public bool HasPreviousPage => PageNumber > 1;
    public bool HasNextPage => PageNumber < TotalPages;
}
