// The caller's part: composes what a web host would (settings, logging, the application, the
// persistence, the database), then sends one request, or publishes one notification, named on the
// command line with its JSON, and prints what comes back as JSON.
//   dotnet run --project examples/ApplicationExample -- UserSignup '{"FirstName":"Ann",...}'
using System.Text.Json;
using System.Text.Json.Serialization;
using LANBERO.Application.Web;
using LANBERO.Domain.Common;
using LANBERO.Persistence.Web;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace ApplicationExample;

public static class Program
{
    /// <summary>
    /// Case-insensitive names let camelCase JSON bind to the request types. IgnoreCycles keeps
    /// results with back-references serialisable, and enums are read and printed as their names.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        IncludeFields = true,
        WriteIndented = true,
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        Converters = { new JsonStringEnumConverter() }
    };

    public static ServiceProvider Compose(IConfiguration configuration)
    {
        var services = new ServiceCollection();
        // Framework categories log only errors, and the threshold sends every console log line to
        // standard error, so standard output carries only the JSON result or the validation
        // messages.
        services.AddLogging(builder => builder.AddFilter("Microsoft", LogLevel.Error)
            .AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));
        services.AddGlobalApplication();
        services.AddPersistenceWeb(configuration);
        var provider = services.BuildServiceProvider();
        // Runs once the provider exists and before any request, so the database is in place when
        // handlers use it.
        provider.EnsurePersistenceCreated();
        return provider;
    }

    public static async Task<int> Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: ApplicationExample TYPE [JSON]");
            // Exit codes are 2 for bad usage or an unknown type, 1 for a failed request and 0 for
            // success.
            return 2;
        }

        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        await using var provider = Compose(configuration);
        using var scope = provider.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        // Matches on the simple type name only, so when both assemblies hold a request or
        // notification of that name, the first one found wins.
        var type = new[] { typeof(LANBERO.Application.Web.DependencyInjection).Assembly, typeof(BaseEntity).Assembly }.SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => t.Name == args[0] && (typeof(IBaseRequest).IsAssignableFrom(t) || typeof(INotification).IsAssignableFrom(t)));
        if (type is null)
        {
            Console.Error.WriteLine($"No request or notification named {args[0]}");
            return 2;
        }

        try
        {
            // With no JSON argument the message is built from "{}", so every member keeps its
            // default.
            var message = JsonSerializer.Deserialize(args.Length > 1 ? args[1] : "{}", type, Json)!;
            object? result;
            if (message is IBaseRequest) result = await mediator.Send(message);
            else
            {
                await mediator.Publish(message);
                // A notification returns nothing, so the message itself is printed back.
                result = message;
            }
            Console.WriteLine(JsonSerializer.Serialize(result, Json));
            return 0;
        }
        catch (ValidationException ex)
        {
            // Validation failures print each message on its own line to standard output rather
            // than as JSON.
            foreach (var error in ex.Errors.SelectMany(e => e.Value)) Console.WriteLine(error);
            return 1;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"{ex.GetType().Name}: {ex.Message}");
            return 1;
        }
    }
}
