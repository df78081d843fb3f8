using System;
using System.Linq;
using Common;
using Domain;
using Domain.Pi;
using Microsoft.EntityFrameworkCore;
using Models.Pi;
using ServiceLayer;

namespace ServiceLayer
{
    /// <summary>
    /// Computes order, shift and production quantities, weights, package counts, remaining times
    /// and material use from product and packaging data. Returned entities are changed in place.
    /// </summary>
    public class InjectionService : IinjectionService
    {
        private readonly DataLayer.DbContextSite _db;

        public InjectionService(DataLayer.DbContextSite db)
        {
            _db = db;
        }

        //****مقادیر محاسبه سفارش موقت
        public PiOrderReturn OrderCalculate(int orderNumber, float orderWeight, int? piProductId, bool millingPassage, int? piProductPackagingId)
        {
            // When no product matches piProductId, including a null id, the method returns null
            // instead of a model.
            var piProduct = _db.PiProduct.Include(c => c.PiProductWarehouseRelated).FirstOrDefault(c => c.Id == piProductId);
            var piProductPackaging = _db.PiProductPackaging.Find(piProductPackagingId);
            if (piProduct != null)
            {
                var model = new PiOrderReturn();
                // The count block and the weight block are independent. If both orderNumber and
                // orderWeight are positive, the weight block runs second and overwrites
                // OrderNumber, OrderWeight and the multiplications.
                if (orderNumber > 0)
                {
                    model.OrderNumber = orderNumber;//تعداد کیف
                    // Shots needed are rounded up, so a partial shot counts as a whole one.
                    // Example: 25 pieces with Kabite 4 gives Ceiling(25/4) = 7.
                    model.OrderMultiplications = (int)Math.Ceiling((decimal)model.OrderNumber / (decimal)piProduct.Kabite);//تعداد ضرب
                    if (millingPassage)
                    {
                        // With the passage milled, only piece weight counts and TotalWeightPassage
                        // stays unset. Any passage package count then divides zero.
                        model.OrderWeight = orderNumber * piProduct.WeightPiece;//وزن کل سفارش
                        // The error percentage widens the piece weight both ways. Example: 10 g at
                        // 5% gives 9.5 g to 10.5 g per piece.
                        model.MinOrderWeight = orderNumber * (piProduct.WeightPiece - (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100));//کمترین وزن محصول برای سفارش
                        model.MaxOrderWeight = orderNumber * (piProduct.WeightPiece + (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100));//بیشترین وزن محصول برای سفارش
                        model.TotalWeightPiece = model.OrderWeight;//جمع کل وزن کیف
                    }
                    else
                    {
                        var totalWeightPiece = orderNumber * piProduct.WeightPiece;
                        // Passage weight is charged once per shot, not per piece, so it grows with
                        // OrderMultiplications.
                        var totalWeightPassage = model.OrderMultiplications * piProduct.WeightPassage;
                        model.TotalWeightPiece = totalWeightPiece;//جمع کل وزن کیف
                        model.TotalWeightPassage = totalWeightPassage;//جمع کل وزن پاساژ
                        model.OrderWeight = totalWeightPiece + totalWeightPassage;//وزن کل سفارش
                        // Piece and passage tolerances use separate percentages, and each is
                        // applied to its own count (pieces or shots).
                        model.MinOrderWeight = ((piProduct.WeightPiece - (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100)) * orderNumber) + ((piProduct.WeightPassage - (piProduct.WeightPassage * piProduct.WeightPassagePercentageError / 100)) * model.OrderMultiplications);//کمترین وزن محصول برای سفارش
                        model.MaxOrderWeight = ((piProduct.WeightPiece + (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100)) * orderNumber) + ((piProduct.WeightPassage + (piProduct.WeightPassage * piProduct.WeightPassagePercentageError / 100)) * model.OrderMultiplications);//بیشترین وزن محصول برای سفارش
                    }

                    if (piProductPackaging != null)
                    {
                        if (piProductPackaging.TotalInitialPackage > 0)
                        {
                            // Each package count is rounded up so a partly filled package still
                            // counts. A capacity of zero or less skips that level and leaves its
                            // field at the default.
                            model.TotalNumberPackagesInitial = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalInitialPackage);//تعداد بسته بندی اولیه برای سفارش فعلی
                        }
                        if (piProductPackaging.TotalSecondaryPackage > 0)
                        {
                            model.TotalNumberPackagesSecondary = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalSecondaryPackage);//تعداد بسته بندی ثانویه برای سفارش فعلی
                        }
                        if (piProductPackaging.TotalTertiaryPackage > 0)
                        {
                            model.TotalNumberPackagesTertiary = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalTertiaryPackage);//تعداد بسته بندی ثالویه برای سفارش فعلی
                        }
                        if (piProductPackaging.PassagePackagingWeightMax > 0)
                        {
                            // The passage package count divides passage weight by the maximum
                            // weight per package, not by a piece count.
                            model.TotalNumberPackagesPassage = (int)Math.Ceiling((decimal)model.TotalWeightPassage / (decimal)piProductPackaging.PassagePackagingWeightMax);//تعداد بسته بندی پاساژ برای سفارش فعلی
                        }
                    }
                }

