// Stand-ins for two outside services that are not rebuilt here, in one small web app:
// - the larger program's sign-in service: GET /token?userId=&name=&role= answers a bearer token
//   signed with the JwtSettings of src/appsettings.json;
// - the CCAvenue payment gateway's API: POST /apis/servlet/DoWebTrans decrypts the request with
//   the working key of src/appsettings.json and answers every order as unpaid.
// Start: dotnet run --project stubs/StandIns --urls http://127.0.0.1:5090
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using DorveLia_Services;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddJsonFile(Path.Combine(builder.Environment.ContentRootPath, "..", "..", "src", "appsettings.json"));
var app = builder.Build();
var jwt = app.Configuration.GetSection("JwtSettings");
var gateway = app.Configuration.GetSection("CcAvenueSettings");
var workingKey = gateway["WorkingKey"]!;

app.MapGet("/token", (Guid userId, string name, string role) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
{
    Issuer = jwt["Issuer"],
    Audience = jwt["Audience"],
    Expires = DateTime.UtcNow.AddHours(8),
    Subject = new ClaimsIdentity(new[]
    {
        new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
        new Claim(ClaimTypes.Name, name),
        new Claim(ClaimTypes.Role, role)
    }),
    SigningCredentials = new SigningCredentials(
        new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["SecretKey"]!)), SecurityAlgorithms.HmacSha256)
}));

// The gateway answers "status=0&enc_response=<encrypted JSON>", or status=1 with a plain reason.
app.MapPost("/apis/servlet/DoWebTrans", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["access_code"] != gateway["AccessCode"])
    {
        return "status=1&enc_response=Invalid access code";
    }

    JsonElement payload;
    try
    {
        payload = JsonDocument.Parse(CcAvenueCrypto.Decrypt(form["enc_request"].ToString(), workingKey)).RootElement;
    }
    catch (Exception)
    {
        return "status=1&enc_response=Invalid enc_request";
    }
    string Field(string name) => payload.TryGetProperty(name, out var value) ? value.ToString() : "";

    object? answer = form["command"].ToString() switch
    {
        "orderStatusTracker" => new { order_no = Field("order_no"), reference_no = Field("reference_no"), order_status = "Unsuccessful" },
        "refundOrder" => new { refund_status = 1, reason = $"Order {Field("reference_no")} is not paid" },
        _ => null
    };
    return answer == null
        ? "status=1&enc_response=Unsupported command"
        : "status=0&enc_response=" + CcAvenueCrypto.Encrypt(JsonSerializer.Serialize(answer), workingKey);
});

app.Run();
