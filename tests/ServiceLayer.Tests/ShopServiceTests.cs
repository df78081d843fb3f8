/*
 * Drives the shop service against the class's shared database: shipping quotes, invoice
 * recalculation from the cart, stock deduction and return, automatic cancellation of stale unpaid
 * orders, staff notices and the open-order rule. The constructor seeds one ShopSettings row with
 * default SMS and mail connections only when none exists, so later instances reuse that row and
 * tests change it in place. Outgoing SMS, mail, Bale and push traffic lands in the stub servers
 * behind Outside, where the tests count it by recipient.
 */
using System.Security.Claims;
using Domain;
using Example;
using Microsoft.EntityFrameworkCore;
using Models.User;

namespace ServiceLayer.Tests;

public class ShopServiceTests : SiteTest
{
    private readonly ShopSettings _settings;

    public ShopServiceTests(SiteFixture site) : base(site)
    {
        // The TaxRate of 10 set below is the 10% tax checked in the recalculation test.
        _settings = Db.ShopSettings.FirstOrDefault();
        if (_settings == null)
        {
            _settings = new ShopSettings { TaxRate = 10, TimeInvoiceCancel = 30, SmsCancelAutomatic = true, SmsName = true, SalesStatus = 2, SalesStatusColleague = 1, LowStockOrder = 1 };
            Db.Add(_settings);
            Db.Add(new ConnectionsSms { Active = true, DefaultItem = true, Number = "3000", UserName = "shop", Password = "secret" });
            Db.Add(new ConnectionsMail { Active = true, DefaultItem = true, MailAddress = "shop@localhost", Password = "secret", Host = "localhost", Port = Outside.SmtpPort });
            Db.SaveChanges();
        }
    }

    private ShopSend AddShopSend(long priceDiscount = 0)
    {
        // The per-product cost applies above 2 products and the 1% invoice charge applies above
        // 1,000,000. Weight bands price 0–1000 g at 50,000 and 1001–5000 g at 80,000, with 5,000
        // for packaging.
        var send = new ShopSend { Title = "Post", CostPerProduct = 10_000, CostPerProductMoreThan = 2, PercentInvoiceAmount = 1, PercentInvoiceAmountMoreThan = 1_000_000, PriceDiscount = priceDiscount };
        Db.Add(send);
        Db.SaveChanges();
        Db.Add(new ShopSendCost { ShopSendId = send.Id, FromGrams = 0, ToGrams = 1000, Amount = 50_000 });
        Db.Add(new ShopSendCost { ShopSendId = send.Id, FromGrams = 1001, ToGrams = 5000, Amount = 80_000 });
        Db.Add(new ShopSendCostPackaging { ShopSendId = send.Id, FromGrams = 0, ToGrams = 5000, Amount = 5_000 });
        Db.SaveChanges();
        return send;
    }

    private User AddUser(bool colleague = false)
    {
        var user = new User { Mobile = NewMobile(), Mail = NewMobile() + "@localhost", FName = "Sara", LName = "Ahmadi", Active = true, Colleague = colleague };
        Db.Add(user);
        Db.SaveChanges();
        return user;
    }

