/*
 * Declares the discount contract used to price orders. Overloads of DiscountFactor,
 * DiscountShopSend and DiscountProduct each return a DiscountUserModel, and the ProductDetails
 * family takes such a model with a base price and count to produce totals in several shapes. The
 * overloads differ in how the buyer is given: either as explicit userId and colleague arguments,
 * or as an HttpContext parameter in their place.
 */
using Models.User;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer
{
    public interface IDiscountService
    {
        /// <summary>
        /// The optional arguments default to 0, an empty string and false. A call giving only
        /// productCount and price therefore resolves to this overload, while passing an HttpContext
        /// third selects the context overload below.
        /// </summary>
        DiscountUserModel DiscountFactor(int productCount, long price, int shopId = 0, string discountCode = "", int userId = 0, bool colleague = false);
        DiscountUserModel DiscountFactor(int productId, int userId, bool colleague);
        DiscountUserModel DiscountFactor(int productCount, long price, HttpContext context, int shopId = 0, string discountCode = "");
        /// <summary>
        /// The Again variants take the id of an existing discount record in place of a code or
        /// user, paired with productCount and price.
        /// </summary>
        DiscountUserModel FDiscountFactorAgain(int productCount, long price, int shopFactorDiscountId);
        DiscountUserModel DiscountShopSend(int shopSendId, int productCount, long price, int shopId = 0, string discountCode = "", int userId = 0, bool colleague = false);
        DiscountUserModel DiscountShopSend(int shopSendId, int productCount, long price, HttpContext context, int shopId = 0, string discountCode = "");
        /// <summary>
        /// Unlike the other DiscountShopSend overloads, this one takes no shopSendId, and its
        /// userId and colleague parameters have no defaults.
        /// </summary>
        DiscountUserModel DiscountShopSend(int productCount, long price, int userId, bool colleague);
        DiscountUserModel FDiscountShopSendAgain(int productCount, long price, int shopSendDiscountId);
        /// <summary>
        /// With a single int argument, both this overload (reading it as shopId) and the
        /// userId-first overload with all defaults are candidates, so named arguments make the
        /// meaning explicit.
        /// </summary>
        DiscountUserModel DiscountProduct(int shopId, string discountCode = "", int userId = 0, bool colleague = false, int salesType = 1, int productId = 0, int priceId = 0, bool admin = false);
        DiscountUserModel DiscountProduct(HttpContext context, int shopId = 0, string discountCode = "", int productId = 0, int priceId = 0);
        DiscountUserModel DiscountProduct(int userId = 0, bool colleague = false, int shopId = 0, string discountCode = "", int productId = 0, int priceId = 0);
        /// <summary>
        /// Here userId and colleague are required, and salesType defaults to 1, as in the
        /// shopId-first overload.
        /// </summary>
        DiscountUserModel DiscountProduct(int userId, bool colleague, int salesType = 1, int productId = 0, int priceId = 0);
        DiscountUserModel DiscountProductAgain(int productCount, long price, int shopProductDiscountId);
        /// <summary>
        /// PriceDiscountAll and PercentDiscountAll work in double, while the Pricing and
        /// ProductDetails members below take long prices.
        /// </summary>
        double PriceDiscountAll(double price, double priceDiscount, double percentDiscount);
        double PercentDiscountAll(double price, double priceDiscountAll);
        /// <summary>
        /// PricingDiscount and PricingDiscountLong share one parameter list, with number defaulting
        /// to 1, and differ only in returning a string or a long.
        /// </summary>
        string PricingDiscount(double percentDiscount, long priceDiscount, long pricing, int number = 1);
        long PricingDiscountLong(double percentDiscount, long priceDiscount, long pricing, int number = 1);
        PriceDiscountModel ProductPricingDiscount(double percentDiscount, long priceDiscount, long pricing);
        /// <summary>
        /// The ProductDetails members share price, a DiscountUserModel from the methods above,
        /// count defaulting to 1 and factor defaulting to false; they differ only in return type.
        /// </summary>
        PriceDiscountModel ProductDetailsTotal(long price, DiscountUserModel discount, int count = 1, bool factor = false);
        PriceDiscountDisplayModel ProductDetailsDisplay(long price, DiscountUserModel discount, int count = 1, bool factor = false);
        long ProductDetailsTotalLong(long price, DiscountUserModel discount, int count = 1, bool factor = false);
        PriceFirstDiscountModel ProductDetails(long price, DiscountUserModel discount, int count = 1, bool factor = false);
    }
}
