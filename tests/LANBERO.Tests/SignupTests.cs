/*
 * Covers sign-up and what follows it. The plain sign-up creates the user, the account codes, a
 * role, the organisation and a Free subscription, and sends two mails. Sign-up with a plan returns
 * a token and leaves the subscription to SelectPlan. The file also covers password sign-in, plan
 * selection while setup is pending and after it ends, the payment summary and the IntSignup token.
 * JWTs are read with ReadJwtToken, which does not validate them, only to inspect their claims.
 */
using System.IdentityModel.Tokens.Jwt;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.UseCases.ApplicationSettings.Commands;
using LANBERO.Application.Web.UseCases.Plans.Create;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.Domain.Entities;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Tests;

public class SignupTests
{
    [Fact]
    public async Task UserSignup_CreatesAccountRoleSubscriptionAndSendsTheTwoEmails()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();

        // One query loads the account, roles and organisation admins, so every assertion below
        // works on this one loaded entity.
        var user = app.Db(c => c.Set<User>().Include(u => u.UserAccount).Include(u => u.UserRoles).ThenInclude(r => r.Role)
            .Include(u => u.Organisation).ThenInclude(o => o.Admins).ThenInclude(a => a.Admin).Single(u => u.Id == userId));
        Assert.Equal("Ann Lee's Organisation", user.Organisation.Name);
        Assert.Equal(userId, Assert.Single(user.Organisation.Admins).Admin.Id);
        // The activation code starts with REG and the account OTP is six digits, unlike the
        // four-digit password reset OTP.
        Assert.StartsWith("REG", user.UserAccount!.ActivationCode);
        Assert.Matches("^[0-9]{6}$", user.UserAccount.OTPCode);
        Assert.Equal("Subscriber", Assert.Single(user.UserRoles).Role.Name);

        var subscription = app.Db(c => c.Set<Subscription>().Include(s => s.Plan).Include(s => s.CurrentPlanHistory)
            .Single(s => s.Organisation.Id == orgId));
        Assert.Equal("Free", subscription.Plan.Name);
        // A new subscription starts with RequiresSetup true, which is what lets SelectPlan edit it
        // in place in the test below.
        Assert.True(subscription.RequiresSetup);
        Assert.NotNull(subscription.CurrentPlanHistory);

