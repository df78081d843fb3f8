/*
 * Runs the discount service against a real database and checks which discount wins, usually by
 * title. Add and AddUser save each seeded row at once. Add starts from an active, visible,
 * all-user discount with a 10 percent cut, valid from a day ago to a day ahead, and its optional
 * callback changes fields before the save. The assertions show several rules: a lower Priority
 * wins, a matching code returns the coded discount ahead of code-less ones, and minimum count and
 * price are strict on live lookups. Re-checks of discounts saved on a Shop are inclusive, and the
 * price helpers stop fixed cuts at zero.
 */
using System.Security.Claims;
using Domain;
using Models.User;

namespace ServiceLayer.Tests;

public class DiscountServiceTests(SiteFixture site) : SiteTest(site)
{
    /// <summary>
    /// The callback runs before Db.Add, so overrides and linked rows such as DiscountUser are
    /// stored by the same SaveChanges as the discount.
    /// </summary>
    private Discount Add(Discount.TheType type, string title, int priority, Action<Discount> set = null)
    {
        var discount = new Discount
        {
            Type = (int)type, Title = title, CodeDiscount = "", Priority = priority, PercentDiscount = 10,
            FromDateTime = DateTimeOffset.UtcNow.AddDays(-1), ToDateTime = DateTimeOffset.UtcNow.AddDays(1),
            Active = true, AllUser = true, ShowOnProduct = true
        };
        set?.Invoke(discount);
        Db.Add(discount);
        Db.SaveChanges();
        return discount;
    }

    private User AddUser(bool colleague = false)
    {
        var user = new User { Mobile = NewMobile(), Active = true, Colleague = colleague };
        Db.Add(user);
        Db.SaveChanges();
        return user;
    }

    [Fact]
    public void OrderDiscountPicksLowestPriorityForUserCodeAndRange()
    {
        var discounts = Get<IDiscountService>();
        // Six hex characters from a fresh GUID tag this run's titles and code, so title assertions
        // point at rows made here and not at rows other tests left in the shared database.
        var run = Guid.NewGuid().ToString("N")[..6];
        // Priority 0 would win every code-less lookup, but with ShowOnProduct off the assertions
        // below never return it. That leaves the visible "Open" at priority 5 as the fallback.
        Add(Discount.TheType.Factor, "Hidden " + run, 0, d => d.ShowOnProduct = false);
        Add(Discount.TheType.Factor, "Open " + run, 5);
        // Priority 1 beats every other code-less row here, so a ToDateTime one minute in the past
        // is all that keeps it out of the results.
        Add(Discount.TheType.Factor, "Expired " + run, 1, d => d.ToDateTime = DateTimeOffset.UtcNow.AddMinutes(-1));
        Add(Discount.TheType.Factor, "Trade " + run, 2, d => d.JustColleague = true);
        var user = AddUser();
        // With AllUser off, the single DiscountUser row limits this discount to that one user.
        Add(Discount.TheType.Factor, "Personal " + run, 3, d => { d.AllUser = false; d.DiscountUser = [new DiscountUser { UserId = user.Id }]; });
        var coded = Add(Discount.TheType.Factor, "Coded " + run, 9, d => { d.CodeDiscount = "C" + run; d.MinPrice = 1000; d.MinCount = 2; d.ShowOnProduct = false; });

        // Trace: with colleague true and no user, Hidden and Expired drop out and Personal needs
        // its user. Trade at priority 2 then beats Open at 5.
        Assert.Equal("Trade " + run, discounts.DiscountFactor(0, 0, userId: 0, colleague: true).Title);
        // SignedIn builds a principal for this user, who is not a colleague. Trade drops out, and
        // Personal at 3 beats Open at 5.
        Assert.Equal("Personal " + run, discounts.DiscountFactor(0, 0, SignedIn(user.Id)).Title);
        // A new user linked to no discount is left with only the general Open discount.
        Assert.Equal("Open " + run, discounts.DiscountFactor(1, AddUser().Id, false).Title);
        // Count 3 and price 1001 pass MinCount 2 and MinPrice 1000, and the code matches. So Coded
        // is returned despite its priority of 9 and its hidden flag.
        Assert.Equal("Coded " + run, discounts.DiscountFactor(3, 1001, discountCode: coded.CodeDiscount).Title);
        // A count of 2, equal to MinCount 2, is refused, and the next line refuses a price of
        // 1000, equal to MinPrice. Both minima are therefore strict, and the result is null rather
        // than a code-less discount.
        Assert.Null(discounts.DiscountFactor(2, 1001, discountCode: coded.CodeDiscount));
        Assert.Null(discounts.DiscountFactor(3, 1000, discountCode: coded.CodeDiscount));
    }

