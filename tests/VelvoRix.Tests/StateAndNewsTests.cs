/*
 * Integration tests share one "app" fixture, send HTTP requests to the State, NewsArticle and
 * SalesCustomer endpoints, and read the success, message and data properties of each JSON reply.
 * The state test checks the seeded list and the refusal without an API key. The news test seeds a
 * published article and a draft, then checks the full list, the published filter, a single fetch
 * and the not-found reply. The auth test checks that a missing key and a missing bearer token each
 * give a 401 with its own message.
 */
using System.Net;
using DorveLia_Models.Entities;
using static VelvoRix.Tests.AppFixture;

namespace VelvoRix.Tests;

/// <summary>
/// Tests in one xUnit collection share the fixture instance and do not run in parallel with each
/// other.
/// </summary>
[Collection("app")]
public class StateAndNewsTests(AppFixture app)
{
    [Fact]
    public async Task States_AreTheSeededStatesOfIndia_AndNeedTheApiKey()
    {
        var states = (await Json(await app.Client().GetAsync("/api/State"))).GetProperty("data");
        // The count is exact, so adding or removing a seeded state breaks this test.
        Assert.Equal(36, states.GetArrayLength());
        Assert.Contains(states.EnumerateArray(), s => s.GetProperty("stateName").GetString() == "Maharashtra" && s.GetProperty("stateCode").GetString() == "27");

        var refused = await app.Client(apiKey: false).GetAsync("/api/State");
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.False((await Json(refused)).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task NewsArticles_AllPublishedAndOne()
    {
        var published = new NewsArticle { ArticleId = Guid.NewGuid(), Title = "Launch", Content = "New line", IsPublished = true, PublishedAt = DateTime.UtcNow, CreatedAt = DateTime.UtcNow };
        // No IsPublished or PublishedAt is set, so the published endpoint must leave this article
        // out.
        var draft = new NewsArticle { ArticleId = Guid.NewGuid(), Title = "Draft", Content = "Soon", CreatedAt = DateTime.UtcNow };
        await app.AddAsync(published, draft);
        var client = app.Client();

        // Contains is used rather than an exact list because the shared database may hold articles
        // from other tests.
        var all = (await Json(await client.GetAsync("/api/NewsArticle"))).GetProperty("data").EnumerateArray().Select(a => a.GetProperty("articleId").GetGuid()).ToList();
        Assert.Contains(published.ArticleId, all);
        Assert.Contains(draft.ArticleId, all);

        var onlyPublished = (await Json(await client.GetAsync("/api/NewsArticle/published"))).GetProperty("data").EnumerateArray().Select(a => a.GetProperty("articleId").GetGuid()).ToList();
        Assert.Contains(published.ArticleId, onlyPublished);
        Assert.DoesNotContain(draft.ArticleId, onlyPublished);

        var one = await Json(await client.GetAsync($"/api/NewsArticle/{published.ArticleId}"));
        Assert.Equal("Launch", one.GetProperty("data").GetProperty("title").GetString());

        // A fresh Guid matches no stored article, so this request must reach the not-found branch.
        var missing = await client.GetAsync($"/api/NewsArticle/{Guid.NewGuid()}");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Equal("Article not found", (await Json(missing)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task CombinedAuth_RefusesMissingKeyAndMissingToken()
    {
        var noKey = await app.Client("SalesExecutive", apiKey: false).GetAsync("/api/SalesCustomer/dashboard");
        Assert.Equal(HttpStatusCode.Unauthorized, noKey.StatusCode);
        Assert.Equal("Invalid or missing API key", (await Json(noKey)).GetProperty("message").GetString());

        // A client built without a role still sends the key, so only the bearer check can fail
        // here.
        var noToken = await app.Client().GetAsync("/api/SalesCustomer/dashboard");
        Assert.Equal(HttpStatusCode.Unauthorized, noToken.StatusCode);
        Assert.Equal("Invalid or missing bearer token", (await Json(noToken)).GetProperty("message").GetString());
    }
}