        var emails = app.Emails();
        // Exactly two mails: the activation link and the OTP.
        Assert.Equal(2, emails.Count);
        Assert.Contains(emails, e => e.Subject == "Account Created" && e.To.Contains("ann@example.com")
            && e.Body.Contains("/activate-account/" + user.UserAccount.ActivationCode));
        Assert.Contains(emails, e => e.Subject == "Account OTP" && e.Body.Contains(user.UserAccount.OTPCode!));
        Assert.All(app.Db(c => c.Set<IntegrationOutBox>().ToList()), row => Assert.Equal(EventStatus.Dispatched, row.EventStatus));
        // Three roles exist in the database, and the user holds Subscriber.
        Assert.Equal(3, app.Db(c => c.Set<Role>().Count()));
    }

    [Fact]
    public async Task UserSignUpWithPlan_ReturnsATokenForTheNewOrganisationAndSendsTheOtp()
    {
        using var app = new TestApp();
        var token = await app.Send(new UserSignUpWithPlanCommand { FirstName = "Bob", LastName = "Ray", Email = "bob@example.com", Password = "Secret1!" });

        var orgId = app.Db(c => c.Set<User>().Where(u => u.FirstName == "Bob").Select(u => u.Organisation.Id).Single());
        var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token.Token);
        Assert.Equal(orgId.ToString(), jwt.Claims.Single(c => c.Type == "group").Value);
        Assert.Equal("subscription", jwt.Claims.Single(c => c.Type == "access").Value);
        Assert.Equal("Account OTP", Assert.Single(app.Emails()).Subject);
        // Only the OTP mail is sent, and no subscription exists until SelectPlan runs.
        Assert.Equal(0, app.Db(c => c.Set<Subscription>().Count()));
    }

    [Fact]
    public async Task UserRegistrationToken_IsGivenForTheRightPasswordOnly()
    {
        using var app = new TestApp();
        var (userId, _) = await app.SignUp();

        var token = await app.Send(new UserRegistrationTokenQuery { UserCredential = new UserCredentialDTO { UserName = "ann@example.com", Password = "Secret1!" } });
        Assert.Equal(userId.ToString(), new JwtSecurityTokenHandler().ReadJwtToken(token.Token).Subject);

        // A wrong password and an unknown user fail with different exception types.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            app.Send(new UserRegistrationTokenQuery { UserCredential = new UserCredentialDTO { UserName = "ann@example.com", Password = "wrong" } }));
        await Assert.ThrowsAsync<ForbiddenAccessException>(() =>
            app.Send(new UserRegistrationTokenQuery { UserCredential = new UserCredentialDTO { UserName = "nobody@example.com", Password = "Secret1!" } }));
    }

    [Fact]
    public async Task SelectPlan_CreatesThenChangesPlanAndCycle_EditingInPlaceUntilSetupEnds()
    {
        using var app = new TestApp();
        await app.Send(new UserSignUpWithPlanCommand { FirstName = "Bob", LastName = "Ray", Email = "bob@example.com", Password = "Secret1!" });
        var orgId = app.Db(c => c.Set<UserOrganisation>().Select(o => o.Id).Single());
        // Single works because Pro is added only on the next line, leaving Free as the one plan.
        var free = app.Db(c => c.Set<Plan>().Single()).Id;
        var pro = (await app.Send(new AddPlanCommand { PlanName = "Pro", PlanDescription = "Pro", MonthlyCharge = 10, Currency = "USD", YearlyCharge = 100, YearlyCurrency = "USD", IsPublic = true })).Id;
        // Ordered by CreatedOn, so index 0 is the oldest history.
        PlanHistory[] Histories() => app.Db(c => c.Set<PlanHistory>().Include(h => h.Plan).OrderBy(h => h.CreatedOn).ToArray());

        var subscriptionId = await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = free, Cycle = BillingCycle.Monthly });
        Assert.Equal("Free", Assert.Single(Histories()).Plan.Name);

        // While RequiresSetup is true, changing the plan returns the same subscription id and
        // rewrites the single history to Pro monthly at 10.
        Assert.Equal(subscriptionId, await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = pro, Cycle = BillingCycle.Monthly }));
        var history = Assert.Single(Histories());
        Assert.Equal(("Pro", 10m), (history.Plan.Name, history.Money.Amount));

        // Switching to the yearly cycle keeps one history, now at the yearly price 100, and
        // updates the subscription's cycle too.
        await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = pro, Cycle = BillingCycle.Annually });
        history = Assert.Single(Histories());
        Assert.Equal((BillingCycle.Annually, 100m), (history.BillingCycle, history.Money.Amount));
        Assert.Equal(BillingCycle.Annually, app.Db(c => c.Set<Subscription>().Single()).BillingCycle);

        // Ending setup directly in the database makes later selections add histories instead of
        // editing.
        app.Db(c => c.Set<Subscription>().ExecuteUpdate(s => s.SetProperty(x => x.RequiresSetup, false)));
        await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = free, Cycle = BillingCycle.Annually });
        var histories = Histories();
        Assert.Equal(2, histories.Length);
        // The previous history gets an EndDate and the subscription points at the new one.
        Assert.NotNull(histories[0].EndDate);
        Assert.Equal("Free", histories[1].Plan.Name);
        Assert.Equal(histories[1].Id, app.Db(c => c.Set<Subscription>().Select(s => s.CurrentPlanHistory!.Id).Single()));

        // The cycle change adds a third history; repeating the same plan and cycle adds none.
        await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = free, Cycle = BillingCycle.Monthly });
        await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = free, Cycle = BillingCycle.Monthly });
        Assert.Equal(3, Histories().Length);
        Assert.Equal(BillingCycle.Monthly, app.Db(c => c.Set<Subscription>().Single()).BillingCycle);

        // An unknown plan id gives a plain Exception with this message.
        var unknown = await Assert.ThrowsAsync<Exception>(() => app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = Guid.NewGuid() }));
        Assert.Equal("Unknown plan", unknown.Message);
    }

    [Fact]
    public async Task GetPaymentSummary_DescribesTheOrganisationsSubscription()
    {
        using var app = new TestApp();
        var (_, orgId) = await app.SignUp();
        var subscriptionId = app.Db(c => c.Set<Subscription>().Single()).Id;

        // SessionId is the subscription id and comes back as Sessionid; the Free plan costs 0 in
        // USD.
        var summary = await app.Send(new GetPaymentSummaryQuery { OrgId = orgId, SessionId = subscriptionId });
        Assert.Equal(("Free", "Ann Lee's Organisation", "USD", 0m, subscriptionId), (summary.Title, summary.Organisation, summary.Currency, summary.Price, summary.Sessionid));

        var (_, otherOrg) = await app.SignUp("bob@example.com");
        // A second organisation asking for the first one's subscription is refused, so the id must
        // belong to the given organisation.
        var refused = await Assert.ThrowsAsync<Exception>(() => app.Send(new GetPaymentSummaryQuery { OrgId = otherOrg, SessionId = subscriptionId }));
        Assert.Equal("No subscription found", refused.Message);
    }

    [Fact]
    public async Task IntSignup_GivesATokenCarryingTheSignUpView()
    {
        using var app = new TestApp();
        var token = await app.Send(new IntSignupCommand());
        Assert.Equal("standard", new JwtSecurityTokenHandler().ReadJwtToken(token.Token).Claims.Single(c => c.Type == "view").Value);
        Assert.Equal(360, token.ExpiresIn);
    }
}
