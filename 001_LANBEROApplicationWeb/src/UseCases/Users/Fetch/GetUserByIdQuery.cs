/*
 * Fetches one user by id within the caller's organisation and maps it to a UserDTO. The handler
 * builds a UserWithUserAccountSpecification from both ids, so the user's account, organisation and
 * roles are loaded with it, and passes that to the repository supplied by BaseRequestHandler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Users;
using AutoMapper;
using LANBERO.Application.Web.UseCases.Users.Specification;

namespace LANBERO.Application.Web.UseCases.Users.Fetch;

public class GetUserByIdQuery : OrganisationRequest, IRequest<UserDTO> {
    public Guid UserId { get; set; }

    public class GetUserQueryHandler : BaseRequestHandler<GetUserByIdQuery, UserDTO, User>
    {
        private readonly IMapper mapper;

        public GetUserQueryHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork) => this.mapper = mapper;

        protected override async Task<UserDTO> HandleRequest(GetUserByIdQuery request, CancellationToken cancellationToken)
        {
            // OrgId must be set before this runs, because calling .Value on a null Guid? throws
            // InvalidOperationException.
            var user = await repository.SingleAsync(new UserWithUserAccountSpecification(request.UserId, request.OrgId!.Value));

            return mapper.Map<UserDTO>(user);
        }
    }
}
