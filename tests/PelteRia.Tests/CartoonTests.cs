/*
 * Exercises the public cartoon endpoints over HTTP: catalogue search with filters, paging and
 * facet lists, a cartoon's page, the newest list, bookmarks and rates. Cartoons come from
 * api.AddCartoon, each with one season, two videos and its own language, producer, subject, age
 * and tag, and signed-in users from api.SignIn. Cartoons are compared by the six-character
 * UniqueId, which the API returns as id.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using PelteRia.Entities.Model;
using static PelteRia.Tests.ApiFixture;

namespace PelteRia.Tests;

[Collection("api")]
public class CartoonTests(ApiFixture api)
{
    private static string[] Ids(JsonElement list) => list.EnumerateArray().Select(x => x.GetProperty("id").GetString()!).ToArray();

    [Fact]
    public async Task Catalogue_FiltersPagesAndListsFacets()
    {
        // The key goes into every title, so the Title filter limits results to this test's
        // cartoons.
        var key = ApiFixture.NewId();
        // The movie is a minute older, so the series comes first in the order asserted below.
        var movie = api.AddCartoon($"Catalogue {key} movie", isMovie: true, createDate: DateTime.Now.AddMinutes(-1));
        var series = api.AddCartoon($"Catalogue {key} series");
        api.AddCartoon($"Catalogue {key} hidden", isActive: false);
        var client = api.Client();
        async Task<JsonElement> Page(string filter, int page = 1, int size = 10) =>
            await Json(await client.GetAsync($"api/Cartoon?Title={key}&Page={page}&PageSize={size}&{filter}"));

        var all = await Page("");
        // The inactive cartoon is left out, so 2 of the 3 match.
        Assert.Equal(2, all.GetProperty("cartoonQty").GetInt32());
        Assert.Equal(new[] { series.UniqueId, movie.UniqueId }, Ids(all.GetProperty("cartoons")));
        Assert.Equal(new[] { movie.UniqueId }, Ids((await Page("SubjectId=" + movie.CartoonSubject.Single().Subject.UniqueId)).GetProperty("cartoons")));
        Assert.Equal(new[] { series.UniqueId }, Ids((await Page("AgeId=" + series.CartoonAge.Single().Age.UniqueId)).GetProperty("cartoons")));
        Assert.Equal(new[] { movie.UniqueId }, Ids((await Page("IsMovie=true")).GetProperty("cartoons")));
        // LanguageId takes the numeric language id, while the subject and age filters take unique
        // ids.
        Assert.Equal(new[] { series.UniqueId }, Ids((await Page("LanguageId=" + series.LanguageId)).GetProperty("cartoons")));
        // Page 2 of size 1 holds the second item, the movie, while cartoonQty still counts both.
        var second = await Page("", page: 2, size: 1);
        Assert.Equal(2, second.GetProperty("cartoonQty").GetInt32());
        Assert.Equal(new[] { movie.UniqueId }, Ids(second.GetProperty("cartoons")));

        // The first row is the series: 2 episodes, 1 season and no rates yet.
        var row = all.GetProperty("cartoons")[0];
        Assert.Equal((2, 1, 0), (row.GetProperty("totalEpisode").GetInt32(), row.GetProperty("totalSeason").GetInt32(),
            row.GetProperty("rate").GetProperty("qty").GetInt32()));
        Assert.Contains(movie.CartoonAge.Single().Age.UniqueId, Ids(all.GetProperty("ages")));
        Assert.Contains(series.CartoonSubject.Single().Subject.UniqueId, Ids(all.GetProperty("subjects")));
        Assert.Contains(all.GetProperty("languages").EnumerateArray(), x => x.GetProperty("name").GetString() == series.Language.Name);
    }

    [Fact]
    public async Task CartoonPage_ListsItsPartsAndTheSignedInUsersBookmarkAndRate()
    {
        var cartoon = api.AddCartoon("Page " + ApiFixture.NewId());
        var user = api.Client(await api.SignIn());
        // The bookmark and the rate of 4 are made by this user before either page is read.
        await user.PutAsync($"api/Cartoon/book-mark/{cartoon.UniqueId}", null);
        await user.PutAsync($"api/Cartoon/rate/{cartoon.UniqueId}/4", null);

        var anonymous = await Json(await api.Client().GetAsync($"api/Cartoon/{cartoon.UniqueId}"));
        var signedIn = await Json(await user.GetAsync($"api/Cartoon/{cartoon.UniqueId}"));

        // visitCount 30 is the sum of the two videos' counts, 10 and 20.
        Assert.Equal((cartoon.Title, 2, 30, cartoon.Language.Name), (anonymous.GetProperty("title").GetString(),
            anonymous.GetProperty("totalEpisode").GetInt32(), anonymous.GetProperty("visitCount").GetInt32(), anonymous.GetProperty("language").GetString()));
        Assert.Equal(cartoon.CartoonSubject.Single().Subject.Name, anonymous.GetProperty("subjects")[0].GetProperty("name").GetString());
        Assert.Equal(cartoon.CartoonTag.Single().Tag.UniqueId, anonymous.GetProperty("tags")[0].GetProperty("id").GetString());
        Assert.Equal(cartoon.CartoonAge.Single().Age.UniqueId, anonymous.GetProperty("ages")[0].GetProperty("id").GetString());
        Assert.Equal("Season 1", anonymous.GetProperty("seasons")[0].GetProperty("name").GetString());
        // Read without a user isBookmark is false; read by the bookmarking user it is true.
        Assert.False(anonymous.GetProperty("isBookmark").GetBoolean());
        Assert.True(signedIn.GetProperty("isBookmark").GetBoolean());
        // userRate is this user's own rate; the average of 4 and count of 1 hold only that rate.
        Assert.Equal((4m, 4m, 1), (signedIn.GetProperty("userRate").GetDecimal(), signedIn.GetProperty("rate").GetProperty("rate").GetDecimal(),
            signedIn.GetProperty("rate").GetProperty("qty").GetInt32()));
        // The two page reads leave one ViewerLog row for the cartoon.
        Assert.Equal(1, api.Db(db => db.Set<ViewerLog>().Count(x => x.CartoonId == cartoon.Id)));
    }

    [Fact]
    public async Task Newest_ListsActiveCartoonsNewestFirstWithVisitsAndRates()
    {
        var hidden = api.AddCartoon("Hidden " + ApiFixture.NewId(), isActive: false);
        // Created a day ahead, so it sorts before every other cartoon these tests add at the
        // current time or earlier.
        var cartoon = api.AddCartoon("Newest " + ApiFixture.NewId(), createDate: DateTime.Now.AddDays(1));
        // Two new users rate 4 and 5, giving an average of 4.5 over 2 rates.
        foreach (var rate in new[] { 4, 5 })
            await api.Client(await api.SignIn()).PutAsync($"api/Cartoon/rate/{cartoon.UniqueId}/{rate}", null);

        var newest = await Json(await api.Client().GetAsync("api/Cartoon/newest"));

        Assert.Equal(cartoon.UniqueId, Ids(newest)[0]);
        Assert.DoesNotContain(hidden.UniqueId, Ids(newest));
        Assert.Equal((30, 4.5m, 2, 1), (newest[0].GetProperty("visitCount").GetInt32(), newest[0].GetProperty("rate").GetProperty("rate").GetDecimal(),
            newest[0].GetProperty("rate").GetProperty("qty").GetInt32(), newest[0].GetProperty("totalSeason").GetInt32()));
    }

    [Fact]
    public async Task Bookmark_TogglesAndIsListedInPages()
    {
        var cartoon = api.AddCartoon("Bookmark " + ApiFixture.NewId());
        var user = api.Client(await api.SignIn());

        // Each PUT toggles the bookmark, and data tells whether it is now set.
        var added = await Json(await user.PutAsync($"api/Cartoon/book-mark/{cartoon.UniqueId}", null));
        var page = await Json(await user.GetAsync("api/Cartoon/book-mark/page/1"));
        var removed = await Json(await user.PutAsync($"api/Cartoon/book-mark/{cartoon.UniqueId}", null));
        // The size segment sets the page size, echoed back as pageSize.
        var emptyPage = await Json(await user.GetAsync("api/Cartoon/book-mark/page/1/size/5"));

        Assert.True(added.GetProperty("data").GetBoolean());
        Assert.Equal(1, page.GetProperty("cartoonQty").GetInt32());
        Assert.Equal(new[] { cartoon.UniqueId }, Ids(page.GetProperty("cartoonBookmarks")));
        Assert.False(removed.GetProperty("data").GetBoolean());
        Assert.Equal((0, 5), (emptyPage.GetProperty("cartoonQty").GetInt32(), emptyPage.GetProperty("pageSize").GetInt32()));
        // An unknown cartoon id is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await user.PutAsync("api/Cartoon/book-mark/NOSUCH", null)).StatusCode);
    }

    [Fact]
    public async Task Rate_ReplacesTheUsersEarlierRateAndReturnsTheAverage()
    {
        var cartoon = api.AddCartoon("Rate " + ApiFixture.NewId());
        var (first, second) = (api.Client(await api.SignIn()), api.Client(await api.SignIn()));
        async Task<decimal> Rate(HttpClient user, int rate) =>
            (await Json(await user.PutAsync($"api/Cartoon/rate/{cartoon.UniqueId}/{rate}", null))).GetProperty("data").GetDecimal();

        // The first user's 4 alone averages 4; the second user's 5 gives (4 + 5) / 2 = 4.5; the
        // first user's new 2 replaces the 4, giving (2 + 5) / 2 = 3.5.
        Assert.Equal(4m, await Rate(first, 4));
        Assert.Equal(4.5m, await Rate(second, 5));
        Assert.Equal(3.5m, await Rate(first, 2));
        // A rate of 6 is refused with 400, and so is an unknown cartoon.
        Assert.Equal(HttpStatusCode.BadRequest, (await first.PutAsync($"api/Cartoon/rate/{cartoon.UniqueId}/6", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await first.PutAsync("api/Cartoon/rate/NOSUCH/3", null)).StatusCode);
    }
}
