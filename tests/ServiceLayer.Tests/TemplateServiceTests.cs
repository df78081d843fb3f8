/*
 * Checks the template service, which turns products, product groups and articles into PostModel
 * cards in five layouts and places item pictures into text. It also checks the style and script
 * service that writes the site files. Each test inserts its own rows through Db and calls the
 * services from the test scope, and Catalog supplies the Leather and Trainer products used
 * throughout.
 */
using Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;

namespace ServiceLayer.Tests;

public class TemplateServiceTests(SiteFixture site) : SiteTest(site)
{
    /// <summary>
    /// Loads products through the products service with the -FP1 filter, then keeps only the two
    /// catalog products, ordered by id.
    /// </summary>
    private List<Product> Products(Catalog c) =>
        Get<IProductsService>().AllInclude("-FP1", "").Where(p => p.Id == c.Leather.Id || p.Id == c.Trainer.Id).OrderBy(p => p.Id).ToList();

    [Fact]
    public void ProductCardsInEveryLayoutCarryTitleLinkPriceAndPictureOrLogo()
    {
        var c = new Catalog(Db);
        // Leather gets its own page while Trainer sits in a group, so the two cards cover both the
        // product link and the group link.
        c.Leather.DedicatedPage = true;
        var group = new GroupProduct { Title = "Sport Bags", TitleEn = "Sport Bags", Order = 1, ProductIdTemp = [new ProductIdTemp { ProductId = c.Trainer.Id }] };
        Db.Add(group);
        Db.SaveChanges();
        var templates = Get<ITemplateService>();
        var layouts = new Func<IList<Product>, IList<PostModel>>[]
        {
            list => templates.ProductFillNotPic(list, false, "h3", new DefaultHttpContext()),
            list => templates.ProductFillSinglePic(list, false, "h3", new DefaultHttpContext(), orderPicture: 5),
            list => templates.ProductFillMultiPic(list, false, "h3", new DefaultHttpContext(), orderPicture: 5),
            list => templates.ProductFillTextIntro(list, false, "h3", new DefaultHttpContext(), orderPicture: 5),
            list => templates.ProductFillTextLong(list, false, "h3", new DefaultHttpContext(), orderPicture: 5)
        };

        foreach (var layout in layouts)
        {
            var cards = layout(Products(c));
            Assert.Equal(2, cards.Count);
            var leather = cards.Single(m => m.Id == c.Leather.Id);
            Assert.Contains(c.Leather.Title, leather.Title);
            Assert.StartsWith("<h3 ", leather.Title);
            // A product with its own page links by id and TitleLink. Trainer's card instead links
            // to its group, whose title becomes the lowercase, hyphenated sport-bags.
            Assert.Equal("/product?id=" + c.Leather.Id + "&title=" + c.Leather.TitleLink, leather.Link);
            Assert.Equal((c.Bags.Title, c.Bags.Id), (leather.Section, leather.SectionId));
            Assert.Equal("/groupproduct?id=" + group.Id + "&title=sport-bags", cards.Single(m => m.Id == c.Trainer.Id).Link);
            // The price may sit in Price or among the price options depending on the layout, so
            // both are joined before searching.
            Assert.Contains("100,000", leather.Price + string.Join(",", leather.ProductPricing?.Select(p => p.Pricing) ?? []));
        }

        // orderPicture 5 picks leather-2 with a WebP file of the same name. Trainer has no
        // pictures and falls back to the logo, and without orderPicture the first picture is used.
        var single = templates.ProductFillSinglePic(Products(c), false, "", new DefaultHttpContext(), orderPicture: 5);
        Assert.Equal(("/img/leather-2.jpg", "/img/leather-2.webp"), (single.Single(m => m.Id == c.Leather.Id).Pictures, single.Single(m => m.Id == c.Leather.Id).PicturesWebP));
        Assert.Equal("/img/logo.png", single.Single(m => m.Id == c.Trainer.Id).Pictures);
        var first = templates.ProductFillSinglePic(Products(c), false, "", new DefaultHttpContext());
        Assert.Equal("/img/leather-1.jpg", first.Single(m => m.Id == c.Leather.Id).Pictures);
    }

