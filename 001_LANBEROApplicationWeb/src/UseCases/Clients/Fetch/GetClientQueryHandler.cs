/*
 * Serves two read queries over client organisations: GetClientQuery loads one client by id, and
 * GetClients pages through the clients of one parent organisation. Both filter through
 * GetClientsSpecification, which also loads each client's parent and admins. The single lookup
 * maps the loaded entity with AutoMapper, while the list projects to ClientDTO inside the query
 * before paging.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FluentValidation;
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Requests;
using LANBERO.Application.Web.UseCases.Clients.Specification;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Clients;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Clients.Fetch;
public class GetClientQuery : IRequest<ClientDTO>
{
    public Guid ClientId { get; set; }
    public class GetClientHandler : BaseRequestHandler<GetClientQuery, ClientDTO, UserOrganisation>
    {
        private readonly IMapper mapper;
        public GetClientHandler(IUnitOfWork unitOfWork, IMapper mapper) : base(unitOfWork)
        {
            this.mapper = mapper;
        }

        protected override async Task<ClientDTO> HandleRequest(GetClientQuery request, CancellationToken cancellationToken)
        {
            var client = await repository.SingleAsync(new GetClientsSpecification(x => x.Id == request.ClientId));
            // A missing client becomes a NotFoundException instead of a null result.
            if(client == null)
            {
                throw new NotFoundException();
            }

            return mapper.Map<ClientDTO>(client);
        }
    }
}

public class GetClients : PaginatedRequest, IRequest<PaginatedList<ClientDTO>>
{
    /// <summary>
    /// Clients are matched on their direct parent's id, so clients of clients are not included.
    /// </summary>
    public Guid OrganisatonId { get; set; }
    
    public class GetClientsHandler : IRequestHandler<GetClients, PaginatedList<ClientDTO>>
    {
        private readonly IMapper mapper;
        private readonly IRepository<UserOrganisation> repository;

        public GetClientsHandler(IUnitOfWork unitOfWork, IMapper mapper)
        {
            if (unitOfWork is null)
            {
                throw new ArgumentNullException(nameof(unitOfWork));
            }
            this.mapper = mapper;
            repository = unitOfWork.GetRepository<UserOrganisation>();

        }

        public async Task<PaginatedList<ClientDTO>> Handle(GetClients request, CancellationToken cancellationToken)
        {
            // ProjectTo folds the ClientDTO mapping into the query, and PaginatedListAsync then
            // takes the page given by PageNumber and PageSize.
            return await repository.GetQuery(new GetClientsSpecification(request.OrganisatonId))
                                    .ProjectTo<ClientDTO>(mapper.ConfigurationProvider)
                                    .PaginatedListAsync(request.PageNumber, request.PageSize);
        }
    }
}

public class GetClientValidation : AbstractValidator<GetClientQuery>
{
    public GetClientValidation()
    {
        // An empty GUID fails validation.
        RuleFor(x => x.ClientId).NotEmpty();
    }
}
