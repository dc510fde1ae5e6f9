/*
 * Every overload ends in the first For. They differ only in whether the unit of work or the result
 * function is the extension target, and in whether Result.GetResult is used by default.
 */
using DomainResult = LANBERO.Domain.ValueObjects.Result;

namespace LANBERO.Application.Common;

/// <summary>
/// Saves the unit of work, turns the change count into a result, throws when it failed, and wraps
/// the value given.
/// </summary>
public static class ResultExtensions
{
    public static async Task<DomainResult> For(this Func<int, DomainResult> getResult, IUnitOfWork unitOfWork)
    {
        // With Result.GetResult, a save that changed 0 rows fails with "No changes was made" and
        // is thrown, so a failed result never comes back from here.
        var result = getResult(await unitOfWork.SaveChangesAsync());
        return result.Succeeded ? result : throw new InvalidOperationException(string.Join("; ", result.Errors));
    }

    public static async Task<Domain.ValueObjects.Result<T>> For<T>(this Func<int, DomainResult> getResult, IUnitOfWork unitOfWork, T value)
    {
        await For(getResult, unitOfWork);
        // The value is returned as given, wrapped as a success.
        return Domain.ValueObjects.Result<T>.Success(value);
    }

    public static Task<DomainResult> For(this IUnitOfWork unitOfWork, Func<int, DomainResult> getResult) => For(getResult, unitOfWork);

    public static Task<Domain.ValueObjects.Result<T>> For<T>(this IUnitOfWork unitOfWork, Func<int, DomainResult> getResult, T value) => For(getResult, unitOfWork, value);

    public static Task<Domain.ValueObjects.Result<T>> For<T>(this IUnitOfWork unitOfWork, T value) => For(DomainResult.GetResult, unitOfWork, value);

    /// <summary>
    /// Same as For&lt;T&gt;(unitOfWork, value).
    /// </summary>
    public static Task<Domain.ValueObjects.Result<T>> Result<T>(this IUnitOfWork unitOfWork, T value) => For(DomainResult.GetResult, unitOfWork, value);

    public static Task<DomainResult> Result(this IUnitOfWork unitOfWork) => For(DomainResult.GetResult, unitOfWork);
}
