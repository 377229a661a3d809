// Stand-in for the courier's REST API (sign-in, delivery requests, parcel labels, cancellation),
// written from the plug-in's calls and DTOs. It keeps what it is given in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var courier = app.Configuration.GetSection("Courier");

var tokens = new ConcurrentDictionary<string, DateTime>();
var orderNumbers = new ConcurrentDictionary<string, string>();
var parcels = new ConcurrentDictionary<string, CourierParcel>();
var lastParcelId = 8_000_000_000L;
var sync = new object();

IResult Error(int status, string code) => Results.Json(new { code, status }, statusCode: status);

bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header["Bearer ".Length..], out var expires) && expires > DateTime.UtcNow;
}

app.MapPost("/api/v1/auth-sessions", (AuthRequest auth) =>
{
    if (auth?.grant_type != "client_credentials" || auth.client_id != courier["ClientId"] || auth.client_secret != courier["ClientSecret"])
        return Error(400, "P400");
    var lifetime = courier.GetValue<int>("TokenLifetimeSeconds");
    var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    tokens[token] = DateTime.UtcNow.AddSeconds(lifetime);
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = lifetime });
});

app.MapPost("/api/v1/delivery-requests", (HttpRequest request, DeliveryRequest delivery) =>
{
    if (!Authorized(request))
        return Results.Json(new { code = "X401", status = 401 }, statusCode: 401);

    var phone = new Regex(@"^\+[1-9][0-9]{7,14}$");
    if (!phone.IsMatch(delivery.destination?.contactNumber ?? "") || !phone.IsMatch(delivery.origin?.contactNumber ?? ""))
        return Error(400, "P405");
    if (delivery.items == null || delivery.items.Count == 0 || delivery.items.Any(i => i.compartmentSize is < 1 or > 3))
        return Error(400, "P406");
    var country = new Regex("^[A-Z]{2}$");
    if (!country.IsMatch(delivery.destination.country ?? "") || !country.IsMatch(delivery.origin.country ?? ""))
        return Error(400, "P407");
    if (delivery.paymentMode == "cod" && (!decimal.TryParse(delivery.amountToBeCollected, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0 || amount > 5000))
        return Error(400, "P408");

    var requestId = Guid.NewGuid().ToString("N")[..12];
    if (string.IsNullOrEmpty(delivery.orderNumber) || !orderNumbers.TryAdd(delivery.orderNumber, requestId))
        return Error(400, "P410");

    var created = new List<object>();
    foreach (var item in delivery.items)
    {
        string id;
        lock (sync)
            id = (++lastParcelId).ToString();
        parcels[id] = new CourierParcel
        {
            OrderNumber = delivery.orderNumber, LockerId = delivery.destination.locationId,
            AmountToBeCollected = delivery.paymentMode == "cod" ? delivery.amountToBeCollected : null
        };
        created.Add(new { id });
    }
    return Results.Json(new { id = requestId, parcels = created });
});

app.MapGet("/api/v1/parcels/{id}/label.pdf", (HttpRequest request, string id) =>
{
    if (!Authorized(request))
        return Results.Json(new { code = "X401", status = 401 }, statusCode: 401);
    if (!parcels.TryGetValue(id, out var parcel))
        return Error(404, "P404");
    var collect = parcel.AmountToBeCollected == null ? "" : $" - collect {parcel.AmountToBeCollected}";
    return Results.File(LabelPdf($"BOX NOW parcel {id} - order {parcel.OrderNumber} - locker {parcel.LockerId}{collect}"), "application/pdf", $"{id}.pdf");
});

app.MapPost("/api/v1/parcels/{id}:cancel", (HttpRequest request, string id) =>
{
    if (!Authorized(request))
        return Results.Json(new { code = "X401", status = 401 }, statusCode: 401);
    if (!parcels.TryGetValue(id, out var parcel))
        return Error(404, "P404");
    lock (parcel)
    {
        if (parcel.Cancelled)
            return Error(400, "P420");
        parcel.Cancelled = true;
    }
    return Results.Json(new { id, state = "cancelled" });
});

app.Run();

// A one-page PDF with one line of text; the cross-reference table holds each object's offset.
static byte[] LabelPdf(string text)
{
    var content = $"BT /F1 14 Tf 40 760 Td ({text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET";
    var objects = new[]
    {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        $"<< /Length {Encoding.ASCII.GetByteCount(content)} >>\nstream\n{content}\nendstream"
    };
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
        offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
        pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
    }
    var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
    pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
    foreach (var offset in offsets)
        pdf.Append($"{offset:D10} 00000 n \n");
    pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.ASCII.GetBytes(pdf.ToString());
}

record AuthRequest(string grant_type, string client_id, string client_secret);

record Contact(string contactNumber, string country, string locationId);

record Item(int compartmentSize);

record DeliveryRequest(string orderNumber, string paymentMode, string amountToBeCollected, Contact origin, Contact destination, List<Item> items);

class CourierParcel
{
    public string OrderNumber { get; set; }
    public string LockerId { get; set; }
    public string AmountToBeCollected { get; set; }
    public bool Cancelled { get; set; }
}