    [Fact]
    public void DisposableCodeIsRefusedOnceAnotherPaidOrderUsedIt()
    {
        var discounts = Get<IDiscountService>();
        var user = AddUser();
        var code = "ONCE" + user.Id;
        Add(Discount.TheType.Factor, "Once", 0, d => { d.CodeDiscount = code; d.Disposable = true; });
        Add(Discount.TheType.ShopSend, "Ship once", 0, d => { d.CodeDiscount = code; d.Disposable = true; d.AllProduct = true; });
        // With status 50, this shop counts as a paid order that already carries the code on both
        // its factor discount and its shipping discount.
        var shop = new Shop { UserId = user.Id, Status = 50, DiscountFactor = new ShopFactorDiscount { CodeDiscount = code }, DiscountSend = new ShopSendDiscount { CodeDiscount = code } };
        Db.Add(shop);
        Db.SaveChanges();

        // With no shopId given, the status-50 shop's earlier use blocks the code.
        Assert.Null(discounts.DiscountFactor(1, 10, discountCode: code, userId: user.Id));
        // Passing that same shop's id lets the code through, so an order's own use does not count
        // against it.
        Assert.NotNull(discounts.DiscountFactor(1, 10, shopId: shop.Id, discountCode: code, userId: user.Id));
        Assert.Null(discounts.DiscountShopSend(4, 1, 10, discountCode: code, userId: user.Id));
        // After the shop moves to status 70 its use no longer counts, and both lookups succeed.
        shop.Status = 70;
        Db.SaveChanges();
        Assert.NotNull(discounts.DiscountFactor(1, 10, discountCode: code, userId: user.Id));
        Assert.NotNull(discounts.DiscountShopSend(4, 1, 10, discountCode: code, userId: user.Id));
    }

