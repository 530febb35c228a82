/*
 * Writes four gzip-compressed XML sitemap files: one for cartoons, one for videos (with Google
 * video extension tags), one for a fixed list of main pages and one for tags. Each public method
 * works on its own: it reads its rows from the database (the main-pages method reads none), builds
 * an XmlDocument under a `urlset` root in the sitemaps.org namespace, then replaces the previous
 * file on disk with a freshly compressed one. The output folder comes from the `SitemapPath`
 * setting in the Production environment and from a fixed local path otherwise. The methods share
 * only the injected environment, settings and unit of work, so no call order is required between
 * them.
 */
using System.Xml;
using System.IO.Compression;
using PelteRia.ViewModels;
using PelteRia.Entities.Model;
using Microsoft.EntityFrameworkCore;
using PelteRia.Data.Context;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using PelteRia.Services.Interfaces;
using PelteRia.Entities.Enums;

namespace PelteRia.Services.Implementaions
{
    /// <summary>
    /// Each builder method creates a new XmlDocument and computes its own folder and file name, so
    /// nothing built by one call carries over to the next.
    /// </summary>
    public class SiteMapBuilderService : ISiteMapBuilderService
    {
        #region Ctor
        private readonly IWebHostEnvironment _env;
        /// <summary>
        /// Read through `.Value` inside each builder, so `SitemapPath` is taken from the options
        /// snapshot at the moment the method runs.
        /// </summary>
        private readonly IOptionsSnapshot<SiteSettings> _siteSetting;

        private readonly IUnitOfWork _uow;
        private readonly DbSet<Cartoon> _cartoon;
        private readonly DbSet<Video> _video;
        private readonly DbSet<VideoTag> _videoTag;

        public SiteMapBuilderService(IWebHostEnvironment env, IOptionsSnapshot<SiteSettings> siteSetting, IUnitOfWork uow)
        {
            _env = env;
            _siteSetting = siteSetting;

            _uow = uow;
            // Entity sets are taken once from the unit of work and reused by the queries; the tag
            // builder instead asks the unit of work for its stored-procedure result set directly.
            _cartoon = _uow.Set<Cartoon>();
            _video = _uow.Set<Video>();
            _videoTag = _uow.Set<VideoTag>();
        }
        #endregion

