/*
 * Two MediatR pipeline steps around each request. One runs every registered validator first and
 * stops the request on any failure; the other logs whatever the rest of the pipeline throws and
 * throws it again.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Application.Common.Behaviours;

public class ValidationBehaviour<TRequest, TResponse>(IEnumerable<IValidator<TRequest>> validators)
    : IPipelineBehavior<TRequest, TResponse> where TRequest : notnull
{
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        if (validators.Any())
        {
            var context = new ValidationContext<TRequest>(request);
            // All validators run at once on one shared context, and every failure is collected
            // rather than stopping at the first.
            var results = await Task.WhenAll(validators.Select(v => v.ValidateAsync(context, cancellationToken)));
            var failures = results.SelectMany(r => r.Errors).Where(f => f != null).ToList();
            // The handler never runs, and the failures reach the caller grouped by property in the
            // application's ValidationException.
            if (failures.Count != 0) throw new ValidationException(failures);
        }

        return await next();
    }
}

public class UnhandledExceptionBehaviour<TRequest, TResponse>(ILogger<TRequest> logger)
    : IPipelineBehavior<TRequest, TResponse> where TRequest : notnull
{
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        try
        {
            return await next();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Request {Name} failed: {Message}", typeof(TRequest).Name, ex.Message);
            // A bare throw keeps the original stack trace.
            throw;
        }
    }
}