    [Fact]
    public void DisposableCodeIsRefusedWhenAnUnpaidOrderUsedItBeforeThePaidOne()
    {
        var c = new Catalog(Db);
        var discounts = Get<IDiscountService>();
        var user = AddUser();
        var code = "TWICE" + user.Id;
        Add(Discount.TheType.Factor, "Once", 0, d => { d.CodeDiscount = code; d.Disposable = true; d.ShowOnProduct = false; });
        Add(Discount.TheType.ShopSend, "Ship once", 0, d => { d.CodeDiscount = code; d.Disposable = true; d.ShowOnProduct = false; d.AllProduct = true; });
        Add(Discount.TheType.Product, "Line once", 0, d => { d.CodeDiscount = code; d.Disposable = true; d.ShowOnProduct = false; d.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }]; });
        // Saving inside the loop stores the status-0 shop before the status-50 one. Each shop
        // carries the code on its factor, shipping and product-line discounts.
        foreach (var status in new[] { 0, 50 })
        {
            Db.Add(new Shop { UserId = user.Id, Status = status, DiscountFactor = new ShopFactorDiscount { CodeDiscount = code }, DiscountSend = new ShopSendDiscount { CodeDiscount = code },
                ShopProduct = [new ShopProduct { Discount = new ShopProductDiscount { CodeDiscount = code } }] });
            Db.SaveChanges();
        }

        // While these two shops hold the code, all three discount kinds are refused for this user.
        Assert.Null(discounts.DiscountFactor(1, 10, discountCode: code, userId: user.Id));
        Assert.Null(discounts.DiscountShopSend(4, 1, 10, discountCode: code, userId: user.Id));
        Assert.Null(discounts.DiscountProduct(0, code, user.Id, productId: c.Leather.Id));
    }

    [Fact]
    public void ShippingDiscountMatchesTheShippingMethodAndRange()
    {
        var discounts = Get<IDiscountService>();
        var run = Guid.NewGuid().ToString("N")[..6];
        // A random shipping method id that other tests will not link, so "Post" can only match
        // through this id.
        var method = Random.Shared.Next(100000, 999999);
        Add(Discount.TheType.ShopSend, "Any method " + run, 4, d => d.AllProduct = true);
        Add(Discount.TheType.ShopSend, "Post " + run, 1, d => { d.DiscountShopSend = [new DiscountShopSend { ShopSendId = method }]; d.MinPrice = 500; });

        // The method matches and 501 passes MinPrice 500, so Post at priority 1 beats Any method
        // at priority 4.
        Assert.Equal("Post " + run, discounts.DiscountShopSend(method, 1, 501).Title);
        // A price of 500 fails the strict MinPrice, which leaves the AllProduct discount.
        Assert.Equal("Any method " + run, discounts.DiscountShopSend(method, 1, 500).Title);
        // A different method leaves only the AllProduct discount, and the same holds for a
        // signed-in user.
        Assert.Equal("Any method " + run, discounts.DiscountShopSend(method + 1, 1, 501, SignedIn(AddUser().Id)).Title);
        Assert.Equal("Post " + run, discounts.DiscountShopSend(1, 0, AddUser().Id, false).Title);
    }

    [Fact]
    public void ProductDiscountComesFromTheProductItsSectionsOrACode()
    {
        var c = new Catalog(Db);
        var discounts = Get<IDiscountService>();
        Add(Discount.TheType.Product, "On leather", 5, d => d.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }]);
        Add(Discount.TheType.Product, "On root section", 3, d => d.DiscountSection = [new DiscountSection { ProductSectionId = c.Root.Id }]);
        Add(Discount.TheType.Product, "Cheap only", 1, d => { d.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }]; d.MaxPrice = 950_000; });
        Add(Discount.TheType.Product, "Bulk", 0, d => { d.DiscountProduct = [new DiscountProduct { ProductId = c.Trainer.Id }]; d.MinCount = 2; });
        Add(Discount.TheType.Product, "Code", 0, d => { d.CodeDiscount = "P" + c.Leather.Id; d.DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }]; d.ShowOnProduct = false; });

        // With no code, the root section discount at priority 3 beats the product-linked one at 5.
        // Neither Cheap only nor Code is chosen on this path.
        Assert.Equal("On root section", discounts.DiscountProduct(0, false, 0, "", c.Leather.Id).Title);
        Assert.Equal("Cheap only", discounts.DiscountProduct(AddUser(true).Id, true, 1, c.Leather.Id).Title);
        // Looked up through its price id, Trainer gets the section discount rather than Bulk.
        Assert.Equal("On root section", discounts.DiscountProduct(0, false, 1, 0, c.PriceId(c.Trainer)).Title);
        Assert.Equal("Bulk", discounts.DiscountProduct(SignedIn(AddUser().Id), productId: c.Trainer.Id).Title);
        // The matching code selects the Code discount, even though it is hidden.
        Assert.Equal("Code", discounts.DiscountProduct(0, "P" + c.Leather.Id, productId: c.Leather.Id).Title);
        // Secret gets no discount from any of these rows.
        Assert.Null(discounts.DiscountProduct(0, false, 0, "", c.Secret.Id));
    }

    [Fact]
    public void ProductDiscountLeavesOutCodeOnlySectionDiscountsAndProductsWithoutASection()
    {
        var c = new Catalog(Db);
        var discounts = Get<IDiscountService>();
        // This section discount can only be reached with its code, so the code-less lookup below
        // must skip it.
        Add(Discount.TheType.Product, "Section code", 0, d => { d.CodeDiscount = "S" + c.Root.Id; d.ShowOnProduct = false; d.DiscountSection = [new DiscountSection { ProductSectionId = c.Root.Id }]; });
        // A product that has pricing but is linked to no section.
        var loose = new Product { Title = "Loose", TitleLink = "loose", Tags = "", TextIntro = "", Show = true, ProductPricing = [new ProductPricing { Title = "Standard", Show = true, Pricing = 1000 }] };
        Db.Add(loose);
        Db.SaveChanges();

        // Without the code, Leather gets nothing from the section's code-only discount, and the
        // product with no section gets nothing at all.
        Assert.Null(discounts.DiscountProduct(0, false, 0, "", c.Leather.Id));
        Assert.Null(discounts.DiscountProduct(0, false, 0, "", loose.Id));
    }

    [Fact]
    public void SavedDiscountsAreRecheckedInclusively()
    {
        var discounts = Get<IDiscountService>();
        // The copies saved on the shop carry their own limits. The factor has MinPrice 100 and
        // MinCount 2, the shipping discount has MaxPrice 1000 and a code, and the product line has
        // MinCount 1 and MaxNumber 3.
        var shop = new Shop
        {
            DiscountFactor = new ShopFactorDiscount { Title = "F", Percent = 5, MinPrice = 100, MinCount = 2 },
            DiscountSend = new ShopSendDiscount { Title = "S", CodeDiscount = "SEND", Price = 300, MaxPrice = 1000 },
            ShopProduct = [new ShopProduct { Discount = new ShopProductDiscount { Title = "P", Percent = 15, MaxNumber = 3, MinCount = 1 } }]
        };
        Db.Add(shop);
        Db.SaveChanges();
        var line = shop.ShopProduct.Single().Id;

        // Count 2 and price 100 equal the saved minima and still pass, so these re-checks are
        // inclusive. The saved Percent comes back as PercentDiscount.
        Assert.Equal((5d, 2), (discounts.FDiscountFactorAgain(2, 100, shop.Id).PercentDiscount, discounts.FDiscountFactorAgain(2, 100, shop.Id).MinCount));
        Assert.Null(discounts.FDiscountFactorAgain(1, 100, shop.Id));
        // A price of 1000, equal to MaxPrice, passes and returns the saved Price as PriceDiscount;
        // a price of 1001 is refused.
        Assert.Equal(300, discounts.FDiscountShopSendAgain(1, 1000, shop.Id).PriceDiscount);
        Assert.Null(discounts.FDiscountShopSendAgain(1, 1001, shop.Id));
        // Once its code is cleared, the saved shipping discount is no longer returned, even within
        // range.
        shop.DiscountSend.CodeDiscount = null;
        Db.SaveChanges();
        Assert.Null(discounts.FDiscountShopSendAgain(1, 1000, shop.Id));
        Assert.Equal((15d, 3), (discounts.DiscountProductAgain(1, 5, line).PercentDiscount, discounts.DiscountProductAgain(1, 5, line).MaxNumber));
        // A count of 0 falls below MinCount 1.
        Assert.Null(discounts.DiscountProductAgain(0, 5, line));
    }

    [Fact]
    public void DatesWithALocalOffsetAreStoredAndComparedAsTheSameInstant()
    {
        var tehran = TimeSpan.FromHours(3.5);
        var from = new DateTimeOffset(2026, 3, 21, 9, 0, 0, tehran);
        var discount = Add(Discount.TheType.Factor, "Nowruz", 0, d => (d.FromDateTime, d.ToDateTime) = (from, from.AddDays(13)));
        // Clearing the change tracker makes the next query load the row from the database instead
        // of returning the tracked instance.
        Db.ChangeTracker.Clear();

        // The filter bounds are the exact start and one minute before the end. The row matches
        // only if the +03:30 values are compared as instants.
        var found = Db.Discount.Single(d => d.Id == discount.Id && d.FromDateTime <= from && d.ToDateTime > from.AddDays(13).AddMinutes(-1));
        // DateTimeOffset equality compares instants, and the offset check shows the value comes
        // back in UTC.
        Assert.Equal((from, TimeSpan.Zero), (found.FromDateTime.Value, found.FromDateTime.Value.Offset));
        // No row matches a start strictly before the saved one, so storage neither lost nor gained
        // hours.
        Assert.False(Db.Discount.Any(d => d.Id == discount.Id && d.FromDateTime < from));
    }

    [Fact]
    public void PriceArithmetic()
    {
        var discounts = Get<IDiscountService>();
        // A 20 percent cut and a fixed 100 apply together to a price of 1000. They are capped at
        // 250 per unit and apply to at most 2 units.
        var capped = new DiscountUserModel { PercentDiscount = 20, PriceDiscount = 100, MaxAmount = 250, MaxNumber = 2 };

        // Trace: 20 percent of 1000 is 200, plus 100 gives 300, capped to 250. The fixed part
        // shrinks to 50, which leaves a price of 750.
        var first = discounts.ProductDetails(1000, capped);
        Assert.Equal((750L, 20d, 50L, 250L), (first.PriceEnd, first.PercentDiscount, first.PriceDiscount, first.PriceDiscountTotal));
        // For 5 units only 2 get the cut: 2 × 750 + 3 × 1000 = 4500. That is a saving of 500,
        // which is 25 percent of the 2000 the two discounted units cost.
        var total = discounts.ProductDetailsTotal(1000, capped, 5);
        Assert.Equal((1500L + 3000L, 500L, 25d), (total.PriceEndAll, total.PriceDiscountEndAll, total.PercentDiscountTotal));
        Assert.Equal(4500L, discounts.ProductDetailsTotalLong(1000, capped, 5));
        var display = discounts.ProductDetailsDisplay(1000, capped);
        Assert.Equal((750L, 250L, 25d), (display.PriceEnd, display.PriceDiscountTotal, display.PercentDiscountTotal));

        // A fixed cut of 1500 on a price of 1000 is clamped to the price, giving an end price of
        // 0, a discount of 1000 and 100 percent.
        var pricing = discounts.ProductPricingDiscount(0, 1500, 1000);
        Assert.Equal((0L, 1000L, 100d), (pricing.PriceEnd, pricing.PriceDiscount, pricing.PercentDiscount));
        Assert.Equal((850L, 15d), (discounts.ProductPricingDiscount(15, 99, 1000).PriceEnd, discounts.ProductPricingDiscount(15, 99, 1000).PercentDiscount));
        Assert.Equal("85", discounts.PricingDiscount(15, 100, 1000));
        Assert.Equal("80", discounts.PricingDiscount(0, 100, 1000, 2));
        Assert.Equal(0L, discounts.PricingDiscountLong(0, 1200, 1000));
        // 800 matches 1000 minus the fixed 100 for each of 2 units.
        Assert.Equal(800L, discounts.PricingDiscountLong(0, 100, 1000, 2));
        // Trace: 720 plus 80 gives 800 after the percent cut, and 800 / 0.9 recovers the price
        // before the 10 percent. Subtracting 800 and adding the fixed 80 gives a total saving of
        // about 168.9.
        Assert.Equal(80 + 800 / 0.9 - 800, discounts.PriceDiscountAll(720, 80, 10), 6);
        // 100 out of 800 is 12.5 percent.
        Assert.Equal(12.5d, discounts.PercentDiscountAll(800, 100));
    }

    [Fact]
    public void UndiscountedTotalsCoverEveryUnitAndFixedDiscountsStopAtZero()
    {
        var discounts = Get<IDiscountService>();

        // 3 units fall short of MinCount 5, so no unit is discounted and the total is the full 3 ×
        // 1000.
        Assert.Equal(3000L, discounts.ProductDetailsTotalLong(1000, new DiscountUserModel { PercentDiscount = 10, MinCount = 5 }, 3));
        // 1000 minus 600 for each of 2 units would be negative, so the result stops at 0.
        Assert.Equal(0L, discounts.PricingDiscountLong(0, 600, 1000, 2));
    }
}
