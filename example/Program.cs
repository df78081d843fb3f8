/*
 * Runs the service layer end to end against a PostgreSQL database that is dropped and recreated on
 * each run, seeding rows and printing what each service returns. Outside servers start first, and
 * the site is built with its Bale base address pointed at them. Sections run in a fixed order:
 * protection, redirects, warehouse and injection figures, then users, products, contents, shop and
 * templates. Later sections depend on earlier ones: Shop and Contents look up the user created in
 * Users by mobile, and Templates reads the products Products saved. Requests that need cookies go
 * through Browser, which opens a fresh scope per request; every other call shares the one scope
 * opened in Main.
 */
using System.Security.Claims;
using Common;
using DataLayer;
using Domain;
using Domain.Pi;
using Domain.Warehouse;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.User;
using ServiceLayer;
using Stubs;

namespace Example;

public static class Program
{
    public static async Task Main()
    {
        // await using keeps these servers alive until Main returns, after every section has
        // finished with them.
        await using var outside = await OutsideServers.StartAsync();
        outside.UseFromThisProcess();
        // Bale:BaseAddress becomes the prefix BaleApi.Post posts to, and Bale:Token is the token
        // that SendMessageId and GetUpdates read from configuration.
        var app = Site.Build(Site.ConnectionString("servicelayer_example"),
            new Dictionary<string, string> { ["Bale:BaseAddress"] = outside.HttpUrl, ["Bale:Token"] = "example-bot" });
        // This one scope serves every direct service call in Main and in the section methods, so
        // they all share a single scoped DbContextSite. Entities added through db are tracked by
        // the same context the services query.
        using var scope = app.Services.CreateScope();
        var services = scope.ServiceProvider;
        var db = services.GetRequiredService<DbContextSite>();
        // Deleting and then creating the schema means ids and row counts printed later always
        // start from an empty database.
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();

        var protection = services.GetRequiredService<IProtectionProvider>();
        var secret = protection.Encrypt("سلام hello");
        // secret[..16] takes the first 16 characters of the cipher text and throws if Encrypt
        // returns a shorter string. The last call shows what Decrypt returns for text that was
        // never encrypted.
        Console.WriteLine($"protection: {secret[..16]}... -> {protection.Decrypt(secret)}; not encrypted -> \"{protection.Decrypt("plain")}\"");

        // The rule goes into the static GlobalVariables.RedirectRule list and stays there for the
        // rest of the process. The loop below sends one path the rule names and one it does not.
        GlobalVariables.RedirectRule.Add(new RedirectRuleModel
            { UrlOld = ["/old-page"], UrlNew = "/new-page", TransferQueryString = true, TransferCode = 301 });
        // Casting to IApplicationBuilder and calling Build turns the middleware configured in
        // Site.Build, including the rewriter, into a RequestDelegate. That delegate can run on
        // hand-made contexts without starting a server.
        var pipeline = ((IApplicationBuilder)app).Build();
        foreach (var path in new[] { "/old-page", "/other-page" })
        {
            // No cookies are involved here, so these contexts reuse Main's scope instead of going
            // through Browser. Each path gets a new context, so the status and Location set for
            // the first request cannot carry over into the second.
            var context = new DefaultHttpContext { RequestServices = services };
            context.Request.Path = path;
            context.Request.QueryString = new QueryString("?id=5");
            await pipeline(context);
            Console.WriteLine($"redirect {path}?id=5 -> {context.Response.StatusCode} {context.Response.Headers.Location}");
        }

        // The three sections are chained through Parent as store, then room, then shelf. Adding
        // only shelf at the next step still inserts room and store, because EF Core also adds
        // untracked entities reachable through navigations.
        var store = new WarehouseSection { Title = "Main Store", SpecialCode = "S", Show = true };
        var room = new WarehouseSection { Title = "Cold Room", SpecialCode = "R", Show = true, Parent = store };
        var shelf = new WarehouseSection { Title = "Shelf 3", SpecialCode = "H", Show = true, Parent = room };
        var party = new ContractingParty { ContractingPartyCompanyId = "C7" };
        db.AddRange(shelf, party);
        db.SaveChanges();
        // The item takes shelf and party by id, and those ids exist only after the SaveChanges
        // above has written the rows.
        var item = new Warehouse { Code = "001", WarehouseSectionId = shelf.Id, OwnerContractingPartyId = party.Id };
        // The in and out detail rows each build their own parent chain but share the same
        // Warehouse instance, so the next SaveChanges inserts that item once and links it from
        // both sides.
        db.Add(new WarehouseInItemDetails { WarehouseInItem = new WarehouseInItem { WarehouseIn = new WarehouseIn(), Warehouse = item } });
        db.Add(new WarehouseOutItemDetails { WarehouseOutItem = new WarehouseOutItem { WarehouseOut = new WarehouseOut(), Warehouse = item } });
        db.SaveChanges();

        var warehouse = services.GetRequiredService<IWarehouseService>();
        // Every call here works on shelf, the deepest of the three sections, so the path and
        // breadcrumb outputs pass through all three levels.
        Console.WriteLine($"warehouse: shelf shown {warehouse.ShowWarehouseSection(shelf.Id)}; path \"{warehouse.WarehouseSectionTitle(shelf.Id, "")}\"");
        Console.WriteLine("warehouse combo box: " + string.Join(" | ", warehouse.WarehouseSectionComboBox(null).Select(c => c.Title)));
        Console.WriteLine("warehouse breadcrumb: " + string.Join(" / ", warehouse.WarehouseSectionTitleList(shelf.Id, []).Select(c => $"{c.Title} ({c.TitleLink})")));
        // This call gets all three section ids, room's id as a separate list, and store as the
        // only root. Tree then prints the nested result.
        var tree = warehouse.FillWarehouseSection([], [store.Id, room.Id, shelf.Id], [room.Id], [store], []);
        Console.WriteLine("warehouse tree: " + Tree(tree));
        // CheekCode is asked about code "001" for the same party and shelf, passing 0 as the last
        // argument. The interception codes are both generated from 1.
        Console.WriteLine($"warehouse codes: section {warehouse.GenerateSpecialCodeSection(shelf.Id)}, item {warehouse.GenerateCodeComplete(shelf.Id, party.Id, "001")}, " +
                          $"free for another item {warehouse.CheekCode("001", party.Id, shelf.Id, 0)}, in {warehouse.GenerateInterceptionCodeIn(1)}, out {warehouse.GenerateInterceptionCodeOut(1)}");

        // The loop below orders in three ways: by a count of 25 pieces, by 1200 g, and by 1200 g
        // with milled set.
        var product = new PiProduct { Kabite = 4, WeightPiece = 10, WeightPiecePercentageError = 5, WeightPassage = 8, WeightPassagePercentageError = 10 };
        var packaging = new PiProductPackaging { TotalInitialPackage = 10, TotalSecondaryPackage = 50, TotalTertiaryPackage = 100, PassagePackagingWeightMax = 20 };
        db.AddRange(product, packaging);
        db.SaveChanges();
        var injection = services.GetRequiredService<IinjectionService>();
        foreach (var (number, weight, milled) in new[] { (25, 0f, false), (0, 1200f, false), (0, 1200f, true) })
        {
            var order = injection.OrderCalculate(number, weight, product.Id, milled, packaging.Id);
            Console.WriteLine($"order ({number} pieces, {weight} g, milled {milled}): {order.OrderNumber} pieces ({order.MinOrderNumber}-{order.MaxOrderNumber}), " +
                              $"{order.OrderMultiplications} shots, {order.OrderWeight} g ({order.MinOrderWeight}-{order.MaxOrderWeight}), packages {order.TotalNumberPackagesInitial}/{order.TotalNumberPackagesSecondary}/{order.TotalNumberPackagesTertiary}/{order.TotalNumberPackagesPassage}");
        }

        // The shift spans eight hours, which is 28,800 s. At 30 seconds a cycle that span holds
        // 28,800 / 30 = 960 cycles, the figure to compare with the printed
        // NumberProductionStandard.
        var start = new DateTimeOffset(2026, 12, 14, 8, 0, 0, TimeSpan.Zero);
        var shift = injection.CalculationProductionShift(30, null, start, start.AddHours(8));
        Console.WriteLine($"shift 08:00-16:00 at 30 s: {shift.ShiftTime} h, {shift.NumberProductionStandard} shots");
        // UpdateProduction gets a request for 1800 pieces with CountLast 90, LastCycle 40 and a
        // start time. It also takes 30 and 4 as extra arguments.
        var production = injection.UpdateProduction(new PiProduction { ProductionRequestNumber = 1800, CountLast = 90, LastCycle = 40, DateTimeStart = start }, 30, 4);
        Console.WriteLine($"production: {production.RemainderNumber} pieces, {production.RemainderMultiplications} shots left, {production.TotalHoursProduction} h, ends {production.DateTimeEndScheduled:u}, nominal {production.TotalHoursProductionNominal} h");
        // An order of 1000 pieces over 250 shots is 1000 / 250 = 4 pieces per shot, the same 4
        // passed as the last argument.
        var piOrder = injection.UpdateOrder(new PiOrder { OrderMultiplications = 250, RemainderNumber = 1000, RemainderMultiplications = 250, LastCycle = 36, TotalNumberPackagesInitial = 25 }, 70, 0, 4);
        Console.WriteLine($"order progress: {piOrder.RemainderNumber} pieces, {piOrder.RemainderMultiplications} shots left, {piOrder.TotalHoursProduction} h in all, {piOrder.TotalHoursProductionRemaining} h left");
        // The pallet figure reuses piOrder as UpdateOrder returned it, so it depends on the
        // package count that call left, 25 as set here unless UpdateOrder changed it.
        Console.WriteLine($"material: per order weight 2% {injection.OrderRelatedValueTotal(1, 2, 1, new PiOrder { OrderWeight = 1000 }, "")}, " +
                          $"pallets for 25 packages {injection.OrderRelatedValueTotal(3, 10, 3, piOrder, "پالت چوبی")}, " +
                          $"per production shot {injection.ProductionRelatedValueTotal(2, 10, 9, new PiProduction { ProductionRequestMultiplications = 450 }, "")}, " +
                          $"per shift piece {injection.ProductionShiftRelatedValueTotal(new Models.Pi.ProductionShiftRelatedValueTotalAdminModel { ConsumptionFactorRelativeTo = 8, ConsumptionFactor = 100, Value = 3, ProductionRequestNumber = 960 })}");

        // Users must run first because it creates the user that Shop and Contents look up by
        // mobile. Products must come before Templates, which reads the saved products by title.
        await Users(app, services, db, outside);
        Products(services, db);
        Contents(services, db);
        Shop(app, db, outside);
        Templates(services, db);
    }

