/*
 * Integration tests that drive subscription, plan and payment use cases through TestApp's mediator
 * and then read the stored entities back to check them. A sign-up alone yields one Free
 * subscription that still needs setup. Completing a pending payment moves it to the paid plan by
 * closing the open PlanHistory and opening a new one. Confirming a payment session against the
 * shared StripeServer only works once an intent has been marked succeeded, and then it writes an
 * invoice, a next billing date and a mail. Payment gateway settings and payment items are saved
 * and read back unchanged.
 */
using LANBERO.Application.Web.UseCases.PaymentConfigUseCase.Commands.AddConfig;
using LANBERO.Application.Web.UseCases.PaymentConfigUseCase.Queries.GetDefault;
using LANBERO.Application.Web.UseCases.PaymentConfiguration.Commands;
using LANBERO.Application.Web.UseCases.Payments.Create;
using LANBERO.Application.Web.UseCases.Payments.Modify;
using LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;
using LANBERO.Application.Web.UseCases.Plans.Create;
using LANBERO.Application.Web.UseCases.Subscriptions.Fetch;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.Domain.Web.Common.Payment;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.Enums;
using LANBERO.Shared.Payment.Models;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Tests;

public class SubscriptionTests
{
    /// <summary>
    /// Single holds because each test signs up one organisation. It must be called before any
    /// second sign-up adds another subscription.
    /// </summary>
    private static Subscription LoadSubscription(TestApp app) =>
        app.Db(c => c.Set<Subscription>().Include(s => s.Plan).Include(s => s.CurrentPlanHistory).Single());

    /// <summary>
    /// Wraps the session id and intent id into the request ConfirmPaymentCommand expects, so each
    /// test needs only one line per confirmation attempt.
    /// </summary>
    private static Task Confirm(TestApp app, Guid orgId, Guid userId, Guid sessionId, string intentId) =>
        app.Send(new ConfirmPaymentCommand { OrgId = orgId, UserId = userId, PaymentSession = new PaymentSessionStatusRequest { SessionId = sessionId, PaymentIntentId = intentId } });

    [Fact]
    public async Task Subscriptions_AreReadByIdForAllAndForAUserOfTheOrganisation()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();
        // The sign-up creates the subscription, so its id has to be read from the database.
        var id = LoadSubscription(app).Id;

        var subscription = await app.Send(new GetSubscriptionQuery { Id = id });
        Assert.Equal(("Free", true), (subscription.PlanName, subscription.RequiresSetup));
        // GetSubscriptionsQuery spans every subscription, and the single sign-up gives it exactly
        // one item.
        Assert.Equal(id, Assert.Single((await app.Send(new GetSubscriptionsQuery())).Items).Id);
        Assert.Equal(id, (await app.Send(new GetUserSubscriptionQuery { OrgId = orgId, UserId = userId })).Id);
        Assert.Empty((await app.Send(new GetSubscriptionInvoices { OrgId = orgId, UserId = userId })).Items);

