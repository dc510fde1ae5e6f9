/*
 * Builds the real application for one test from in-memory configuration, using a temporary
 * directory for the SQLite file and mail pickup folder. The Stripe API base points at one
 * StripeServer that all instances share. Send, Publish and Db each open their own DI scope, so
 * every call gets its own scoped services, as a separate request would. Emails parses the .eml
 * files written so far, and Dispose releases the database before deleting the directory.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.GenericDomain.Entities;
using LANBERO.Persistence.Web;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using StripeStandIn;

namespace LANBERO.Tests;

/// <summary>
/// The application composed as the example composes it, on a fresh SQLite file and mail folder.
/// </summary>
public sealed class TestApp : IDisposable
{
    /// <summary>
    /// Static, so a single server on one port serves every test in the process.
    /// </summary>
    public static readonly StripeServer Stripe = new(FreePort());
    /// <summary>
    /// Each instance gets its own directory, so tests never share a database file or mail folder.
    /// </summary>
    private readonly string directory = Directory.CreateTempSubdirectory("lanbero").FullName;

    public TestApp()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(directory, "app.db")}",
            ["Jwt:Key"] = "test-signing-key-of-at-least-32-bytes!",
            ["Email:PickupDirectory"] = Path.Combine(directory, "mail"),
            ["Email:BaseLink"] = "http://localhost",
            ["Stripe:ApiKey"] = "sk_test",
            ["Stripe:ApiBase"] = Stripe.ApiBase
        }).Build();
        // Error logs are collected only from here on, since the provider is added after
        // composition.
        Provider = ApplicationExample.Program.Compose(configuration);
        Provider.GetRequiredService<ILoggerFactory>().AddProvider(new ListLoggerProvider(Logs));
    }

    public ServiceProvider Provider { get; }
    public List<string> Logs { get; } = [];

    public static int FreePort()
    {
        // Port 0 lets the operating system choose a free loopback port, which is read back before
        // the listener is stopped.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task<T> Send<T>(IRequest<T> request)
    {
        // A scope per request gives each command its own scoped services, so state tracked by one
        // call does not carry over into the next.
        using var scope = Provider.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IMediator>().Send(request);
    }

    public async Task Send(IRequest request)
    {
        using var scope = Provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IMediator>().Send(request);
    }

    public async Task Publish(INotification notification)
    {
        using var scope = Provider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IMediator>().Publish(notification);
    }

    public T Db<T>(Func<AppDbContext, T> read)
    {
        using var scope = Provider.CreateScope();
        // A fresh scope means the read sees what earlier calls committed, not entities they still
        // hold in memory.
        return read(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    /// <summary>
    /// The emails written so far: recipient, subject and the decoded body.
    /// </summary>
    public List<(string To, string Subject, string Body)> Emails()
    {
        var folder = Path.Combine(directory, "mail");
        // No mail has been written yet when the folder is missing, so the result is empty instead
        // of an error.
        if (!Directory.Exists(folder)) return [];
        return Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).Select(text =>
        {
            // The first blank line splits headers from body; the limit of 2 keeps any later blank
            // lines inside the body.
            var parts = text.Split("\r\n\r\n", 2);
            // Joins quoted-printable soft line breaks and decodes =3D only; any other escape stays
            // as written.
            var body = Regex.Replace(parts[1], "=\r?\n", "").Replace("=3D", "=");
            return (Regex.Match(parts[0], "^To: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim(),
                Regex.Match(parts[0], "^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim(), body);
        }).ToList();
    }

    public async Task<(Guid UserId, Guid OrgId)> SignUp(string email = "ann@example.com", string password = "Secret1!")
    {
        var userId = await Send(new UserSignup { FirstName = "Ann", LastName = "Lee", Email = email, Password = password });
        // The organisation id is read through the user's navigation, since UserSignup returns only
        // the user id.
        return (userId, Db(c => c.Set<User>().Where(u => u.Id == userId).Select(u => u.Organisation.Id).Single()));
    }

    public void Dispose()
    {
        Provider.Dispose();
        // Clearing the pools closes pooled SQLite connections, which could otherwise keep app.db
        // open while the directory is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(directory, true);
    }

    private sealed class ListLoggerProvider(List<string> logs) : ILoggerProvider, ILogger
    {
        /// <summary>
        /// One instance serves every category, so all error logs land in the same list.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // The lock guards the list, since logging may happen on several threads at once.
            if (IsEnabled(logLevel)) lock (logs) logs.Add(formatter(state, exception));
        }

        public void Dispose() { }
    }
}
