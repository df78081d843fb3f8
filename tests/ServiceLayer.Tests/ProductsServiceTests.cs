/*
 * Checks the list and page queries of the products service on the seeded Catalog products,
 * comparing ids after they pass through c.Mine. AddDiscount adds an active, home-visible product
 * discount without saving it, so each caller links products or sections and then saves. The tests
 * cover filter strings, word search, discount lists by audience, related products and groups, the
 * group page model, and the special offer cards.
 */
using System.Security.Claims;
using Domain;

namespace ServiceLayer.Tests;

public class ProductsServiceTests(SiteFixture site) : SiteTest(site)
{
    private Discount AddDiscount(string title, int priority, double percent = 0, long price = 0, bool wonderful = false, bool justColleague = false)
    {
        // The end date is fixed so that the card test can check its formatted text.
        var discount = new Discount
        {
            Type = (int)Discount.TheType.Product, Title = title, CodeDiscount = "", Priority = priority, PercentDiscount = percent, PriceDiscount = price,
            FromDateTime = DateTimeOffset.UtcNow.AddDays(-1), ToDateTime = new DateTimeOffset(2030, 1, 2, 20, 30, 0, TimeSpan.Zero),
            Active = true, ShowOnHome = true, ShowOnProduct = true, Wonderful = wonderful, JustColleague = justColleague, Pictures = ""
        };
        Db.Add(discount);
        return discount;
    }

    [Fact]
    public void ListsFilterByStockOrPreSaleAndSkipHiddenSections()
    {
        var c = new Catalog(Db);
        var products = Get<IProductsService>();

        // Each filter string selects a different subset: "-FP1" returns all three products, "-FP2"
        // only Leather, and the empty string only Trainer.
        Assert.Equal([c.Leather.Id, c.Trainer.Id, c.SoldOut.Id], c.Mine(products.AllInclude("-FP1", "")));
        Assert.Equal([c.Leather.Id], c.Mine(products.AllInclude("-FP2", "")));
        Assert.Equal([c.Trainer.Id], c.Mine(products.AllInclude("", "")));
        Assert.Equal([c.Leather.Id], c.Mine(products.SuggestionInclude("-FP1", "")));
        // The order depends on the list: best-selling puts Trainer first and newest puts SoldOut
        // first.
        Assert.Equal([c.Trainer.Id, c.Leather.Id, c.SoldOut.Id], c.Mine(products.MoreSoldInclude("-FP1", "")));
        Assert.Equal([c.Leather.Id, c.Trainer.Id, c.SoldOut.Id], c.Mine(products.MoreDisplayedInclude("-FP1", "")));
        Assert.Equal([c.SoldOut.Id, c.Trainer.Id, c.Leather.Id], c.Mine(products.NewInclude("-FP1", "")));
        Assert.Equal([c.Leather.Id, c.Trainer.Id, c.SoldOut.Id], c.Mine(products.SectionInclude(c.Bags.Id, "-FP1", "")));
        Assert.Equal([c.Trainer.Id], c.Mine(products.SectionInclude(c.Sport.Id, "-FP1", "")));
        // A hidden section returns null rather than an empty list.
        Assert.Null(products.SectionInclude(c.Hidden.Id, "-FP1", ""));

        Db.Add(new TemplateProduct { TemplateId = 77, ProductId = c.SoldOut.Id, Show = true });
        Db.Add(new TemplateProduct { TemplateId = 77, ProductId = c.Secret.Id, Show = true });
        Db.SaveChanges();
        // Secret is linked to template 77 but is still left out.
        Assert.Equal([c.SoldOut.Id], c.Mine(products.SelectedInclude(77, "-FP1", "")));
    }

    [Fact]
    public void WordSearchMatchesEveryWordInAnyCaseInTitleTagsIntroOrValues()
    {
        var c = new Catalog(Db);
        var products = Get<IProductsService>();

        // Every word must match, in any case.
        Assert.Equal([c.Leather.Id], c.Mine(products.AllInclude("-FP1", "LEATHER Bag")));
        Assert.Equal([c.Leather.Id], c.Mine(products.AllInclude("-FP1", "HandBag_tabriz")));
        Assert.Equal([c.Leather.Id], c.Mine(products.SectionInclude(c.Bags.Id, "-FP1", "brown")));
        // The hyphenated term matches neither product.
        Assert.Empty(c.Mine(products.AllInclude("-FP1", "Leather-Trainer")));
    }

