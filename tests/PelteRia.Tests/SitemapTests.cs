/*
 * Seeds an active and an inactive cartoon, links the active cartoon's first video to its tag and
 * gives that video a rating. It then runs the four sitemap builders through a scoped service and
 * reads the gzipped sitemap files they leave under the fixture folder to check which URLs appear.
 */
using System.IO.Compression;
using System.Xml.Linq;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;

namespace PelteRia.Tests;

[Collection("api")]
public class SitemapTests(ApiFixture api)
{
    /// <summary>
    /// Decompresses one sitemap file and returns the text of every loc element in the sitemaps.org
    /// 0.9 namespace. Disposing the GZipStream also closes the file stream it wraps.
    /// </summary>
    private string[] Urls(string file)
    {
        using var zip = new GZipStream(File.OpenRead(Path.Combine(api.Folder, "sitemap", file)), CompressionMode.Decompress);
        return XDocument.Load(zip).Descendants(XName.Get("loc", "http://www.sitemaps.org/schemas/sitemap/0.9")).Select(x => x.Value).ToArray();
    }

    [Fact]
    public void Builders_WriteTheUrlsOfActivePublishedCartoonsVideosAndTags()
    {
        var cartoon = api.AddCartoon("Sitemap " + ApiFixture.NewId());
        var hidden = api.AddCartoon("Sitemap hidden " + ApiFixture.NewId(), isActive: false);
        var video = cartoon.Video.First();
        api.Db(db =>
        {
            db.Add(new VideoTag { VideoId = video.Id, TagId = cartoon.CartoonTag.Single().TagId });
            db.Add(new RateVideo { VideoId = video.Id, UserId = 1, Rate = 4, CreateDate = DateTime.Now });
            return db.SaveChanges();
        });
        using var scope = api.Scope();
        var sitemaps = scope.Get<ISiteMapBuilderService>();

        sitemaps.MainBuilder();
        sitemaps.CartoonBuilder();
        sitemaps.VideoBuilder();
        sitemaps.TagBuilder();

        Assert.Contains("https://www.kidsvideos.example/plans", Urls("Sitemap_Main.xml.gz"));
        // Expected paths use the unique id followed by the title with spaces turned into hyphens,
        // so a title "Sitemap X" becomes "Sitemap-X".
        Assert.Contains($"https://www.kidsvideos.example/cartoon/{cartoon.UniqueId}/{cartoon.Title.Replace(" ", "-")}", Urls("Sitemap_Cartoons.xml.gz"));
        Assert.DoesNotContain(Urls("Sitemap_Cartoons.xml.gz"), x => x.Contains(hidden.UniqueId!));
        Assert.Contains($"https://www.kidsvideos.example/video/{video.UniqueId}/{video.Title.Replace(" ", "-")}", Urls("Sitemap_Videos.xml.gz"));
        var tag = cartoon.CartoonTag.Single().Tag;
        // Tag URLs are expected to carry a trailing page number, starting at page 1.
        Assert.Contains($"https://www.kidsvideos.example/tag/{tag.UniqueId}/{tag.Name.Replace(" ", "-")}/page/1", Urls("Sitemap_Tags.xml.gz"));
    }
}
