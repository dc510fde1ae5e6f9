/*
 * Drives the organisation use cases through TestApp after a sign-up. It adds a client organisation
 * under the signed-up one, reads it alone and by parent, and reads and renames the tenant.
 * Assertions read the database directly through app.Db. Where needed, they change rows behind the
 * handlers to check how reads cope.
 */
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.UseCases.Clients.Create;
using LANBERO.Application.Web.UseCases.Clients.Fetch;
using LANBERO.Application.Web.UseCases.Tenants.Commands;
using LANBERO.Application.Web.UseCases.Tenants.Queries;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.DTOs.Users;
using Microsoft.EntityFrameworkCore;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Tests;

public class OrganisationTests
{
    [Fact]
    public async Task AddClient_CreatesAChildOrganisationWithItsAdmin_FoundAloneAndByParent()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();

        // AddClient makes a child organisation and an OrganisationAdmin row for it; the client's
        // ParentOrganisationAdminId is that row's Id.
        var client = await app.Send(new AddClient { OrgId = orgId, UserId = userId, OrganisationName = "Acme", ContactFirstName = "Dee", ContactLastName = "Fox", ContactEmail = "dee@example.com" });

        var adminLink = app.Db(c => c.Set<OrganisationAdmin>().Single(a => a.Organisation.Id == client.Id));
        Assert.Equal(("Acme", adminLink.Id), (client.OrganisationName, client.ParentOrganisationAdminId));
        Assert.Equal(client.Id, (await app.Send(new GetClientQuery { ClientId = client.Id })).Id);
        Assert.Equal(client.Id, Assert.Single((await app.Send(new GetClients { OrganisatonId = orgId })).Items).Id);
        // The client has no children of its own, so listing by its id is empty.
        Assert.Empty((await app.Send(new GetClients { OrganisatonId = client.Id })).Items);
        Assert.NotNull(app.Db(c => c.Set<UserOrganisation>().Single(o => o.Id == client.Id)).ApiKey);
        await Assert.ThrowsAsync<NotFoundException>(() => app.Send(new GetClientQuery { ClientId = Guid.NewGuid() }));

        // ExecuteDelete removes the admin link in the database without loading it. Both the single
        // and the list read then report Guid.Empty for the missing parent admin instead of
        // failing.
        app.Db(c => c.Set<OrganisationAdmin>().Where(a => a.Id == adminLink.Id).ExecuteDelete());
        Assert.Equal(Guid.Empty, (await app.Send(new GetClientQuery { ClientId = client.Id })).ParentOrganisationAdminId);
        Assert.Equal(Guid.Empty, Assert.Single((await app.Send(new GetClients { OrganisatonId = orgId })).Items).ParentOrganisationAdminId);
    }

    [Fact]
    public async Task Tenant_IsReadWithPlanAndAdmin_AndRenamed()
    {
        using var app = new TestApp();
        var (_, orgId) = await app.SignUp();

        var tenant = await app.Send(new GetTenantQuery { TenantId = orgId });
        // The sign-up names the organisation after the user in the form "First Last's
        // Organisation" and puts it on the Free plan in USD.
        Assert.Equal(("Ann Lee's Organisation", "Free", "USD", "ann@example.com"), (tenant.Name, tenant.PlanName, tenant.Currency, tenant.Admin!.Email));

        var admin = new UserDTO { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com" };
        await app.Send(new UpdateTenantCommand { Tenant = new TenantDTO { Id = orgId, Name = "Renamed", ExternalId = "ext-1", Admin = admin } });
        tenant = await app.Send(new GetTenantQuery { TenantId = orgId });
        Assert.Equal(("Renamed", "ext-1"), (tenant.Name, tenant.ExternalId));

        // A whitespace name is not stored as sent. The next read shows the sign-up style name
        // again, not the earlier "Renamed".
        await app.Send(new UpdateTenantCommand { Tenant = new TenantDTO { Id = orgId, Name = " ", ExternalId = "ext-2", Admin = admin } });
        Assert.Equal("Ann Lee's Organisation", (await app.Send(new GetTenantQuery { TenantId = orgId })).Name);

        // An unknown tenant id is refused with a validation error, not a not-found error.
        var refused = await Assert.ThrowsAsync<ValidationException>(() =>
            app.Send(new UpdateTenantCommand { Tenant = new TenantDTO { Id = Guid.NewGuid(), Name = "X", Admin = admin } }));
        Assert.Equal("No such tenant exists", refused.Message);
    }
}