    [Fact]
    public void PriceOptionsShowTheirOwnStatusAndPreSaleCardsTakeThePreSalePrice()
    {
        var c = new Catalog(Db);
        // Adds a second price option with Status 1, so the Leather card lists two options, each
        // showing its own availability text.
        c.Leather.ProductPricing.Add(new ProductPricing { Title = "Large", Show = true, Priority = 1, Status = 1, Pricing = 1_200_000 });
        Db.SaveChanges();
        var templates = Get<ITemplateService>();
        var layouts = new Func<string, IList<PostModel>>[]
        {
            filter => templates.ProductFillNotPic(Products(c), false, "", new DefaultHttpContext(), filter: filter),
            filter => templates.ProductFillSinglePic(Products(c), false, "", new DefaultHttpContext(), filter: filter),
            filter => templates.ProductFillMultiPic(Products(c), false, "", new DefaultHttpContext(), filter: filter),
            filter => templates.ProductFillTextIntro(Products(c), false, "", new DefaultHttpContext(), filter: filter),
            filter => templates.ProductFillTextLong(Products(c), false, "", new DefaultHttpContext(), filter: filter)
        };

        foreach (var layout in layouts)
        {
            Assert.Equal(["موجود", "ناموجود"], layout("-FP1").Single(m => m.Id == c.Leather.Id).ProductPricing.Select(p => p.Status));
            // With the -FP3 filter, Trainer's card shows 40,000 as its price in every layout.
            Assert.Equal("40,000", layout("-FP3").Single(m => m.Id == c.Trainer.Id).Price);
        }
    }

    [Fact]
    public void GroupAndArticleCardsInEveryLayout()
    {
        var templates = Get<ITemplateService>();
        var section = new ContentSection { Title = "Guides", Show = true };
        // One group has two pictures and an image in its text. The other has a Url and no text,
        // which covers the custom-link and logo fallbacks.
        var withPictures = new GroupProduct { Title = "Travel Set", TitleEn = "Travel Set", Text = "<p>Pack light</p><img src='/a.jpg'>", TextIntro = "Pack light", Show = true,
            GroupProductPictures = [new GroupProductPictures { Pictures = "/img/set-1.jpg", Priority = 1 }, new GroupProductPictures { Pictures = "/img/set-2.jpg", Priority = 2 }] };
        var bare = new GroupProduct { Title = "Bare Set", Url = "bare-set", Text = "", TextIntro = "", Show = true };
        var article = new Content { Title = "Tom's Packing Guide", TitleShort = "Packing", TitleLink = "packing-guide", Text = "line one\nline two<img src='/b.jpg'>", TextIntro = "How to pack",
            Show = true, ContentSection = section, DateTimeDisplayed = new DateTimeOffset(2026, 12, 14, 10, 0, 0, TimeSpan.Zero),
            ContentPictures = [new ContentPictures { Pictures = "/img/guide.jpg", Priority = 1 }] };
        var plain = new Content { Title = "No Pictures", TitleShort = "None", Text = "", TextIntro = "", Show = true, ContentSection = section };
        Db.AddRange(withPictures, bare, article, plain);
        Db.SaveChanges();
        var groups = Db.GroupProduct.Include(g => g.GroupProductRated).Where(g => g.Id == withPictures.Id || g.Id == bare.Id).OrderBy(g => g.Id).ToList();
        var contents = Db.Content.Include(a => a.ContentSection).Include(a => a.ContentRated).Where(a => a.Id == article.Id || a.Id == plain.Id).OrderBy(a => a.Id).ToList();

        foreach (var cards in new[]
                 {
                     templates.GroupProductFillNotPic(groups, "h2"), templates.GroupProductFillSinglePic(groups, "h2", 3), templates.GroupProductFillMultiPic(groups, "h2", 3),
                     templates.GroupProductFillTextIntro(groups, "h2", 3), templates.GroupProductFillTextLong(groups, "h2", 3)
                 })
        {
            // A group without a Url links by id and a slug of its title, while a set Url becomes
            // the link after a leading slash.
            Assert.Equal(["/groupproduct?id=" + withPictures.Id + "&title=travel-set", "/bare-set"], cards.Select(m => m.Link));
            Assert.Contains("Travel Set", cards[0].Title);
        }
        // With 3, the single-picture card takes set-2, and the bare group falls back to the logo.
        Assert.Equal(("/img/set-2.jpg", "/img/logo.png"), (templates.GroupProductFillSinglePic(groups, "", 3)[0].Pictures, templates.GroupProductFillSinglePic(groups, "", 3)[1].Pictures));
        // The long-text layout strips img tags from the group text.
        Assert.DoesNotContain("<img", templates.GroupProductFillTextLong(groups, "", 0)[0].Details);

        foreach (var cards in new[]
                 {
                     templates.ContentFillNotPic(contents, "h2"), templates.ContentFillSinglePic(contents, "h2", 2), templates.ContentFillMultiPic(contents, "h2", 2),
                     templates.ContentFillTextIntro(contents, "h2", 2), templates.ContentFillTextLong(contents, "h2", 2)
                 })
        {
            Assert.Equal(2, cards.Count);
            Assert.Equal(section.Title, cards[0].Section);
            Assert.Contains("Packing", cards[0].Title);
            // The full title goes into a title attribute, with the apostrophe HTML-encoded.
            Assert.Contains("title='Tom&#39;s Packing Guide'", cards[0].Title);
        }
        // Details show the display date with its weekday in the Persian calendar.
        Assert.Equal("دوشنبه 23 آذر 1405", templates.ContentFillSinglePic(contents, "", 2)[0].Details);
        Assert.Equal("How to pack", templates.ContentFillTextIntro(contents, "", 2)[0].Details);
        Assert.Equal(("/img/guide.jpg", "/img/logo.png"), (templates.ContentFillSinglePic(contents, "", 2)[0].Pictures, templates.ContentFillSinglePic(contents, "", 2)[1].Pictures));
        // Long text turns newlines into <br> and drops the embedded image.
        Assert.Equal("line one<br>line two", templates.ContentFillTextLong(contents, "", 0)[0].Details);
    }