    [Fact]
    public void ShippingQuoteAddsWeightProductAndInvoiceCostsThenDiscount()
    {
        var shop = Get<IShopService>();
        var send = AddShopSend();
        var user = AddUser();

        // Trace: 500 g gives 50,000, packaging adds 5,000, three products over the limit of 2 add
        // 3 × 10,000, and 1% of 2,000,000 adds 20,000, for 105,000. With no code the quote reports
        // |Default|.
        var quote = shop.FactorCalculationShopSend(send.Id, 500, 3, 2_000_000, SignedIn(user.Id), 0, "");
        Assert.Equal((105_000L, 105_000L, "|Default|"), (quote.PriceEndNotDiscount, quote.PriceEnd, quote.CodeDiscount));
        // 2000 g gives 80,000 plus 5,000 packaging. Two products and 900,000 stay under both
        // thresholds, so the total is 85,000.
        Assert.Equal(85_000L, shop.FactorCalculationShopSend(send.Id, 2000, 2, 900_000, SignedIn(user.Id), 0, "", user.Id, false).PriceEnd);

        Db.Add(new Discount { Type = (int)Discount.TheType.ShopSend, Title = "Free-ish", CodeDiscount = "S" + send.Id, PercentDiscount = 20, Active = true, AllUser = true,
            AllProduct = true, FromDateTime = DateTimeOffset.UtcNow.AddDays(-1), ToDateTime = DateTimeOffset.UtcNow.AddDays(1) });
        Db.SaveChanges();
        // The code's 20% takes 21,000 off 105,000, leaving 84,000.
        var coded = shop.FactorCalculationShopSend(send.Id, 500, 3, 2_000_000, SignedIn(user.Id), 0, "S" + send.Id);
        Assert.Equal((105_000L, 84_000L, 21_000L, "S" + send.Id), (coded.PriceEndNotDiscount, coded.PriceEnd, coded.PriceDiscountTotal, coded.CodeDiscount));
    }

    [Fact]
    public void RecalculationMergesTheCartThenStoresDiscountsServicesTaxesAndStatus()
    {
        var c = new Catalog(Db);
        var send = AddShopSend(priceDiscount: 5_000);
        var user = AddUser();
        var window = (From: DateTimeOffset.UtcNow.AddDays(-1), To: DateTimeOffset.UtcNow.AddDays(1));
        Db.Add(new Discount { Type = (int)Discount.TheType.Factor, Title = "Order", CodeDiscount = "F" + c.Leather.Id, PriceDiscount = 100_000, Active = true, AllUser = true,
            FromDateTime = window.From, ToDateTime = window.To });
        var wrap = new Services { Title = "Gift wrap", Active = true, Amount = 20_000 };
        // The saved order holds a sold-out line that the cart lacks. The result's single line
        // shows that the cart's contents replaced it.
        var order = new Shop { UserId = user.Id, Status = 0, SalesType = 1, ShopSend = send, DateTimeEdit = DateTimeOffset.UtcNow,
            ShopProduct = [new ShopProduct { ProductPricingId = c.PriceId(c.SoldOut), Number = 1, Price = 300_000, PriceAll = 300_000, Title = "line the cart lacks" }] };
        Db.AddRange(wrap, order);
        Db.SaveChanges();
        c.Leather.WeightPackaging = 400;
        Db.SaveChanges();

        var browser = new Browser();
        var add = SignedIn(user.Id, browser.Request(Site.App.Services));
        add.Get<ICart>().Add(add, new AddCartModel { PriceId = [c.PriceId(c.Leather).ToString()], Number = ["2"], Discount = [null], SalesType = 1 });
        browser.Keep(add);
        // The cart is filled in one request, browser.Keep(add) runs, and a second request from the
        // same Browser recalculates. The result below shows it sees the two Leather units.
        var context = SignedIn(user.Id, browser.Request(Site.App.Services));
        var result = context.Get<IShopService>().FactorCalculation(order.Id, context, factorDiscountCode: "F" + c.Leather.Id, servicesId: [wrap.Id], servicesNumber: [2]);

        var line = Assert.Single(result.ShopProduct);
        Assert.Equal((c.PriceId(c.Leather), 2, 1_000_000L, 2_000_000L), (line.ProductPricingId.Value, line.Number, line.Price, line.PriceAll));
        // 2 × 1,000,000 less the 100,000 factor discount gives 1,900,000. Two units at a packaging
        // weight of 400 give 800.
        Assert.Equal((2, 800L, 1_900_000L, "F" + c.Leather.Id), (result.ProductCount, result.WeightPackaging, result.ProductAmountTotal, result.DiscountFactor.CodeDiscount));
        // 800 g gives 50,000, packaging adds 5,000, and 1% of 1,900,000 adds 19,000; less the send
        // method's 5,000 discount this is 69,000. Two gift wraps at 20,000 come to 40,000.
        Assert.Equal((50_000L + 5_000L + 19_000L - 5_000L, 40_000L), (result.ShopSendCost, result.ShopServicesCost));
        var beforeTax = 1_900_000L + 69_000L + 40_000L;
        // 2,009,000 before tax plus 10% (200,900) gives 2,209,900, and the order moves to status
        // 45.
        Assert.Equal((beforeTax / 10, beforeTax + beforeTax / 10, 45), (result.Taxes, result.ShopAmountTotal, result.Status));
        Assert.Equal(result.ShopAmountTotal, result.FinancialBalance);
        // AsNoTracking reads the saved row, showing that the totals reached the database.
        var stored = Db.Shop.AsNoTracking().Single(s => s.Id == order.Id);
        Assert.Equal((2, 1_900_000L, 2_000_000L, result.ShopAmountTotal), (stored.ProductCount, stored.ProductAmountTotal, stored.ProductAmountTotalNotDiscount, stored.ShopAmountTotal));
    }

