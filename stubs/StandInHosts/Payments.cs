// Stand-in for the IdPay and Vandar payment gateways (see README), a billing stand-in: it creates the payments
// it is sent and keeps every one unpaid. No endpoint, setting or file pays one; only a test's own in-process
// call to MarkPaid does.
using System.Collections.Concurrent;

namespace StandInHosts;

public static class Payments
{
    public record Request(long? order_id, string? factorNumber, long amount, string? callback, string? callback_url);

    public record Token(string token);

    public record IdPayVerify(string id, long order_id);

    public class Payment(string gateway, string id, long orderId, long amount, string callback)
    {
        public string Gateway { get; } = gateway;
        public string Id { get; } = id;
        public long OrderId { get; } = orderId;
        public long Amount { get; } = amount;
        public string Callback { get; } = callback;
        public DateTime CreatedAt { get; } = DateTime.Now;
        /// <summary>
        /// The track id is a random number drawn here, not a reference issued by a bank or kept in
        /// the real gateway's records.
        /// </summary>
        public long TrackId { get; } = Random.Shared.NextInt64(100_000_000, 999_999_999);
        public bool Paid { get; internal set; }
        public bool Verified { get; internal set; }
    }

    /// <summary>
    /// Payments live only in this in-memory map for the life of the process, unlike the real
    /// gateways, which keep them.
    /// </summary>
    public static readonly ConcurrentDictionary<string, Payment> All = new();

    /// <summary>The masked card number the gateways return for every payer.</summary>
    private const string CardNumber = "603799******1234";

    public static void MarkPaid(string id) => All[id].Paid = true;

    public static void Map(WebApplication app)
    {
        app.MapPost("v1.1/payment", (Request request, HttpRequest http) =>
        {
            // A request without order_id or callback throws here and fails the request, where the
            // real IdPay gateway answers a missing required field with a JSON error.
            var payment = Create("IdPay", request.order_id!.Value, request.amount, request.callback!);
            return Results.Json(new { id = payment.Id, link = $"{http.Scheme}://{http.Host}/p/ws/{payment.Id}" });
        });
        app.MapPost("v1.1/payment/verify", (IdPayVerify request) =>
            Find("IdPay", request.id) is { } p && p.OrderId == request.order_id && Verify(p)
                ? Results.Json(new { status = 100, track_id = p.TrackId, id = p.Id, order_id = p.OrderId, amount = p.Amount })
                : Results.Json(new { error_code = 53, error_message = "The payment was not confirmed." }, statusCode: 405));

        app.MapPost("api/v3/send", (Request request) =>
            Results.Json(new { status = 1, token = Create("Vandar", long.Parse(request.factorNumber!), request.amount, request.callback_url!).Id }));
        app.MapPost("api/v3/transaction", (Token request) => Find("Vandar", request.token) is { } p
            ? Results.Json(new
            {
                status = 1, amount = p.Amount.ToString(), factorNumber = p.OrderId.ToString(), transId = p.TrackId,
                refnumber = p.Paid ? p.TrackId.ToString() : null, cardNumber = p.Paid ? CardNumber : null,
                paymentDate = p.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss")
            })
            : Results.Json(new { status = 0, errors = new[] { "No such token." } }));
        app.MapPost("api/v3/verify", (Token request) =>
            Results.Json(new { status = Find("Vandar", request.token) is { } p && Verify(p) ? 1 : 0 }));

        // The pages a payer is sent to: they take no money and return the payer, unpaid, to the shop.
        app.MapGet("p/ws/{id}", (string id) => Find("IdPay", id) is not { } p ? Results.NotFound() : Page(p, $"""
            <form method="post" action="{p.Callback}"><input type="hidden" name="status" value="{(p.Paid ? 10 : 1)}">
            <input type="hidden" name="track_id" value="{p.TrackId}"><input type="hidden" name="id" value="{id}">
            <input type="hidden" name="order_id" value="{p.OrderId}"><input type="hidden" name="amount" value="{p.Amount}">
            <input type="hidden" name="card_no" value="{CardNumber}">
            <input type="hidden" name="date" value="{new DateTimeOffset(p.CreatedAt).ToUnixTimeSeconds()}"><button>Return to the shop</button></form>
            """));
        app.MapGet("v3/{token}", (string token) => Find("Vandar", token) is not { } p ? Results.NotFound() :
            Page(p, $"""<a href="{p.Callback}?token={token}&payment_status=FAILED">Return to the shop</a>"""));
    }

    /// <summary>A payment made through that gateway: each gateway knows only its own.</summary>
    private static Payment? Find(string gateway, string id) => All.TryGetValue(id, out var p) && p.Gateway == gateway ? p : null;

    private static Payment Create(string gateway, long orderId, long amount, string callback)
    {
        var payment = new Payment(gateway, Guid.NewGuid().ToString("N"), orderId, amount, callback);
        All[payment.Id] = payment;
        Console.WriteLine($"[payment] {payment.Id}: order {orderId}, {amount} rials, unpaid");
        return payment;
    }

    private static bool Verify(Payment payment)
    {
        lock (payment)
        {
            if (!payment.Paid || payment.Verified)
                return false;
            return payment.Verified = true;
        }
    }

    private static IResult Page(Payment payment, string action) => Results.Content($"""
        <html><body><p>Stand-in payment {payment.Id}: {payment.Amount} rials for order {payment.OrderId}. It stays unpaid:
        this stand-in takes no money.</p>{action}</body></html>
        """, "text/html");
}
