// Stand-in for Stripe's API (billing is not rebuilt here): a plain HTTP server on 127.0.0.1 that
// answers GET /v1/payment_intents/{id} and GET /v1/setup_intents/{id} in the shape Stripe.net reads.
// Every intent is unpaid (requires_payment_method, amount_received 0) unless a test's own
// in-process call to MarkSucceeded says otherwise.
//   dotnet run --project stubs/StripeStandIn -- PORT
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;

namespace StripeStandIn;

public sealed class StripeServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly ConcurrentDictionary<string, long> succeeded = new();

    public StripeServer(int port)
    {
        ApiBase = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(ApiBase + "/");
        listener.Start();
        _ = Task.Run(Serve);
    }

    public string ApiBase { get; }

    /// <summary>
    /// Marks the intent paid; for a payment intent, amount is what was received, in cents.
    /// </summary>
    public void MarkSucceeded(string intentId, long amount) => succeeded[intentId] = amount;

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            Answer(context);
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var parts = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
        object body;
        if (context.Request.HttpMethod == "GET" && parts is ["v1", "payment_intents" or "setup_intents", var id])
        {
            var paid = succeeded.TryGetValue(id, out var amount);
            var intent = new Dictionary<string, object>
            {
                ["id"] = id,
                ["object"] = parts[1] == "payment_intents" ? "payment_intent" : "setup_intent",
                ["status"] = paid ? "succeeded" : "requires_payment_method"
            };
            if (parts[1] == "payment_intents")
            {
                intent["amount"] = amount;
                intent["amount_received"] = paid ? amount : 0;
                intent["currency"] = "usd";
            }
            body = intent;
        }
        else
        {
            context.Response.StatusCode = 404;
            body = new { error = new { type = "invalid_request_error", message = "Unrecognized request URL" } };
        }

        var bytes = JsonSerializer.SerializeToUtf8Bytes(body);
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public void Dispose() => listener.Close();

    public static void Main(string[] args)
    {
        using var server = new StripeServer(int.Parse(args[0]));
        Console.WriteLine($"Stripe stand-in listening on {server.ApiBase}");
        Thread.Sleep(Timeout.Infinite);
    }
}
