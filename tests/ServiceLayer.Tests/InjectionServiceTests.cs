/*
 * Checks the order, shift, production and material calculations of the injection service against
 * numbers traced by hand. Seed saves one product and one packaging row. The product has Kabite 4,
 * pieces of 10 within 5 percent and a passage of 8 within 10 percent. The packaging holds 10, 50
 * and 0 pieces per level, with passage packages of 20. Seed returns the service with both ids for
 * the order tests, while the later tests pass unsaved PiProduction and PiOrder objects, and
 * UpdateOrder's effects are read back from the passed order.
 */
using Domain.Pi;
using Models.Pi;

namespace ServiceLayer.Tests;

public class InjectionServiceTests(SiteFixture site) : SiteTest(site)
{
    private (IinjectionService, int, int) Seed()
    {
        var product = new PiProduct { Kabite = 4, WeightPiece = 10, WeightPiecePercentageError = 5, WeightPassage = 8, WeightPassagePercentageError = 10 };
        var packaging = new PiProductPackaging { TotalInitialPackage = 10, TotalSecondaryPackage = 50, TotalTertiaryPackage = 0, PassagePackagingWeightMax = 20 };
        Db.AddRange(product, packaging);
        Db.SaveChanges();
        return (Get<IinjectionService>(), product.Id, packaging.Id);
    }

    [Fact]
    public void OrderByCountChargesPassagePerShotUnlessMilled()
    {
        var (injection, product, packaging) = Seed();

        // Trace: 25 pieces at Kabite 4 need 7 shots. The pieces weigh 25 × 10 = 250 and the
        // passage weighs 7 × 8 = 56, for 306 in total. The minimum is 237.5 + 50.4 = 287.9 and the
        // maximum is 262.5 + 61.6 = 324.1. The packages are ceil(25/10) = 3, ceil(25/50) = 1, no
        // tertiary, and ceil(56/20) = 3.
        var order = injection.OrderCalculate(25, 0, product, false, packaging);
        Assert.Equal((25, 7, 306f, 250f, 56f), (order.OrderNumber, order.OrderMultiplications, order.OrderWeight, order.TotalWeightPiece, order.TotalWeightPassage));
        Assert.Equal(287.9f, order.MinOrderWeight, 0.01f);
        Assert.Equal(324.1f, order.MaxOrderWeight, 0.01f);
        Assert.Equal((3, 1, 0, 3), (order.TotalNumberPackagesInitial, order.TotalNumberPackagesSecondary, order.TotalNumberPackagesTertiary, order.TotalNumberPackagesPassage));

        // Milled drops the passage weight, leaving 250 within 5 percent, and a null packaging
        // gives zero packages.
        var milled = injection.OrderCalculate(25, 0, product, true, null);
        Assert.Equal((250f, 237.5f, 262.5f, 0f), (milled.OrderWeight, milled.MinOrderWeight, milled.MaxOrderWeight, milled.TotalWeightPassage));
        Assert.Equal(0, milled.TotalNumberPackagesInitial);
        Assert.Null(injection.OrderCalculate(25, 0, null, false, packaging));
    }

    [Fact]
    public void OrderByWeightGivesCountBoundsAndPackagesOfTheComputedCount()
    {
        var (injection, product, packaging) = Seed();

        // 1200 divided by 10 is 120 pieces in 30 shots. The bounds are 1200/10.5 ≈ 114 and
        // 1200/9.5 ≈ 126. The packages are 12 and ceil(120/50) = 3, with no passage packages.
        var milled = injection.OrderCalculate(0, 1200, product, true, packaging);
        Assert.Equal((120, 114, 126, 30), (milled.OrderNumber, milled.MinOrderNumber, milled.MaxOrderNumber, milled.OrderMultiplications));
        Assert.Equal((12, 3, 0), (milled.TotalNumberPackagesInitial, milled.TotalNumberPackagesSecondary, milled.TotalNumberPackagesPassage));

        // Each shot weighs 4 × 10 + 8 = 48, so 1200 buys 25 shots, or 100 pieces. The heaviest
        // shot, 50.8, gives 94 pieces and the lightest, 45.2, gives 106. The passage weight of 200
        // fills 10 packages of 20.
        var order = injection.OrderCalculate(0, 1200, product, false, packaging);
        Assert.Equal((100, 94, 106, 25), (order.OrderNumber, order.MinOrderNumber, order.MaxOrderNumber, order.OrderMultiplications));
        Assert.Equal((1000f, 200f), (order.TotalWeightPiece, order.TotalWeightPassage));
        Assert.Equal((10, 2, 10), (order.TotalNumberPackagesInitial, order.TotalNumberPackagesSecondary, order.TotalNumberPackagesPassage));
    }

    [Fact]
    public void ShiftStandardComesFromStartAndEndOrFromTime()
    {
        IinjectionService injection = Get<IinjectionService>();
        var start = new DateTimeOffset(2026, 12, 14, 8, 0, 0, TimeSpan.Zero);

        // Eight hours at a 30-second cycle gives 28800 / 30 = 960 shots.
        var shift = injection.CalculationProductionShift(lastCycle: 30, time: null, dateTimeStart: start, dateTimeEnd: start.AddHours(8));
        Assert.Equal((8f, 960), (shift.ShiftTime, shift.NumberProductionStandard));
        // A time two hours past midnight gives a shift of 2 hours: 7200 / 40 = 180.
        var byTime = injection.CalculationProductionShift(40, start.Date.AddHours(2), null, start);
        Assert.Equal((2f, 180), (byTime.ShiftTime, byTime.NumberProductionStandard));
        // With neither an end nor a time there is no result.
        Assert.Null(injection.CalculationProductionShift(30, null, start, null));
    }

