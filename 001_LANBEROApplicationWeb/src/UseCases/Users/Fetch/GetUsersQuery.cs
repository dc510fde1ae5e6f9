/*
 * Returns one page of users belonging to an organisation, as UserDTOs. The handler builds a
 * UserSpecification from the organisation predicate and the request's Filter. It projects the
 * query with AutoMapper's ProjectTo, so mapping is part of the query rather than done on loaded
 * entities, and pages it with PaginatedListAsync. GetUsersValidation requires an organisation, and
 * a page number and size of at least 1.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Web.UseCases.Users.Specification;
using FluentValidation;
using LANBERO.GenericDomain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;
using LANBERO.Shared.DTOs.Users;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Users.Fetch
{
    public class GetUsersQuery : PaginatedRequest, IRequest<PaginatedList<UserDTO>>
    {
        public Guid OrganisationId { get; set; }

        public class GetUsersHandler : IRequestHandler<GetUsersQuery, PaginatedList<UserDTO>>
        {
            private readonly IMapper mapper;
            private readonly IRepository<User> repository;

            public GetUsersHandler(IUnitOfWork unitOfWork, IMapper mapper)
            {
                // Only unitOfWork is null-checked, since it is used at once to get the repository.
                if (unitOfWork == null)
                {
                    throw new ArgumentNullException("unitOfWork");
                }

                this.mapper = mapper;
                repository = unitOfWork.GetRepository<User>();
            }

            public async Task<PaginatedList<UserDTO>> Handle(GetUsersQuery request, CancellationToken cancellationToken)
            {
                return await repository.GetQuery(new UserSpecification(x => x.Organisation.Id == request.OrganisationId, request.Filter)).ProjectTo<UserDTO>(mapper.ConfigurationProvider).PaginatedListAsync(request.PageNumber, request.PageSize);
            }
        }
    }

    public class GetUsersValidation: AbstractValidator<GetUsersQuery>
    {
        public GetUsersValidation()
        {
            RuleFor(x => x.OrganisationId).NotEmpty();
            // Zero or negative page values are rejected here, before PaginatedListAsync sees them.
            RuleFor(x => x.PageNumber).GreaterThanOrEqualTo(1).WithMessage("PageNumber at least greater than or equal to 1.");
            RuleFor(x => x.PageSize).GreaterThanOrEqualTo(1).WithMessage("PageSize at least greater than or equal to 1.");
        }
    }
}
