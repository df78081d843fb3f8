/*
 * Finds the one discount that applies to an order total, a shipping method or a product, and turns
 * a chosen discount into discounted prices. Each lookup has public overloads that take the user id
 * and colleague flag directly or read them from the HttpContext through the roles service, and all
 * of them call one private method. That method loads active Discount rows of one Type that are
 * inside their date window and open to all users or linked to the user. It then drops rows meant
 * for the other audience and Disposable codes the user already spent on another paid order, and
 * returns the lowest Priority row as a DiscountUserModel. The ...Again methods rebuild a model
 * from a discount snapshot stored with an order, and ProductDetails with its wrappers applies a
 * model to a price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;

namespace ServiceLayer
{
    /// <summary>
    /// Keeps no state between calls beyond the injected references, so every lookup queries the
    /// database again and sees current discount and order data.
    /// </summary>
    public class DiscountService : IDiscountService
    {
        /// <summary>
        /// Entity Framework context used for every Discount, Shop, Product and snapshot query; all
        /// queries here run synchronously.
        /// </summary>
        private readonly DbContextSite _db;
        /// <summary>
        /// Supplies the user id and the "Colleague" role check when an overload receives an
        /// HttpContext.
        /// </summary>
        private readonly IRolesService _rolesService;
        /// <summary>
        /// Decides whether a product's section is shown and supplies the section ids matched
        /// against DiscountSection links.
        /// </summary>
        private readonly IProductSectionService _productSectionService;

        public DiscountService(DbContextSite db, IProductSectionService productSectionService, IRolesService rolesService)
        {
            _db = db;
            _productSectionService = productSectionService;
            _rolesService = rolesService;
        }

        #region DiscountFactor

        /// <summary>
        /// Passes the caller's values straight through. With userId 0 only AllUser discounts match,
        /// and the Disposable usage check is skipped.
        /// </summary>
        public DiscountUserModel DiscountFactor(int productCount, long price, int shopId = 0, string discountCode = "", int userId = 0,
            bool colleague = false)
        {
            return FDiscountFactor(productCount, price, shopId, userId, colleague, discountCode);
        }
        
        /// <summary>
        /// Resolves the signed-in user and the Colleague role from the request before delegating,
        /// so two customers can get different discounts for the same order.
        /// </summary>
        public DiscountUserModel DiscountFactor(int productCount, long price, HttpContext context, int shopId = 0, string discountCode = "")
        {
            int userId = _rolesService.UserId(context);
            bool colleague = _rolesService.IsUserInRole("Colleague", context);
            return FDiscountFactor(productCount, price, shopId, userId, colleague, discountCode);
        }

        /// <summary>
        /// Calls the lookup with count, price and shop all 0 and no code, so only the no-code query
        /// runs, and that query checks ShowOnProduct but no price or count limits.
        /// </summary>
        public DiscountUserModel DiscountFactor(int productId, int userId, bool colleague)
        {
            return FDiscountFactor(0, 0, 0, userId, colleague);
        }

        /// <summary>
        /// Picks one order-level (Factor) discount. With no code it takes every shown discount
        /// whatever the price and count. With a code it also needs price and count inside the
        /// discount's limits, where 0 means no limit. It returns null when no candidate survives.
        /// </summary>
        private DiscountUserModel FDiscountFactor(int productCount, long price, int shopId, int userId, bool colleague,
            string discountCode = "")
        {
            // Local time with offset, compared as an instant, so a discount is live only while
            // FromDateTime <= now <= ToDateTime.
            var date = DateTimeOffset.Now;
            IList<Discount> discounts;
            #region Discount db
            if (string.IsNullOrEmpty(discountCode))
            {
                // ToList loads the rows, so the audience and Disposable filters below run in
                // memory on this list.
                discounts = _db.Discount.Where(c => c.Type == (int)Discount.TheType.Factor && c.FromDateTime <= date && c.ToDateTime >= date &&
                                                    c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                                    && c.ShowOnProduct).OrderBy(c => c.Priority)
                    .ToList();
            }
            else
            {
                // MinPrice and MinCount must be strictly below the value, while MaxPrice may equal
                // it. Example: MinPrice 100000 rejects price 100000 and accepts 100001, and
                // MinCount 2 needs at least 3 items.
                discounts = _db.Discount.Where(c => c.Type == (int)Discount.TheType.Factor && c.CodeDiscount == discountCode 
                                       && c.FromDateTime <= date && c.ToDateTime >= date && c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                       && (c.MinPrice == 0 || c.MinPrice < price) && (c.MaxPrice == 0 || c.MaxPrice >= price) 
                                       && (c.MinCount == 0 || c.MinCount < productCount))
                    .OrderBy(c => c.Priority).ToList();
            }
            #endregion 

            #region price

            // Colleagues lose discounts marked JustUser and everyone else loses those marked
            // JustColleague, so a discount with neither flag reaches both groups.
            if (colleague)
            {
                discounts = discounts.Where(c => !c.JustUser).ToList();
            }
            else
            {
                discounts = discounts.Where(c => !c.JustColleague).ToList();
            }

            #endregion
            IList<Discount> discountsSelected = new List<Discount>();
            // A Disposable discount is kept only if none of this user's other orders (not the
            // current shopId) that used the same code is paid and kept, meaning its status is
            // above SubmissionPayment and below Deleted. Anonymous users (userId 0) skip this check.
            if (userId != 0)
            {
                // Each Disposable candidate costs one Shop query; other candidates need none.
                foreach (var item in discounts)
                {
                    // A new Shop has Id 0, so a non-disposable discount passes the test below
                    // without a query.
                    var shopDb = new Shop();
                    if (item.Disposable)
                    {
                        // Usage is read from each order's Factor discount code, and the order
                        // being priced (shopId) is excluded so it does not block its own code.
                        shopDb = _db.Shop.FirstOrDefault(c =>
                            c.UserId == userId && c.DiscountFactor != null &&
                            c.DiscountFactor.CodeDiscount == item.CodeDiscount && c.Id != shopId &&
                            c.Status > (int) Shop.TheStatus.SubmissionPayment && c.Status < (int) Shop.TheStatus.Deleted);
                    }

                    // A found order already meets the query's conditions, so it fails each test
                    // here and the discount is dropped; only a null result or the Id 0 placeholder
                    // keeps it.
                    if (shopDb == null || shopDb.Id == 0 || shopDb.Id == shopId || shopDb.Status >= (int) Shop.TheStatus.Deleted ||
                        shopDb.Status <= (int) Shop.TheStatus.SubmissionPayment)
                    {
                        discountsSelected.Add(item);
                    }
                }
            }
            else
            {
                // With no user there is no usage to check, so every candidate stays.
                discountsSelected = discounts;
            }

            // Lowest Priority value wins; OrderBy is stable, so ties keep the database order.
            discountsSelected = discountsSelected.OrderBy(c => c.Priority).ToList();
            var discountDb = discountsSelected.FirstOrDefault();

            if (discountDb != null)
            {
                // A row with a null ToDateTime already failed the date test in the query, so the
                // cast has a value here.
                var toDateTime = (DateTimeOffset) discountDb.ToDateTime;
                // Adding the offset to the UTC time gives the wall-clock time at the stored
                // offset. Example: 18:30 at +03:30 is 15:00 UTC, and adding 210 minutes gives
                // 18:30 again.
                var dateSend = toDateTime.UtcDateTime.AddMinutes(toDateTime.Offset.TotalMinutes);
                // ToDateTime is sent month-first with a 24-hour clock. The limits are copied so
                // that the pricing methods can enforce them later.
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    ToDateTime = dateSend.ToString("MM/dd/yyyy HH:mm:ss"),
                    PercentDiscount = discountDb.PercentDiscount,
                    PriceDiscount = discountDb.PriceDiscount,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a model from the ShopFactorDiscount snapshot only, without reading Discount, so
        /// the date window, Active flag and user rules are not checked. Here MinPrice and MinCount
        /// accept equal values, unlike the code lookup.
        /// </summary>
        public DiscountUserModel FDiscountFactorAgain(int productCount, long price, int shopFactorDiscountId)
        {
            var discountDb = _db.ShopFactorDiscount.FirstOrDefault(c => c.ShopFactorDiscountId == shopFactorDiscountId
                                                                        && (c.MinPrice == 0 || c.MinPrice <= price)
                                                                        && (c.MaxPrice == 0 || c.MaxPrice >= price)
                                                                        && (c.MinCount == 0 || c.MinCount <= productCount));
            // Null when the snapshot id is missing or the current price or count falls outside the
            // snapshot's limits. The model has no ToDateTime.
            if (discountDb != null)
            {
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    PercentDiscount = discountDb.Percent,
                    PriceDiscount = discountDb.Price,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        #endregion

        #region Discount Shop Send

        /// <summary>
        /// Same pattern as DiscountFactor but for a shipping method; shopSendId 0 means no method
        /// is chosen.
        /// </summary>
        public DiscountUserModel DiscountShopSend(int shopSendId, int productCount, long price, int shopId = 0, string discountCode = "", int userId = 0,
            bool colleague = false)
        {
            return FDiscountShopSend(shopSendId, productCount, price, shopId, userId, colleague, discountCode);
        }
        
        public DiscountUserModel DiscountShopSend(int shopSendId, int productCount, long price, HttpContext context, int shopId = 0, string discountCode = "")
        {
            int userId = _rolesService.UserId(context);
            bool colleague = _rolesService.IsUserInRole("Colleague", context);
            return FDiscountShopSend(shopSendId, productCount, price, shopId, userId, colleague, discountCode);
        }

        /// <summary>
        /// Passes shopSendId 0 and no code, so the first query shape runs: shown shipping discounts
        /// with no price, count or method limits.
        /// </summary>
        public DiscountUserModel DiscountShopSend(int productCount, long price, int userId, bool colleague)
        {
            return FDiscountShopSend(0, productCount, price, 0, userId, colleague);
        }

        /// <summary>
        /// Picks one shipping (ShopSend) discount using one of three query shapes. With no code and
        /// no method it takes every shown shipping discount. With no code and a method it also
        /// needs the price and count limits and AllProduct or a link to that method. With a code it
        /// needs the code, the limits and the method link, but not ShowOnProduct. The remaining
        /// steps match FDiscountFactor.
        /// </summary>
        private DiscountUserModel FDiscountShopSend(int shopSendId, int productCount, long price, int shopId, int userId, bool colleague,
            string discountCode = "")
        {
            var date = DateTimeOffset.Now;
            IList<Discount> discounts;
            #region Discount db
            if (string.IsNullOrEmpty(discountCode))
            {
                if (shopSendId == 0)
                {
                    discounts = _db.Discount.Where(c => c.Type == (int)Discount.TheType.ShopSend && c.FromDateTime <= date 
                                                        && c.ToDateTime >= date && c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                                        && c.ShowOnProduct).OrderBy(c => c.Priority).ToList();
                }
                else
                {
                    // Here AllProduct means the discount covers every shipping method; otherwise a
                    // DiscountShopSend row must link this shopSendId.
                    discounts = _db.Discount.Where(c =>
                            c.Type == (int) Discount.TheType.ShopSend && c.FromDateTime <= date && c.ToDateTime >= date && c.Active == true
                            && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                            && (c.MinPrice == 0 || c.MinPrice < price) && (c.MaxPrice == 0 || c.MaxPrice >= price) &&
                            (c.MinCount == 0 || c.MinCount < productCount)
                            && c.ShowOnProduct && (c.AllProduct == true || c.DiscountShopSend.Any(ed => ed.ShopSendId == shopSendId)))
                        .OrderBy(c => c.Priority).ToList();
                }
            }
            else
            {
                // With a code and shopSendId 0, a discount matches only through AllProduct or a
                // link row that holds ShopSendId 0.
                discounts = _db.Discount.Where(c =>
                        c.Type == (int) Discount.TheType.ShopSend && c.CodeDiscount == discountCode && c.FromDateTime <= date && c.ToDateTime >= date &&
                        (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                        && (c.MinPrice == 0 || c.MinPrice < price) && (c.MaxPrice == 0 || c.MaxPrice >= price) &&
                        (c.MinCount == 0 || c.MinCount < productCount)
                        && c.Active == true && (c.AllProduct == true || c.DiscountShopSend.Any(ed => ed.ShopSendId == shopSendId)))
                    .OrderBy(c => c.Priority)
                    .ToList();
            }
            #endregion 

            #region price

            // Same audience split as the Factor lookup.
            if (colleague)
            {
                discounts = discounts.Where(c => !c.JustUser).ToList();
            }
            else
            {
                discounts = discounts.Where(c => !c.JustColleague).ToList();
            }

            #endregion
            IList<Discount> discountsSelected = new List<Discount>();
            if (userId != 0)
            {
                foreach (var item in discounts)
                {
                    var shopDb = new Shop();
                    if (item.Disposable)
                    {
                        // Usage is read from each order's DiscountSend, the shipping discount that
                        // order applied.
                        shopDb = _db.Shop.FirstOrDefault(c =>
                            c.UserId == userId && c.DiscountSend != null &&
                            c.DiscountSend.CodeDiscount == item.CodeDiscount && c.Id != shopId &&
                            c.Status > (int) Shop.TheStatus.SubmissionPayment && c.Status < (int) Shop.TheStatus.Deleted);
                    }

                    if (shopDb == null || shopDb.Id == 0 || shopDb.Id == shopId || shopDb.Status >= (int) Shop.TheStatus.Deleted ||
                        shopDb.Status <= (int) Shop.TheStatus.SubmissionPayment)
                    {
                        discountsSelected.Add(item);
                    }
                }
            }
            else
            {
                discountsSelected = discounts;
            }

            // The lowest Priority value wins, and ties keep the query order.
            discountsSelected = discountsSelected.OrderBy(c => c.Priority).ToList();
            var discountDb = discountsSelected.FirstOrDefault();

            if (discountDb != null)
            {
                var toDateTime = (DateTimeOffset) discountDb.ToDateTime;
                // Same wall-clock conversion as the Factor lookup.
                var dateSend = toDateTime.UtcDateTime.AddMinutes(toDateTime.Offset.TotalMinutes);
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    ToDateTime = dateSend.ToString("MM/dd/yyyy HH:mm:ss"),
                    PercentDiscount = discountDb.PercentDiscount,
                    PriceDiscount = discountDb.PriceDiscount,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a model from the ShopSendDiscount snapshot like FDiscountFactorAgain, with
        /// inclusive limits and no date or user checks.
        /// </summary>
        public DiscountUserModel FDiscountShopSendAgain(int productCount, long price, int shopSendDiscountId)
        {
            var discountDb = _db.ShopSendDiscount.FirstOrDefault(c => c.ShopSendDiscountId == shopSendDiscountId 
                                                                      && (c.MinPrice == 0 || c.MinPrice <= price) && (c.MaxPrice == 0 || c.MaxPrice >= price)
                                                                      && (c.MinCount == 0 || c.MinCount <= productCount));
            // A snapshot with a null CodeDiscount counts as no discount and returns null.
            if (discountDb?.CodeDiscount != null)
            {
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    PercentDiscount = discountDb.Percent,
                    PriceDiscount = discountDb.Price,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        /// <summary>
        /// Applies a shipping discount to one shipping price. It returns null for a price of 0 or
        /// less, for price or count outside the limits, or when MaxNumber is set and count exceeds
        /// it. The percent part comes first and is capped by MaxAmount; the fixed part is then
        /// added, capped so the sum stays within MaxAmount and the price.
        /// </summary>
        public PriceDiscountModel ShopSendDetailsTotal(long price, DiscountUserModel discount, int productCount = 1)
        {
            #region Total

            if (price > 0)
            {
                // Limits here accept equal values: MinPrice 100 with price 100 passes, and
                // MaxPrice 0 means no upper bound.
                if (discount.MinPrice > price || ((discount.MaxPrice != 0 && discount.MaxPrice < price) ||
                                                  discount.MinCount > productCount)) return null;
                // MaxNumber 0 means no unit limit; otherwise more units than MaxNumber reject the
                // whole discount.
                if (discount.MaxNumber > 0 && discount.MaxNumber < productCount) return null;
                var priceModel = new PriceFirstDiscountModel {PriceEnd = price};
                long discountAmount = 0;
                if (discount.PercentDiscount > 0)
                {
                    double priceDouble = price;
                    priceModel.PercentDiscount = discount.PercentDiscount;
                    // Example: price 250000 at 10 percent gives 25000. Convert.ToInt64 rounds half
                    // to even, so an amount of 12.5 becomes 12.
                    discountAmount = Convert.ToInt64((priceDouble) * discount.PercentDiscount / 100);
                    // If the cap applies, the shown percent is recalculated from the capped
                    // amount. Example: price 250000 at 10 percent with MaxAmount 20000 gives 20000
                    // and 8 percent.
                    if (discount.MaxAmount != 0 && discount.MaxAmount <= discountAmount)
                    {
                        discountAmount = discount.MaxAmount;
                        priceModel.PercentDiscount = Math.Round(discountAmount / priceDouble * 100, 2);
                    }
                }

                if (discount.PriceDiscount > 0)
                {
                    priceModel.PriceDiscount = discount.PriceDiscount;
                    // Only the room left under MaxAmount is granted. Example: 20000 already taken,
                    // MaxAmount 20000 and a fixed 5000 leave a fixed part of 0.
                    if (discount.MaxAmount > 0 && ((discountAmount + discount.PriceDiscount) > discount.MaxAmount))
                    {
                        priceModel.PriceDiscount = discount.MaxAmount - discountAmount;
                    }

                    // If the sum would pass the price, the fixed part shrinks to the remainder and
                    // PriceEnd becomes 0. The zero PriceEnd also makes the code skip the
                    // subtraction below.
                    if (discountAmount + priceModel.PriceDiscount > price)
                    {
                        priceModel.PriceDiscount = price - discountAmount;
                        priceModel.PriceEnd = 0;
                    }

                    discountAmount += priceModel.PriceDiscount;
                }

                // PriceEnd is 0 here only when the fixed part used up the whole price; otherwise
                // the whole discount is subtracted once.
                if (priceModel.PriceEnd > 0)
                {
                    priceModel.PriceEnd -= discountAmount;
                }

                priceModel.PriceDiscountTotal = discountAmount;
                // The total percent is built as amount times 100 and divided by price on the next
                // line, to three decimals. Example: 25000 off 250000 gives 10.
                var priceUser = new PriceDiscountModel
                {
                    PriceEnd = priceModel.PriceEnd,
                    PriceDiscountTotal = priceModel.PriceDiscountTotal,
                    PriceDiscount = priceModel.PriceDiscount,
                    PercentDiscount = priceModel.PercentDiscount,
                    PercentDiscountTotal = priceModel.PriceDiscountTotal * 100
                };
                priceUser.PercentDiscountTotal = Math.Round(priceUser.PercentDiscountTotal / price, 3);
                // A shipping charge is a single item, so the all-units totals equal the single
                // values.
                priceUser.PriceEndAll = priceModel.PriceEnd;
                priceUser.PriceDiscountEndAll = priceModel.PriceDiscountTotal;

                return priceUser;
            }

            #endregion
            return null;
        }

        #endregion

        #region DiscountProduct

        /// <summary>
        /// The only overload that exposes salesType and admin; the others set salesType to 9 or
        /// pass it through, and always leave admin false.
        /// </summary>
        public DiscountUserModel DiscountProduct(int shopId = 0, string discountCode = "", int userId = 0,
            bool colleague = false, int salesType = 1, int productId = 0, int priceId = 0, bool admin = false)
        {
            return PDiscountProduct(shopId, discountCode, userId, colleague, salesType, productId, priceId, admin);
        }
        
        /// <summary>
        /// Uses salesType 9. Any value above 1 waives the MinCount test on pricing rows below.
        /// </summary>
        public DiscountUserModel DiscountProduct(HttpContext context, int shopId = 0, string discountCode = "", int productId = 0, int priceId = 0)
        {
            int userId = _rolesService.UserId(context);
            bool colleague = _rolesService.IsUserInRole("Colleague", context);
            return PDiscountProduct(shopId, discountCode, userId, colleague, 9, productId, priceId);
        }

        /// <summary>
        /// Same as the HttpContext overload, with salesType fixed at 9, but the caller supplies the
        /// user and colleague flag.
        /// </summary>
        public DiscountUserModel DiscountProduct(int userId = 0, bool colleague = false,
            int shopId = 0, string discountCode = "", int productId = 0, int priceId = 0)
        {
            return PDiscountProduct(shopId, discountCode, userId, colleague, 9, productId, priceId);
        }
        
        /// <summary>
        /// No shop and no code, so only the no-code query runs and the Disposable check cannot
        /// exclude the current order.
        /// </summary>
        public DiscountUserModel DiscountProduct(int userId, bool colleague, int salesType, int productId = 0, int priceId = 0)
        {
            return PDiscountProduct(0, "", userId, colleague, salesType, productId, priceId);
        }

        /// <summary>
        /// Picks the best product discount for one product. It loads the product and its pricing
        /// rows by productId, or by the pricing row id priceId when productId is 0. It returns null
        /// if no product is found, it has no section or its section is hidden. Candidates come from
        /// discounts tied to the product and to the returned section ids. A candidate stays only if
        /// a pricing row fits its price limits and MinCount; then come the audience, Disposable and
        /// Priority steps.
        /// </summary>
        private DiscountUserModel PDiscountProduct(int shopId, string discountCode,
            int userId, bool colleague, int salesType, int productId = 0, int priceId = 0, bool admin = false)
        {
            Product productDbF = null;
            if (productId > 0)
            {
                if (!admin)
                {
                    // For customers, the product and at least one of its pricing rows must be
                    // shown and enabled; admin skips these filters.
                    productDbF = _db.Product.Include(c => c.ProductPricing).FirstOrDefault(c =>
                        c.Id == productId && c.Show && c.Status == (int) Product.TheStatus.Enabled &&
                        c.ProductPricing.Any(e => e.Show && e.Status == (int)ProductPricing.TheStatus.Enabled));
                }
                else
                {
                    productDbF = _db.Product.Include(c => c.ProductPricing).FirstOrDefault(c =>
                        c.Id == productId);
                }
            }
            else
            {
                if (!admin)
                {
                    // The match goes through the pricing row whose Id equals priceId, and for
                    // customers that row must itself be shown and enabled.
                    productDbF = _db.Product.Include(c => c.ProductPricing).FirstOrDefault(c => c.ProductPricing.Any(de => de.Id == priceId && de.Show && de.Status == (int)ProductPricing.TheStatus.Enabled)
                                                                                              && c.Show && c.Status == (int)Product.TheStatus.Enabled);
                }
                else
                {
                    productDbF = _db.Product.Include(c => c.ProductPricing).FirstOrDefault(c => c.ProductPricing.Any(de => de.Id == priceId));
                }
            }


            if (productDbF == null) return null;
            // A product without a section never gets a discount, even when AllProduct discounts
            // exist.
            if (productDbF.ProductSectionId == null || !_productSectionService.ShowProductSection(productDbF.ProductSectionId.Value)) return null;
            // Each id in the returned list is matched against DiscountSection links below; a new
            // empty list is passed as the second argument.
            var productSectionParentId =
                _productSectionService.ProductSectionParentId(productDbF.ProductSectionId, new List<int>());
            var date = DateTimeOffset.Now;
            #region Discount db

            IList<Discount> discounts;
            if (string.IsNullOrEmpty(discountCode))
            {
                // Discounts linked to the product or marked AllProduct come first, in Priority
                // order.
                discounts = _db.Discount.Where(c => c.Type == (int) Discount.TheType.Product && c.FromDateTime <= date && c.ToDateTime >= date &&
                                                    c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                                    && c.ShowOnProduct && (c.AllProduct == true || c.DiscountProduct.Any(f => f.ProductId == productDbF.Id))).OrderBy(c => c.Priority).ToList();
                // Section discounts are appended for each section id. A discount linked to several
                // of these sections, or also to the product, appears more than once, which does
                // not change which one is picked.
                foreach (var item in productSectionParentId)
                {
                    foreach (var d in _db.Discount.Where(c => c.Type == (int) Discount.TheType.Product && c.FromDateTime <= date && c.ToDateTime >= date &&
                                                              c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                                              && c.ShowOnProduct && c.DiscountSection.Any(f => f.ProductSectionId == item)).OrderBy(c => c.Priority))
                    {
                        discounts.Add(d);
                    }
                }
            }
            else
            {
                // With a code, section links are not searched and ShowOnProduct is not required.
                // Price and count limits are tested against pricing rows below.
                discounts = _db.Discount.Where(c => c.Type == (int) Discount.TheType.Product && c.CodeDiscount == discountCode 
                                       && c.FromDateTime <= date && c.ToDateTime >= date && c.Active == true && (c.AllUser == true || c.DiscountUser.Any(e => e.UserId == userId))
                                       && (c.DiscountProduct.Any(ed =>ed.ProductId == productDbF.Id)  || c.AllProduct == true))
                    .OrderBy(c => c.Priority).ToList();
            }
            #endregion Discount db

            IList<Discount> discountsPrice = new List<Discount>();
            #region price

            // With a productId, a discount passes if any pricing row fits; with only priceId, that
            // one row must fit.
            if (productId > 0)
            {
                if (colleague)
                {
                    // Colleagues are measured on PricingColleague. Example: MinPrice 50000 with
                    // MaxPrice 0 accepts a row priced 60000, and MinCount 5 needs a Number of at
                    // least 5 unless salesType is above 1.
                    foreach (var p in discounts.Where(c => !c.JustUser && productDbF.ProductPricing.Any(de =>
                        de.PricingColleague >= c.MinPrice &&
                        (c.MaxPrice == 0 || de.PricingColleague <= c.MaxPrice) &&
                        (de.Number >= c.MinCount || salesType > 1))))
                    {
                        discountsPrice.Add(p);
                    }
                }
                else
                {
                    // Other customers are measured on Pricing, with the same rules.
                    foreach (var p in discounts.Where(c =>
                        !c.JustColleague && productDbF.ProductPricing.Any(de => de.Pricing >= c.MinPrice &&
                                                                                (c.MaxPrice == 0 ||
                                                                                 de.Pricing <= c.MaxPrice) &&
                                                                                (de.Number >= c.MinCount ||
                                                                                 salesType > 1))))
                    {
                        discountsPrice.Add(p);
                    }
                }
            }
            else
            {
                if (colleague)
                {
                    // Same colleague test, restricted to the pricing row priceId.
                    foreach (var p in discounts.Where(c => !c.JustUser && productDbF.ProductPricing.Any(de =>
                        de.Id == priceId && de.PricingColleague >= c.MinPrice &&
                        (c.MaxPrice == 0 || de.PricingColleague <= c.MaxPrice) &&
                        (de.Number >= c.MinCount || salesType > 1))))
                    {
                        discountsPrice.Add(p);
                    }
                }
                else
                {
                    // Same customer test, restricted to the pricing row priceId.
                    foreach (var p in discounts.Where(c =>
                        !c.JustColleague && productDbF.ProductPricing.Any(de => de.Id == priceId &&
                                                                                de.Pricing >= c.MinPrice &&
                                                                                (c.MaxPrice == 0 ||
                                                                                 de.Pricing <= c.MaxPrice) &&
                                                                                (de.Number >= c.MinCount ||
                                                                                 salesType > 1))))
                    {
                        discountsPrice.Add(p);
                    }
                }
            }

            #endregion

            IList<Discount> discountsSelected = new List<Discount>();
            if (userId != 0)
            {
                foreach (var item in discountsPrice)
                {
                    var shopDb = new Shop();
                    if (item.Disposable)
                    {
                        // Usage is found through any ShopProduct line of another paid order whose
                        // discount has the same code.
                        shopDb = _db.Shop.FirstOrDefault(c => c.UserId == userId && c.ShopProduct.Any(ed =>
                            ed.Discount.CodeDiscount == item.CodeDiscount) && c.Id != shopId &&
                            c.Status > (int) Shop.TheStatus.SubmissionPayment && c.Status < (int) Shop.TheStatus.Deleted);
                    }

                    if (shopDb == null || shopDb.Id == 0 || shopDb.Id == shopId || shopDb.Status >= (int) Shop.TheStatus.Deleted ||
                        shopDb.Status <= (int)Shop.TheStatus.SubmissionPayment)
                    {
                        discountsSelected.Add(item);
                    }
                }
            }
            else
            {
                discountsSelected = discountsPrice;
            }
            // Re-sorting is needed because appended section discounts break the Priority order of
            // the first query.
            discountsSelected = discountsSelected.OrderBy(c => c.Priority).ToList();
            var discountDb = discountsSelected.FirstOrDefault();

            if (discountDb != null)
            {
                // As in the other lookups, the date filter guarantees ToDateTime has a value.
                var toDateTime = (DateTimeOffset) discountDb.ToDateTime;
                var dateSend = toDateTime.UtcDateTime.AddMinutes(toDateTime.Offset.TotalMinutes);
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    ToDateTime = dateSend.ToString("MM/dd/yyyy HH:mm:ss"),
                    PercentDiscount = discountDb.PercentDiscount,
                    PriceDiscount = discountDb.PriceDiscount,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a model from the ShopProductDiscount snapshot with inclusive limits; the date
        /// window, Active flag and user rules are not checked again.
        /// </summary>
        public DiscountUserModel DiscountProductAgain(int productCount, long price, int shopProductDiscountId)
        {
            var discountDb = _db.ShopProductDiscount.FirstOrDefault(c => c.ShopProductDiscountId == shopProductDiscountId
                                                                         && (c.MinPrice == 0 || c.MinPrice <= price)
                                                                         && (c.MaxPrice == 0 || c.MaxPrice >= price)
                                                                         && (c.MinCount == 0 || c.MinCount <= productCount));
            if (discountDb != null)
            {
                return new DiscountUserModel
                {
                    Title = discountDb.Title,
                    CodeDiscount = discountDb.CodeDiscount,
                    PercentDiscount = discountDb.Percent,
                    PriceDiscount = discountDb.Price,
                    Wonderful = discountDb.Wonderful,
                    MaxAmount = discountDb.MaxAmount,
                    MinPrice = discountDb.MinPrice,
                    MaxPrice = discountDb.MaxPrice,
                    MaxNumber = discountDb.MaxNumber,
                    MinCount = discountDb.MinCount
                };
            }

            return null;
        }

        #endregion

        #region DiscountDisplay

        /// <summary>
        /// Works back from a price that already had a percent discount: price1 adds back the fixed
        /// amount, and dividing by (100 - percent) restores the price before the percent. Example:
        /// price 90, fixed 0 and 10 percent gives 90 / 90 * 100 - 90 = 10.
        /// </summary>
        public double PriceDiscountAll(double price, double priceDiscount, double percentDiscount)
        {
            double price1 = price + priceDiscount;
            var priceDiscountAll = priceDiscount;
            if (percentDiscount > 0)
            {
                priceDiscountAll += (price1 / (100 - percentDiscount)) * 100 - price1;
            }

            return priceDiscountAll;
        }

        /// <summary>
        /// Discount as a share of the given price, to two decimals. Example: 10 off 100 gives 10.
        /// </summary>
        public double PercentDiscountAll(double price, double priceDiscountAll)
        {
            return Math.Round((priceDiscountAll) * 100 / price, 2);
        }

        /// <summary>
        /// A percent discount takes precedence, and a fixed one is ignored when a percent is set.
        /// The fixed amount is multiplied by number, and a result below zero is shown as 0.
        /// </summary>
        public string PricingDiscount(double percentDiscount, long priceDiscount, long pricing, int number = 1)
        {
            
            // Example: pricing 200000 at 15 percent formats 170000; the number argument plays no
            // part in this branch.
            if (percentDiscount > 0)
            {
                return Common.HelperStatic.RialToTomanFormat(pricing - pricing * percentDiscount / 100);
            }

            if (priceDiscount > 0)
            {
                // Example: 30000 off each of 3 units against pricing 100000 formats 10000.
                if (priceDiscount * number > pricing)
                {
                    return Common.HelperStatic.RialToTomanFormat(0);
                }
                return Common.HelperStatic.RialToTomanFormat(pricing - priceDiscount * number);
            }
            return Common.HelperStatic.RialToTomanFormat(pricing);
        }

        /// <summary>
        /// Numeric form of PricingDiscount. Convert.ToInt64 rounds the percent result half to even,
        /// so 99999 at 10 percent gives 89999.
        /// </summary>
        public long PricingDiscountLong(double percentDiscount, long priceDiscount, long pricing, int number = 1)
        {
            if (percentDiscount > 0)
            {
                return Convert.ToInt64(pricing - pricing * percentDiscount / 100);
            }

            if (priceDiscount > 0)
            {
                if (priceDiscount * number > pricing)
                {
                    return 0;
                }
                return pricing - (priceDiscount * number);
            }
            return pricing;
        }

        /// <summary>
        /// Percent wins over fixed, as in PricingDiscount, but there is no unit count and a fixed
        /// amount larger than the price is clamped to the price. Example: pricing 80000 and fixed
        /// 100000 gives discount 80000, end 0 and 100 percent.
        /// </summary>
        public PriceDiscountModel ProductPricingDiscount(double percentDiscount, long priceDiscount, long pricing)
        {
            var price = new PriceDiscountModel {PriceEnd = pricing};
            if (percentDiscount > 0)
            {
                price.PriceDiscount = Convert.ToInt64(pricing * percentDiscount / 100);
                price.PriceEnd -= price.PriceDiscount;
            }
            else if (priceDiscount > 0)
            {
                price.PriceDiscount = priceDiscount;
                price.PriceEnd -= priceDiscount;
                if (price.PriceEnd < 0)
                {
                    price.PriceDiscount = pricing;
                    price.PriceEnd = 0;
                }
            }

            // Percent is derived from the amount, not copied from the input, so a clamped fixed
            // discount still gets a matching percent to two decimals.
            price.PercentDiscount = price.PriceDiscount * 100; 
            price.PercentDiscount = Math.Round(price.PercentDiscount / pricing, 2);
            return price;
        }

        #endregion

        #region Detail

        /// <summary>
        /// Applies a product discount to count units. In factor mode the price is already the whole
        /// order and is used as it is. Otherwise unit results are multiplied, and when MaxNumber is
        /// set and reached only MaxNumber units get the discount. Example: unit 100000 with 10000
        /// off, count 5 and MaxNumber 3 gives 3 * 90000 + 2 * 100000 = 470000 and a discount of
        /// 30000.
        /// </summary>
        public PriceDiscountModel ProductDetailsTotal(long price, DiscountUserModel discount, int count = 1, bool factor = false)
        {
            var priceFirst = ProductDetails(price, discount, count, factor);
            if (priceFirst == null) return null;
            var priceUser = new PriceDiscountModel
            {
                PriceEnd = priceFirst.PriceEnd,
                PriceDiscountTotal = priceFirst.PriceDiscountTotal,
                PriceDiscount = priceFirst.PriceDiscount,
                PercentDiscount = priceFirst.PercentDiscount
            };

            // The percent is for one unit, or for the whole price in factor mode, to three
            // decimals.
            priceUser.PercentDiscountTotal = priceFirst.PriceDiscountTotal * 100;
            priceUser.PercentDiscountTotal = Math.Round(priceUser.PercentDiscountTotal / price, 3);

            if (factor)
            {
                priceUser.PriceEndAll = priceFirst.PriceEnd;
                priceUser.PriceDiscountEndAll = priceFirst.PriceDiscountTotal;
            }

            else
            {
                // MaxNumber equal to count also takes this branch, leaving zero full-price units.
                if (discount.MaxNumber != 0 && discount.MaxNumber <= count)
                {
                    priceUser.PriceEndAll = priceFirst.PriceEnd * discount.MaxNumber;
                    priceUser.PriceEndAll += price * (count - discount.MaxNumber);
                    priceUser.PriceDiscountEndAll = priceFirst.PriceDiscountTotal * discount.MaxNumber;
                }
                else
                {
                    priceUser.PriceEndAll = priceFirst.PriceEnd * count;
                    priceUser.PriceDiscountEndAll = priceFirst.PriceDiscountTotal * count;
                }
            }

            return priceUser;
        }

        /// <summary>
        /// Display form with single-unit values only; the percent is rounded to two decimals.
        /// </summary>
        public PriceDiscountDisplayModel ProductDetailsDisplay(long price, DiscountUserModel discount, int count = 1, bool factor = false)
        {
            var priceFirst = ProductDetails(price, discount, count, factor);
            if (priceFirst == null) return null;
            var priceUser = new PriceDiscountDisplayModel
            {
                PriceEnd = priceFirst.PriceEnd,
                PriceDiscountTotal = priceFirst.PriceDiscountTotal,
                PercentDiscountTotal = priceFirst.PriceDiscountTotal * 100
            };
            priceUser.PercentDiscountTotal = Math.Round(priceUser.PercentDiscountTotal / price, 2);

            return priceUser;
        }
        
        /// <summary>
        /// Returns the undiscounted price of all units (price itself in factor mode) when the
        /// discount does not apply. The null check on the discount result happens before any
        /// MaxNumber logic.
        /// </summary>
        public long ProductDetailsTotalLong(long price, DiscountUserModel discount, int count = 1, bool factor = false)
        {
            var priceFirst = ProductDetails(price, discount, count, factor);
            if (priceFirst == null) return factor ? price : price * count;

            long priceEndAll;
            if (factor)
            {
                priceEndAll = priceFirst.PriceEnd;
            }
            else
            {
                // Same MaxNumber split as ProductDetailsTotal, so both give the same PriceEndAll
                // for the same input.
                if (discount.MaxNumber != 0 && discount.MaxNumber <= count)
                {
                    priceEndAll = priceFirst.PriceEnd * discount.MaxNumber;
                    priceEndAll += price * (count - discount.MaxNumber);
                }
                else
                {
                    priceEndAll = priceFirst.PriceEnd * count;
                }
            }

            return priceEndAll;
        }
        
        /// <summary>
        /// Per-unit calculation shared by the detail methods. It follows the same
        /// percent-then-fixed rules and MaxAmount cap as ShopSendDetailsTotal. Unlike that method
        /// it does not require a positive price, and MaxNumber rejects only in factor mode; in
        /// other modes the callers limit how many units are discounted.
        /// </summary>
        public PriceFirstDiscountModel ProductDetails(long price, DiscountUserModel discount, int count = 1, bool factor = false)
        {
            #region Total

            // Inclusive limits: a price equal to MinPrice or MaxPrice passes, MaxPrice 0 means no
            // upper bound, and count must be at least MinCount.
            if (discount.MinPrice > price || ((discount.MaxPrice != 0 && discount.MaxPrice < price) ||
                                                  discount.MinCount > count)) return null;
            // Outside factor mode, MaxNumber never causes a null here.
            if (factor && discount.MaxNumber > 0 && discount.MaxNumber < count) return null;
            var priceModel = new PriceFirstDiscountModel {PriceEnd = price};
            long discountAmount = 0;
            if (discount.PercentDiscount > 0)
            {
                double priceDouble = price;
                priceModel.PercentDiscount = discount.PercentDiscount;
                // Example: price 99999 at 10 percent gives 9999.9, which Convert.ToInt64 rounds to
                // 10000.
                discountAmount = Convert.ToInt64((priceDouble) * discount.PercentDiscount / 100);
                if (discount.MaxAmount != 0 && discount.MaxAmount <= discountAmount)
                {
                    discountAmount = discount.MaxAmount;
                    priceModel.PercentDiscount = Math.Round(discountAmount / priceDouble * 100, 2);
                }
            }

            if (discount.PriceDiscount > 0)
            {
                priceModel.PriceDiscount = discount.PriceDiscount;
                // Only the room left under MaxAmount is granted. Example: 8000 from the percent
                // part, MaxAmount 10000 and a fixed 5000 leave a fixed part of 2000.
                if (discount.MaxAmount > 0 && ((discountAmount + discount.PriceDiscount) > discount.MaxAmount))
                {
                    priceModel.PriceDiscount = discount.MaxAmount - discountAmount;
                }

                // Example: price 50000 with a fixed 70000 and no percent gives a fixed part of
                // 50000, PriceEnd 0 and a total of 50000.
                if (discountAmount + priceModel.PriceDiscount > price)
                {
                    priceModel.PriceDiscount = price - discountAmount;
                    priceModel.PriceEnd = 0;
                }
                discountAmount += priceModel.PriceDiscount;
            }

            // PriceEnd is 0 only when the fixed part used up the price; in that case the
            // subtraction is skipped so the price does not go negative.
            if (priceModel.PriceEnd > 0)
            {
                priceModel.PriceEnd -= discountAmount;
            }

            priceModel.PriceDiscountTotal = discountAmount;
            return priceModel;

            #endregion
        }

        #endregion
    }
}
