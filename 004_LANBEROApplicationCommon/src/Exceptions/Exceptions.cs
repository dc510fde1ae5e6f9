/*
 * Application exceptions: a validation error that keeps its messages by property name, plus
 * not-found and forbidden errors with fixed messages.
 */
using FluentValidation.Results;

namespace LANBERO.Application.Common.Exceptions;

public class ValidationException : Exception
{
    public ValidationException(string message) : base(message)
    {
        // A lone message has no property, so it is stored under the empty key.
        Errors = new Dictionary<string, string[]> { [string.Empty] = [message] };
    }

    public ValidationException(IEnumerable<ValidationFailure> failures)
        : base(string.Join(Environment.NewLine, failures.Select(f => f.ErrorMessage)))
    {
        // Two failures on Email become Errors["Email"] holding both messages, in their original
        // order.
        Errors = failures.GroupBy(f => f.PropertyName, f => f.ErrorMessage)
            .ToDictionary(g => g.Key, g => g.ToArray());
    }

    public IDictionary<string, string[]> Errors { get; }
}

public class NotFoundException() : Exception("The requested item was not found.");

public class ForbiddenAccessException() : Exception("Access is forbidden.");
