/*
 * Drives GraphQLClient through a fake handler and checks the shape of each request. It also checks
 * how data and errors in the answer become results or exceptions, and the offline cache of query
 * answers kept per caller and variables. Finally it covers the single refresh-and-retry when the
 * token is refused.
 */
using System.Net;
using System.Text.Json.Nodes;
using Weldefen.Core;
using Weldefen.Core.Api;
using Xunit;

namespace Weldefen.Tests;

/// <summary>
/// Belonging to the TestData collection, whose cache the offline test inspects through
/// TestData.Cached, makes these tests run one at a time with the others in it.
/// </summary>
[Collection(nameof(TestData))]
public class GraphQLClientTests
{
    /// <summary>
    /// An AppFeatures answer reused by the retry test, with realtime and agm set true so each test
    /// can check the data arrived.
    /// </summary>
    internal const string Features = """{"data":{"appFeatures":{"agm":true,"forum":false,"verifyHolding":false,"holdings":false,"realtime":true,"questionCounts":false,"noteMatches":false,"companyAnswers":false,"appAnalytics":true,"recordAnswers":false,"messageTopics":false}}}""";

    [Fact]
    public async Task Signed_out_requests_carry_the_document_and_version_but_no_token()
    {
        var http = new FakeHttp((_, _) => FakeHttp.Json(Features));
        // The operation name comes from the result type, AppFeaturesData giving AppFeatures, and
        // the anonymous object becomes the variables.
        var features = await http.GraphQL().Query<AppFeaturesData>(new { probe = 1 });

        Assert.True(features.AppFeatures.Realtime);
        var (request, body) = http.Sent.Single();
        Assert.Equal(AppConfig.GraphQLUrl, request.RequestUri);
        // A guest store leaves the authorization header off, while the app version header is still
        // sent.
        Assert.False(request.Headers.Contains("authorization"));
        Assert.Equal(AppConfig.AppVersion, request.Headers.GetValues("x-app-version").Single());
        var sent = JsonNode.Parse(body!)!;
        Assert.Equal("AppFeatures", (string?)sent["operationName"]);
        Assert.Equal(Operations.Document("AppFeatures"), (string?)sent["query"]);
        Assert.Equal(1, (int?)sent["variables"]!["probe"]);
    }

    [Fact]
    public async Task Partial_data_is_served_and_errors_without_data_throw_with_the_first_code()
    {
        var answer = """{"data":{"logout":true},"errors":[{"message":"slow"}]}""";
        var http = new FakeHttp((_, _) => FakeHttp.Json(answer));
        // The data arrives alongside an error, and the data is returned.
        Assert.True((await http.GraphQL().Mutate<LogoutData>()).Logout);

        answer = """{"data":null,"errors":[{"message":"No","extensions":{"code":"FORBIDDEN"}},{"message":"Again"}]}""";
        var error = await Assert.ThrowsAsync<GraphQLException>(() => http.GraphQL().Mutate<LogoutData>());
        // With data null, every error message is kept in order, and the code comes from the first
        // error. FORBIDDEN is not treated as a session end.
        Assert.Equal(["No", "Again"], error.Messages);
        Assert.Equal(("FORBIDDEN", false), (error.Code, error.IsAuthentication));
    }

    [Fact]
    public async Task A_non_json_answer_is_a_session_end_on_401_and_a_status_error_otherwise()
    {
        var status = HttpStatusCode.Unauthorized;
        var http = new FakeHttp((_, _) => new HttpResponseMessage(status) { Content = new StringContent("<html>") });
        // A 401 whose body is not JSON is read as the session ending.
        var refused = await Assert.ThrowsAsync<GraphQLException>(() => http.GraphQL().Mutate<LogoutData>());
        Assert.True(refused.IsAuthentication);

        status = HttpStatusCode.BadGateway;
        var failed = await Assert.ThrowsAsync<HttpRequestException>(() => http.GraphQL().Mutate<LogoutData>());
        // Other statuses give a plain HttpRequestException naming the code. Two requests in all
        // shows that neither call was retried, since there was no session to refresh.
        Assert.Equal("The server answered 502.", failed.Message);
        Assert.Equal(2, http.Sent.Count);
    }

    [Fact]
    public async Task Offline_queries_get_the_last_answer_for_the_same_caller_but_mutations_never_do()
    {
        bool online = true;
        var http = new FakeHttp((_, _) => online ? FakeHttp.Json("""{"data":{"followedCompaniesReporting":[]}}""") : FakeHttp.Offline());
        var client = http.GraphQL();
        // FromCache is false for a live answer.
        Assert.False((await client.QueryResult<FollowedCompaniesReportingData>(new { days = 1 })).FromCache);
        // The answer is filed without being awaited.
        Assert.True(TestData.Cached("FollowedCompaniesReporting"));

        online = false;
        // Offline, the same query with the same variables returns the stored answer, marked as
        // cached and given a CachedAt time.
        var cached = await client.QueryResult<FollowedCompaniesReportingData>(new { days = 1 });
        Assert.True(cached.FromCache);
        Assert.NotNull(cached.CachedAt);
        Assert.Empty(cached.Data.FollowedCompaniesReporting);
        // Different variables, a mutation, or the same query from a signed-in caller find nothing
        // cached and throw the connection error.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.QueryResult<FollowedCompaniesReportingData>(new { days = 2 }));
        await Assert.ThrowsAsync<HttpRequestException>(() => client.Mutate<FollowedCompaniesReportingData>(new { days = 1 }));
        var member = http.GraphQL(MemoryCredentialStore.SignedIn());
        await Assert.ThrowsAsync<HttpRequestException>(() => member.QueryResult<FollowedCompaniesReportingData>(new { days = 1 }));

        // After ClearCache the earlier answer is gone as well.
        client.ClearCache();
        await Assert.ThrowsAsync<HttpRequestException>(() => client.QueryResult<FollowedCompaniesReportingData>(new { days = 1 }));
    }

    [Fact]
    public async Task A_refused_token_is_refreshed_once_and_the_request_retried_once()
    {
        const string Refused = """{"data":null,"errors":[{"message":"Sign in again.","extensions":{"code":"UNAUTHENTICATED"}}]}""";
        // graphQL counts GraphQL calls only. succeedOn picks which call gets the real answer, and
        // every other call gets the UNAUTHENTICATED refusal.
        int graphQL = 0, succeedOn = 2;
        var http = new FakeHttp((request, _) => request.RequestUri == AppConfig.GraphQLUrl
            ? FakeHttp.Json(++graphQL == succeedOn ? Features : Refused)
            : FakeHttp.Json("""{"accessToken":"ey.access-2","refreshToken":"refresh-2","expiresIn":3600,"tokenType":"Bearer"}"""));
        var client = http.GraphQL(MemoryCredentialStore.SignedIn());

        Assert.True((await client.Query<AppFeaturesData>()).AppFeatures.Agm);
        // The first call carries the old token and is refused, the refresh call carries no
        // authorization header, and the retry uses the refreshed token.
        Assert.Equal(["Bearer ey.access-1", null, "Bearer ey.access-2"],
            http.Sent.Select(s => s.Request.Headers.TryGetValues("authorization", out var v) ? v.Single() : null));

        // Zero never matches the incremented counter, so every GraphQL call is now refused.
        succeedOn = 0;
        var error = await Assert.ThrowsAsync<GraphQLException>(() => client.Query<AppFeaturesData>());
        Assert.True(error.IsAuthentication);
        // Three more requests (call, refresh, retry) are made before the refusal is thrown: one
        // refresh and one retry, with no loop.
        Assert.Equal(6, http.Sent.Count);
    }
}
