/*
 * Guard.Against is one shared GuardClause. Its checks hand back the input when it passes and throw
 * an argument exception otherwise, so a check can sit inside an assignment.
 */
namespace LANBERO.Domain.Guards;

public static class Guard
{
    public static GuardClause Against { get; } = new();
}

public class GuardClause
{
    /// <summary>
    /// Both null checks name the parameter "value" when none is given.
    /// </summary>
    public T Null<T>(T? input, string? parameterName = null, string? message = null) =>
        input ?? throw new ArgumentNullException(parameterName ?? "value", message ?? "Value cannot be null.");

    /// <summary>
    /// An empty string fails just as null does.
    /// </summary>
    public string NullOrEmpty(string? input, string? parameterName = null, string? message = null) =>
        string.IsNullOrEmpty(input) ? throw new ArgumentException(message ?? "Value cannot be null or empty.", parameterName ?? "value") : input;

    /// <summary>
    /// The exception thrown here carries no parameter name.
    /// </summary>
    public T Must<T>(T input, Func<T, bool> predicate, string? message = null) =>
        predicate(input) ? input : throw new ArgumentException(message ?? "Value is not valid.");

    /// <summary>
    /// Throws when input is less than compareTo.
    /// </summary>
    public T LessThan<T>(T input, T compareTo, string? parameterName = null, string? message = null) where T : IComparable<T> =>
        input.CompareTo(compareTo) < 0 ? throw new ArgumentOutOfRangeException(parameterName ?? "value", message) : input;
}
