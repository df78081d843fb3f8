using Common;
using DataLayer;
using Domain.Pi;
using Domain.Warehouse;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Models.User;
using ServiceLayer;

namespace Example;

public static class Program
{
    public static async Task Main()
    {
        var app = Site.Build(Site.ConnectionString("servicelayer_example"));
        using var scope = app.Services.CreateScope();
        var services = scope.ServiceProvider;
        var db = services.GetRequiredService<DbContextSite>();
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();

        var protection = services.GetRequiredService<IProtectionProvider>();
        var secret = protection.Encrypt("سلام hello");
        Console.WriteLine($"protection: {secret[..16]}... -> {protection.Decrypt(secret)}; not encrypted -> \"{protection.Decrypt("plain")}\"");

        GlobalVariables.RedirectRule.Add(new RedirectRuleModel
            { UrlOld = ["/old-page"], UrlNew = "/new-page", TransferQueryString = true, TransferCode = 301 });
        var pipeline = ((IApplicationBuilder)app).Build();
        foreach (var path in new[] { "/old-page", "/other-page" })
        {
            var context = new DefaultHttpContext { RequestServices = services };
            context.Request.Path = path;
            context.Request.QueryString = new QueryString("?id=5");
            await pipeline(context);
            Console.WriteLine($"redirect {path}?id=5 -> {context.Response.StatusCode} {context.Response.Headers.Location}");
        }

        var store = new WarehouseSection { Title = "Main Store", SpecialCode = "S", Show = true };
        var room = new WarehouseSection { Title = "Cold Room", SpecialCode = "R", Show = true, Parent = store };
        var shelf = new WarehouseSection { Title = "Shelf 3", SpecialCode = "H", Show = true, Parent = room };
        var party = new ContractingParty { ContractingPartyCompanyId = "C7" };
        db.AddRange(shelf, party);
        db.SaveChanges();
        var item = new Warehouse { Code = "001", WarehouseSectionId = shelf.Id, OwnerContractingPartyId = party.Id };
        db.Add(new WarehouseInItemDetails { WarehouseInItem = new WarehouseInItem { WarehouseIn = new WarehouseIn(), Warehouse = item } });
        db.Add(new WarehouseOutItemDetails { WarehouseOutItem = new WarehouseOutItem { WarehouseOut = new WarehouseOut(), Warehouse = item } });
        db.SaveChanges();

        var warehouse = services.GetRequiredService<IWarehouseService>();
        Console.WriteLine($"warehouse: shelf shown {warehouse.ShowWarehouseSection(shelf.Id)}; path \"{warehouse.WarehouseSectionTitle(shelf.Id, "")}\"");
        Console.WriteLine("warehouse combo box: " + string.Join(" | ", warehouse.WarehouseSectionComboBox(null).Select(c => c.Title)));
        Console.WriteLine("warehouse breadcrumb: " + string.Join(" / ", warehouse.WarehouseSectionTitleList(shelf.Id, []).Select(c => $"{c.Title} ({c.TitleLink})")));
        var tree = warehouse.FillWarehouseSection([], [store.Id, room.Id, shelf.Id], [room.Id], [store], []);
        Console.WriteLine("warehouse tree: " + Tree(tree));
        Console.WriteLine($"warehouse codes: section {warehouse.GenerateSpecialCodeSection(shelf.Id)}, item {warehouse.GenerateCodeComplete(shelf.Id, party.Id, "001")}, " +
                          $"free for another item {warehouse.CheekCode("001", party.Id, shelf.Id, 0)}, in {warehouse.GenerateInterceptionCodeIn(1)}, out {warehouse.GenerateInterceptionCodeOut(1)}");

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

        var start = new DateTimeOffset(2026, 12, 14, 8, 0, 0, TimeSpan.Zero);
        var shift = injection.CalculationProductionShift(30, null, start, start.AddHours(8));
        Console.WriteLine($"shift 08:00-16:00 at 30 s: {shift.ShiftTime} h, {shift.NumberProductionStandard} shots");
        var production = injection.UpdateProduction(new PiProduction { ProductionRequestNumber = 1800, CountLast = 90, LastCycle = 40, DateTimeStart = start }, 30, 4);
        Console.WriteLine($"production: {production.RemainderNumber} pieces, {production.RemainderMultiplications} shots left, {production.TotalHoursProduction} h, ends {production.DateTimeEndScheduled:u}, nominal {production.TotalHoursProductionNominal} h");
        var piOrder = injection.UpdateOrder(new PiOrder { RemainderNumber = 1000, RemainderMultiplications = 250, LastCycle = 36, TotalNumberPackagesInitial = 25 }, 70, 0, 4);
        Console.WriteLine($"order progress: {piOrder.RemainderNumber} pieces, {piOrder.RemainderMultiplications} shots left, {piOrder.TotalHoursProduction} h");
        Console.WriteLine($"material: per order weight 2% {injection.OrderRelatedValueTotal(1, 2, 1, new PiOrder { OrderWeight = 1000 }, "")}, " +
                          $"pallets for 25 packages {injection.OrderRelatedValueTotal(3, 10, 3, piOrder, "پالت چوبی")}, " +
                          $"per production shot {injection.ProductionRelatedValueTotal(2, 10, 9, new PiProduction { ProductionRequestMultiplications = 450 }, "")}, " +
                          $"per shift piece {injection.ProductionShiftRelatedValueTotal(new Models.Pi.ProductionShiftRelatedValueTotalAdminModel { ConsumptionFactorRelativeTo = 8, ConsumptionFactor = 100, Value = 3, ProductionRequestNumber = 960 })}");
    }

    private static string Tree(IEnumerable<ProductPageSectionUserModel> model)
    {
        return string.Join(", ", model.Select(c => c.Title + (c.Filter ? "*" : "") + (c.Section.Any() ? " [" + Tree(c.Section) + "]" : "")));
    }
}