    /// <summary>
    /// Templates turns the saved products and articles into display cards and expands a picture
    /// placeholder in text. It then stores a script row and a style row before calling CScript and
    /// CStyle, and lists every file under the web root.
    /// </summary>
    private static void Templates(IServiceProvider services, DbContextSite db)
    {
        var templates = services.GetRequiredService<ITemplateService>();
        var products = services.GetRequiredService<IProductsService>().AllInclude("-FP1", "").ToList();
        // orderPicture: 2 is passed with a fresh empty HttpContext, so the cards are built for a
        // visitor with no cookies or user.
        foreach (var card in templates.ProductFillSinglePic(products, false, "h3", new DefaultHttpContext(), orderPicture: 2))
            Console.WriteLine($"product card (one picture): {card.Title} {card.Link} {card.Price} toman, picture {card.Pictures}");
        foreach (var card in templates.ContentFillSinglePic(db.Content.Include(c => c.ContentSection).ToList(), "h4", 0))
            Console.WriteLine($"article card (one picture): {card.Title} in {card.Section}, {card.Details}, picture {card.Pictures}");
        var leather = products.First(c => c.Title == "Leather Bag");
        // "[pic1]" sits in the text, and TemplatePicturesToText builds the picture list from the
        // Leather Bag's pictures, which Products saved with one entry.
        Console.WriteLine("pictures in text: " + templates.TemplateTextConvert("<p>Stitched by hand.</p>[pic1]", templates.TemplatePicturesToText(pId: leather.Id), "pic-box"));

        db.Add(new ScriptEditor { ScriptHead = "var shopName = 'نمونه';", ScriptFoter = "console.log('ready');" });
        db.Add(new StyleEditor { Style = ".card { margin : 0px; }" });
        db.SaveChanges();
        var styleScript = services.GetRequiredService<IStyleScript>();
        styleScript.CScript();
        styleScript.CStyle();
        // WebRootPath can be null when the project has no wwwroot folder, so the code falls back
        // to ./wwwroot. Directory.GetFiles throws if that folder does not exist.
        var root = services.GetRequiredService<IWebHostEnvironment>().WebRootPath ?? Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");
        Console.WriteLine("site files: " + string.Join(", ", Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(c => Path.GetRelativePath(root, c)).Order()));
    }

