/*
 * Registers a new user with a new organisation inside one transaction and returns the value from
 * unitOfWork.Result, which was given the user's id. It builds the same organisation, user,
 * hashed-password account, OTP code and Subscriber role as UserSignUpWithPlanCommand. Unlike that
 * command, it issues no token, does not call UnLockPassword, and raises OrganisationCreatedEvent
 * as well as SendOTPEvent. The handler implements IRequestHandler directly and gets the User
 * repository itself in its constructor.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.GenericDomain.Entities;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Events;
using Utilities;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignup : IRequest<Guid>
{
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required string Email { get; set; }
    public required string Password { get; set; }
    public string? OrganisationName { get; set; }
    public Guid? PlanId { get; set; }

    public class UserSignupHandler : IRequestHandler<UserSignup, Guid>
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly IRepository<User> repository;

        public UserSignupHandler( IUnitOfWork unitOfWork )
        {
            this.unitOfWork = unitOfWork;
            this.repository = unitOfWork.GetRepository<User>();
        }

        public async Task<Guid> Handle(UserSignup request, CancellationToken cancellationToken)
        {
            var transaction = unitOfWork.BeginTransaction();

            try
            {
                var organisation = new UserOrganisation(GetOrganisationName(request), []);

                var email = EmailAddress.Create(request.Email);
                var user = new User(request.FirstName, request.LastName, email.Value, organisation);
                organisation.SetAdminUser(user);

                var hashedPassword = PasswordUtility.BCryptHashPassword(request.Password);

                var userAccount = new UserAccount(CodeGeneratorUtility.GetCode("REG", 12), hashedPassword);
                user.AddUserAccount(userAccount);
                userAccount.SetOTPCode(OtpUtility.GetOTPCode(6));

                user.AddRole(UserRoleMapping.Create(user, Shared.Enums.UserRoleType.Subscriber));

                // Both events are attached to the user entity, which is the only entity added to
                // the repository.
                user.AddDomainEvent(new OrganisationCreatedEvent(organisation, user.CreatedOn));
                user.AddDomainEvent(new SendOTPEvent(user.Id));

                await repository.Add(user);

                var commit = await unitOfWork.Result(user.Id);

                await transaction.CommitAsync(cancellationToken);

                return commit.Value;
            }
            catch
            {
                // Rollback runs for any failure, including one from the commit itself, and throw
                // rethrows the original exception.
                transaction.Rollback();

                throw;
            }
            finally
            {
                transaction?.Dispose();
            }

        }

        /// <summary>
        /// Whitespace-only names count as missing, so FirstName "A" and LastName "B" give "A B's
        /// Organisation".
        /// </summary>
        private string GetOrganisationName(UserSignup request)
        {
            if (string.IsNullOrWhiteSpace(request.OrganisationName))
            {
                return request.FirstName + " " + request.LastName + "'s Organisation";
            }

            return request.OrganisationName;
        }
    }
}
