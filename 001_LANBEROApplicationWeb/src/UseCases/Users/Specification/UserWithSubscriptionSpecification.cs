/*
 * Selects users by any criteria expression and includes Organisation.Subscription, so each user's
 * organisation and its subscription load with the user.
 */
using System.Linq.Expressions;
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Specification;

public class UserWithSubscriptionSpecification : BaseSpecification<User>
{
    public UserWithSubscriptionSpecification(Expression<Func<User, bool>> criteria) : base(criteria)
    {
        Include();
    }

    private void Include() {
        AddInclude("Organisation.Subscription");
    }
}
