/*
 * Calls the program's catalogue services directly, resolved from api.Scope so they act as the
 * admin user, to add, edit, find, page, switch and delete ages, subjects, tags, languages,
 * producers, cartoons and slides. Images go in as base64 data strings made with ImageSharp, or as
 * uploaded form files, and Saved checks that a stored path exists under the fixture folder, which
 * is the API's web root. Results are read back through the services themselves and through api.Db,
 * and the last test calls the database's unique-id procedures and the producer name check.
 */
using System.Data;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using PelteRia.Entities.Model;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels.Age;
using PelteRia.ViewModels.Cartoon;
using PelteRia.ViewModels.Language;
using PelteRia.ViewModels.Producer;
using PelteRia.ViewModels.SlideShow;
using PelteRia.ViewModels.Subject;
using PelteRia.ViewModels.Tag;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using Age = PelteRia.Entities.Model.Age;

namespace PelteRia.Tests;

[Collection("api")]
public class CatalogueTests(ApiFixture api)
{
    /// <summary>
    /// A blank 4-by-4 JPEG as a data URI string, the form these services take images in.
    /// </summary>
    private static string Jpeg() => Picture(JpegFormat.Instance);

    private static string Picture(IImageFormat format)
    {
        using var image = new Image<Rgba32>(4, 4);
        return image.ToBase64String(format);
    }

