/*
 * Issues a JWT for an existing registered user identified by email. The user is looked up through
 * UserWithUserAccountSpecification, which requires an account and an email equal to UserName. If
 * no user matches, it throws ForbiddenAccessException. Otherwise it passes the user's details, the
 * stored password and the supplied password to Authentication.Create, and returns the value of the
 * token from GetJwtToken.
 */
using LANBERO.Application.Common.Providers;
using System;
using System.Threading.Tasks;
using System.Threading;
using MediatR;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Application.Common;
using JWTTokenHelper;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Users.Specification;
using LANBERO.GenericDomain.Entities;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserRegistrationTokenQuery : IRequest<UserToken>
{
    public required UserCredentialDTO UserCredential { get; set; }

    public class UserRegistrationTokenHandler : RequestHandler<UserRegistrationTokenQuery, User, UserToken>
    {
        private readonly IJwtConfigProvider jwtConfigProvider;

        public UserRegistrationTokenHandler( IUnitOfWork unitOfWork, IJwtConfigProvider jwtConfigProvider ) : base(unitOfWork)
        {
            this.jwtConfigProvider = jwtConfigProvider;
        }

        protected override async Task<UserToken> HandleRequest(UserRegistrationTokenQuery request, CancellationToken cancellationToken)
        {
            var user = await repository.SingleAsync(new UserWithUserAccountSpecification(x => x.UserAccount != null && x.EmailAddress.Address == request.UserCredential.UserName));
                if (user == null) { throw new ForbiddenAccessException(); }

                // A user whose stored password is null is passed an empty string in its place.
                var subject = Authentication.Create(user.Id.ToString(), user.FirstName + " " + user.LastName, user.EmailAddress.Address, user.UserAccount.Password ?? string.Empty, request.UserCredential.Password);
                // The group claim holds the user's organisation id, available through the
                // specification's Organisation include, and the access claim is fixed to
                // subscription.
                var result = subject.GetJwtToken(new JwtConfig() { 
                    Audience = "LANBERO", 
                    Issuer = "LANBERO Solutions", 
                    JwtKey = jwtConfigProvider.GetSigningKey() 
                }, ("group", $"{user.Organisation.Id}"), ("access", "subscription"));

                return result.Value;
        }
    }
}