    /// <summary>
    /// Shop seeds settings, one shipping method with one weight bracket, and notification settings
    /// for the user created in Users. It then fills a cart across two Browser requests and
    /// calculates an order's invoice before informing sellers.
    /// </summary>
    private static void Shop(WebApplication app, DbContextSite db, OutsideServers outside)
    {
        db.Add(new ShopSettings { TaxRate = 9, SalesStatus = 2, LowStockOrder = 1, TimeInvoiceCancel = 60 });
        var post = new ShopSend { Title = "Post", CostPerProduct = 20_000, PercentInvoiceAmount = 1, PercentInvoiceAmountMoreThan = 50_000_000 };
        db.Add(post);
        db.SaveChanges();
        // The cost row needs post.Id, so it is added only after the SaveChanges above has given
        // post its id.
        db.Add(new ShopSendCost { ShopSendId = post.Id, FromGrams = 0, ToGrams = 10_000, Amount = 350_000 });
        var sara = db.User.First(c => c.Mobile == "09120000001");
        db.Add(new NotificationMangmentSettings { UserId = sara.Id, Section = "همه", TimeForm = 0, TimeTo = 2400, Mobile = true, Bale = true, ChatIdBale = "sara-chat" });
        db.SaveChanges();
        // Only rows with stock are taken: Leather Bag (4) and Trolley Case (2), since Canvas Tote
        // has 0. That gives two ids, matching the two Number entries and two Discount entries in
        // the cart request.
        var prices = db.ProductPricing.Where(c => c.Number > 0).Select(c => c.Id.ToString()).ToArray();

        var browser = new Browser();
        var request = browser.Request(app.Services, "/cart/add");
        Console.WriteLine("visitor adds to the cart: " + request.Get<ICart>().Add(request, new AddCartModel { PriceId = prices, Number = ["1", "2"], Discount = [null, null], SalesType = 1 }));
        // Keep stores the cookies set by the add request, so the /cart request built next sends
        // them back and can see the cart.
        browser.Keep(request);
        request = browser.Request(app.Services, "/cart");
        var cart = request.Get<ICart>().DisplayDetails(request, false);
        foreach (var line in cart.DisplayCartListModels)
            Console.WriteLine($"  {line.Number} x {line.Title}: {line.Price} toman, with discount {line.PricingDiscount ?? line.Price}");
        Console.WriteLine($"  total {cart.PriceEnd} toman, tax {cart.Taxes}, to pay {cart.FinancialBalance}; cookies kept: {string.Join(", ", browser.Cookies.Keys)}");

        var order = new Shop { UserId = sara.Id, Name = "Sara Ahmadi", Mobile = sara.Mobile, SalesType = 1, ShopSendId = post.Id, DateTimeEdit = DateTimeOffset.UtcNow };
        db.Add(order);
        db.SaveChanges();
        request = browser.Request(app.Services, "/shop/factor");
        // The invoice is computed for the order just saved, on a request that also carries the
        // cart cookies.
        var shop = request.Get<IShopService>().FactorCalculation(order.Id, request);
        Console.WriteLine($"order {shop.Id}: {shop.ProductCount} items {shop.ProductAmountTotal.RialToTomanFormat()}, shipping {shop.ShopSendCost.RialToTomanFormat()}, " +
                          $"tax {shop.Taxes.RialToTomanFormat()}, total {shop.ShopAmountTotal.RialToTomanFormat()} toman, status {shop.Status}");
        // When the status equals SubmissionPayment, 50 is passed in place of it as the second
        // argument; otherwise the status itself is passed twice.
        request.Get<IShopService>().ShopInformingSellers(shop.Id, shop.Status == (int)Domain.Shop.TheStatus.SubmissionPayment ? 50 : shop.Status, shop.Status);
        Console.WriteLine($"staff told: {db.NotificationMangment.Count()} notice(s), Bale messages received by the stand-in: {outside.Bale.Count}");
    }

