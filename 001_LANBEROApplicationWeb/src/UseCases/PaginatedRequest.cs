/*
 * Shared request bases: an optional organisation id, plus paging that defaults to page 1 of size
 * 10 and an empty filter.
 */
namespace LANBERO.Application.Web.UseCases;

public abstract class OrganisationRequest {
    public Guid? OrgId { get; set; }
}

public abstract class PaginatedRequest : OrganisationRequest { 
    public int PageNumber { get; init; } = 1;
    public int PageSize { get; init; } = 10;
    public string Filter { get; set; } = string.Empty;

}
