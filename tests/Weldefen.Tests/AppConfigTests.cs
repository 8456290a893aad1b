/*
 * Pins the configured endpoints: the API base ends in a slash, so GraphQL and auth paths resolve
 * under it. The data directory sits under the test root and already exists when read.
 */
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

public class AppConfigTests
{
    [Fact]
    public void Urls_and_data_folder_come_from_the_build_metadata()
    {
        Assert.Equal(new Uri("https://api.weldefen.test/"), AppConfig.ApiBaseUrl);
        Assert.Equal("https://api.weldefen.test/graphql", AppConfig.GraphQLUrl.ToString());
        Assert.Equal("https://api.weldefen.test/api/auth/refresh-token", AppConfig.AuthUrl("refresh-token").ToString());
        Assert.Equal("weldefen-main", AppConfig.InstanceKey);
        Assert.Equal(Path.Combine(TestData.Root, "Weldefen"), AppConfig.DataDirectory);
        Assert.True(Directory.Exists(AppConfig.DataDirectory));
    }
}