        var (otherUser, _) = await app.SignUp("bob@example.com");
        // Bob's sign-up puts him in his own organisation, so asking for his subscription under
        // Ann's organisation ends in ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Send(new GetUserSubscriptionQuery { OrgId = orgId, UserId = otherUser }));
    }

    [Fact]
    public async Task CompletePayment_UpgradesTheSubscriptionToThePaidPlan()
    {
        using var app = new TestApp();
        var (userId, _) = await app.SignUp();
        var pro = await app.Send(new AddPlanCommand { PlanName = "Pro", PlanDescription = "Pro", MonthlyCharge = 10, Currency = "USD", YearlyCharge = 100, YearlyCurrency = "USD" });
        await app.Send(new AddConfigCommand { PaymentGateway = new PaymentGateway { Name = "Stripe", PublicKey = "pk" } });
        // Read from the database so the payments below can reference this config by id.
        var configId = app.Db(c => c.Set<PaymentConfig>().Single()).Id;

        var paymentRef = await app.Send(new AddPayment { Charge = 10, Currency = "USD", UserId = userId, PlanId = pro.Id, IsPending = true, PaymentConfigId = configId });
        Assert.StartsWith("PAY", paymentRef);
        Assert.Equal(paymentRef, await app.Send(new CompletePayment { PaymentRef = paymentRef }));

        Assert.False(app.Db(c => c.Set<Payment>().Single()).IsPending);
        // Ordering by CreatedOn makes list position follow the order of plan changes, which the
        // index-based asserts rely on.
        List<PlanHistory> Histories() => app.Db(c => c.Set<PlanHistory>().Include(h => h.Plan).OrderBy(h => h.CreatedOn).ToList());
        var histories = Histories();
        Assert.Equal(["Free", "Pro"], histories.Select(h => h.Plan.Name));
        // Switching plans stamps an EndDate on the earlier history, and only the newest history
        // stays open.
        Assert.NotNull(histories[0].EndDate);
        Assert.Null(histories[1].EndDate);
        var subscription = LoadSubscription(app);
        Assert.Equal(("Pro", histories[1].Id), (subscription.Plan.Name, subscription.CurrentPlanHistory!.Id));
        Assert.Equal(10m, (await app.Send(new GetSubscriptionQuery { Id = subscription.Id })).SubscriptionFees);

        var team = await app.Send(new AddPlanCommand { PlanName = "Team", PlanDescription = "Team", MonthlyCharge = 30, Currency = "USD", YearlyCharge = 300, YearlyCurrency = "USD" });
        paymentRef = await app.Send(new AddPayment { Charge = 30, Currency = "USD", UserId = userId, PlanId = team.Id, IsPending = true, PaymentConfigId = configId });
        Assert.Equal(paymentRef, await app.Send(new CompletePayment { PaymentRef = paymentRef }));
        histories = Histories();
        // After a second upgrade the earlier histories stay closed, so there is never more than
        // one open history.
        Assert.Equal([("Free", true), ("Pro", true), ("Team", false)], histories.Select(h => (h.Plan.Name, h.EndDate != null)));
        Assert.Equal(histories[2].Id, LoadSubscription(app).CurrentPlanHistory!.Id);
        Assert.Null(await app.Send(new CompletePayment { PaymentRef = "PAYUNKNOWN" }));
    }

    [Fact]
    public async Task ConfirmPayment_IsRefusedUnpaid_ThenInvoicesSchedulesAndMails()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();
        var pro = await app.Send(new AddPlanCommand { PlanName = "Pro", PlanDescription = "Pro", MonthlyCharge = 10, Currency = "USD", YearlyCharge = 100, YearlyCurrency = "USD" });
        var sessionId = await app.Send(new SelectPlanCommand { OrgId = orgId, PlanId = pro.Id, Cycle = BillingCycle.Monthly });
        // The id from SelectPlanCommand is accepted by GetSubscriptionQuery and already reports
        // the chosen plan's monthly fee of 10.
        Assert.Equal(10m, (await app.Send(new GetSubscriptionQuery { Id = sessionId })).SubscriptionFees);
        // Stripe is static and shared by every TestApp, so each intent id carries a fresh Guid to
        // keep one test's marks out of another.
        var intent = "pi_" + Guid.NewGuid().ToString("N");

        // xUnit's ThrowsAsync matches the exact type, so the handler must throw a plain Exception
        // here and not a subclass.
        var refused = await Assert.ThrowsAsync<Exception>(() => Confirm(app, orgId, userId, sessionId, intent));
        Assert.Equal("Payment not completed", refused.Message);
        TestApp.Stripe.MarkSucceeded(intent, 999);
        await Assert.ThrowsAsync<Exception>(() => Confirm(app, orgId, userId, sessionId, intent));

        TestApp.Stripe.MarkSucceeded(intent, 1000);
        await Confirm(app, orgId, userId, sessionId, intent);

        var subscription = LoadSubscription(app);
        var history = subscription.CurrentPlanHistory!;
        Assert.False(subscription.RequiresSetup);
        var start = history.StartDate.UtcDateTime;
        // Builds the expected date as the first of the month after the history's start month.
        var nextMonth = new DateTime(start.Year, start.Month, 1).AddMonths(1);
        // Adds the renewal day minus one, capped at that month's length. With a renewal day of 31
        // and a next month of 28 days, the cap gives 28, so 27 days are added and the date lands
        // on the month's last day.
        Assert.Equal(nextMonth.AddDays(Math.Min(history.RenewalDay, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month)) - 1), subscription.NextBillingDate.DateTime);
        var invoice = app.Db(c => c.Set<Invoice>().Single());
        Assert.Equal((10m, "USD"), (invoice.Charge.Amount, invoice.Charge.Currency));
        Assert.NotNull(invoice.PaidOn);
        Assert.Equal(invoice.Id, Assert.Single((await app.Send(new GetSubscriptionInvoices { OrgId = orgId, UserId = userId })).Items).Id);
        Assert.Contains(app.Emails(), e => e.Subject == "Subscription Completed" && e.To.Contains("ann@example.com"));
    }

    [Fact]
    public async Task ConfirmPayment_OfAFreePlanInSetup_ChecksTheSetupIntent()
    {
        using var app = new TestApp();
        var (userId, orgId) = await app.SignUp();
        // A Free subscription needs no plan selection; its own id serves as the session id.
        var sessionId = LoadSubscription(app).Id;
        var intent = "seti_" + Guid.NewGuid().ToString("N");

        await Assert.ThrowsAsync<Exception>(() => Confirm(app, orgId, userId, sessionId, intent));
        // A zero mark is enough for a free plan, whose confirmation checks the intent's state
        // rather than an amount.
        TestApp.Stripe.MarkSucceeded(intent, 0);
        await Confirm(app, orgId, userId, sessionId, intent);
        Assert.False(LoadSubscription(app).RequiresSetup);
    }

    [Fact]
    public async Task PaymentSettings_AreStoredAndGivenBack()
    {
        using var app = new TestApp();
        var gateway = await app.Send(new AddConfigCommand { PaymentGateway = new PaymentGateway { Name = "Stripe", PaymentType = PaymentType.Card, PublicKey = "pk_1", SecretKey = "sk_1", IsDefault = true } });

        var stored = await app.Send(new GetDefaultConfigQuery());
        // Every field given to AddConfigCommand, including the secret key and default flag, comes
        // back from GetDefaultConfigQuery.
        Assert.Equal((gateway.Name, "pk_1", "sk_1", true), (stored.Name, stored.PublicKey, stored.SecretKey, stored.IsDefault));

        await app.Send(new CreatePaymentItem { Name = "Card payments", PaymentType = PaymentType.BankTransfer, IsActive = true, AllowSelection = true, PaymentConfig = new BasePayment { Name = "Bank" } });
        // Include loads the nested BasePayment, so its Name can be compared with the value sent.
        var item = app.Db(c => c.Set<PaymentItem>().Include(i => i.PaymentConfig).Single());
        Assert.Equal(("Card payments", PaymentType.BankTransfer, "Bank", true, true), (item.Name, item.PaymentType, item.PaymentConfig?.Name, item.IsActive, item.AllowSelection));
    }
}