    /// <summary>
    /// Contents builds two sections, with Guides under the news section, and two articles. It also
    /// adds a thread of a shown comment, a hidden comment and an admin reply, then prints article
    /// lists and the comment thread rendered for a visitor and for a moderator.
    /// </summary>
    private static void Contents(IServiceProvider services, DbContextSite db)
    {
        var news = new ContentSection { Title = "اخبار", Show = true, ViewHomeScreenFathers = true };
        var guides = new ContentSection { Title = "Guides", Show = true, ViewHomeScreenFathers = true, Parent = news };
        var guide = new Content { Title = "Choosing a Travel Bag", TitleShort = "Travel Bags", Tags = "travel", TextIntro = "", Show = true, Displayed = 40, ContentSection = guides, DateTimeDisplayed = DateTimeOffset.UtcNow.AddDays(-2) };
        db.AddRange(guide, new Content { Title = "Yalda Sale Opens", TitleShort = "Yalda Sale", Tags = "sale", TextIntro = "", Show = true, Displayed = 12, ContentSection = news, DateTimeDisplayed = DateTimeOffset.UtcNow });
        db.SaveChanges();
        var first = new ContentComments { ContentId = guide.Id, FName = "Guest", Text = "Which size fits a laptop?", Show = true, IsNew = true, DateTime = DateTimeOffset.UtcNow.AddHours(-3) };
        db.AddRange(first, new ContentComments { ContentId = guide.Id, FName = "Bot", Text = "cheap pills", Show = false, IsNew = true, DateTime = DateTimeOffset.UtcNow.AddHours(-2) });
        db.SaveChanges();
        var sara = db.User.First(c => c.Mobile == "09120000001");
        // These Administrator flags change the tracked user loaded above and are written by the
        // SaveChanges after the reply is added.
        sara.Administrator.Content = true;
        sara.Administrator.ContentSection = "پشتیبانی";
        db.Add(new ContentComments { ContentId = guide.Id, ParentId = first.Id, UserId = sara.Id, Admin = true, Text = "The 45 cm one.", Show = true, IsNew = true, DateTime = DateTimeOffset.UtcNow });
        db.SaveChanges();

        var contents = services.GetRequiredService<IContentService>();
        var sections = services.GetRequiredService<IContentSectionService>();
        Console.WriteLine("articles, newest first: " + string.Join(", ", contents.NewInclude("").Select(c => c.Title)));
        // The search runs from the parent section, while the guide tagged "travel" lives in its
        // child section Guides. The term is upper case, unlike the tag.
        Console.WriteLine("articles in " + news.Title + " searched for \"TRAVEL\": " + string.Join(", ", contents.SectionInclude(news.Id, "TRAVEL").Select(c => c.Title)));
        Console.WriteLine("home page sections: " + string.Join(", ", sections.SectionFatherHomePage(5).Select(c => $"{c.Title} ({c.ContentSection.Title})")));
        var comments = services.GetRequiredService<IContentCommentsService>();
        // The service reads its HttpContext property rather than taking a context per call, so the
        // property is set before each render.
        comments.HttpContext = new DefaultHttpContext();
        // Only the text before the first "<hr" is printed.
        Console.WriteLine("comment thread for a visitor:\n  " + comments.ContentComments(guide.Id).Split("<hr")[0]);
        // A ClaimsIdentity built with a non-empty authentication type ("Cookies") counts as
        // authenticated. Its NameIdentifier carries the user's id.
        comments.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, sara.Id.ToString())], "Cookies")) };
        Console.WriteLine("comment thread for a moderator:\n  " + comments.ContentComments(guide.Id).Split("<hr")[0]);
    }

    /// <summary>
    /// Products creates two sections, with Travel under the other, and three products, one of them
    /// out of stock. It adds a 15% product discount capped by MaxAmount that covers Leather Bag
    /// directly and Travel through its section, then prints prices before and after discount.
    /// </summary>
    private static void Products(IServiceProvider services, DbContextSite db)
    {
        var bags = new ProductSection { Title = "کیف", Show = true, Priority = 1 };
        var travel = new ProductSection { Title = "Travel", Show = true, Priority = 2, Parent = bags };
        // This local helper builds a product with one pricing row and at most one picture.
        // PricingColleague uses integer division, so 12,500,000 * 9 / 10 = 11,250,000, and a null
        // picture gives an empty picture list.
        Product Add(string title, ProductSection section, long price, int number, string picture) => new()
        {
            Title = title, TitleLink = title.GenerateSlug(), Tags = "", TextIntro = "", Show = true, DedicatedPage = true, ProductSection = section, DateTimeDisplayed = DateTimeOffset.UtcNow,
            ProductPricing = [new ProductPricing { Title = "Standard", Show = true, Number = number, Pricing = price, PricingColleague = price * 9 / 10 }],
            ProductPictures = picture == null ? [] : [new ProductPictures { Pictures = picture, Priority = 1 }]
        };
        var leather = Add("Leather Bag", bags, 12_500_000, 4, "/img/leather.jpg");
        var trolley = Add("Trolley Case", travel, 48_000_000, 2, null);
        db.AddRange(leather, trolley, Add("Canvas Tote", bags, 3_200_000, 0, null));
        // 15% of Leather Bag's 12,500,000 is 1,875,000, below the 5,000,000 MaxAmount. 15% of
        // Trolley Case's 48,000,000 is 7,200,000, above it.
        db.Add(new Discount
        {
            Type = (int)Discount.TheType.Product, Title = "Yalda night", CodeDiscount = "", Priority = 1, PercentDiscount = 15, MaxAmount = 5_000_000,
            FromDateTime = DateTimeOffset.UtcNow.AddDays(-1), ToDateTime = DateTimeOffset.UtcNow.AddDays(7), Active = true, AllUser = true, ShowOnHome = true,
            ShowOnProduct = true, Wonderful = true, Pictures = "", DiscountSection = [new DiscountSection { ProductSection = travel }], DiscountProduct = [new DiscountProduct { Product = leather }]
        });
        // A single SaveChanges inserts the sections, products, pricing, pictures and the discount
        // with its link rows, because all of them are reachable from the added entities.
        db.SaveChanges();

        var products = services.GetRequiredService<IProductsService>();
        var discounts = services.GetRequiredService<IDiscountService>();
        Console.WriteLine("products in stock, searched for \"BAG\": " + string.Join(", ", products.AllInclude("-FP2", "BAG").Select(c => c.Title)));
        foreach (var product in products.AllInclude("-FP2", "").ToList())
        {
            // Each product here has exactly one pricing row, so First() is that row.
            var price = product.ProductPricing.First().Pricing;
            var discount = discounts.DiscountProduct(0, false, 0, "", product.Id);
            var display = discounts.ProductDetailsDisplay(price, discount);
            Console.WriteLine($"  {product.Title} in {services.GetRequiredService<IProductSectionService>().ProductSectionTitle(product.ProductSectionId, "").Trim()}: " +
                              $"{price.RialToTomanFormat()} toman, {discount?.Title ?? "no discount"}, pay {display.PriceEnd.RialToTomanFormat()} ({display.PercentDiscountTotal}% off)");
        }
        Console.WriteLine("home discount list: " + string.Join(", ", products.DiscountInclude(false, "-FP1", "").Select(c => c.Title)));
        foreach (var card in products.DiscountWonderfulProduct(new DefaultHttpContext(), 10))
            Console.WriteLine($"  special offer card: {card.Title ?? "section " + card.Section} {card.ProductPrice} -> {card.ProductPriceDiscount} until {card.ToDateTime}, picture {card.Pictures}");
    }

    /// <summary>
    /// Users seeds default SMS and mail connections and one newsletter member each. It creates two
    /// users, signs in through Browser, resets a password from the SMS it produced, and sends
    /// manual SMS, mail and push messages.
    /// </summary>
    private static async Task Users(WebApplication app, IServiceProvider services, DbContextSite db, OutsideServers outside)
    {
        var sms = new ConnectionsSms { Active = true, DefaultItem = true, Number = "30001234", UserName = "shop", Password = "secret", TextAuto = "shop.local" };
        // The mail connection points at the SMTP port of the outside servers, so sent mail reaches
        // them.
        var mail = new ConnectionsMail { Active = true, DefaultItem = true, MailAddress = "shop@localhost", Password = "secret", Host = "localhost", Port = outside.SmtpPort, TextAuto = "<div dir=\"rtl\">TextMail</div>" };
        db.AddRange(sms, mail, new MemberNewsLettersSms { Mobile = "09350000001" }, new MemberNewsLettersMail { Mail = "reader@localhost" });
        db.SaveChanges();
        var roles = services.GetRequiredService<IRolesService>();
        var users = services.GetRequiredService<IUsersService>();
        var sara = roles.CreateUser("09120000001", "Pass-1234", "Sara", "Ahmadi", "sara@localhost", "0012345678", "");
        roles.CreateUser("09120000002", "Pass-5678", "Reza", "Karimi", "reza@localhost", "0087654321", "", colleague: true);
        // Administrator is set on the returned user before the next SaveChanges, which writes it
        // together with the push subscription row.
        sara.Administrator = new Administrator { SendSms = true, Shop = true, Product = true, Comment = true };
        // The endpoint and keys returned here are stored as this user's browser subscription,
        // which the manual push send at the end can reach.
        var (endpoint, p256dh, auth) = outside.Subscribe("sara-laptop");
        db.Add(new UserBrowserNotifications { UserId = sara.Id, Endpoint = endpoint, P256dh = p256dh, Auth = auth });
        db.SaveChanges();
        Console.WriteLine($"users: created {roles.User_FnameLnameMobile(sara.Id)}; roles {string.Join(", ", roles.FindUserRolesAsync(sara.Id).Select(c => c.Name))}");

        var browser = new Browser();
        var login = browser.Request(app.Services, "/login");
        // Each sign-in gets its own Browser.Request and therefore its own scope. Keep is called
        // only after the successful sign-in, so the browser holds just that cookie.
        Console.WriteLine($"sign in with a wrong password: {login.Get<IUsersService>().Login(new LoginModel { UserName = "09120000001", Password = "wrong" }, login)}");
        login = browser.Request(app.Services, "/login");
        Console.WriteLine($"sign in: {login.Get<IUsersService>().Login(new LoginModel { UserName = "09120000001", Password = "Pass-1234", ReturnUrl = "/profile" }, login)}");
        browser.Keep(login);
        var next = browser.Request(app.Services, "/profile");
        // AuthenticateAsync runs the cookie handler, including the OnValidatePrincipal hook set in
        // Site.Build. No authentication middleware runs on this context, so the principal has to
        // be assigned to User by hand.
        var result = await next.AuthenticateAsync();
        next.User = result.Principal;
        Console.WriteLine($"next request: signed in {result.Succeeded} as {roles.User(next)?.FName}, user id {roles.UserId(next)}, shop role {roles.IsUserInRole(CustomRoles.Shop, next)}, access {string.Join(",", roles.Access(next, (ClaimsIdentity)next.User.Identity))}");
        Console.WriteLine($"users in role Shop: {string.Join(", ", (await roles.FindUsersInRoleAsync(CustomRoles.Shop)).Select(c => c.Mobile))}");

        Console.WriteLine($"forgot password: {users.ForgotPassword("09120000001")}");
        // The new password is the text after the marker phrase in the last SMS sent to that
        // number, cut at the first newline. Last throws if no such SMS arrived.
        var newPassword = outside.Sms.Last(c => c.To == "09120000001").Message.Split("کلمه عبور جدید شما ")[1].Split('\n')[0];
        login = browser.Request(app.Services, "/login");
        Console.WriteLine($"sign in with the password from the SMS: {login.Get<IUsersService>().Login(new LoginModel { UserName = "09120000001", Password = newPassword }, login)}");
        // Keep was not called after the sign-in with the new password, so this request still sends
        // the cookie issued before the reset.
        result = await browser.Request(app.Services, "/profile").AuthenticateAsync();
        Console.WriteLine($"the cookie from before the reset: signed in {result.Succeeded}");

        // The group name is turned into a list of numbers, with the extra number passed as the
        // last argument.
        var numbers = services.GetRequiredService<ISmsMabna>().SendSmsManualConvertNumber("همکاران", true, "09360000003");
        services.GetRequiredService<ISmsMabna>().SendSmsManual(numbers, "حراج آخر هفته", sms.Id);
        var addresses = services.GetRequiredService<IMail>().SendMailSendManualConvertMail("مدیران", true, "");
        Console.WriteLine($"manual mail to {string.Join(", ", addresses)}: {services.GetRequiredService<IMail>().SendMailSendManual(addresses, "خبرنامه", "<p>سلام</p>", mail.Id)}");
        services.GetRequiredService<INotificationPwa>().SendManual("مدیران", "سفارش جدید", "یک سفارش ثبت شد", "/icon.png", "/admin", "", "مشاهده", "/admin");
        // The received counts sit next to the SmsSendAuto and MailSendAuto row counts, so what was
        // sent can be compared with what was recorded.
        Console.WriteLine($"stand-ins received {outside.Sms.Count} SMS, {outside.Mail.Count} mails, {outside.Push.Count} pushes; sent rows: {db.SmsSendAuto.Count()} SMS, {db.MailSendAuto.Count()} mails");
    }

    private static string Tree(IEnumerable<ProductPageSectionUserModel> model)
    {
        // Sections print recursively, with each entry's children in brackets, and "*" marks
        // entries whose Filter is set.
        return string.Join(", ", model.Select(c => c.Title + (c.Filter ? "*" : "") + (c.Section.Any() ? " [" + Tree(c.Section) + "]" : "")));
    }
}
