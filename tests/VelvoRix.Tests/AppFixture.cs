/*
 * Runs the program in memory against a SQLite file and an upload folder in a new temp directory,
 * and hands out clients that carry the API key header and, when a role is given, a bearer token
 * from a local token service. AddAsync and QueryAsync each open a fresh DI scope to seed or read
 * the program's own ApplicationDbContext. Every test class in the "app" collection shares this one
 * instance and its database.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using DorveLia_DataAccess.Data;

namespace VelvoRix.Tests;

/// <summary>
/// The real program on a fresh SQLite file; tokens come from the sign-in stand-in on 127.0.0.1:5090.
/// </summary>
public class AppFixture : WebApplicationFactory<Program>
{
    private static readonly HttpClient StandIns = new() { BaseAddress = new Uri("http://127.0.0.1:5090") };

    public AppFixture()
    {
        var folder = Directory.CreateTempSubdirectory("velvorix-tests").FullName;
        // These are set before the host is first built, so environment configuration points the
        // database and uploads into the temp folder; the double underscore marks a configuration
        // section.
        Environment.SetEnvironmentVariable("ConnectionStrings__DefaultConnection", $"Data Source={Path.Combine(folder, "test.db")}");
        Environment.SetEnvironmentVariable("FileSettings__UploadPath", Path.Combine(folder, "uploads"));
    }

    public HttpClient Client(string? role = null, Guid? userId = null, bool apiKey = true)
    {
        // Redirects are not followed, so payment tests can read the Location header of a 302.
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        if (apiKey)
        {
            client.DefaultRequestHeaders.Add("X-API-Key", "local-dev-api-key");
        }
        if (role != null)
        {
            // Each call fetches a new token, and without a userId the token names a random new
            // user; .Result blocks until the token arrives.
            var token = StandIns.GetStringAsync($"/token?userId={userId ?? Guid.NewGuid()}&name=Tester&role={role}").Result;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return client;
    }

    public async Task AddAsync(params object[] rows)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        context.AddRange(rows);
        await context.SaveChangesAsync();
    }

    public async Task<T> QueryAsync<T>(Func<ApplicationDbContext, Task<T>> query)
    {
        using var scope = Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>
    /// The result is always ten digits starting with 9, e.g. 9123456789.
    /// </summary>
    public static string NewMobile() => "9" + Random.Shared.Next(100_000_000, 999_999_999);

    /// <summary>
    /// Creates a customer through POST api/Customer as the client's user and answers its id.
    /// </summary>
    public static async Task<Guid> NewCustomerAsync(HttpClient client, string role = "Doctor", string? type = "Doctor", string city = "Pune", string state = "Maharashtra")
    {
        var response = await client.PostAsJsonAsync("/api/Customer", new
        {
            fullName = "Dr. " + city, mobileNumber = NewMobile(), userRole = role, customerType = type,
            billingCity = city, billingState = state, companyName = "Care | Clinic"
        });
        return (await Json(response)).GetProperty("data").GetProperty("userId").GetGuid();
    }

    public static async Task<JsonElement> Json(HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<JsonElement>();
}

/// <summary>
/// Classes marked [Collection("app")] share one AppFixture and don't run in parallel with each
/// other.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
