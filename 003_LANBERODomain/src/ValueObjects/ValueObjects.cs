/*
 * Domain value types whose factories report bad input as a Result instead of throwing. Result
 * holds a success flag and error messages, and Result<T> adds a value that can be read only after
 * success. EmailAddress and Money check and normalise their input in Create. Authentication checks
 * a password against its stored hash before it builds a signed token and returns it inside a
 * UserToken.
 */
using JWTTokenHelper;
using Utilities;

namespace LANBERO.Domain.ValueObjects;

public class Result
{
    protected Result(bool succeeded, IEnumerable<string> errors)
    {
        Succeeded = succeeded;
        // The messages are copied into a new array, so later changes to the passed sequence do not
        // show here.
        Errors = errors.ToArray();
    }

    public bool Succeeded { get; }
    public string[] Errors { get; }

    /// <summary>
    /// Turns the number of changes a save made into a result; a save that changed nothing fails.
    /// </summary>
    public static Func<int, Result> GetResult { get; } =
        count => count > 0 ? Success() : Failure("No changes was made");

    public static Result Success() => new(true, []);

    public static Result Failure(params string[] errors) => new(false, errors);
}

public class Result<T> : Result
{
    private readonly T? value;

    private Result(bool succeeded, T? value, IEnumerable<string> errors) : base(succeeded, errors)
    {
        this.value = value;
    }

    /// <summary>
    /// Reading Value on a failed result throws, with its errors joined by "; " as the message.
    /// </summary>
    public T Value => Succeeded ? value! : throw new InvalidOperationException(string.Join("; ", Errors));

    public static Result<T> Success(T value) => new(true, value, []);

    /// <summary>
    /// Hides the base Failure so calls on Result&lt;T&gt; return the typed result; the stored value
    /// stays default.
    /// </summary>
    public static new Result<T> Failure(params string[] errors) => new(false, default, errors);
}

public class EmailAddress
{
    private EmailAddress() { }

    public string Address { get; private set; } = string.Empty;

    public static Result<EmailAddress> Create(string? address)
    {
        var trimmed = address?.Trim() ?? string.Empty;
        var at = trimmed.IndexOf('@');
        // The first '@' needs at least one character before and after it. "@a.b" gives 0 and "a@"
        // puts it last, while null or blank input gives -1, so all three fail.
        if (at < 1 || at == trimmed.Length - 1)
            return Result<EmailAddress>.Failure("Invalid email address");
        return Result<EmailAddress>.Success(new EmailAddress { Address = trimmed });
    }
}

public class Money
{
    private Money() { }

    public decimal Amount { get; private set; }
    public string Currency { get; private set; } = string.Empty;

    public static Result<Money> Create(decimal amount, string? currency)
    {
        if (amount < 0) return Result<Money>.Failure("Amount cannot be negative");
        if (string.IsNullOrWhiteSpace(currency)) return Result<Money>.Failure("Currency is required");
        // Zero is allowed, and the currency is stored trimmed and upper-cased, so " usd " becomes
        // "USD".
        return Result<Money>.Success(new Money { Amount = amount, Currency = currency.Trim().ToUpperInvariant() });
    }
}

public class UserToken
{
    public string Token { get; private set; } = string.Empty;
    public int ExpiresIn { get; private set; }

    public static UserToken Create(string token, int seconds) => new() { Token = token, ExpiresIn = seconds };
}

/// <summary>
/// A sign-in attempt: the stored hash and the password given for it.
/// </summary>
public class Authentication
{
    /// <summary>
    /// One value sets both the token's expiry and the ExpiresIn reported to the caller, so the two
    /// always agree.
    /// </summary>
    private const int ExpirySeconds = 3600;
    private string id = "", fullName = "", email = "", hash = "", password = "";

    public static Authentication Create(string id, string fullName, string email, string hash, string password) =>
        new() { id = id, fullName = fullName, email = email, hash = hash, password = password };

    public Result<UserToken> GetJwtToken(JwtConfig config, params (string, string)[] claims)
    {
        // On a mismatch no token is built, and the message does not say whether the name or the
        // password was wrong.
        if (!PasswordUtility.BCryptVerifyPassword(password, hash))
            return Result<UserToken>.Failure("Invalid username or password");

        // The caller's claims come first and the email claim is added last, in a new array.
        var token = JwtTokenUtility.GenerateToken(new TokenGenerateContext
        {
            Config = config,
            Expiry = DateTime.UtcNow.AddSeconds(ExpirySeconds),
            ExpirySeconds = ExpirySeconds,
            Name = fullName,
            Subject = id,
            ClaimsSource = claims.Append(("email", email)).ToArray()
        });
        return Result<UserToken>.Success(UserToken.Create(token, ExpirySeconds));
    }
}