    [Fact]
    public void StockPolicyTakesAndGivesBackStock()
    {
        var shop = Get<IShopService>();
        var c = new Catalog(Db);
        (_settings.DeductFromStock, _settings.DeductFromStockColleague, _settings.ChangingStatusAfterEndInventory) = (3, 1, 3);
        Db.SaveChanges();

        Assert.True(shop.DecreaseProductInventoryStatus(50, false));
        Assert.False(shop.DecreaseProductInventoryStatus(40, false));
        Assert.True(shop.DecreaseProductInventoryStatus(40, true));
        Assert.False(shop.DecreaseProductInventoryStatus(50, true));
        Assert.True(shop.PlusProductInventoryStatus(50, false));
        Assert.False(shop.PlusProductInventoryStatus(50, true));
        Assert.False(shop.PlusProductInventoryStatus(45, false));

        var order = new Shop { ShopProduct = [new ShopProduct { ProductPricingId = c.PriceId(c.Leather), Number = 5 }] };
        Db.Add(order);
        Db.SaveChanges();
        // Taking 5 Leather units leaves Number 0 and status 3, and Sold rises from 10 to 15.
        // Giving them back restores 5, 0 and 10.
        Assert.True(shop.DecreaseProductInventory(order.Id));
        Db.SaveChanges();
        var price = c.Leather.ProductPricing.Single();
        Assert.Equal((0, 3, 15), (price.Number, price.Status, c.Leather.Sold));
        Assert.True(shop.PlusProductInventory(order.Id));
        Db.SaveChanges();
        Assert.Equal((5, 0, 10), (price.Number, price.Status, c.Leather.Sold));

        var tooMany = new Shop { ShopProduct = [new ShopProduct { ProductPricingId = c.PriceId(c.Trainer), Number = 1 }] };
        Db.Add(tooMany);
        Db.SaveChanges();
        // The plain call refuses Trainer's order, but passing true as the second argument lets it
        // through.
        Assert.False(shop.DecreaseProductInventory(tooMany.Id));
        Assert.True(shop.DecreaseProductInventory(tooMany.Id, true));
    }

    [Fact]
    public void StaleUnpaidOrdersAreCancelledAndTheCustomerIsTold()
    {
        var user = AddUser();
        // Paid orders carry one transaction with State 2 and Type 1, and minutesAgo sets how long
        // ago the order was last edited.
        Shop Order(int status, int minutesAgo, bool paid = false) => new()
        {
            UserId = user.Id, Status = status, Name = "Sara", Mobile = user.Mobile, Mail = user.Mail, DateTimeEdit = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo),
            UserTransactions = paid ? [new UserTransactions { State = 2, Type = 1, Amount = 10 }] : []
        };
        var stale = Order(0, 60);
        var staleSubmitted = Order(45, 90);
        var fresh = Order(10, 5);
        var paid = Order(0, 60, paid: true);
        Db.AddRange(stale, staleSubmitted, fresh, paid);
        Db.SaveChanges();

        Get<IShopService>().CancelAutomaticOrders(user.Id);