    [Fact]
    public void HomeDiscountListCoversLinkedProductsAndSectionsForTheRightAudience()
    {
        var c = new Catalog(Db);
        var products = Get<IProductsService>();
        var onLeather = AddDiscount("Leather week", 1, 10);
        onLeather.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }];
        var onSport = AddDiscount("Sport week", 2, 5);
        onSport.DiscountSection = [new DiscountSection { ProductSectionId = c.Sport.Id }];
        var forColleagues = AddDiscount("Trade", 3, 20, justColleague: true);
        forColleagues.DiscountProduct = [new DiscountProduct { ProductId = c.SoldOut.Id }];
        Db.SaveChanges();

        // Non-colleagues get Leather through its product link and Trainer through the Sport
        // section. The colleague-only discount adds SoldOut only when the flag is true.
        Assert.Equal([c.Leather.Id, c.Trainer.Id], c.Mine(products.DiscountInclude(false, "-FP1", "")));
        Assert.Equal([c.Leather.Id, c.Trainer.Id, c.SoldOut.Id], c.Mine(products.DiscountInclude(true, "-FP1", "")));
        // With the empty filter and a search word, only Trainer remains.
        Assert.Equal([c.Trainer.Id], c.Mine(products.DiscountInclude(false, "", "trainer")));
    }

    [Fact]
    public void RelatedListsFollowProductGroupAndContentLinks()
    {
        var c = new Catalog(Db);
        var products = Get<IProductsService>();
        Db.Add(new ProductRelated { ProductFirstId = c.Trainer.Id, ProductSecondId = c.Leather.Id });
        Db.Add(new ProductRelated { ProductFirstId = c.Leather.Id, ProductSecondId = c.SoldOut.Id });
        var group = new GroupProduct { Title = "Set", Show = true, DateTimeDisplayed = DateTimeOffset.UtcNow.AddDays(-1) };
        var other = new GroupProduct { Title = "Travel Set", Tags = "", TextIntro = "", Show = true, DateTimeDisplayed = DateTimeOffset.UtcNow };
        Db.AddRange(group, other);
        Db.SaveChanges();
        Db.Add(new ProductIdTemp { GroupProductId = group.Id, ProductId = c.Leather.Id });
        Db.Add(new ProductIdTempColleague { GroupProductId = group.Id, ProductId = c.SoldOut.Id });
        Db.Add(new GroupProductRelated { GroupProductFirstId = other.Id, GroupProductSecondId = group.Id });
        var content = new Content { ProductContentRelated = [new ProductContentRelated { ProductId = c.Trainer.Id }, new ProductContentRelated { ProductId = c.Secret.Id }] };
        Db.Add(content);
        Db.SaveChanges();

        // Product links count in both directions: Trainer names Leather as its second product, and
        // Leather names SoldOut.
        Assert.Equal([c.Trainer.Id, c.SoldOut.Id], c.Mine(products.ProductRelatedInclude(c.Leather.Id, 0, 0, "-FP1", "", false)));
        Assert.Equal([c.Leather.Id], c.Mine(products.ProductRelatedInclude(0, 0, group.Id, "-FP1", "", false)));
        // The flag switches from the ProductIdTemp links to the ProductIdTempColleague links.
        Assert.Equal([c.SoldOut.Id], c.Mine(products.ProductRelatedInclude(0, 0, group.Id, "-FP1", "", true)));
        // Secret is also linked to the content but is left out.
        Assert.Equal([c.Trainer.Id], c.Mine(products.ProductRelatedInclude(0, content.Id, 0, "-FP1", "", false)));
        // Secret's own related list is null.
        Assert.Null(products.ProductRelatedInclude(c.Secret.Id, 0, 0, "-FP1", "", false));
        // The group link is followed from its second side, and "TRAVEL" matches "Travel Set" in
        // any case.
        Assert.Equal([other.Id], products.GroupProductRelatedInclude(group.Id, "TRAVEL").Select(g => g.Id));
        Assert.Null(products.GroupProductRelatedInclude(c.Leather.Id * 1000, ""));
    }

    [Fact]
    public void GroupPageModelTakesLinkIntroPictureAndTemplateBundles()
    {
        var products = Get<IProductsService>();
        var group = new GroupProduct
        {
            Title = "کیف سفری", TitleEn = "Travel Bags", Show = true, Tags = "travel", Text = "<p>Strong <b>bags</b> for long trips</p>",
            DateTimeDisplayed = DateTimeOffset.UtcNow.AddMinutes(-1),
            GroupProductPictures = [new GroupProductPictures { Pictures = "/img/g2.jpg", Priority = 2 }, new GroupProductPictures { Pictures = "/img/g1.jpg", Priority = 1 }]
        };
        var future = new GroupProduct { Title = "Soon", Show = true, DateTimeDisplayed = DateTimeOffset.UtcNow.AddDays(1) };
        Db.AddRange(group, future, new TemplatePage { Page = -320, Header = -5, Footer = -6, AddressBar = 3 });
        Db.Add(new Template { Type = 39, Active = true, AdditionalData8 = "-AS0", TemplateRow = new TemplateRow { Active = true, TemplateBlock = new TemplateBlock { Place = -5 } } });
        Db.SaveChanges();

        var model = products.GroupProduct(group.Id, SignedIn(0));

        // The URL uses the slug of TitleEn, and the intro is Text with each tag turned into a
        // space, which causes the double spaces. The picture is the one with the lowest Priority.
        Assert.Equal(("/groupproduct?id=" + group.Id + "&title=travel-bags", "Strong  bags  for long trips", "/img/g1.jpg"), (model.Url, model.TextIntro, model.Pictures));
        // The address bar, header and footer come from the TemplatePage row for Page -320. With
        // the active template in block place -5, the model reports Content true and Form false.
        Assert.Equal((3, -5, -6), (model.TemplateBundleConfig.AddressBar, model.TemplateBundleConfig.PlaceHeader, model.TemplateBundleConfig.PlaceFooter));
        Assert.True(model.TemplateBundleConfig.Content);
        Assert.False(model.TemplateBundleConfig.Form);
        // A group whose display time is in the future returns null.
        Assert.Null(products.GroupProduct(future.Id, SignedIn(0)));
    }

    [Fact]
    public void SpecialOfferCardsShowDiscountedPricesPicturesAndFavorites()
    {
        var c = new Catalog(Db);
        var products = Get<IProductsService>();
        var user = new User { Mobile = NewMobile(), Active = true };
        Db.Add(user);
        var offer = AddDiscount("Big offer " + c.Leather.Id, 1, 10, wonderful: true);
        var loose = new Product { Title = "Loose", TitleLink = "loose", Tags = "", TextIntro = "", Show = true, ProductPricing = [new ProductPricing { Title = "Standard", Show = true, Pricing = 1000 }] };
        // The offer has three product links, one of them a new product with no section, plus the
        // Sport section.
        offer.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }, new DiscountProduct { ProductId = c.Trainer.Id }, new DiscountProduct { Product = loose }];
        offer.DiscountSection = [new DiscountSection { ProductSectionId = c.Sport.Id }];
        Db.SaveChanges();
        Db.Add(new UserFavoriteProduct { ProductId = c.Leather.Id, UserId = user.Id });
        Db.SaveChanges();

        // Only this offer's cards are kept, because other tests add discounts too.
        var cards = products.DiscountWonderfulProduct(SignedIn(user.Id), 100).Where(m => m.DiscountTitle == offer.Title).ToList();

        var leather = cards.Single(m => m.ProductId == c.Leather.Id);
        // Leather's price of 100,000 less 10 percent gives 90,000 and a saving of 10,000,
        // formatted with thousands separators.
        Assert.Equal(("100,000", "90,000", "10,000", 10d), (leather.ProductPrice, leather.ProductPriceDiscount, leather.PriceDiscount, leather.PercentDiscount));
        // The card shows Leather's first picture as jpg and webp and the favorite flag from the
        // saved row. The end date is formatted as MM/dd/yyyy HH:mm:ss.
        Assert.Equal(("/img/leather-1.jpg", "/img/leather-1.webp", true, "01/02/2030 20:30:00"), (leather.Pictures, leather.PicturesWebP, leather.Favorite, leather.ToDateTime));
        var trainer = cards.Single(m => m.ProductId == c.Trainer.Id);
        // Trainer has no picture, so the logo is used, and its section title is Sport's.
        Assert.Equal(("/img/logo.png", false, c.Sport.Title), (trainer.Pictures, trainer.Favorite, trainer.Section));
        // The section link yields one card that has no product.
        Assert.Single(cards, m => m.ProductId == null && m.SectionId == c.Sport.Id);
        // A product with no section gets no card, even though it is linked directly.
        Assert.DoesNotContain(cards, m => m.ProductId == loose.Id);
        // With 2 as the second argument, exactly two cards come back.
        Assert.Equal(2, products.DiscountWonderfulProduct(SignedIn(0), 2).Count);
    }
}
