/*
 * Confirms a Stripe payment for an organisation's subscription and records it as paid. The handler
 * configures Stripe from app config and loads the subscription whose plan history holds the
 * session id. It then asks Stripe for the intent's status. If that succeeds, it clears the setup
 * flag, sets the next billing date, adds a paid invoice for the first period, raises a completion
 * event and passes the unit of work to the result helper.
 */
using MediatR;
using Stripe;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Common.Specifications;
using LANBERO.Application.Web.Common.Extensions;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Events;
using LANBERO.GenericDomain.Entities;
using LANBERO.PresentationShared.Services;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.Enums;
using Subscription = LANBERO.GenericDomain.Entities.Subscription;
using Invoice = LANBERO.GenericDomain.Entities.Invoice;

namespace LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;

public class ConfirmPaymentCommand : IRequest
{
    public Guid OrgId { get; set; }
    public PaymentSessionStatusRequest? PaymentSession { get; set; }
    public Guid UserId { get; set; }

    public class ConfirmPaymentHandler : RequestHandler<ConfirmPaymentCommand, Subscription>
    {
        private readonly AppConfigService appConfigService;
        public ConfirmPaymentHandler(IUnitOfWork unitOfWork, AppConfigService appConfigService) : base(unitOfWork)
        {
            this.appConfigService = appConfigService;
        }
        protected override async Task HandleRequest(ConfirmPaymentCommand request, CancellationToken cancellationToken)
        {
            // The key is set on Stripe's static configuration, so it applies process-wide to every
            // service created afterwards, including those in the helpers below.
            StripeConfiguration.ApiKey = appConfigService.GetValue("Stripe:ApiKey");
            // Only a non-empty ApiBase replaces the client, sending calls to that base URL;
            // otherwise Stripe's default endpoint is used.
            if (appConfigService.GetValue("Stripe:ApiBase") is { Length: > 0 } apiBase) StripeConfiguration.StripeClient = new StripeClient(StripeConfiguration.ApiKey, apiBase: apiBase);
            var spec = new GenericSpecification<Subscription>(x => x.Organisation.Id == request.OrgId
                                                                && x.PlanHistoryRecords!.Any(x => x.PaymentSessionId == request.PaymentSession!.SessionId))
                                                            .AddIncludes(["Plan", "Plan.MonthlyPrice", "Organisation", "CurrentPlanHistory"]);
            var contract = await repository.SingleAsync(spec);

            // The session and the loaded contract with its current plan history are assumed
            // present; the plan amount and RequiresSetup decide which intent type is checked.
            bool hasPaymentCompleted = await ConfirmPayment(request.PaymentSession!.PaymentIntentId, contract!.CurrentPlanHistory!.Money.Amount, contract.RequiresSetup);

            // Throwing here leaves the subscription unchanged and adds no invoice.
            if (!hasPaymentCompleted) { throw new Exception("Payment not completed"); }

            contract.RequiresSetup = false;
            var currentPlan = contract.CurrentPlanHistory!;          

            contract.SetNextBillingDate(currentPlan.StartDate.GetNextPaymentDate(currentPlan.RenewalDay, currentPlan.BillingCycle));

            // The invoice period runs from the plan start date to the same next payment date set
            // as the billing date above.
            var invoice = Invoice.CreateInvoice(contract.Organisation!, contract, currentPlan, currentPlan.StartDate.Date, currentPlan.Money,
                currentPlan.StartDate.Date, currentPlan.StartDate.GetNextPaymentDate(currentPlan.RenewalDay, currentPlan.BillingCycle).Date);

            invoice.SetDueDate(currentPlan.StartDate).SetPaidOn(DateTimeOffset.UtcNow);
            repository.Update(contract);

            await unitOfWork.GetRepository<Invoice>().Add(invoice);

            var userRepo = unitOfWork.GetRepository<User>();

            var user =  await userRepo.SingleAsync(new GenericSpecification<User>(x => x.Organisation.Id == request.OrgId
                                                        && x.Id == request.UserId).AddIncludes(["UserAccount"]));

            if(user is not null)
            {
                bool isAccountActivated = user.UserAccount is null ? true : user.UserAccount.AccountActivated;
            }

            contract.AddDomainEvent(new SubscriptionCompletedEvent(request.UserId, contract.Id, invoice.Id));

            await Result.GetResult.For(unitOfWork);
        }

        /// <summary>
        /// With no contract or no billing date, this returns one month or one year from now. A
        /// monthly contract due 1 Feb that is asked for yearly gives 1 Jan of the next year (plus
        /// 11 months). A yearly contract asked for monthly moves back 11 months.
        /// </summary>
        public DateTimeOffset GetRenewalDate(Subscription? contract, BillingCycle billingCycle)
        {
            if (contract is null || contract.NextBillingDate == DateTimeOffset.MinValue)
                return billingCycle == BillingCycle.Monthly ? DateTimeOffset.UtcNow.AddMonths(1) : DateTimeOffset.UtcNow.AddYears(1);
            var renewalDate = contract.NextBillingDate;

            if (contract.BillingCycle == BillingCycle.Monthly)
            {
                return billingCycle == BillingCycle.Monthly ? renewalDate : renewalDate.AddMonths(11);
            }

            return billingCycle == BillingCycle.Monthly ? renewalDate.AddMonths(-11) : renewalDate;
        }



        static async Task<bool> ConfirmPayment(string id, decimal amount, bool isSetup)
        {
            // A setup intent is checked only when no positive amount is due; any charge, even
            // during setup, must match on the payment intent.
            if (isSetup && amount <= 0) { return await FetchSetupIntent(id); }

            return await FetchPaymentIntent(id, amount);
        }

        static async Task<bool> FetchPaymentIntent(string id, decimal expectedAmount)
        {
            var service = new PaymentIntentService();
            var intent = await service.GetAsync(id);

            if (intent.Status == "succeeded" && intent.AmountReceived == ConvertDecimalToInt(expectedAmount)) { return true; }

            return false;
        }

        static async Task<bool> FetchSetupIntent(string id)
        {
            var service = new SetupIntentService();
            var intent = await service.GetAsync(id);

            if (intent.Status == "succeeded") { return true; }

            return false;
        }

        /// <summary>
        /// Gives minor units for comparison with AmountReceived: 12.5 becomes 1250.
        /// </summary>
        static int ConvertDecimalToInt(decimal value) => (int)(decimal.Round(value, 2) * 100);
    }
}
