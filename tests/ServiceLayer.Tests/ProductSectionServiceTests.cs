/*
 * Checks the section service on the Catalog tree, where Bags and then Sport sit under Root, and
 * Inner sits under Hidden, which is also under Root.
 */
namespace ServiceLayer.Tests;

public class ProductSectionServiceTests(SiteFixture site) : SiteTest(site)
{
    [Fact]
    public void SectionTreeVisibilityPathsComboBoxAndFilterTree()
    {
        var c = new Catalog(Db);
        var sections = Get<IProductSectionService>();

        Assert.True(sections.ShowProductSection(c.Sport.Id));
        Assert.False(sections.ShowProductSection(c.Inner.Id));
        // An id with no section is treated as shown.
        Assert.True(sections.ShowProductSection(c.Root.Id * 1000));
        // The children list holds every descendant of Root, not only its direct children.
        Assert.Equal([c.Bags.Id, c.Sport.Id], sections.ProductSectionChildren(c.Root.Id, []));
        Assert.Equal([c.Sport.Id, c.Bags.Id, c.Root.Id], sections.ProductSectionParentId(c.Sport.Id, [c.Sport.Id]));
        Assert.Equal([c.Root.Title, c.Bags.Title, c.Sport.Title], sections.ProductSectionTitleList(c.Sport.Id, []).Select(s => s.Title));
        Assert.Equal(Common.Seo.GenerateSlug(c.Root.Title), sections.ProductSectionTitleList(c.Sport.Id, [])[0].TitleLink);
        Assert.Equal($"{c.Root.Title} > {c.Bags.Title} > {c.Sport.Title}", Normalize(sections.ProductSectionTitle(c.Sport.Id, "")));

        // The combo box for a section leaves out that section and all its descendants, and titles
        // the other sections with their full paths.
        var box = sections.ProductSectionComboBox(c.Bags.Id);
        Assert.DoesNotContain(box, b => b.Id == c.Bags.Id || b.Id == c.Sport.Id);
        Assert.Equal($"{c.Root.Title} > {c.Hidden.Title} > {c.Inner.Title}", Normalize(box.Single(b => b.Id == c.Inner.Id).Title));
        Assert.DoesNotContain(sections.ProductSectionComboBox(c.Root.Id), b => b.Id == c.Hidden.Id || b.Id == c.Inner.Id);
        Assert.DoesNotContain(sections.ProductSectionComboBox(c.Hidden.Id), b => b.Id == c.Inner.Id);

        // Only Sport is in the filter list, so only its node is marked Filter.
        var tree = sections.FillProductSection([], [c.Root.Id, c.Bags.Id, c.Sport.Id], [c.Sport.Id], [c.Root], []);
        var root = Assert.Single(tree);
        var bags = Assert.Single(root.Section);
        Assert.True(Assert.Single(bags.Section).Filter);
        Assert.False(bags.Filter);
    }

    /// <summary>
    /// Trims the parts around each '&gt;' so that path comparisons ignore spacing.
    /// </summary>
    private static string Normalize(string title) => string.Join(" > ", title.Split('>').Select(t => t.Trim()));
}
