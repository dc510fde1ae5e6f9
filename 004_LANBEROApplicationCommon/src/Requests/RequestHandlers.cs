/*
 * Base classes for MediatR handlers centred on one entity type. The constructor takes that
 * entity's repository from the unit of work, and Handle only forwards to the abstract
 * HandleRequest. One pair serves requests with a response and one serves requests without. The
 * RequestHandler classes add nothing but a different type-parameter order.
 */
using LANBERO.Domain.Common;
using MediatR;

namespace LANBERO.Application.Common.Requests;

public abstract class BaseRequestHandler<TRequest, TResponse, TEntity> : IRequestHandler<TRequest, TResponse>
    where TRequest : IRequest<TResponse> where TEntity : BaseEntity
{
    protected readonly IUnitOfWork unitOfWork;
    protected readonly IRepository<TEntity> repository;

    protected BaseRequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        // Uses the default cached repository, so it is the unit of work's own repository for the
        // entity rather than a fresh one.
        repository = unitOfWork.GetRepository<TEntity>();
    }

    public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken) => HandleRequest(request, cancellationToken);

    protected abstract Task<TResponse> HandleRequest(TRequest request, CancellationToken cancellationToken);
}

public abstract class BaseRequestHandler<TRequest, TEntity> : IRequestHandler<TRequest>
    where TRequest : IRequest where TEntity : BaseEntity
{
    protected readonly IUnitOfWork unitOfWork;
    protected readonly IRepository<TEntity> repository;

    protected BaseRequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        repository = unitOfWork.GetRepository<TEntity>();
    }

    public Task Handle(TRequest request, CancellationToken cancellationToken) => HandleRequest(request, cancellationToken);

    protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// The response comes last here but second in BaseRequestHandler&lt;TRequest, TResponse,
/// TEntity&gt;.
/// </summary>
public abstract class RequestHandler<TRequest, TEntity, TResponse>(IUnitOfWork unitOfWork)
    : BaseRequestHandler<TRequest, TResponse, TEntity>(unitOfWork)
    where TRequest : IRequest<TResponse> where TEntity : BaseEntity;

public abstract class RequestHandler<TRequest, TEntity>(IUnitOfWork unitOfWork)
    : BaseRequestHandler<TRequest, TEntity>(unitOfWork)
    where TRequest : IRequest where TEntity : BaseEntity;
