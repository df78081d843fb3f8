/*
 * Declares calculations for orders and production: computing an order from its number, weight,
 * optional product and packaging ids and a milling flag; computing a production shift from the
 * last cycle and optional times; and updating production and order records with a nominal cycle
 * and kabite.
 */
using Common;
using DataLayer;
using Domain.Pi;
using Microsoft.EntityFrameworkCore;
using Models.Pi;

namespace ServiceLayer
{
    public interface IinjectionService
    {
        PiOrderReturn OrderCalculate(int orderNumber, float orderWeight, int? piProductId, bool millingPassage, int? piProductPackagingId);
        CalculationProductionShiftModel CalculationProductionShift(float lastCycle, DateTimeOffset? time, DateTimeOffset? dateTimeStart, DateTimeOffset? dateTimeEnd);
        PiProduction UpdateProduction(PiProduction piProduction, float cycleNominal, int kabite);
        PiOrder UpdateOrder(PiOrder piOrder, int countLast, float cycleNominal, int kabite);
        /// <summary>
        /// The order and production RelatedValueTotal methods share a value, a consumption factor
        /// and a byte consumptionFactorRelativeTo, and differ in whether a PiOrder or a
        /// PiProduction is passed. The shift variant takes a single model instead.
        /// </summary>
        float OrderRelatedValueTotal(float value, float consumptionFactor, byte consumptionFactorRelativeTo, PiOrder piOrder, string warehouseTitle);
        float ProductionRelatedValueTotal(float value, float consumptionFactor, byte consumptionFactorRelativeTo, PiProduction piProduction, string warehouseTitle);
        float ProductionShiftRelatedValueTotal(ProductionShiftRelatedValueTotalAdminModel model);
    }
}
