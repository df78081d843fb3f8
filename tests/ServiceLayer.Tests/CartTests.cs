using System.Security.Claims;
using Domain;
using Example;
using Microsoft.AspNetCore.Http;
using Models.User;

namespace ServiceLayer.Tests;

public class CartTests : SiteTest
{
    private readonly Browser _browser = new();

    public CartTests(SiteFixture site) : base(site)
    {
        // The row is added only when none exists, so repeated construction doesn't stack rows.
        // DisplayDetails below expects a 9% tax rate.
        if (!Db.ShopSettings.Any())
        {
            Db.Add(new ShopSettings { TaxRate = 9 });
            Db.SaveChanges();
        }
    }

    /// <summary>
    /// Each call is a new request to /cart on the same _browser, which supplies and keeps cookies,
    /// so a test's calls act as one browser. Passing a user signs the request in.
    /// </summary>
    private T Call<T>(Func<ICart, HttpContext, T> job, User user = null)
    {
        var context = _browser.Request(Site.App.Services, "/cart");
        if (user != null)
            SignedIn(user.Id, context);
        var result = job(context.Get<ICart>(), context);
        _browser.Keep(context);
        return result;
    }

    private static AddCartModel Add(int priceId, int number, int salesType = 1, string discount = null) => new()
    {
        PriceId = [priceId.ToString()], Number = [number.ToString()], Discount = [discount], SalesType = salesType
    };

    [Fact]
    public void VisitorsCartLivesInEncryptedCookies()
    {
        var c = new Catalog(Db);
        var leather = c.PriceId(c.Leather);

        Assert.False(Call((cart, context) => cart.CartStatus(context)));
        // Add answers "t" on success.
        Assert.Equal("t", Call((cart, context) => cart.Add(context, Add(leather, 2))));
        Assert.Equal("t", Call((cart, context) => cart.Add(context, Add(c.PriceId(c.Trainer), 1))));
        // After these three adds the cart holds leather alone, at 5 units. That is Leather's stock
        // in Catalog, not 9 or 2 + 9.
        Assert.Equal("t", Call((cart, context) => cart.Add(context, Add(leather, 9))));
        // The priceId cookie is URL-escaped ciphertext. Decrypted, it is the price ids, each
        // followed by '|'.
        Assert.Equal(leather + "|", Get<IProtectionProvider>().Decrypt(Uri.UnescapeDataString(_browser.Cookies["priceId"])));

        var display = Call((cart, context) => cart.Display(context, false));
        var line = Assert.Single(display.DisplayCartListModels);
        // Amount strings are one tenth of the long values: 5 × 1,000,000 = 5,000,000 shows as
        // "500,000". The picture is leather-1, priority 1, though it is listed second.
        Assert.Equal((leather, 5, "500,000", "/img/leather-1.jpg", "/img/leather-1.webp"), (line.PriceId, line.Number, line.Price, line.Pic, line.PicWebP));
        Assert.Equal((5, 5_000_000L, "500,000", 1), (display.Number, display.PriceEndLong, display.PriceEnd, display.SalesType));
        Assert.True(Call((cart, context) => cart.CartStatus(context)));
        Assert.Equal([(leather, 5)], Call((cart, context) => cart.Value(context)).CartValue.Select(v => (v.PriceId, v.Number)));

        Assert.Equal("t", Call((cart, context) => cart.Remove(context, 0)));
        Assert.Empty(Call((cart, context) => cart.Display(context, false)).DisplayCartListModels);
        Call((cart, context) => cart.Add(context, Add(leather, 1)));
        Assert.Equal("t", Call((cart, context) => cart.RemoveAll(context)));
        // RemoveAll deletes every cart cookie, not just the lines.
        Assert.Empty(_browser.Cookies);
    }

    [Fact]
    public void SignedInCartIsKeptInCartTempAndFollowsTheUserToAnotherBrowser()
    {
        var c = new Catalog(Db);
        var user = new User { Mobile = NewMobile(), Active = true, Colleague = true };
        Db.Add(user);
        Db.SaveChanges();

        Call((cart, context) => cart.Add(context, Add(c.PriceId(c.Trainer), 3, salesType: 2)), user);
        Assert.Equal(c.PriceId(c.Trainer) + "|", Db.CartTemp.Single(t => t.UserId == user.Id).PriceId);

        // Clearing cookies stands in for another browser. The cart must come back from CartTemp
        // and be written to cookies again.
        _browser.Cookies.Clear();
        var display = Call((cart, context) => cart.Display(context, true), user);
        // A colleague on sales type 2 pays the colleague price: 3 × 350,000 = 1,050,000.
        Assert.Equal((3, 1_050_000L, 2), (display.Number, display.PriceEndLong, display.SalesType));
        Assert.Contains("priceId", _browser.Cookies.Keys);
        Assert.Equal(3, Call((cart, context) => cart.Display(context, true), user).Number);

        Call((cart, context) => cart.RemoveAll(context), user);
        Assert.False(Db.CartTemp.Any(t => t.UserId == user.Id));
    }