    private static IFormFile Upload(string name)
    {
        // ToBase64String gives a data URI, so the part after the comma is the base64 decoded into
        // the file's bytes.
        var bytes = Convert.FromBase64String(Jpeg().Split(',')[1]);
        // The name is the form field name and, with .jpg added, the file name.
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, name, name + ".jpg");
    }

    /// <summary>
    /// The leading slash is removed because Path.Combine returns a rooted second path on its own,
    /// dropping the folder.
    /// </summary>
    private bool Saved(string? path) => path != null && File.Exists(Path.Combine(api.Folder, path.TrimStart('/')));

    [Fact]
    public void Ages_AreAddedEditedPagedFoundSwitchedAndDeleted()
    {
        // Signed in as user 1 with the admin role, the defaults of Scope.
        using var scope = api.Scope();
        var ages = scope.Get<IAgeService>();
        var name = "Age " + ApiFixture.NewId();

        // Name and title carry extra spaces, yet the lookup just after finds them without, so both
        // are trimmed when saved.
        ages.Add(new AgeViewModel { Name = name + " ", Title = " 3-5", Description = "Small", Image = Jpeg() });
        var age = ages.Get(name, "3-5");
        // Read before the edit, so it keeps the values Add stored.
        var row = api.Db(db => db.Set<Age>().Single(x => x.Id == age.Id));
        ages.Edit(new AgeViewModel { Id = age.Id, Name = name + "!", Title = "3-6", Description = "Small ones", Image = Picture(PngFormat.Instance) });

        // UserId comes from the scope's signed-in user; a new age starts active with a 6-character
        // UniqueId.
        Assert.Equal((1, true, 6), (row.UserId, row.IsActive, row.UniqueId.Length));
        Assert.True(Saved(row.ImagePath));
        // The PNG from the edit is saved too, under the path now stored.
        Assert.True(Saved(api.Db(db => db.Set<Age>().Single(x => x.Id == age.Id).ImagePath)));
        Assert.Equal((name + "!", "Small ones"), (ages.GetById(age.Id).Name, ages.GetById(age.Id).Description));
        // The third argument leaves that id out, so looking up an age by its own name and title
        // gives null.
        Assert.Null(ages.Get(name + "!", "3-6", age.Id));
        Assert.Contains(ages.GetPagedAge(new AgeQueryViewModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == age.Id);
        // SetStatus flips the active flag, here from on to off, which takes the age out of
        // GetList.
        ages.SetStatus(age.Id);
        Assert.DoesNotContain(ages.GetList(), x => x.Id == age.Id);
        ages.Delete(age.Id);
        Assert.DoesNotContain(ages.GetPagedAge(new AgeQueryViewModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == age.Id);
    }

    [Fact]
    public void Subjects_AreAddedEditedPagedFoundSwitchedDeletedAndListedByActiveVideo()
    {
        var cartoon = api.AddCartoon("Subjects " + ApiFixture.NewId());
        using var scope = api.Scope();
        var subjects = scope.Get<ISubjectService>();
        var name = "Subject " + ApiFixture.NewId();

        subjects.Add(new SubjectViewModel { Name = name, Title = "Animals", Image = Jpeg() });
        var subject = subjects.GetByName(name, "Animals");
        subjects.Edit(new SubjectViewModel { Id = subject.Id, Name = name + "!", Title = "Animals!", Description = "All of them", Image = Picture(PngFormat.Instance) });
        // Links the subject to the cartoon's first video, which AddCartoon made active and
        // published, so GetSubjectByActiveVideo lists it.
        api.Db(db => db.Add(new VideoSubject { VideoId = cartoon.Video.First().Id, SubjectId = subject.Id }).Context.SaveChanges());

        Assert.Equal("All of them", subjects.GetById(subject.Id).Description);
        Assert.Null(subjects.GetByName(name + "!", "Animals!", subject.Id));
        Assert.Contains(subjects.GetPagedSubject(new SubjectQueryViewModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == subject.Id);
        Assert.Contains(subjects.GetSubjectByActiveVideo(), x => x.Name == name + "!");
        // By cartoon only the subject linked through CartoonSubject is returned, not the one
        // linked through a video.
        Assert.Equal(cartoon.CartoonSubject.Single().SubjectId, Assert.Single(subjects.GetByCartoonId(cartoon.Id)).Id);
        Assert.Contains(subjects.Get(), x => x.Id == subject.Id);
        // Switched off, the subject leaves the active list; deleted, it leaves the paged list,
        // GetList and Get.
        subjects.SetStatus(subject.Id);
        Assert.DoesNotContain(subjects.GetList(isActive: true), x => x.Id == subject.Id);
        subjects.Delete(subject.Id);
        Assert.DoesNotContain(subjects.GetPagedSubject(new SubjectQueryViewModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == subject.Id);
        Assert.DoesNotContain(subjects.GetList(), x => x.Id == subject.Id);
        Assert.DoesNotContain(subjects.Get(), x => x.Id == subject.Id);
    }

    [Fact]
    public void Tags_AreAddedEditedPagedFoundAndListedByUse()
    {
        var cartoon = api.AddCartoon("Tags " + ApiFixture.NewId());
        using var scope = api.Scope();
        var tags = scope.Get<ITagService>();
        var name = "Tag " + ApiFixture.NewId();

        // Spaces around the name are trimmed, as the GetByName just after shows.
        tags.Add(new TagViewModel { Name = " " + name + " " });
        var tag = tags.GetByName(name);
        tags.Edit(new TagViewModel { Id = tag.Id, Name = name + "!" });
        // AddRange gives back the ids of the tags it adds, here two.
        var added = tags.AddRange(new List<string> { name + " a", name + " b" });

        Assert.Equal(name + "!", tags.GetById(tag.Id).Name);
        Assert.Null(tags.GetByName(name + "!", tag.Id));
        Assert.Equal(2, added.Count);
        // Exactly the renamed tag and the two added ones start with name; both sides are ordered
        // so only the set of ids matters.
        Assert.Equal(new[] { tag.Id, added[0], added[1] }.Order(), tags.GetList().Where(x => x.Name.StartsWith(name)).Select(x => x.Id).Order());
        // Expects the newest tag on the first page of three.
        Assert.Contains(tags.GetPagedTag(new TagQueryViewModel { Page = 1, PageSize = 3 }).Items, x => x.Id == added[1]);
        // The cartoon's own tag is found for the cartoon's title, which the tag's name contains;
        // for name, which matches only the new tags linked to no cartoon, the list is empty.
        Assert.Equal(cartoon.CartoonTag.Single().Tag.Name, Assert.Single(tags.GetTagByUsed(cartoon.Title)).Name);
        Assert.Empty(tags.GetTagByUsed(name));
        Assert.Equal(cartoon.CartoonTag.Single().TagId, Assert.Single(tags.GetByCartoonId(cartoon.Id)).Id);
    }

    [Fact]
    public async Task LanguagesAndProducers_AreAddedEditedPagedAndFound()
    {
        using var scope = api.Scope();
        var (languages, producers) = (scope.Get<ILanguageService>(), scope.Get<IProducerService>());
        var name = "Name " + ApiFixture.NewId();

        languages.Add(new LanguageViewModel { Name = name });
        var language = languages.GetByName(name);
        languages.Edit(new LanguageViewModel { Id = language.Id, Name = name + "!" });
        // Add for producers returns the new id, while the language is looked up by name after
        // adding.
        var producerId = producers.Add(new ProducerViewModel { Name = name, Description = "Studio" });
        producers.Edit(new ProducerViewModel { Id = producerId, Name = name + "!", Description = "A studio" });

        Assert.Equal(language.Id, languages.GetByName(name + "!").Id);
        // With its own id excluded, the name matches nothing.
        Assert.Null(languages.GetByName(name + "!", language.Id));
        Assert.Contains(languages.GetList(), x => x.Id == language.Id);
        Assert.Contains(languages.GetPagedLanguage(new LanguageQueryModel { Page = 1, PageSize = 1000 }).Items, x => x.Id == language.Id);
        Assert.Equal("A studio", producers.GetByName(name + "!").Description);
        Assert.Null(producers.GetByName(name + "!", producerId));
        // GetList filters by name, and the new producer is the only one containing it.
        Assert.Equal(producerId, Assert.Single(await producers.GetList(name)).Id);
        // Page one of size one is expected to hold the newest producer.
        Assert.Equal(producerId, producers.GetPagedProducer(new ProducerQueryViewModel { Page = 1, PageSize = 1 }).Items.Single().Id);
    }

    [Fact]
    public async Task CartoonAdmin_AddsWithChannelAndWatermarksReadsEditsSwitchesAndPages()
    {
        // Supplies an existing language, producer, subject, age and tag to link to.
        var old = api.AddCartoon("Admin source " + ApiFixture.NewId());
        var (subject, age, tag) = (old.CartoonSubject.Single().Subject, old.CartoonAge.Single().Age, old.CartoonTag.Single().Tag);
        var title = "Admin " + ApiFixture.NewId();
        using var scope = api.Scope();
        var cartoons = scope.Get<ICartoonService>();

        // Subject and age are linked by id; one tag by an existing name and one by a new name, so
        // the cartoon ends with two tags, one of them the existing tag's id, and its watermark is
        // on.
        cartoons.Add(new CartoonViewModel
        {
            Title = title, OrigName = "Original", Description = "About it", LanguageId = old.LanguageId, ProducerId = old.ProducerId,
            ReleaseDate = new DateTime(2020, 1, 1), IsActive = true, Image = Jpeg(), Subject = [new SubjectViewModel { Id = subject.Id }],
            Age = [new AgeViewModel { Id = age.Id }], Tag = [new TagViewModel { Name = tag.Name }, new TagViewModel { Name = title + " tag" }],
            IsWaterMark = true, DefaultWatermark = "PelteRia", WatermarkPosition = "top_left"
        });
        var id = api.Db(db => db.Set<Cartoon>().Single(x => x.Title == title).Id);
        var added = cartoons.GetById(id);
        var channel = api.Db(db => db.Set<Cartoon>().Single(x => x.Id == id).AcChannelId.ToString());

        Assert.True(StandInHosts.Arvan.Channels.ContainsKey(channel!));
        Assert.Equal("PelteRia", Assert.Single(StandInHosts.Arvan.Watermarks.Values, x => x.channel_id == channel).title);
        Assert.True(Saved(added.Image));
        Assert.Equal((true, "PelteRia", "top_left"), (added.IsWaterMark, added.DefaultWatermark, added.WatermarkPosition));
        Assert.Equal((subject.Id, age.Id), (Assert.Single(added.Subject).Id, Assert.Single(added.Age).Id));
        Assert.Equal(new[] { tag.Id }, added.Tag.Select(x => x.Id).Where(x => x == tag.Id));
        Assert.Equal(2, added.Tag.Count);
        Assert.Single(cartoons.GetWatermarkByCartoonId(id));

        // The edit drops every subject, keeps the age, keeps only the existing tag, turns the
        // watermark off and gives a new PNG, so the image path changes.
        cartoons.Edit(new CartoonViewModel
        {
            Id = id, Title = title + "!", OrigName = "Original!", Description = "Edited", LanguageId = old.LanguageId, ProducerId = old.ProducerId,
            ReleaseDate = new DateTime(2021, 1, 1), IsActive = true, Subject = [], Age = [new AgeViewModel { Id = age.Id }],
            Tag = [new TagViewModel { Id = tag.Id, Name = tag.Name }], IsWaterMark = false, Image = Picture(PngFormat.Instance)
        });
        var edited = cartoons.GetById(id);
        // An edit with a broken image through another scope must throw; the checks after show the
        // cartoon kept its edited title, tag and age.
        using (var other = api.Scope())
            Assert.ThrowsAny<Exception>(() => other.Get<ICartoonService>().Edit(new CartoonViewModel
                { Id = id, Title = title, OrigName = "Original", Description = "Broken", Image = "data:image/jpeg;base64,AAAA" }));
        // SetStatus turns the active cartoon off.
        cartoons.SetStatus(id);

        Assert.Equal((title + "!", "Edited", false), (edited.Title, edited.Description, edited.IsWaterMark));
        Assert.Empty(edited.Subject);
        Assert.Equal(tag.Id, Assert.Single(edited.Tag).Id);
        Assert.True(Saved(edited.Image) && edited.Image != added.Image);
        Assert.Equal((tag.Id, age.Id), (Assert.Single(cartoons.GetById(id).Tag).Id, Assert.Single(cartoons.GetById(id).Age).Id));
        Assert.Empty(cartoons.GetWatermarkByCartoonId(id));
        Assert.False(cartoons.GetById(id).IsActive);
        // Spaces are doubled and one is put in front, yet the edited title is found, so names
        // compare without spaces; it also shows the failed edit left the title as it was.
        Assert.True(cartoons.IsExists(" " + title.Replace(" ", "  ") + "!"));
        var page = cartoons.GetPagedCartoon(new CartoonQueryViewModel { Title = title, Page = 1, PageSize = 10 });
        // The new cartoon has no seasons or videos of its own.
        Assert.Equal((1, 0, 0), (page.TotalItems, page.Items.Single().VideoQty, page.Items.Single().SeasonQty));
        Assert.Single(await cartoons.Get(title));
    }

    [Fact]
    public async Task SlideShow_AddsEditsOrdersSwitchesAndListsActiveSlidesInOrder()
    {
        var cartoon = api.AddCartoon("Slides " + ApiFixture.NewId());
        using var scope = api.Scope();
        var slides = scope.Get<ISlideShowService>();

        // The first slide gets big and small images, the second only a big one.
        await slides.Add(new SlideShowDto { Name = "First slide", Url = "https://www.kidsvideos.example/a", BigImage = Upload("big"), SmallImage = Upload("small") });
        await slides.Add(new SlideShowDto { Name = "Second slide", Url = "https://www.kidsvideos.example/b", BigImage = Upload("big") });
        var paged = await slides.GetPaged(new SliderQueryModel { Page = 1, PageSize = 10 });
        // The paged list is expected newest first, so the second slide comes first.
        var (second, first) = (paged.Items.First(), paged.Items.Skip(1).First());
        // The edit gives no Url, links the cartoon, turns the slide on and adds a medium image.
        await slides.Edit(new SlideShowDto { Id = first.Id, Name = "First!", CartoonId = cartoon.Id, IsActive = true, MediumImage = Upload("medium") });
        // Slides start off, so SetStatus here turns the second one on.
        await slides.SetStatus(second.Id);
        // The orders put the second slide ahead of the first in the active list.
        await slides.SetOrder(first.Id, 2);
        await slides.SetOrder(second.Id, 1);
        var edited = await slides.GetById(first.Id);

        // first was read before the edit, so it shows the slide as added: off, under its first
        // name.
        Assert.Equal((false, "First slide"), (first.IsActive, first.Name));
        Assert.True(Saved(first.ImageLargePath) && Saved(first.ImageSmallPath));
        Assert.Equal(("First!", null, cartoon.Title), (edited.Name, edited.Url, edited.CartoonName));
        // The medium image is fetched over HTTP from the API, so it must sit in the web root the
        // server serves.
        Assert.Equal(HttpStatusCode.OK, (await api.Client().GetAsync(edited.ImageMediumPath)).StatusCode);
        var active = await slides.Get();
        // Only the two now-active slides, in the set order; the first has no Url after the edit
        // and gives its cartoon's UniqueId.
        Assert.Equal(new[] { "https://www.kidsvideos.example/b", null }, active.Select(x => x.Url));
        Assert.Equal(cartoon.UniqueId, active[1].CartoonId);
    }

    [Fact]
    public void Rules_UniqueIdsAreCheckedPerTableAndNamesCompareWithoutSpaces()
    {
        var cartoon = api.AddCartoon("Rules " + ApiFixture.NewId());
        using var scope = api.Scope();
        var db = scope.Get<PelteRia.Data.Context.IUnitOfWork>();
        // Runs the per-table procedure IsValid{table}UniqueId with an output flag; the doubled
        // braces leave {0} and {1} in the string as placeholders for the two arguments.
        bool IsValid(string table, string uniqueId)
        {
            var isValid = new SqlParameter { ParameterName = "@IsValid", DbType = DbType.Boolean, Direction = ParameterDirection.Output };
            db.ExecuteSqlCommand($"EXEC IsValid{table}UniqueId @UniqueId = {{0}}, @IsValid = {{1}} output", uniqueId, isValid);
            return (bool)isValid.Value;
        }

        // Ids already taken in a table are invalid there, while the cartoon's id is still valid
        // for the Age table, so ids are checked per table.
        Assert.False(IsValid("Cartoon", cartoon.UniqueId!));
        Assert.False(IsValid("Age", cartoon.CartoonAge.Single().Age.UniqueId));
        Assert.False(IsValid("Subject", cartoon.CartoonSubject.Single().Subject.UniqueId));
        Assert.True(IsValid("Age", cartoon.UniqueId!));
        // Spaces and a zero-width non-joiner (U+200C) added into the name still match the
        // producer.
        Assert.True(scope.Get<IProducerService>().IsExists(cartoon.Producer.Name.Replace(" ", " \u200C ")));
        // With the producer's own id excluded, its name matches nothing.
        Assert.False(scope.Get<IProducerService>().IsExists(cartoon.Producer.Name, cartoon.ProducerId));
    }
}
