/*
 * Integration tests for user management that send commands and queries through TestApp and check
 * both the returned DTOs and the stored entities. Each test first signs up an administrator, whose
 * organisation id scopes the later calls. A second sign-up gives a separate organisation, used to
 * show that lookups and patches stay inside their own organisation. The tests also cover the
 * activation mail, paged and filtered listing, import file records, and how role permissions turn
 * into claims through a published event.
 */
using LANBERO.Application.Web.UseCases.Permissions.Queries;
using LANBERO.Application.Web.UseCases.Users.Create;
using LANBERO.Application.Web.UseCases.Users.Fetch;
using LANBERO.Domain.Events;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Users;
using Microsoft.EntityFrameworkCore;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Tests;

public class UserTests
{
    /// <summary>
    /// Derives the email from the lower-cased first name and always uses the surname Moe, so tests
    /// pass only a name and roles.
    /// </summary>
    private static Task<Guid> AddUser(TestApp app, Guid adminId, Guid orgId, string firstName, params string[] roles) =>
        app.Send(new AddUserCommand { OrgId = orgId, AdminUserId = adminId, FirstName = firstName, LastName = "Moe", Email = $"{firstName.ToLower()}@example.com", Roles = roles });

    [Fact]
    public async Task AddUser_JoinsTheAdminsOrganisationWithKnownRolesAndGetsAnActivationEmail()
    {
        using var app = new TestApp();
        var (adminId, orgId) = await app.SignUp();

        var userId = await AddUser(app, adminId, orgId, "Cid", "User", "NoSuchRole");

        var user = app.Db(c => c.Set<User>().Include(u => u.Organisation).Include(u => u.UserAccount).Include(u => u.UserRoles).ThenInclude(r => r.Role).Single(u => u.Id == userId));
        Assert.Equal(orgId, user.Organisation.Id);
        Assert.Equal("User", Assert.Single(user.UserRoles).Role.Name);
        // The organisation name reaches the body HTML-encoded, which is why the apostrophe appears
        // as &#39;. The link must carry the account's stored activation code.
        Assert.Contains(app.Emails(), e => e.Subject == "Welcome, Your account activation link." && e.To.Contains("cid@example.com")
            && e.Body.Contains("by Ann Lee&#39;s Organisation") && e.Body.Contains("/activate-account/" + user.UserAccount!.ActivationCode));
        Assert.Equal(3, app.Db(c => c.Set<Role>().Count()));
    }

    [Fact]
    public async Task PatchUser_ChangesNamesLockVerificationAndRoles_WithinItsOrganisation()
    {
        using var app = new TestApp();
        var (adminId, orgId) = await app.SignUp();
        var userId = await AddUser(app, adminId, orgId, "Cid", "User");

        await app.Send(new PatchUserCommand { OrgId = orgId, UserDto = new UserDTO { Id = userId, FirstName = "Cyd", LastName = "Moss", AccountLocked = true, EmailVerified = true, Roles = ["Administrator"] } });

        var dto = await app.Send(new GetUserByIdQuery { OrgId = orgId, UserId = userId });
        Assert.Equal(("Cyd", "Moss", true, true), (dto.FirstName, dto.LastName, dto.AccountLocked, dto.EmailVerified));
        Assert.Equal(["Administrator"], dto.Roles!);
        // UserAccount has no UserId property of its own, so the shadow key is read with
        // EF.Property. Marking the email verified also sets AccountActivatedOn.
        Assert.NotNull(app.Db(c => c.Set<UserAccount>().Single(a => EF.Property<Guid>(a, "UserId") == userId)).AccountActivatedOn);

        var (_, otherOrg) = await app.SignUp("bob@example.com");
        // A patch that names another organisation is refused as if the user did not exist.
        var refused = await Assert.ThrowsAsync<ValidationException>(() =>
            app.Send(new PatchUserCommand { OrgId = otherOrg, UserDto = new UserDTO { Id = userId, FirstName = "X" } }));
        Assert.Equal("User does not exist", refused.Message);
    }

    [Fact]
    public async Task GetUsers_PagesAndFiltersTheOrganisationsUsers()
    {
        using var app = new TestApp();
        var (adminId, orgId) = await app.SignUp();
        await AddUser(app, adminId, orgId, "Cid");
        await AddUser(app, adminId, orgId, "Dee");
        await app.SignUp("bob@example.com");

        var page = await app.Send(new GetUsersQuery { OrganisationId = orgId, PageNumber = 2, PageSize = 2 });
        // Ann, Cid and Dee make 3 users; Bob is in another organisation and is not counted. With a
        // page size of 2 that gives 2 pages, and page 2 holds the 1 remaining user.
        Assert.Equal((3, 2, 1), (page.TotalCount, page.TotalPages, page.Items.Count));

        var filtered = await app.Send(new GetUsersQuery { OrganisationId = orgId, Filter = "De" });
        Assert.Equal("dee@example.com", Assert.Single(filtered.Items).Email);

        var byId = await app.Send(new GetUserByIdQuery { OrgId = orgId, UserId = adminId });
        // A signed-up user gets the single Subscriber role.
        Assert.Equal(("ann@example.com", "Subscriber"), (byId.Email, Assert.Single(byId.Roles!)));
    }

    [Fact]
    public async Task UserImportFile_IsStoredForTheOrganisationAndFoundById()
    {
        using var app = new TestApp();
        var (_, orgId) = await app.SignUp();

        await app.Send(new CreateUserImportFileCommand { OrgId = orgId, FileLocation = "/imports/users.csv" });
        var id = app.Db(c => c.Set<UserImportFile>().Single()).Id;

        var file = await app.Send(new GetUserImportFileByIdQuery { Id = id });
        Assert.Equal(("/imports/users.csv", orgId), (file.FileLocation, file.Organisation!.Id));
        Assert.Equal("Ann", Assert.Single(file.Organisation.Admins).Admin.FirstName);
        // An unknown id ends in ArgumentNullException rather than a null result.
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Send(new GetUserImportFileByIdQuery { Id = Guid.NewGuid() }));
    }

    [Fact]
    public async Task Permissions_ComeFromTheUsersRolesAndBecomeClaims()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();

        var permissions = await app.Send(new GetUserPermissions { OrgId = orgId, UserId = userId });
        // Order() sorts the permissions, so the check does not depend on the order the query
        // returns them in.
        Assert.Equal(["profile.view", "subscription.manage"], permissions.Order());
        // The same user under an unknown organisation has no permissions.
        Assert.Empty(await app.Send(new GetUserPermissions { OrgId = Guid.NewGuid(), UserId = userId }));

        var claims = new AuthenticationClaims { UserId = userId, OrganisationId = orgId };
        // Publishing the event fills the Claims of the object passed in, so the check reads that
        // same object afterwards.
        await app.Publish(new BuildClaimsEvent(claims));
        Assert.Equal([("Permission", "profile.view"), ("Permission", "subscription.manage")], claims.Claims.Order());
    }
}
