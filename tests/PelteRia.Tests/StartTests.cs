/*
 * Checks, through one HTTP client, that the started API answers the newest-cartoons endpoint and
 * that the user with mobile 09000000000 holds exactly one role, named admin. It also checks that
 * the tusHub negotiate endpoint accepts a POST.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;

namespace PelteRia.Tests;

[Collection("api")]
public class StartTests(ApiFixture api)
{
    [Fact]
    public async Task Start_CreatesSchemaSeedsAdminAndMapsHub()
    {
        var client = api.Client();

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/Cartoon/newest")).StatusCode);
        Assert.Equal("admin", api.Db(db => db.Set<PelteRia.Entities.Model.UserRole>()
            .Where(x => x.User.Mobile == "09000000000").Select(x => x.Role.Name).Single()));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("tusHub/negotiate?negotiateVersion=1", null)).StatusCode);
    }
}