                if (orderWeight > 0)
                {
                    model.OrderWeight = orderWeight;
                    if (millingPassage)
                    {
                        // The weight-to-count cast truncates toward zero, so a leftover weight
                        // under one piece is dropped.
                        orderNumber = (int)(orderWeight / piProduct.WeightPiece);
                        model.OrderNumber = orderNumber;
                        // Dividing by the heavier bound yields fewer pieces, so it gives Min.
                        model.MinOrderNumber = (int)(orderWeight / (piProduct.WeightPiece + (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100)));//کمترین تعداد محصول برای سفارش
                        model.MaxOrderNumber = (int)(orderWeight / (piProduct.WeightPiece - (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100)));//بیشترین تعداد محصول برای سفارش
                        model.OrderMultiplications = (int)Math.Ceiling((decimal)model.OrderNumber / (decimal)piProduct.Kabite);//تعداد ضرب
                        model.TotalWeightPiece = orderWeight;//جمع کل وزن کیف
                    }
                    else
                    {
                        // Each piece carries its share of one shot's passage. Example: piece 10,
                        // passage 8, Kabite 4 gives 20 kg / (10 + 2) = 1.67 kg per piece.
                        orderNumber = (int)(orderWeight / (piProduct.WeightPiece + (piProduct.WeightPassage / piProduct.Kabite)));
                        model.OrderNumber = orderNumber;
                        model.OrderMultiplications = (int)Math.Ceiling((decimal)model.OrderNumber / (decimal)piProduct.Kabite);//تعداد ضرب
                        var totalWeightPiece = orderNumber * piProduct.WeightPiece;
                        var totalWeightPassage = model.OrderMultiplications * piProduct.WeightPassage;
                        model.TotalWeightPiece = totalWeightPiece;//جمع کل وزن کیف
                        model.TotalWeightPassage = totalWeightPassage;//جمع کل وزن پاساژ
                        // The lower piece and passage bounds give the larger count (Max), the
                        // higher ones the smaller (Min).
                        model.MaxOrderNumber = (int)(orderWeight / (piProduct.WeightPiece - (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100) + ((piProduct.WeightPassage / piProduct.Kabite) - ((piProduct.WeightPassage / piProduct.Kabite) * piProduct.WeightPassagePercentageError / 100))));
                        model.MinOrderNumber = (int)(orderWeight / (piProduct.WeightPiece + (piProduct.WeightPiece * piProduct.WeightPiecePercentageError / 100) + ((piProduct.WeightPassage / piProduct.Kabite) + ((piProduct.WeightPassage / piProduct.Kabite) * piProduct.WeightPassagePercentageError / 100))));
                    }

                    if (piProductPackaging != null)
                    {
                        if (piProductPackaging.TotalInitialPackage > 0)
                        {
                            // orderNumber was reassigned above to the count just computed.
                            model.TotalNumberPackagesInitial = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalInitialPackage);//تعداد بسته بندی اولیه برای سفارش فعلی
                        }
                        if (piProductPackaging.TotalSecondaryPackage > 0)
                        {
                            model.TotalNumberPackagesSecondary = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalSecondaryPackage);//تعداد بسته بندی ثانویه برای سفارش فعلی
                        }
                        if (piProductPackaging.TotalTertiaryPackage > 0)
                        {
                            model.TotalNumberPackagesTertiary = (int)Math.Ceiling((decimal)orderNumber / (decimal)piProductPackaging.TotalTertiaryPackage);//تعداد بسته بندی ثالویه برای سفارش فعلی
                        }
                        if (piProductPackaging.PassagePackagingWeightMax > 0)
                        {
                            model.TotalNumberPackagesPassage = (int)Math.Ceiling((decimal)model.TotalWeightPassage / (decimal)piProductPackaging.PassagePackagingWeightMax);//تعداد بسته بندی پاساژ برای سفارش فعلی
                        }
                    }
                }

                return model;
            }
            return null;
        }

        //****محاسبه تولید شیفت
        public CalculationProductionShiftModel CalculationProductionShift(float lastCycle, DateTimeOffset? time, DateTimeOffset? dateTimeStart, DateTimeOffset? dateTimeEnd)
        {
            // Shift length in minutes is taken from the start/end pair when both are present,
            // otherwise from the time of day of time. With neither, the method returns null.
            var model = new CalculationProductionShiftModel();
            double totalMin;
            if (dateTimeEnd.HasValue && dateTimeStart.HasValue)
            {
                totalMin = (dateTimeEnd - dateTimeStart).Value.TotalMinutes;
            }
            else if (time.HasValue)
            {
                totalMin = time.HasValue ? time.Value.TimeOfDay.TotalMinutes : 0;
            }
            else
            {
                return null;
            }
            model.ShiftTime = (float)(totalMin / 60);
            // 60 / lastCycle is cycles per minute only if lastCycle is in seconds. Example: 30 s
            // cycle over 480 minutes gives 2 * 480 = 960. Without a positive lastCycle it stays 0.
            if (lastCycle > 0)
            {
                model.NumberProductionStandard = (int)((60 / lastCycle) * totalMin);
            }
            return model;
        }

        //**بروزرسانی محاسبات تولید ها
        public PiProduction UpdateProduction(PiProduction piProduction, float cycleNominal, int kabite)
        {
            // Remaining pieces subtract completed shots times Kabite. Requested shots are rounded
            // up, so a partial final shot counts as a whole one.
            piProduction.RemainderNumber = piProduction.ProductionRequestNumber - (piProduction.CountLast * kabite);
            piProduction.RemainderMultiplications = (int)Math.Ceiling((decimal)piProduction.ProductionRequestNumber / (decimal)kabite) - piProduction.CountLast;
            if (piProduction.LastCycle > 0)
            {
                // 3600 / cycle in seconds gives shots per hour. Example: 40 s gives 90 per hour,
                // so 450 remaining shots take 5 hours.
                piProduction.PerHourProduction = 3600 / piProduction.LastCycle;//تعداد در ساعت
                // Total hours cover every requested shot (remaining plus done); remaining hours
                // cover the remaining shots only.
                piProduction.TotalHoursProduction = (piProduction.RemainderMultiplications + piProduction.CountLast) / piProduction.PerHourProduction;//کل ساعت
                piProduction.TotalDaysProduction = piProduction.TotalHoursProduction / 24;//کل روز
                if (piProduction.DateTimeStart.HasValue)
                {
                    piProduction.DateTimeEndScheduled = piProduction.DateTimeStart.Value.AddHours(piProduction.TotalHoursProduction);//تاریخ پایان برنامه ریزی شده
                }
                piProduction.TotalHoursProductionRemaining = piProduction.RemainderMultiplications / piProduction.PerHourProduction;//کل ساعت مانده
                piProduction.TotalDaysProductionRemaining = piProduction.TotalHoursProductionRemaining / 24;//کل روز مانده
                if (piProduction.DateTimeStart.HasValue)
                {
                    piProduction.DateTimeEndScheduledRemaining = piProduction.DateTimeStart.Value.AddHours(piProduction.TotalHoursProductionRemaining);//تاریخ پایان برنامه ریزی شده ی باقی مانده
                }
            }

            // Nominal figures repeat the actual-cycle figures using the ideal cycle. They are
            // skipped when cycleNominal is zero or negative, which also avoids dividing by zero.
            if (cycleNominal > 0)
            {
                piProduction.PerHourProductionNominal = 3600 / cycleNominal;//تعداد در ساعت ایده ال
                piProduction.TotalHoursProductionNominal = (piProduction.RemainderMultiplications + piProduction.CountLast) / piProduction.PerHourProductionNominal;//کل ساعت ایده ال
                piProduction.TotalDaysProductionNominal = piProduction.TotalHoursProductionNominal / 24;//کل روز ایده ال
                if (piProduction.DateTimeStart.HasValue)
                {
                    piProduction.DateTimeEndScheduledNominal = piProduction.DateTimeStart.Value.AddHours(piProduction.TotalHoursProductionNominal);//تاریخ پایان برنامه ریزی شده ی ایده ال
                }
                piProduction.TotalHoursProductionNominalRemaining = piProduction.RemainderMultiplications / piProduction.PerHourProductionNominal;//کل ساعت مانده ایده ال
                piProduction.TotalDaysProductionNominalRemaining = piProduction.TotalHoursProductionNominalRemaining / 24;//کل روز مانده ایده ال
                if (piProduction.DateTimeStart.HasValue)
                {
                    piProduction.DateTimeEndScheduledNominalRemaining = piProduction.DateTimeStart.Value.AddHours(piProduction.TotalHoursProductionNominalRemaining);//تاریخ پایان برنامه ریزی شده ی باقی مانده ایده ال
                }
            }

            return piProduction;
        }

        //**بروزرسانی محاسبات سفارش ها
        public PiOrder UpdateOrder(PiOrder piOrder, int countLast, float cycleNominal, int kabite)
        {
            // Unlike UpdateProduction, the order's remainders are decreased from their stored
            // values. Each call must pass only the new countLast, or the same shots are subtracted
            // twice.
            piOrder.RemainderNumber = piOrder.RemainderNumber - (countLast * kabite);
            piOrder.RemainderMultiplications = piOrder.RemainderMultiplications - countLast;
            if (piOrder.LastCycle > 0)
            {
                piOrder.PerHourProduction = 3600 / piOrder.LastCycle;//تعداد در ساعت
                piOrder.TotalHoursProduction = piOrder.OrderMultiplications / piOrder.PerHourProduction;//کل ساعت
                piOrder.TotalDaysProduction = piOrder.TotalHoursProduction / 24;//کل روز
                if (piOrder.DateTimeStart.HasValue)
                {
                    piOrder.DateTimeEndScheduled = piOrder.DateTimeStart.Value.AddHours(piOrder.TotalHoursProduction);//تاریخ پایان برنامه ریزی شده
                }
                piOrder.TotalHoursProductionRemaining = piOrder.RemainderMultiplications / piOrder.PerHourProduction;//کل ساعت مانده
                piOrder.TotalDaysProductionRemaining = piOrder.TotalHoursProductionRemaining / 24;//کل روز مانده
                if (piOrder.DateTimeStart.HasValue)
                {
                    piOrder.DateTimeEndScheduledRemaining = piOrder.DateTimeStart.Value.AddHours(piOrder.TotalHoursProductionRemaining);//تاریخ پایان برنامه ریزی شده ی باقی مانده
                }
            }
            if (cycleNominal > 0)
            {
                piOrder.PerHourProductionNominal = 3600 / cycleNominal;//تعداد در ساعت نامی
                piOrder.TotalHoursProductionNominal = piOrder.OrderMultiplications / piOrder.PerHourProductionNominal;//کل ساعت نامی
                piOrder.TotalDaysProductionNominal = piOrder.TotalHoursProductionNominal / 24;//کل روز نامی
                if (piOrder.DateTimeStart.HasValue)
                {
                    piOrder.DateTimeEndScheduledNominal = piOrder.DateTimeStart.Value.AddHours(piOrder.TotalHoursProductionNominal);//تاریخ پایان برنامه ریزی شده نامی
                }
                piOrder.TotalHoursProductionNominalRemaining = piOrder.RemainderMultiplications / piOrder.PerHourProductionNominal;//کل ساعت مانده نامی
                piOrder.TotalDaysProductionNominalRemaining = piOrder.TotalHoursProductionNominalRemaining / 24;//کل روز مانده نامی
                if (piOrder.DateTimeStart.HasValue)
                {
                    piOrder.DateTimeEndScheduledNominalRemaining = piOrder.DateTimeStart.Value.AddHours(piOrder.TotalHoursProductionNominalRemaining);//تاریخ پایان برنامه ریزی شده ی باقی مانده نامی
                }
            }

            return piOrder;
        }

        //**محاسبه مقدار استفاده سفارش های از تامین کنندگان
        public float OrderRelatedValueTotal(float value, float consumptionFactor, byte consumptionFactorRelativeTo, PiOrder piOrder, string warehouseTitle)
        {
            // Material use is chosen by the reference code: 1 weight, 2 pallet, 3-5 package
            // levels, 10 passage packages, 8 pieces, 9 shots. Unknown codes give 0.
            switch (consumptionFactorRelativeTo)
            {
                case 1://نسبت به وزن
                    // In weight mode the consumption factor is a percentage of order weight and
                    // value is unused. Example: 1000 kg at 2% gives 20.
                    return piOrder.OrderWeight * consumptionFactor / 100;
                case 2://نسبت به پالت
                    // With no production rows, pallet mode still counts one pallet.
                    var palletCount = 1; if (piOrder.PiProduction != null && piOrder.PiProduction.Any()) { palletCount = piOrder.PiProduction.Count; }
                    return palletCount / consumptionFactor * value;
                case 3://نسبت به بسته بندی اولیه
                    // Package-based use is rounded up to whole units. Example: 25 packages / 10 *
                    // 3 = 7.5 gives 8.
                    var initialCount = (int)Math.Ceiling((double)(piOrder.TotalNumberPackagesInitial / consumptionFactor * value));
                    // When the warehouse title contains the pallet word, an odd result is raised
                    // to the next even number.
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(initialCount);
                    }

                    return initialCount;
                case 4://نسبت به بسته بندی ثانویه
                    var secondaryCount = (int)Math.Ceiling((double)(piOrder.TotalNumberPackagesSecondary / consumptionFactor * value));
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(secondaryCount);
                    }

                    return secondaryCount;
                case 5://نسبت به بسته بندی ثالویه
                    var tertiaryCount = (int)Math.Ceiling((double)(piOrder.TotalNumberPackagesTertiary / consumptionFactor * value));
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(tertiaryCount);
                    }

                    return tertiaryCount;
                case 10://نسبت به بسته بندی پاساژ
                    var passageCount = (int)Math.Ceiling((double)(piOrder.TotalNumberPackagesPassage / consumptionFactor * value));
                    return passageCount;
                case 8://نسبت به تولید کیف
                    return (piOrder.OrderNumber / consumptionFactor) * value;
                case 9://نسبت به تولید ضرب
                    return (piOrder.OrderMultiplications / consumptionFactor) * value;
                default:
                    return 0;
            }
        }

        //**محاسبه مقدار استفاده تولید های از تامین کنندگان
        public float ProductionRelatedValueTotal(float value, float consumptionFactor, byte consumptionFactorRelativeTo, PiProduction piProduction, string warehouseTitle)
        {
            switch (consumptionFactorRelativeTo)
            {
                case 1://نسبت به وزن
                    return piProduction.ProductionRequestWeight * consumptionFactor / 100;
                case 2://نسبت به پالت
                    // At production level there is always exactly one pallet.
                    return 1 / consumptionFactor * value;
                case 3://نسبت به بسته بندی اولیه
                    var initialCount = (int)Math.Ceiling((double)(piProduction.TotalNumberPackagesInitial / consumptionFactor * value));
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(initialCount);
                    }

                    return initialCount;
                case 4://نسبت به بسته بندی ثانویه
                    var secondaryCount = (int)Math.Ceiling((double)(piProduction.TotalNumberPackagesSecondary / consumptionFactor * value));
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(secondaryCount);
                    }

                    return secondaryCount;
                case 5://نسبت به بسته بندی ثالویه
                    var tertiaryCount = (int)Math.Ceiling((double)(piProduction.TotalNumberPackagesTertiary / consumptionFactor * value));
                    if (warehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(tertiaryCount);
                    }

                    return tertiaryCount;
                case 10://نسبت به بسته بندی پاساژ
                    var passageCount = (int)Math.Ceiling((double)(piProduction.TotalNumberPackagesPassage / consumptionFactor * value));
                    return passageCount;
                case 8://نسبت به تولید کیف
                    return (piProduction.ProductionRequestNumber / consumptionFactor) * value;
                case 9://نسبت به تولید ضرب
                    return (piProduction.ProductionRequestMultiplications / consumptionFactor) * value;
                default:
                    return 0;
            }
        }

        //**محاسبه مقدار استفاده تولید شیفت ها از تامین کنندگان
        public float ProductionShiftRelatedValueTotal(ProductionShiftRelatedValueTotalAdminModel model)
        {
            // This mirrors ProductionRelatedValueTotal but reads all inputs from the model. Keep
            // the case codes and rounding in step with the other two methods.
            switch (model.ConsumptionFactorRelativeTo)
            {
                case 1://نسبت به وزن
                    return model.ProductionRequestWeight * model.ConsumptionFactor / 100;
                case 2://نسبت به پالت
                    return 1 / model.ConsumptionFactor * model.Value;
                case 3://نسبت به بسته بندی اولیه
                    var initialCount = (int)Math.Ceiling((double)(model.TotalNumberPackagesInitial / model.ConsumptionFactor * model.Value));
                    if (model.WarehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(initialCount);
                    }
                    return initialCount;
                case 4://نسبت به بسته بندی ثانویه
                    var secondaryCount = (int)Math.Ceiling((double)(model.TotalNumberPackagesSecondary / model.ConsumptionFactor * model.Value));
                    if (model.WarehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(secondaryCount);
                    }
                    return secondaryCount;
                case 5://نسبت به بسته بندی ثالویه
                    var tertiaryCount = (int)Math.Ceiling((double)(model.TotalNumberPackagesTertiary / model.ConsumptionFactor * model.Value));
                    if (model.WarehouseTitle.Contains("پالت"))
                    {
                        return RoundUpToNearestEven(tertiaryCount);
                    }
                    return tertiaryCount;
                case 10://نسبت به بسته بندی پاساژ
                    var passageCount = (int)Math.Ceiling((double)(model.TotalNumberPackagesPassage / model.ConsumptionFactor * model.Value));
                    return passageCount;
                case 8://نسبت به تولید کیف
                    return (model.ProductionRequestNumber / model.ConsumptionFactor) * model.Value;
                case 9://نسبت به تولید ضرب
                    return (model.ProductionRequestMultiplications / model.ConsumptionFactor) * model.Value;
                default:
                    return 0;
            }
        }

        //**برای تبدیل مقدار موجودی پالت فرد به زوج
        private int RoundUpToNearestEven(int number)
        {
            // Negative odd numbers also move up by one. Example: -3 becomes -2.
            if (number % 2 != 0)
            {
                return number + 1;
            }
            return number;
        }
    }
}
