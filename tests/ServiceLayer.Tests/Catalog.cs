using DataLayer;
using Domain;

namespace ServiceLayer.Tests;

/// <summary>
/// A small shop for one test: sections Root > Bags > Sport and Hidden > Inner, and products in
/// stock, for pre-sale, sold out and under the hidden branch.
/// </summary>
public class Catalog
{
    public ProductSection Root, Bags, Sport, Hidden, Inner;
    public Product Leather, Trainer, SoldOut, Secret;

    public Catalog(DbContextSite db)
    {
        // A per-run suffix keeps titles and title links unique in a database other tests also
        // fill.
        var run = Guid.NewGuid().ToString("N")[..6];
        Root = new ProductSection { Title = "Root " + run, Show = true, Priority = 1 };
        Bags = new ProductSection { Title = "Bags " + run, Show = true, Priority = 2, Parent = Root };
        Sport = new ProductSection { Title = "Sport " + run, Show = true, Priority = 3, Parent = Bags };
        Hidden = new ProductSection { Title = "Hidden " + run, Show = false, Priority = 4, Parent = Root };
        Inner = new ProductSection { Title = "Inner " + run, Show = true, Priority = 5, Parent = Hidden };
        // Stock: Leather 5, Trainer 0 but pre-sale, SoldOut 0 and not pre-sale. Secret has 3 but
        // sits under Hidden, whose Show is false.
        Leather = Product("Leather Bag " + run, Bags, 5, false, 1_000_000, 900_000, sold: 10, displayed: 50, orderView: 3);
        Leather.Suggestion = true;
        Leather.Tags = "handbag";
        Leather.TextIntro = "Handmade in Tabriz";
        Leather.ProductValues = [new ProductValues { Value = "Brown" }];
        // These are listed out of priority order; the cart expects leather-1, priority 1.
        Leather.ProductPictures = [new ProductPictures { Pictures = "/img/leather-2.jpg", Priority = 2 }, new ProductPictures { Pictures = "/img/leather-1.jpg", Priority = 1 }];
        Trainer = Product("Trainer Bag " + run, Sport, 0, true, 400_000, 350_000, sold: 20, displayed: 5, orderView: 2);
        SoldOut = Product("Sold Out Bag " + run, Bags, 0, false, 300_000, 250_000, sold: 1, displayed: 1, orderView: 1);
        Secret = Product("Secret Bag " + run, Inner, 3, false, 200_000, 150_000, sold: 0, displayed: 0, orderView: 4);
        db.AddRange(Leather, Trainer, SoldOut, Secret);
        db.SaveChanges();
    }

    private static Product Product(string title, ProductSection section, int number, bool preSell, long price, long colleaguePrice,
        int sold, int displayed, int orderView)
    {
        // DateTimeDisplayed lies orderView days back, so a higher orderView means an older date.
        return new Product
        {
            Title = title, TitleLink = title.ToLower().Replace(' ', '-'), Tags = "", TextIntro = "", Show = true, ProductSection = section,
            Sold = sold, Displayed = displayed, OrderView = orderView, DateTimeDisplayed = DateTimeOffset.UtcNow.AddDays(-orderView),
            ProductPricing = [new ProductPricing { Title = "Standard", Show = true, Number = number, PreSell = preSell, Pricing = price, PricingColleague = colleaguePrice }]
        };
    }

    /// <summary>
    /// Each product has exactly one pricing, and its Id is set only after SaveChanges.
    /// </summary>
    public int PriceId(Product product) => product.ProductPricing.First().Id;

    /// <summary>
    /// Keeps only this catalog's products, in the order given, since the database holds other
    /// tests' rows.
    /// </summary>
    public int[] Mine(IEnumerable<Product> products) =>
        [.. products.Select(c => c.Id).Where(c => c == Leather.Id || c == Trainer.Id || c == SoldOut.Id || c == Secret.Id)];
}
