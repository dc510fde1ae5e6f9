/*
 * Holds two Guid identifiers: a user organisation and a plan.
 */
namespace LANBERO.Application.Web.UseCases.Subscriptions.DTO;

public class SubscriptionCreateDTO
{
    public Guid UserOrganisation { get; set; }
    public Guid PlanId { get; set; }
}
