/*
 * Declares order and shop operations: computing shipping cost from packaging weight, product count
 * and price; recalculating a shop's factor; raising or lowering product inventory; cancelling
 * automatic orders; and informing sellers of status changes.
 */
using Common;
using Models;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace ServiceLayer
{
    public interface IShopService
    {
        /// <summary>
        /// Both FactorCalculationShopSend overloads require the same leading parameters, including
        /// an HttpContext; this one adds optional userId and colleague.
        /// </summary>
        CostShopSendModel FactorCalculationShopSend(int shopSendId, long weightPackaging, int productCount, long price, HttpContext context,
            int shopId = 0, string discountCode = "", int userId = 0, bool colleague = false);
        CostShopSendModel FactorCalculationShopSend(int shopSendId, long weightPackaging, int productCount, long price, HttpContext context,
            int shopId = 0, string discountCode = "");
        void CancelAutomaticOrders(int userId = 0);
        bool DecreaseProductInventoryStatus(int status, bool colleague);
        bool DecreaseProductInventory(int shopId, bool moreOrderAdmin = false);
        bool PlusProductInventoryStatus(int status, bool colleague);
        bool PlusProductInventory(int shopId);
        /// <summary>
        /// statusOld defaults to -100 when the caller passes no previous status.
        /// </summary>
        void ShopInformingSellers(int shopId, int status, int statusOld = -100);
        bool FactorStatus(HttpContext httpContext, int userId = 0);
        /// <summary>
        /// Every parameter after httpContext is optional. The two discount code strings default to
        /// "no-Update" rather than empty, and the service id and number arrays default to null.
        /// </summary>
        Shop FactorCalculation(int shopId, HttpContext httpContext, bool peyment = false, bool updateProductDiscount = false, string factorDiscountCode = "no-Update", string sendDiscountCode = "no-Update", int[] servicesId = null, int[] servicesNumber = null);
    }
}
