/*
 * Defines the lookup used by the reset-code password change: a token that matches the code and is
 * not yet marked expired, loaded together with its user and that user's account.
 */
using LANBERO.Application.Common.Specifications;
using LANBERO.GenericDomain.Entities;
using System.Linq.Expressions;

namespace LANBERO.Application.Web.UseCases.Passwords.Specifications;

public class EmptyClass
{
	
} 
public class ResetTokenWithUserSpecification : BaseSpecification<UserResetToken>
{
    public ResetTokenWithUserSpecification(string resetCode) : base(x => x.ResetCode == resetCode && x.Expired == false)
    {
        Include();
    }

    private void Include()
    {
        AddInclude($"User.UserAccount");
    }


}