    [Fact]
    public void ProductionAndOrderProgressScheduleTheRemainingShots()
    {
        var injection = Get<IinjectionService>();
        var start = new DateTimeOffset(2026, 12, 14, 8, 0, 0, TimeSpan.Zero);

        // Trace at 4 pieces per shot: 90 shots made leave 1800 − 360 = 1440 pieces, or 360 shots.
        // A 40-second cycle is 90 shots an hour, so 450 shots take 5 hours and 360 take 4. The 30
        // passed in gives a nominal 120 shots an hour, which means 3.75 hours in total and 3
        // remaining.
        var production = injection.UpdateProduction(new PiProduction { ProductionRequestNumber = 1800, CountLast = 90, LastCycle = 40, DateTimeStart = start }, 30, 4);
        Assert.Equal((1440, 360, 90f, 5f, 4f), (production.RemainderNumber, production.RemainderMultiplications, production.PerHourProduction, production.TotalHoursProduction, production.TotalHoursProductionRemaining));
        Assert.Equal((start.AddHours(5), start.AddHours(4)), (production.DateTimeEndScheduled, production.DateTimeEndScheduledRemaining));
        Assert.Equal((120f, 3.75f, 3f), (production.PerHourProductionNominal, production.TotalHoursProductionNominal, production.TotalHoursProductionNominalRemaining));
        Assert.Equal(start.AddHours(3.75), production.DateTimeEndScheduledNominal);

        var order = new PiOrder { OrderMultiplications = 250, RemainderNumber = 1000, RemainderMultiplications = 250, LastCycle = 36 };
        // Both calls subtract from the order: 100 shots × 4 leaves 600 pieces and 150 shots. At 36
        // seconds, the order's 250 shots take 2.5 hours and the 150 left take 1.5. The cycle of 0
        // leaves the nominal rate at 0, and no scheduled end is set.
        injection.UpdateOrder(order, 70, 0, 4);
        injection.UpdateOrder(order, 30, 0, 4);
        Assert.Equal((600, 150, 2.5f, 1.5f, 0f), (order.RemainderNumber, order.RemainderMultiplications, order.TotalHoursProduction, order.TotalHoursProductionRemaining, order.PerHourProductionNominal));
        Assert.Null(order.DateTimeEndScheduled);
    }

    [Fact]
    public void OrderMaterialFollowsTheReferenceCode()
    {
        var injection = Get<IinjectionService>();
        var order = new PiOrder { OrderWeight = 1000, OrderNumber = 100, OrderMultiplications = 25, TotalNumberPackagesInitial = 25, TotalNumberPackagesPassage = 4, PiProduction = [] };

        // Code 1 ignores the value: 1000 weight × factor 2 / 100 = 20.
        Assert.Equal(20, injection.OrderRelatedValueTotal(7, 2, 1, order, ""));
        // Code 2 gives value / factor, 1.5. It is counted once when there are no productions and
        // twice when there are two.
        Assert.Equal(1.5f, injection.OrderRelatedValueTotal(3, 2, 2, order, ""));
        order.PiProduction = [new PiProduction(), new PiProduction()];
        Assert.Equal(3, injection.OrderRelatedValueTotal(3, 2, 2, order, ""));
        // Codes 3 and 10 depend on the warehouse title: the same numbers give 7 for one title and
        // 8 for another.
        Assert.Equal(7, injection.OrderRelatedValueTotal(2, 8, 3, order, "کارتن"));
        Assert.Equal(8, injection.OrderRelatedValueTotal(2, 8, 3, order, "پالت چوبی"));
        Assert.Equal(2, injection.OrderRelatedValueTotal(1, 3, 10, order, "پالت"));
        // Code 8 is value × pieces / factor, 2 × 100 / 4 = 50. Code 9 uses shots instead, 1 × 25 /
        // 5 = 5, and code 6 gives 0.
        Assert.Equal(50, injection.OrderRelatedValueTotal(2, 4, 8, order, ""));
        Assert.Equal(5, injection.OrderRelatedValueTotal(1, 5, 9, order, ""));
        Assert.Equal(0, injection.OrderRelatedValueTotal(1, 5, 6, order, ""));
    }

    [Fact]
    public void ProductionAndShiftMaterialAgree()
    {
        var injection = Get<IinjectionService>();
        var production = new PiProduction { ProductionRequestWeight = 500, ProductionRequestNumber = 960, ProductionRequestMultiplications = 240, TotalNumberPackagesSecondary = 5 };
        var shift = new ProductionShiftRelatedValueTotalAdminModel
        {
            Value = 3, ProductionRequestWeight = 500, ProductionRequestNumber = 960, ProductionRequestMultiplications = 240, TotalNumberPackagesSecondary = 5, WarehouseTitle = "پالت"
        };

        // Each case sets the same code and factor on the shift model and expects both methods to
        // agree. For example, code 8 gives 3 × 960 / 100 = 28.8 and code 9 gives 3 × 240 / 10 =
        // 72.
        foreach (var (code, factor, expected) in new (byte, float, float)[] { (1, 4, 20), (2, 2, 1.5f), (4, 3, 6), (8, 100, 28.8f), (9, 10, 72), (7, 1, 0) })
        {
            shift.ConsumptionFactorRelativeTo = code;
            shift.ConsumptionFactor = factor;
            Assert.Equal(expected, injection.ProductionRelatedValueTotal(3, factor, code, production, "پالت"), 0.001f);
            Assert.Equal(expected, injection.ProductionShiftRelatedValueTotal(shift), 0.001f);
        }
    }
}