    [Fact]
    public void DetailsApplyLineAndOrderDiscountsThenTaxes()
    {
        var c = new Catalog(Db);
        var window = (From: DateTimeOffset.UtcNow.AddDays(-1), To: DateTimeOffset.UtcNow.AddDays(1));
        Db.Add(new Discount { Type = (int)Discount.TheType.Product, Title = "Line", CodeDiscount = "L" + c.Leather.Id, PercentDiscount = 10, Active = true, AllUser = true, ShowOnProduct = true,
            FromDateTime = window.From, ToDateTime = window.To, DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }] });
        Db.Add(new Discount { Type = (int)Discount.TheType.Factor, Title = "Order", CodeDiscount = "F" + c.Leather.Id, PriceDiscount = 100_000, Active = true, AllUser = true,
            FromDateTime = window.From, ToDateTime = window.To });
        Db.SaveChanges();

        var details = Call((cart, context) => cart.DisplayDetails(context, false, new DisplayCartAddModel
        {
            PriceId = c.PriceId(c.Leather) + "|", Number = "2|", Discount = "L" + c.Leather.Id + "|", SalesType = 1, ShopDiscountCode = "F" + c.Leather.Id
        }));

        // 2 × 900,000 after the 10% line discount = 1,800,000, shown as "180,000".
        Assert.Equal("180,000", details.DisplayCartListModels.Single().PricingDiscount);
        // 1,800,000 − the 100,000 order discount = 1,700,000.
        Assert.Equal((1_700_000L, 100_000L, "F" + c.Leather.Id), (details.PriceEndLong, details.PriceDiscountTotalLong, details.DiscountCode));
        // Tax is 9% of 1,700,000 = 153,000 ("15,300"), the balance is 1,853,000, and 100,000 /
        // 1,800,000 ≈ 5.56%.
        Assert.Equal(("15,300", "185,300", "5.56"), (details.Taxes, details.FinancialBalance, details.PercentDiscountTotal));
    }

    [Fact]
    public void HalfPriceOnTwoUnitsIsKeptInTheTotal()
    {
        var c = new Catalog(Db);
        Db.Add(new Discount { Type = (int)Discount.TheType.Product, Title = "Half", CodeDiscount = "", PercentDiscount = 50, Active = true, AllUser = true, ShowOnProduct = true,
            FromDateTime = DateTimeOffset.UtcNow.AddDays(-1), ToDateTime = DateTimeOffset.UtcNow.AddDays(1), DiscountProduct = [new DiscountProduct { ProductId = c.Leather.Id }] });
        Db.SaveChanges();

        Call((cart, context) => cart.Add(context, Add(c.PriceId(c.Leather), 2)));
        // The 50% cut must apply to both units: 2 × 500,000 = 1,000,000.
        Assert.Equal(1_000_000L, Call((cart, context) => cart.Display(context, false)).PriceEndLong);
    }

    [Fact]
    public void CartWhoseOrderIsGoneStillDisplays()
    {
        var c = new Catalog(Db);
        var model = Add(c.PriceId(c.Leather), 1);
        // No order has this id, and display must still total the line.
        model.ShopId = int.MaxValue;

        Call((cart, context) => cart.Add(context, model));
        Assert.Equal(1_000_000L, Call((cart, context) => cart.Display(context, false)).PriceEndLong);
    }

    [Fact]
    public void LastInvoiceIdIsRememberedUntilRemoved()
    {
        // 0 means no invoice id is remembered.
        Assert.Equal(0, Call((cart, context) => cart.ValueFactorIdLast(context)));
        Assert.Equal("t", Call((cart, context) => cart.AddFactorIdLast(context, 42)));
        Assert.Equal(42, Call((cart, context) => cart.ValueFactorIdLast(context)));
        Assert.Equal("t", Call((cart, context) => cart.RemoveFactorIdLast(context)));
        Assert.Equal(0, Call((cart, context) => cart.ValueFactorIdLast(context)));
    }
}
