using Domain;

namespace ServiceLayer.Tests;

public class ContentServiceTests(SiteFixture site) : SiteTest(site)
{
    private ContentSection _news, _tech, _hidden, _sub;
    private Content _phone, _laptop, _secret, _draft;

    private void Seed()
    {
        // Titles get a per-run suffix. Lists also return rows from other tests, which Mine filters
        // out.
        var run = Guid.NewGuid().ToString("N")[..6];
        _news = new ContentSection { Title = "News " + run, Show = true, ViewHomeScreenFathers = true };
        _tech = new ContentSection { Title = "Tech " + run, Show = true, ViewHomeScreenFathers = true, Parent = _news };
        _hidden = new ContentSection { Title = "Hidden " + run, Show = false, ViewHomeScreenFathers = true };
        _sub = new ContentSection { Title = "Sub " + run, Show = true, ViewHomeScreenFathers = true, Parent = _hidden };
        // Displayed and daysAgo set the order of the most-displayed and newest lists.
        Content Article(string title, ContentSection section, int displayed, int daysAgo) => new()
        {
            Title = title + " " + run, Tags = "", TextIntro = "", Show = true, ContentSection = section, Displayed = displayed,
            DateTimeDisplayed = DateTimeOffset.UtcNow.AddDays(-daysAgo)
        };
        _phone = Article("Phone Review", _tech, 50, 3);
        _phone.Suggestion = true;
        _phone.Tags = "mobile";
        _phone.ContentValues = [new ContentValues { Value = "Android" }];
        _laptop = Article("Laptop Guide", _news, 10, 1);
        // Secret has the most views but sits under a hidden section.
        _secret = Article("Secret Plan", _sub, 99, 2);
        // Draft is the newest but is hidden itself.
        _draft = Article("Draft Note", _news, 5, 0);
        _draft.Show = false;
        Db.AddRange(_phone, _laptop, _secret, _draft);
        Db.SaveChanges();
    }

    /// <summary>
    /// Null is passed through so a null result can be told apart from an empty one.
    /// </summary>
    private int[] Mine(IEnumerable<Content> contents) =>
        contents == null ? null : [.. contents.Select(c => c.Id).Where(c => c == _phone.Id || c == _laptop.Id || c == _secret.Id || c == _draft.Id)];

    [Fact]
    public void ListsShowVisibleArticlesInTheirOrderAndSearchIgnoresCase()
    {
        Seed();
        var contents = Get<IContentService>();

        Assert.Equal([_phone.Id], Mine(contents.SuggestionInclude("")));
        // Newest first: Laptop (1 day) comes before Phone (3 days). Draft and Secret stay out.
        Assert.Equal([_laptop.Id, _phone.Id], Mine(contents.NewInclude("")));
        // By views, Phone (50) comes before Laptop (10); Secret's 99 doesn't count.
        Assert.Equal([_phone.Id, _laptop.Id], Mine(contents.MoreDisplayedInclude("")));
        // A section also lists its child sections' articles.
        Assert.Equal([_laptop.Id, _phone.Id], Mine(contents.SectionInclude(_news.Id, "")));
        // A hidden section yields null, not an empty list.
        Assert.Null(contents.SectionInclude(_hidden.Id, ""));
        // Search ignores case and reaches tags as well as titles.
        Assert.Equal([_phone.Id], Mine(contents.NewInclude("PHONE Mobile")));
        Assert.Equal([_phone.Id], Mine(contents.SectionInclude(_news.Id, "android")));
        // "phone_laptop" is taken as one term and matches neither title.
        Assert.Empty(Mine(contents.MoreDisplayedInclude("phone_laptop")));

        Db.Add(new TemplateContent { TemplateId = 91, ContentId = _laptop.Id, Show = true });
        Db.Add(new TemplateContent { TemplateId = 91, ContentId = _phone.Id, Show = false });
        Db.SaveChanges();
        // Only template links with Show true count.
        Assert.Equal([_laptop.Id], Mine(contents.SelectedInclude(91, "")));
    }

    [Fact]
    public void RelatedArticlesFollowContentProductAndGroupLinks()
    {
        Seed();
        var contents = Get<IContentService>();
        Db.Add(new ContentRelated { ContentFirstId = _laptop.Id, ContentSecondId = _phone.Id });
        Db.Add(new ContentRelated { ContentFirstId = _phone.Id, ContentSecondId = _secret.Id });
        var product = new Product { Title = "Phone", ProductContentRelated = [new ProductContentRelated { ContentId = _laptop.Id }] };
        var group = new GroupProduct { Title = "Phones", GroupProductContentRelated = [new GroupProductContentRelated { ContentId = _phone.Id }] };
        Db.AddRange(product, group);
        Db.SaveChanges();

        // Relations are followed from either side. Secret is linked to Phone but stays out because
        // its section is hidden.
        Assert.Equal([_laptop.Id], Mine(contents.ContentRelatedInclude(0, 0, _phone.Id, "")));
        Assert.Equal([_laptop.Id], Mine(contents.ContentRelatedInclude(product.Id, 0, 0, "GUIDE")));
        Assert.Equal([_phone.Id], Mine(contents.ContentRelatedInclude(0, group.Id, 0, "")));
        // A hidden article gets null.
        Assert.Null(contents.ContentRelatedInclude(0, 0, _draft.Id, ""));
    }

    [Fact]
    public void SectionTreeHomePageListAndComboBox()
    {
        Seed();
        var sections = Get<IContentSectionService>();

        Assert.True(sections.ShowContentSection(_tech.Id));
        Assert.False(sections.ShowContentSection(_sub.Id));
        // An id with no section counts as shown.
        Assert.True(sections.ShowContentSection(_sub.Id * 1000));
        Assert.Equal([_tech.Id], sections.ContentSectionChildren(_news.Id, []));
        // The section itself comes first, then its parents upward.
        Assert.Equal([_tech.Id, _news.Id], sections.ContentSectionParentId(_tech.Id, [_tech.Id]));
        Assert.Equal([_news.Title, _tech.Title], sections.ContentSectionTitleList(_tech.Id, []).Select(c => c.Title));
        // Titles run root to leaf and end with the given text. Splitting and trimming keeps
        // separator spacing out of the check.
        Assert.Equal($"{_news.Title} > {_tech.Title} > Article", string.Join(" > ", sections.ContentSectionTitle(_tech.Id, "Article").Split('>').Select(c => c.Trim())));

        var home = sections.SectionFatherHomePage(10).Select(c => c.Id).ToList();
        // Secret's section has a hidden parent, so it is left off the home page.
        Assert.Equal([_laptop.Id, _phone.Id], home.Where(c => c == _phone.Id || c == _laptop.Id || c == _secret.Id));

        var box = sections.ContentSectionComboBox(_news.Id);
        // A section's own subtree is left out of its combo box, so no choice there makes it its
        // own ancestor.
        Assert.DoesNotContain(box, c => c.Id == _news.Id || c.Id == _tech.Id);
        // Other sections appear with their full path, hidden ones included.
        Assert.Equal($"{_hidden.Title} > {_sub.Title}", string.Join(" > ", box.Single(c => c.Id == _sub.Id).Title.Split('>').Select(c => c.Trim())));
        Assert.DoesNotContain(sections.ContentSectionComboBox(_hidden.Id), c => c.Id == _sub.Id);

        var tree = sections.FillContentSection([], [_news.Id, _tech.Id], [_tech.Id], [_news], []);
        Assert.True(Assert.Single(Assert.Single(tree).Section).Filter);
    }
}