    [Fact]
    public void PicturesOfOneItemArePlacedIntoText()
    {
        var templates = Get<ITemplateService>();
        var product = new Product { Title = "Bag", ProductPictures = [new ProductPictures { Title = "Side", Pictures = "/img/side.jpg", Priority = 2 }, new ProductPictures { Title = "Front", Pictures = "/img/front.jpg", Priority = 1 }] };
        var article = new Content { Title = "Guide", ContentPictures = [new ContentPictures { Title = "Clip", Video = "/v/clip.mp4", Priority = 1 }] };
        Db.AddRange(product, article);
        Db.SaveChanges();

        var pictures = templates.TemplatePicturesToText(pId: product.Id);
        // Pictures come back sorted by Priority rather than insertion order, and the WebP path
        // swaps the file extension.
        Assert.Equal(["Front", "Side"], pictures.Select(p => p.Title));
        Assert.Equal("/img/front.webp", pictures[0].PicturesWebP);
        // An unknown group id yields an empty list, and an article's video comes through in Video.
        Assert.Empty(templates.TemplatePicturesToText(gId: 999999));
        Assert.Equal("/v/clip.mp4", templates.TemplatePicturesToText(cId: article.Id).Single().Video);

        // [picN] takes the Nth picture of the list, counting from 1, so [pic2] is Side. [pic3] has
        // no picture and stays as written.
        var text = templates.TemplateTextConvert("<p>Look:</p>[pic2] and [pic1] [pic3]", pictures, "pic-box");
        Assert.Equal("<p>Look:</p><div class='pic-box'><picture><source srcset='/img/side.webp' type='image/webp'><img src='/img/side.jpg' alt='Side'></picture></div> and " +
                     "<div class='pic-box'><picture><source srcset='/img/front.webp' type='image/webp'><img src='/img/front.jpg' alt='Front'></picture></div> [pic3]", text);
    }

    [Fact]
    public void SiteScriptAndStyleFilesAreWrittenPlainAndMinified()
    {
        // Falls back to wwwroot under the content root when the host has no web root.
        var webRoot = Get<IWebHostEnvironment>().WebRootPath ?? Path.Combine(Get<IWebHostEnvironment>().ContentRootPath, "wwwroot");
        Directory.CreateDirectory(Path.Combine(webRoot, "js"));
        // The library file is written first because the minified head script begins with its
        // content, as the StartsWith check below shows.
        File.WriteAllText(Path.Combine(webRoot, "js", "Ujquery.min.js"), "/*lib*/");
        Db.Add(new ScriptEditor { ScriptHead = "var  greeting = 'salam' ;", ScriptFoter = "console.log( 'foot' );" });
        Db.Add(new StyleEditor { Style = "body {  color : red ; }" });
        Db.SaveChanges();

        Get<IStyleScript>().CScript();
        Get<IStyleScript>().CStyle();

        // The plain head script is the editor text, a blank line, then a generated BodyLoad
        // function.
        Assert.StartsWith("var  greeting = 'salam' ;\r\n\r\nfunction BodyLoad()", File.ReadAllText(Path.Combine(webRoot, "js", "HScript.js")));
        // The minified file's name varies in the middle, so the newest match is read.
        var headMin = File.ReadAllText(Directory.GetFiles(Path.Combine(webRoot, "js"), "HScript.min.*.js").OrderBy(File.GetLastWriteTimeUtc).Last());
        Assert.StartsWith("/*lib*/\nfunction BodyLoad(){", headMin);
        Assert.Contains("var greeting=\"salam\"", headMin);
        Assert.StartsWith("console.log( 'foot' );", File.ReadAllText(Path.Combine(webRoot, "js", "FScript.js")));
        Assert.Equal("body {  color : red ; }", File.ReadAllText(Path.Combine(webRoot, "css", "Style.css")));
        // The plain file keeps the editor text unchanged, while the minified one drops spaces and
        // shortens red to #f00.
        Assert.Equal("body{color:#f00}", File.ReadAllText(Directory.GetFiles(Path.Combine(webRoot, "css"), "Style.min.*.css").OrderBy(File.GetLastWriteTimeUtc).Last()));
    }
}
