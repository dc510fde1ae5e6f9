/*
 * Fetches one user import file by Id through UserImportFileSpecification, using the unit of work
 * and repository supplied by BaseRequestHandler, and returns it as the query result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LANBERO.Application.Common;
using MediatR;
using LANBERO.Domain.Guards;
using LANBERO.Application.Web.UseCases.Users.Specification;
using LANBERO.Application.Common.Requests;
using LANBERO.GenericDomain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Fetch
{
    public class GetUserImportFileByIdQuery: IRequest<UserImportFile>
    {
        public required Guid Id { get; set; }

        public class GetUserImportFileByIdQueryHandler : BaseRequestHandler<GetUserImportFileByIdQuery, UserImportFile, UserImportFile>
        {
            public GetUserImportFileByIdQueryHandler(IUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }

            protected override async Task<UserImportFile> HandleRequest(GetUserImportFileByIdQuery request, CancellationToken cancellationToken)
            {
                var importFile = await repository.SingleAsync(new UserImportFileSpecification(request.Id));

                // A missing file fails the request here rather than being returned as null.
                Guard.Against.Null(importFile);

                return importFile;
            }

        }
    }

}