        #region Cartoon
        public void CartoonBuilder()
        {
            // Keeps only active cartoons that have at least one active, published video; that same
            // filter guarantees `Max` below always runs over a non-empty set. LastModify is
            // therefore the newest creation date among the cartoon's visible videos.
            var cartoon = _cartoon.AsNoTracking()
                .Include(x => x.Video)
                .Where(x => x.IsActive && x.Video.Any(x => x.IsActive && x.IsPublished))
                .Select(x =>
                        new
                        {
                            x.Title,
                            x.UniqueId,
                            LastModify = x.Video.Where(x => x.IsActive && x.IsPublished).Max(x => x.CreateDate)
                        }).ToList();

            var folder = "";
            var fileName = "Sitemap_Cartoons.xml.gz";
            // Outside Production the configured path is ignored and the fixed local folder is used
            // instead.
            if (_env.IsProduction())
            {
                folder = _siteSetting.Value.SitemapPath;
            }
            else
            {
                folder = @"e:\sitemap";
            }

            var xmlDocument = new XmlDocument();
            var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(xmlDeclaration);
            var urlSet = xmlDocument.CreateElement("urlset");
            // The attribute is written out as given, so the unprefixed `url`, `loc` and `lastmod`
            // children appear under this default namespace in the saved text.
            urlSet.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
            foreach (var item in cartoon)
            {
                var url = xmlDocument.CreateElement("url");

                var loc = xmlDocument.CreateElement("loc");
                // Only spaces become hyphens to form the slug; other characters pass through
                // unchanged. For example, UniqueId "abc" and Title "Tom and Jerry" give
                // `/cartoon/abc/Tom-and-Jerry`.
                loc.AppendChild(xmlDocument.CreateTextNode($"https://www.kidsvideos.example/cartoon/{item.UniqueId}/{item.Title.Replace(" ", "-")}"));
                url.AppendChild(loc);

                var lastModify = xmlDocument.CreateElement("lastmod");
                // The pattern gives a date, a literal `T`, the time to whole seconds and a signed
                // hours:minutes offset from `zzz`, which is the W3C date-time form that sitemap
                // `lastmod` accepts.
                lastModify.AppendChild(xmlDocument.CreateTextNode($"{item.LastModify.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
                url.AppendChild(lastModify);

                urlSet.AppendChild(url);
            }

            // The root is attached only after all `url` children are added, and after the
            // declaration, so the declaration stays the first node.
            xmlDocument.AppendChild(urlSet);

            // Files are addressed as folder + "/" + fileName. If the folder does not exist yet,
            // `File.Exists` returns false and nothing is deleted.
            if (File.Exists(folder + "/" + fileName))
            {
                File.Delete(folder + "/" + fileName);
            }

            // The directory is created before `File.Create`, which cannot create missing folders.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var ms = new MemoryStream())
            {

                // The XML is serialized to memory first, so the file on disk is only opened once
                // the whole document is ready.
                xmlDocument.Save(ms);
                // Rewinding is required because `Save` leaves the position at the end; without it
                // `CopyTo` would copy zero bytes into the gzip stream.
                ms.Position = 0;

                // The stacked usings dispose the GZipStream before the FileStream, which lets the
                // gzip trailer be written into the file before it is closed.
                using (var fileStream = File.Create(folder + "/" + fileName))
                using (GZipStream outputStream = new(fileStream, CompressionMode.Compress))
                {
                    ms.CopyTo(outputStream);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the video sitemap: one `url` entry for each active, published video, each
        /// carrying a `video:video` block of metadata.
        /// </summary>
        public void VideoBuilder()
        {
            // Description joins the cartoon title and video title with " - ". Url is set only for
            // free videos, which decides whether `content_loc` is emitted. The rating averages
            // only rates without an ExitDate; the cast to `decimal?` turns an empty set into null,
            // which becomes 0. IsSubscription is true for both the Subscriber and the
            // Advertisement access types.
            var video = _video.AsNoTracking()
                .Include(x => x.Cartoon)
                .Include(x => x.RateVideo)
                .Where(x => x.IsActive && x.IsPublished)
                .Select(x =>
                        new
                        {
                            x.UniqueId,
                            x.Title,
                            x.CreateDate,
                            x.CoverImagePath,
                            Description = string.Format("{0} - {1}", x.Cartoon.Title, x.Title),
                            Url = x.AccessType == AccessType.Free ? x.HlsUrl : null,
                            x.Duration,
                            Rating = x.RateVideo.Where(e=>!e.ExitDate.HasValue).Average(e => (decimal?)e.Rate) ?? 0,
                            x.VisitCount,
                            IsSubscription = x.AccessType == AccessType.Subscriber || x.AccessType == AccessType.Advertisement,

                        }).ToList();

            var folder = "";
            var fileName = "Sitemap_Videos.xml.gz";
            if (_env.IsProduction())
            {
                folder = _siteSetting.Value.SitemapPath;
            }
            else
            {
                folder = @"e:\sitemap";
            }

            var xmlDocument = new XmlDocument();
            var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(xmlDeclaration);
            var urlSet = xmlDocument.CreateElement("urlset");
            urlSet.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
            // Declaring the `video` prefix on the root lets every prefixed child below reuse it
            // instead of redeclaring the namespace on each element.
            urlSet.SetAttribute("xmlns:video", "http://www.google.com/schemas/sitemap-video/1.1");


            foreach (var item in video)
            {
                var url = xmlDocument.CreateElement("url");

                var loc = xmlDocument.CreateElement("loc");
                // The same slug rule as cartoons applies, under `/video/`. The `lastmod` that
                // follows uses the video's own CreateDate rather than any later change.
                loc.AppendChild(xmlDocument.CreateTextNode($"https://www.kidsvideos.example/video/{item.UniqueId}/{item.Title.Replace(" ", "-")}"));
                url.AppendChild(loc);

                var lastModify = xmlDocument.CreateElement("lastmod");
                lastModify.AppendChild(xmlDocument.CreateTextNode($"{item.CreateDate.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
                url.AppendChild(lastModify);

                // The three-argument CreateElement (prefix, local name, namespace URI) produces
                // `video:video`. Every child below uses the same namespace string, so all of them
                // serialize with the `video:` prefix.
                var videoObject = xmlDocument.CreateElement("video", "video", "http://www.google.com/schemas/sitemap-video/1.1");

                var thumbnail_loc = xmlDocument.CreateElement("video", "thumbnail_loc", "http://www.google.com/schemas/sitemap-video/1.1");
                // CoverImagePath is appended directly after the host with no separator, so a
                // stored path such as "/img/a.jpg" yields a full URL.
                thumbnail_loc.AppendChild(xmlDocument.CreateTextNode($"https://www.kidsvideos.example{item.CoverImagePath}"));
                videoObject.AppendChild(thumbnail_loc);

                var title = xmlDocument.CreateElement("video", "title", "http://www.google.com/schemas/sitemap-video/1.1");
                title.AppendChild(xmlDocument.CreateTextNode($"{item.Title}"));
                videoObject.AppendChild(title);

                var description = xmlDocument.CreateElement("video", "description", "http://www.google.com/schemas/sitemap-video/1.1");
                description.AppendChild(xmlDocument.CreateTextNode($"{item.Description}"));
                videoObject.AppendChild(description);

                // An empty or null Url (every non-free video) leaves out `content_loc` entirely,
                // so only free videos expose a playable stream address.
                if (!string.IsNullOrEmpty(item.Url))
                {
                    var content_loc = xmlDocument.CreateElement("video", "content_loc", "http://www.google.com/schemas/sitemap-video/1.1");
                    content_loc.AppendChild(xmlDocument.CreateTextNode($"{item.Url}"));
                    videoObject.AppendChild(content_loc);
                }

                var duration = xmlDocument.CreateElement("video", "duration", "http://www.google.com/schemas/sitemap-video/1.1");
                // Duration is written as total seconds; for example, a 2 minute 30 second clip
                // gives "150".
                duration.AppendChild(xmlDocument.CreateTextNode($"{item.Duration.TotalSeconds}"));
                videoObject.AppendChild(duration);

                var rating = xmlDocument.CreateElement("video", "rating", "http://www.google.com/schemas/sitemap-video/1.1");
                // Always two decimals: an average of 4.333 gives "4.33", and a video with no
                // counted rates gives "0.00".
                rating.AppendChild(xmlDocument.CreateTextNode($"{item.Rating.ToString("0.00")}"));
                videoObject.AppendChild(rating);

                var view_count = xmlDocument.CreateElement("video", "view_count", "http://www.google.com/schemas/sitemap-video/1.1");
                view_count.AppendChild(xmlDocument.CreateTextNode($"{item.VisitCount}"));
                videoObject.AppendChild(view_count);

                var family_friendly = xmlDocument.CreateElement("video", "family_friendly", "http://www.google.com/schemas/sitemap-video/1.1");
                // `family_friendly` is fixed to "yes" for every video, and `live` below is fixed
                // to "no".
                family_friendly.AppendChild(xmlDocument.CreateTextNode("yes"));
                videoObject.AppendChild(family_friendly);

                var requires_subscription = xmlDocument.CreateElement("video", "requires_subscription", "http://www.google.com/schemas/sitemap-video/1.1");
                // "yes" for the Subscriber and Advertisement access types, "no" for any other,
                // such as Free.
                requires_subscription.AppendChild(xmlDocument.CreateTextNode(item.IsSubscription ? "yes" : "no"));
                videoObject.AppendChild(requires_subscription);

                var live = xmlDocument.CreateElement("video", "live", "http://www.google.com/schemas/sitemap-video/1.1");
                live.AppendChild(xmlDocument.CreateTextNode("no"));
                videoObject.AppendChild(live);

                // The metadata block is attached to `url` after `loc` and `lastmod`, so it appears
                // after them in the output.
                url.AppendChild(videoObject);

                urlSet.AppendChild(url);
            }

            xmlDocument.AppendChild(urlSet);

            if (File.Exists(folder + "/" + fileName))
            {
                File.Delete(folder + "/" + fileName);
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var ms = new MemoryStream())
            {

                xmlDocument.Save(ms);
                ms.Position = 0;

                using (var fileStream = File.Create(folder + "/" + fileName))
                using (GZipStream outputStream = new(fileStream, CompressionMode.Compress))
                {
                    ms.CopyTo(outputStream);
                }
            }
        }

        /// <summary>
        /// Writes a sitemap of five fixed pages: home, the first cartoon list page, plans, login
        /// and register. No database query is made; each `lastmod` is the current local time when
        /// the method runs.
        /// </summary>
        public void MainBuilder()
        {
            var folder = "";
            var fileName = "Sitemap_Main.xml.gz";
            if (_env.IsProduction())
            {
                folder = _siteSetting.Value.SitemapPath;
            }
            else
            {
                folder = @"e:\sitemap";
            }

            var xmlDocument = new XmlDocument();
            var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(xmlDeclaration);
            var urlSet = xmlDocument.CreateElement("urlset");
            urlSet.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");

            //? Home
            var url1 = xmlDocument.CreateElement("url");

            var loc = xmlDocument.CreateElement("loc");
            loc.AppendChild(xmlDocument.CreateTextNode("https://www.kidsvideos.example"));
            url1.AppendChild(loc);

            var lastModify = xmlDocument.CreateElement("lastmod");
            // DateTime.Now is read separately for each entry, but the seconds-level format makes
            // the values nearly always identical.
            lastModify.AppendChild(xmlDocument.CreateTextNode($"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
            url1.AppendChild(lastModify);

            urlSet.AppendChild(url1);

            //? Cartoon Page
            var url2 = xmlDocument.CreateElement("url");

            var loc2 = xmlDocument.CreateElement("loc");
            loc2.AppendChild(xmlDocument.CreateTextNode("https://www.kidsvideos.example/cartoon/page/1"));
            url2.AppendChild(loc2);

            var lastModify2 = xmlDocument.CreateElement("lastmod");
            lastModify2.AppendChild(xmlDocument.CreateTextNode($"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
            url2.AppendChild(lastModify2);

            urlSet.AppendChild(url2);

            //? Plans
            var urlPlans = xmlDocument.CreateElement("url");

            var loc3 = xmlDocument.CreateElement("loc");
            loc3.AppendChild(xmlDocument.CreateTextNode("https://www.kidsvideos.example/plans"));
            urlPlans.AppendChild(loc3);

            var lastModify3 = xmlDocument.CreateElement("lastmod");
            lastModify3.AppendChild(xmlDocument.CreateTextNode($"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
            urlPlans.AppendChild(lastModify3);

            urlSet.AppendChild(urlPlans);

            //? Login
            var urlLogin = xmlDocument.CreateElement("url");

            var loc4 = xmlDocument.CreateElement("loc");
            loc4.AppendChild(xmlDocument.CreateTextNode($"https://www.kidsvideos.example/auth/login"));
            urlLogin.AppendChild(loc4);

            var lastModify4 = xmlDocument.CreateElement("lastmod");
            lastModify4.AppendChild(xmlDocument.CreateTextNode($"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
            urlLogin.AppendChild(lastModify4);

            urlSet.AppendChild(urlLogin);

            //? Register
            var urlRegister = xmlDocument.CreateElement("url");

            var loc5 = xmlDocument.CreateElement("loc");
            loc5.AppendChild(xmlDocument.CreateTextNode("https://www.kidsvideos.example/auth/register"));
            urlRegister.AppendChild(loc5);

            var lastModify5 = xmlDocument.CreateElement("lastmod");
            lastModify5.AppendChild(xmlDocument.CreateTextNode($"{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
            urlRegister.AppendChild(lastModify5);

            urlSet.AppendChild(urlRegister);

            // From here on the save sequence matches the other builders: delete the old file,
            // ensure the folder exists, then compress from memory.
            xmlDocument.AppendChild(urlSet);

            if (File.Exists(folder + "/" + fileName))
            {
                File.Delete(folder + "/" + fileName);
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var ms = new MemoryStream())
            {

                xmlDocument.Save(ms);
                ms.Position = 0;

                using (var fileStream = File.Create(folder + "/" + fileName))
                using (GZipStream outputStream = new(fileStream, CompressionMode.Compress))
                {
                    ms.CopyTo(outputStream);
                }
            }
        }

        /// <summary>
        /// Builds the tag sitemap from the rows a stored procedure returns, rather than from a LINQ
        /// query.
        /// </summary>
        public void TagBuilder()
        {
            // FromSqlRaw runs the procedure and maps each row onto Sp_GetTagForSitemap, whose
            // UniqueId, Name and LastMod fields feed the loop below.
            var tags = _uow.Set<Sp_GetTagForSitemap>().FromSqlRaw("exec GetTagForSitemap").ToList();

            var folder = "";
            var fileName = "Sitemap_Tags.xml.gz";
            if (_env.IsProduction())
            {
                folder = _siteSetting.Value.SitemapPath;
            }
            else
            {
                folder = @"e:\sitemap";
            }

            var xmlDocument = new XmlDocument();
            var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(xmlDeclaration);
            var urlSet = xmlDocument.CreateElement("urlset");
            urlSet.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
            foreach (var item in tags)
            {
                var url = xmlDocument.CreateElement("url");

                var loc = xmlDocument.CreateElement("loc");
                // Each tag links to page 1 of its listing. Spaces in the name become hyphens, so
                // "Funny Animals" with UniqueId "t1" gives `/tag/t1/Funny-Animals/page/1`.
                loc.AppendChild(xmlDocument.CreateTextNode($"https://www.kidsvideos.example/tag/{item.UniqueId}/{item.Name.Replace(" ", "-")}/page/1"));
                url.AppendChild(loc);

                var lastModify = xmlDocument.CreateElement("lastmod");
                lastModify.AppendChild(xmlDocument.CreateTextNode($"{item.LastMod.ToString("yyyy-MM-ddTHH:mm:sszzz")}"));
                url.AppendChild(lastModify);

                urlSet.AppendChild(url);
            }

            xmlDocument.AppendChild(urlSet);

            if (File.Exists(folder + "/" + fileName))
            {
                File.Delete(folder + "/" + fileName);
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var ms = new MemoryStream())
            {

                xmlDocument.Save(ms);
                ms.Position = 0;

                using (var fileStream = File.Create(folder + "/" + fileName))
                using (GZipStream outputStream = new(fileStream, CompressionMode.Compress))
                {
                    ms.CopyTo(outputStream);
                }
            }
        }
    }
}
