/*
 * Registers a new user together with a new organisation the user administers, then issues a JWT
 * for them. Inside one transaction it builds the organisation, the user, an account holding the
 * BCrypt hash, a registration code and an OTP code, the Subscriber role and a SendOTPEvent. It
 * then adds the user and commits. The token is built after the commit, with the organisation id as
 * its group claim. Any exception rolls back and is rethrown, and the transaction is always
 * disposed.
 */
using LANBERO.Domain.ValueObjects;
using System.Threading;
using System.Threading.Tasks;
using LANBERO.GenericDomain.Entities;
using LANBERO.Domain.Web.Events;
using LANBERO.Application.Common.Providers;
using MediatR;
using JWTTokenHelper;
using System;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using Utilities;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignUpWithPlanCommand : IRequest<UserToken>
{
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required string Email { get; set; }
    public required string Password { get; set; }
    public string? OrganisationName { get; set; }
    public Guid? PlanId { get; set; }

    public class UserSignUpWithPlanHandler : RequestHandler<UserSignUpWithPlanCommand, User, UserToken>
    {
        private readonly IJwtConfigProvider jwtConfigProvider;

        public UserSignUpWithPlanHandler( IUnitOfWork unitOfWork, IJwtConfigProvider jwtConfigProvider ) : base(unitOfWork) {
            this.jwtConfigProvider = jwtConfigProvider;
        }

        private string GetOrganisationName(UserSignUpWithPlanCommand request)
        {
            // Blank or whitespace-only names fall back to the user's name, so FirstName "A" and
            // LastName "B" give "A B's Organisation".
            if (string.IsNullOrWhiteSpace(request.OrganisationName))
            {
                return request.FirstName + " " + request.LastName + "'s Organisation";
            }

            return request.OrganisationName;
        }

        protected override async Task<UserToken> HandleRequest(UserSignUpWithPlanCommand request, CancellationToken cancellationToken)
        {
            var transaction = unitOfWork.BeginTransaction();

            try
            {
                var organisation = new UserOrganisation( GetOrganisationName(request), []);

                var email = EmailAddress.Create(request.Email);
                var user = new User(request.FirstName, request.LastName, email.Value, organisation);
                // The organisation and the user are linked both ways before anything is added;
                // only the user goes to the repository below.
                organisation.SetAdminUser(user);

                var hashedPassword = PasswordUtility.BCryptHashPassword(request.Password);
                var userAccount = new UserAccount(CodeGeneratorUtility.GetCode("REG", 12), hashedPassword);
                userAccount.SetOTPCode(OtpUtility.GetOTPCode(6));

                user.AddUserAccount(userAccount);
                // Unlike UserSignup, this path unlocks the password and raises no
                // OrganisationCreatedEvent.
                user.UnLockPassword();

                user.AddRole(UserRoleMapping.Create(user, Shared.Enums.UserRoleType.Subscriber));
                user.AddDomainEvent(new SendOTPEvent(user.Id));

                await repository.Add(user);
                
                // Result receives the user's id before the commit, and the token below is built
                // from the in-memory entities afterwards.
                await unitOfWork.Result(user.Id);
                await transaction.CommitAsync(cancellationToken);

                var subject = Authentication.Create(user.Id.ToString(), request.FirstName + " " + request.LastName, email.Value.Address, hashedPassword ?? string.Empty, request.Password);
                var result = subject.GetJwtToken(new JwtConfig() { 
                    Audience = "LANBERO", 
                    Issuer = "LANBERO Solutions", 
                JwtKey = jwtConfigProvider.GetSigningKey()}, ("group", $"{organisation.Id}"), ("access", "subscription"));

                return result.Value;
            }
            catch
            {
                transaction.Rollback();

                throw;
            }
            finally
            {
                transaction.Dispose();
            }
        }
    }
}