        // Clearing the tracker makes the statuses below come from the database rather than from
        // the instances added here.
        Db.ChangeTracker.Clear();
        // Unpaid orders edited 60 and 90 minutes ago, past the 30-minute TimeInvoiceCancel, move
        // to 70. The 5-minute order keeps 10, and the paid one stays at 0.
        Assert.Equal([70, 70, 10, 0], new[] { stale, staleSubmitted, fresh, paid }.Select(o => Db.Shop.Single(s => s.Id == o.Id).Status));
        Assert.Single(Db.CartShop, s => s.UserId == user.Id && s.DeleteCart);
        // Each of the two cancelled orders yields one SMS and one mail to the customer.
        Assert.Equal(2, Outside.Sms.Count(s => s.To == user.Mobile && s.Message.StartsWith("Sara عزیز: خرید شما با شماره فاکتور")));
        Assert.Equal(2, Outside.Mail.Count(m => m.To.Contains(user.Mail)));
    }

    [Fact]
    public void StaffAreToldOfANewStatusThroughTheirChosenChannels()
    {
        var shop = Get<IShopService>();
        var seller = AddUser();
        var keeper = AddUser();
        var (endpoint, p256dh, auth) = Outside.Subscribe("seller-" + seller.Id);
        Db.Add(new UserBrowserNotifications { UserId = seller.Id, Endpoint = endpoint, P256dh = p256dh, Auth = auth });
        // The seller follows both listed sections from 0 to 2400 on every channel. The keeper
        // follows only another section, by SMS, so gets nothing here.
        Db.Add(new NotificationMangmentSettings { UserId = seller.Id, Section = "ثبت فاکتور، پرداخت فاکتور", TimeForm = 0, TimeTo = 2400, Mail = true, Mobile = true, Bale = true, ChatIdBale = "chat-" + seller.Id, BrowserNotifications = true });
        Db.Add(new NotificationMangmentSettings { UserId = keeper.Id, Section = "تایید انبار دار", TimeForm = 0, TimeTo = 2400, Mobile = true });
        var order = new Shop { Name = "Ali" };
        Db.Add(order);
        Db.SaveChanges();

        shop.ShopInformingSellers(order.Id, 50, 45);
        shop.ShopInformingSellers(order.Id, 50, 50);

        // The two calls together store exactly one unread notice for the seller, linking to that
        // order's admin invoice page.
        var notice = Assert.Single(Db.NotificationMangment.Where(n => n.UserId == seller.Id));
        Assert.Equal(("پرداخت فاکتور: " + order.Id, "/Admin/AShop/ShopFactor?id=" + order.Id, true), (notice.Title, notice.Link, notice.IsNew));
        Assert.False(Db.NotificationMangment.Any(n => n.UserId == keeper.Id));
        Assert.Single(Outside.Sms, s => s.To == seller.Mobile);
        Assert.Single(Outside.Mail, m => m.To.Contains(seller.Mail));
        var bale = Assert.Single(Outside.Bale, b => b.Fields["chat_id"] == "chat-" + seller.Id);
        Assert.Equal(("test-bot", "sendMessage"), (bale.Token, bale.Method));
        Assert.Contains("Ali", bale.Fields["text"]);
        Assert.Single(Outside.Push, p => p.Endpoint == "seller-" + seller.Id);
        Assert.DoesNotContain(Outside.Sms, s => s.To == keeper.Mobile);
    }

    [Fact]
    public void SecondOpenOrderIsRefusedUnlessTheSettingAllowsIt()
    {
        var shop = Get<IShopService>();
        var customer = AddUser();
        var colleague = AddUser(colleague: true);
        Db.AddRange(new Shop { UserId = customer.Id, Status = 45 }, new Shop { UserId = colleague.Id, Status = 15 });
        (_settings.ShopSameTime, _settings.ShopSameTimeColleague) = (false, true);
        Db.SaveChanges();

        // Only the customer gets true, because the status-45 order meets ShopSameTime false. The
        // colleague, covered by ShopSameTimeColleague, and a user with no order both get false.
        Assert.True(shop.FactorStatus(SignedIn(customer.Id)));
        Assert.False(shop.FactorStatus(null, colleague.Id));
        Assert.False(shop.FactorStatus(SignedIn(AddUser().Id)));
    }
}
