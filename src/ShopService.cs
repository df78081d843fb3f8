/*
 * Keeps order records in step with the cart, stock and shop settings. It rebuilds an order's line
 * items from the cart and prices them with product, invoice and shipping discounts, then adds
 * services and tax, subtracts or adds recorded transactions, and moves the order's status.
 * FactorCalculation is the main path: it prices shipping through FactorCalculationShopSend, which
 * calls PFactorCalculationShopSend and PFactorCalculationShopSendPrice to charge by weight band,
 * item count and invoice amount before a shipping discount is applied. The stock helpers read the
 * single ShopSettings row to decide at which status inventory is deducted or returned, and they
 * adjust ProductPricing counts without saving. CancelAutomaticOrders and ShopInformingSellers act
 * on status: the first deletes idle unpaid orders, the second notifies staff. All methods share
 * one DbContextSite, so tracked changes left by one call are stored by whichever later call runs
 * SaveChanges.
 */
using Common;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace ServiceLayer
{
    /// <summary>
    /// Implements IShopService on top of the injected context and messaging services. It keeps no
    /// state of its own beyond these references.
    /// </summary>
    public class ShopService : IShopService
    {
        /// <summary>
        /// Shared EF Core context. Entities loaded through it stay tracked for its lifetime, so
        /// edits made in one method are saved by any later SaveChanges on the same instance.
        /// </summary>
        private readonly DbContextSite _db;
        private readonly ISmsMabna _sms;
        private readonly IMail _mail;
        private readonly IDiscountService _discountService;
        /// <summary>
        /// Resolves the current user id and role membership, either from the HttpContext or for a
        /// given user id.
        /// </summary>
        private readonly IRolesService _rolesService;
        /// <summary>
        /// Supplies the request's cart. FactorCalculation reads it to decide which order lines to
        /// keep, add or update.
        /// </summary>
        private readonly ICart _cart;
        /// <summary>
        /// Used only for writing diagnostic log lines to text files when order lines are removed or
        /// an order is set to status 90.
        /// </summary>
        private readonly IHelperFile _helperFile;
        private readonly IBaleApi _bale;
        private readonly INotificationPwa _notificationPwa;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Only stores the injected services; the constructor runs no queries.
        /// </summary>
        public ShopService(DbContextSite db,
            IConfiguration configuration,
            INotificationPwa notificationPwa,
            IHelperFile helperFile,
            IBaleApi bale,
            IDiscountService discountService,
            ISmsMabna sms,
            IMail mail,
            ICart cart,IRolesService rolesService)
        {
            _configuration = configuration;
            _bale = bale;
            _notificationPwa = notificationPwa;
            _mail = mail;
            _sms = sms;
            _db = db;
            _discountService = discountService;
            _cart = cart;
            _rolesService = rolesService;
            _helperFile = helperFile;
        }

        /// <summary>
        /// Overload for callers that already know the user and colleague flag. FactorCalculation
        /// uses it with the order's own UserId and Colleague values. The HttpContext is passed
        /// along, but the pricing path never reads it.
        /// </summary>
        public Models.CostShopSendModel FactorCalculationShopSend(int shopSendId, long weightPackaging,
            int productCount,
            long price, HttpContext context, int shopId = 0, string discountCode = "", int userId = 0, bool colleague = false)
        {
            return PFactorCalculationShopSend(shopSendId, weightPackaging, productCount, price, context, shopId,
                discountCode, userId, colleague);
        }
        /// <summary>
        /// Overload for requests from the signed-in user. The user id and the Colleague role come
        /// from the context and then feed the same private pricing path.
        /// </summary>
        public Models.CostShopSendModel FactorCalculationShopSend(int shopSendId, long weightPackaging,
            int productCount,
            long price, HttpContext context, int shopId = 0, string discountCode = "")
        {
            var userId = _rolesService.UserId(context);
            var colleague = _rolesService.IsUserInRole("Colleague" , context);

            return PFactorCalculationShopSend(shopSendId, weightPackaging, productCount, price, context, shopId,
                discountCode, userId, colleague);
        }
        /// <summary>
        /// Returns the undiscounted shipping cost as the sum of four parts: the weight-band amount,
        /// the packaging-band amount, a per-item charge and a percentage of the invoice price.
        /// shopSendId must match a ShopSend row, because the last two rules dereference it.
        /// Example: band 50,000, packaging 5,000, 5 items at 2,000 over a threshold of 3, and 2
        /// percent of a 2,000,000 invoice over a 1,000,000 threshold give 50,000 + 5,000 + 10,000 +
        /// 40,000 = 105,000.
        /// </summary>
        private long PFactorCalculationShopSendPrice(int shopSendId, long weightPackaging,
            int productCount,
            long price)
        {
            var shopSend = _db.ShopSend.FirstOrDefault(c => c.Id == shopSendId);
            long costSpeedSend = 0;
            // Takes the first band whose inclusive FromGrams to ToGrams range contains the
            // packaging weight. With no matching band, this part stays 0.
            var costSpeed = _db.ShopSendCost.FirstOrDefault(c =>
                c.ShopSendId == shopSendId &&
                c.FromGrams <= weightPackaging &&
                c.ToGrams >= weightPackaging);
            if (costSpeed != null)
            {
                costSpeedSend = costSpeed.Amount;
            }
            // Packaging cost comes from a separate band table with the same inclusive range test
            // and is added on top of the weight-band cost.
            var costPackaging = _db.ShopSendCostPackaging.FirstOrDefault(c =>
                c.ShopSendId == shopSendId &&
                c.FromGrams <= weightPackaging &&
                c.ToGrams >= weightPackaging);
            if (costPackaging != null)
            {
                costSpeedSend = costSpeedSend + costPackaging.Amount;
            }
            // Add new costs
            if (shopSend.CostPerProduct > 0 && shopSend.CostPerProductMoreThan < productCount)
            {
                // The charge covers every item, not just those over the threshold. With
                // CostPerProduct 2,000 and CostPerProductMoreThan 3, five items add 10,000.
                // Exactly three items add nothing, because the comparison is strict.
                costSpeedSend = costSpeedSend + (shopSend.CostPerProduct * productCount);
            }
            // The invoice threshold is also strict: a price exactly equal to
            // PercentInvoiceAmountMoreThan adds no percentage.
            if (shopSend.PercentInvoiceAmount > 0 && shopSend.PercentInvoiceAmountMoreThan < price)
            {
                // This is long arithmetic, so the division drops any fraction. For example, 2
                // percent of 1,234,567 adds 24,691.
                costSpeedSend = costSpeedSend + (price * shopSend.PercentInvoiceAmount) / 100;
            }
            // The result can be 0 when no band matches and neither rule applies. The caller then
            // skips all discount handling.
            return costSpeedSend;
        }
        /// <summary>
        /// Builds the shipping cost model. It starts from the undiscounted cost, then picks a
        /// discount in this order: the order's stored shipping discount (recomputed), a fresh
        /// lookup for discountCode, a fresh lookup with an empty code for an existing order, and
        /// finally the ShopSend's own default discount settings.
        /// </summary>
        private Models.CostShopSendModel PFactorCalculationShopSend(int shopSendId, long weightPackaging,
            int productCount,
            long price, HttpContext context, int shopId = 0, string discountCode = "", int userId = 0, bool colleague = false)
        {
            // Loaded again here because the default-discount branch reads DiscountMoreThan,
            // PriceDiscount and PercentDiscount from it.
            var shopSend = _db.ShopSend.FirstOrDefault(c => c.Id == shopSendId);
            var costSpeedSend = PFactorCalculationShopSendPrice(shopSendId, weightPackaging, productCount, price);
            // Both prices start as the full cost. They stay that way unless a discount branch
            // below overwrites PriceEnd.
            var model = new Models.CostShopSendModel()
            {
                PriceEndNotDiscount = costSpeedSend,
                PriceEnd = costSpeedSend,

            };

            // A zero cost skips all discount work. The model then carries 0 for both prices and
            // default discount fields, and FactorCalculation removes any stored shipping discount.
            if (costSpeedSend > 0)
            {
                Models.User.DiscountUserModel discountModel = null;
                // True only when order shopId already stores a shipping discount with exactly this
                // code and still uses the same shipping method.
                bool isDiscountCodeOld = _db.Shop.Any(c =>
                    c.Id == shopId && c.DiscountSend.CodeDiscount == discountCode && c.ShopSendId == shopSendId);
                // The "no-Update" sentinel keeps whatever discount the order already has.
                // FDiscountShopSendAgain recomputes that discount for the current item count and
                // price, as does a non-empty code that matches the stored one.
                if ((isDiscountCodeOld && !string.IsNullOrEmpty(discountCode)) || discountCode == "no-Update")
                {
                    discountModel = _discountService.FDiscountShopSendAgain(productCount, price, shopId);
                }

                // Runs when the code is new to this order or the recompute returned nothing.
                if (!isDiscountCodeOld || discountModel == null)
                {
                    // With the sentinel there is no fresh lookup. A missing stored discount
                    // therefore leaves discountModel null, and the default branch applies.
                    if (discountCode != "no-Update")
                    {
                        discountModel = _discountService.DiscountShopSend(shopSendId,
                            productCount, price, shopId, discountCode, userId, colleague);

                        // For an existing order whose code gave no discount, the lookup is
                        // repeated with an empty code. This lets DiscountShopSend pick a discount
                        // without a code instead of leaving none.
                        if (discountModel == null && shopId > 0)
                        {
                            discountCode = "";
                            discountModel = _discountService.DiscountShopSend(shopSendId,
                                productCount, price, shopId, discountCode, userId, colleague);
                        }
                    }
                }

                // A result without a code counts the same as no result: the ShopSend's own default
                // discount fields are priced instead, under the "|Default|" code.
                if (discountModel == null || string.IsNullOrEmpty(discountModel.CodeDiscount))
                {
                    // ProductDetailsTotal receives the full shipping cost as the price and the
                    // item count. The returned totals are copied onto the model unchanged.
                    var factorTotal = _discountService.ProductDetailsTotal(costSpeedSend,
                        new DiscountUserModel()
                        {
                            MinPrice = shopSend.DiscountMoreThan,
                            PriceDiscount = shopSend.PriceDiscount,
                            PercentDiscount = shopSend.PercentDiscount,
                            CodeDiscount = "|Default|",
                            Title = "پیش فرض"
                        }, productCount);
                    // A null result from ProductDetailsTotal leaves the model at the undiscounted
                    // cost with no code or title.
                    if (factorTotal != null)
                    {
                        model.PercentDiscount = factorTotal.PercentDiscount;
                        model.PriceDiscount = factorTotal.PriceDiscount;
                        model.PriceDiscountTotal = factorTotal.PriceDiscountTotal;
                        model.PercentDiscountTotal = factorTotal.PercentDiscountTotal;
                        model.PriceEnd = factorTotal.PriceEnd;
                        model.CodeDiscount = "|Default|";
                        model.Title = "پیش فرض";
                    }
                }
                else
                {
                    // The block runs when at least one of these four limits is met; for example,
                    // MaxPrice 0 alone lets any price and count through. When none holds, the
                    // model keeps the full cost and no code.
                    if ((discountModel.MinPrice <= price || discountModel.MaxPrice == 0 ||
                         discountModel.MaxPrice >= price ||
                         discountModel.MinCount <= productCount))
                    {
                        model.CodeDiscount = discountModel.CodeDiscount;

                        // Collects the discount amounts while they are worked out. They are copied
                        // into a PriceDiscountModel afterwards.
                        PriceFirstDiscountModel resultValue = new PriceFirstDiscountModel()
                        {
                            PriceEnd = costSpeedSend
                        };
                        long totalDiscount = 0;

                        // The discount is computed on this base, which is the full cost unless
                        // MaxNumber limits it below.
                        var costSpeedSendDiscount = costSpeedSend;
                        // When MaxNumber is set and the order has at least that many items, the
                        // base is the shipping cost recomputed for only MaxNumber items. Example:
                        // MaxNumber 2, 5 items and 2,000 per item makes the per-item part of the
                        // base 4,000 instead of 10,000.
                        if (discountModel.MaxNumber != 0 & (discountModel.MaxNumber <= productCount))
                        {
                            costSpeedSendDiscount = PFactorCalculationShopSendPrice(shopSendId, weightPackaging,
                                discountModel.MaxNumber, price);
                        }

                        // The percentage applies to the base. For example, 10 percent of 100,000
                        // gives a 10,000 discount.
                        if (discountModel.PercentDiscount > 0)
                        {
                            resultValue.PercentDiscount = discountModel.PercentDiscount;
                            totalDiscount =
                                Convert.ToInt64((costSpeedSendDiscount * discountModel.PercentDiscount) / 100);
                            // A nonzero MaxAmount caps the percentage discount. The shown percent
                            // is then derived back from the cap: MaxAmount 8,000 on a 100,000 base
                            // becomes 8,000 and 8 percent.
                            if (discountModel.MaxAmount != 0 && discountModel.MaxAmount <= totalDiscount)
                            {
                                totalDiscount = discountModel.MaxAmount;
                                var percent = (totalDiscount / Convert.ToDouble(costSpeedSendDiscount)) * 100;

                                resultValue.PercentDiscount = Math.Round(percent, 2);
                            }
                        }

                        // A fixed amount is added after the percentage. It is trimmed so the
                        // running total stays within MaxAmount and within the base. Example: 8,000
                        // from the percentage, PriceDiscount 5,000 and MaxAmount 10,000 allow only
                        // 2,000.
                        if (discountModel.PriceDiscount > 0)
                        {
                            resultValue.PriceDiscount = discountModel.PriceDiscount;
                            if (discountModel.MaxAmount > 0 && totalDiscount + discountModel.PriceDiscount
                                > discountModel.MaxAmount)
                            {
                                resultValue.PriceDiscount = discountModel.MaxAmount - totalDiscount;
                            }

                            // This keeps the total discount from exceeding the base. On a 9,000
                            // base with 8,000 already taken, a 5,000 fixed discount shrinks to
                            // 1,000.
                            if (totalDiscount + resultValue.PriceDiscount >
                                costSpeedSendDiscount)
                            {
                                resultValue.PriceDiscount = costSpeedSendDiscount - totalDiscount;
                            }

                            // The running total now holds both the percentage part and the fixed
                            // part of the discount.
                            totalDiscount = totalDiscount + resultValue.PriceDiscount;
                        }

                        // resultValue.PriceEnd starts as costSpeedSend, which is always above 0
                        // here, so this branch always runs. The final price is the full cost minus
                        // the discount, even when the base was limited by MaxNumber.
                        if (resultValue.PriceEnd > 0)
                        {
                            resultValue.PriceEnd = costSpeedSend - totalDiscount;
                        }

                        // Stores the whole amount discounted, which the caller saves as
                        // PriceDiscountTotal of the shipping discount.
                        resultValue.PriceDiscountTotal = totalDiscount;


                        // Repackages the amounts into a PriceDiscountModel before they are copied
                        // onto the result model.
                        var discountTotals = new PriceDiscountModel()
                        {
                            PriceEnd = resultValue.PriceEnd,
                            PriceDiscountTotal = resultValue.PriceDiscountTotal,
                            PriceDiscount = resultValue.PriceDiscount,
                            PercentDiscount = resultValue.PercentDiscount
                        };
                        // The overall percentage is computed as discount times 100 over the full
                        // cost, rounded to two places: 10,000 off 105,000 gives 9.52. The divisor
                        // is always the full cost, even when MaxNumber reduced the base.
                        discountTotals.PercentDiscountTotal = resultValue.PriceDiscountTotal * 100;
                        discountTotals.PercentDiscountTotal =
                            Math.Round(discountTotals.PercentDiscountTotal / costSpeedSend, 2);

                        // The limits and title are copied so FactorCalculation can store them on
                        // the order's ShopSendDiscount record.
                        model.Title = discountModel.Title;
                        model.CodeDiscount = discountModel.CodeDiscount;
                        model.MinPrice = discountModel.MinPrice;
                        model.MaxPrice = discountModel.MaxPrice;
                        model.MaxAmount = discountModel.MaxAmount;
                        model.MinCount = discountModel.MinCount;
                        model.MaxNumber = discountModel.MaxNumber;
                        model.Wonderful = discountModel.Wonderful;

                        model.PercentDiscount = discountTotals.PercentDiscount;
                        model.PriceDiscount = discountTotals.PriceDiscount;
                        model.PriceDiscountTotal = discountTotals.PriceDiscountTotal;
                        model.PercentDiscountTotal = discountTotals.PercentDiscountTotal;
                        model.PriceEnd = discountTotals.PriceEnd;
                    }

                }
            }

            // The returned model always carries PriceEndNotDiscount as the full cost. PriceEnd is
            // lower only when a discount branch ran.
            return model;
        }
        /// <summary>
        /// Deletes idle unpaid orders, for one user or for everyone when userId is 0. Candidates
        /// have status 0, status 10, or SubmissionPayment under a sales status setting of 2. They
        /// must also have no transaction in state 2 or 3, and must not have been edited for more
        /// than TimeInvoiceCancel minutes.
        /// </summary>
        public void CancelAutomaticOrders(int userId = 0)
        {
            IList<Shop> shop;
            // The ShopSettings row must exist; its fields are read directly without a null check.
            var shopSetting = _db.ShopSettings.FirstOrDefault();
            var salesStatusColleague = shopSetting.SalesStatusColleague;
            var salesStatus = shopSetting.SalesStatus;

            if (userId == 0)
            {
                // Read without tracking because the list is only used for ids. Each order is
                // reloaded tracked below so its status change can be saved.
                shop = _db.Shop.AsNoTracking()
                    .Where(c => (c.Status == 0 || c.Status == 10 ||
                                 (c.Status == (int)Shop.TheStatus.SubmissionPayment &&
                                  ((c.Colleague && salesStatusColleague == 2) || (!c.Colleague && salesStatus == 2)))) &&
                                !c.UserTransactions.Any(e =>
                                    e.State == 2 || e.State == 3)).ToList();
            }
            else
            {
                // Same filter as above, narrowed to one user's orders.
                shop = _db.Shop.AsNoTracking()
                    .Where(c => c.UserId == userId && (c.Status == 0 || c.Status == 10 ||
                                 (c.Status == (int)Shop.TheStatus.SubmissionPayment &&
                                  ((c.Colleague && salesStatusColleague == 2) || (!c.Colleague && salesStatus == 2)))) &&
                                !c.UserTransactions.Any(e =>
                                    e.State == 2 || e.State == 3)).ToList();
            }


            if (shop.Any())
            {
                foreach (var item in shop)
                {
                    // Loading the order tracked here is what lets SaveChanges persist the status
                    // change.
                    var shopDb = _db.Shop.FirstOrDefault(c => c.Id == item.Id);
                    // Example: with TimeInvoiceCancel 30, an order last edited 45 minutes ago is
                    // cancelled. One edited exactly 30 minutes ago is kept, because the comparison
                    // is strict.
                    var sinceEdit = DateTimeOffset.Now.Subtract(shopDb.DateTimeEdit);
                    if (sinceEdit.TotalMinutes > shopSetting.TimeInvoiceCancel)
                    {
                        // Only orders still at status 0 also queue a CartShop record with
                        // DeleteCart set for their user.
                        if (shopDb.Status == 0)
                        {
                            _db.CartShop.Add(new CartShop()
                            {
                                DeleteCart = true,
                                UserId = shopDb.UserId,
                            });
                        }

                        shopDb.Status = (int)Shop.TheStatus.Deleted;
                        // Each cancellation is saved on its own before any message goes out. An
                        // exception from a later send leaves this order already stored as Deleted.
                        _db.SaveChanges();
                        if (shopSetting.SmsCancelAutomatic)
                        {
                            var sms = "";
                            // The SmsName setting prefixes the text with the customer's name. The
                            // same text is then sent by both SMS and mail.
                            if (shopSetting.SmsName)
                            {
                                sms = shopDb.Name + " عزیز: ";
                            }

                            sms = sms + "خرید شما با شماره فاکتور " + shopDb.Id.ToString() + " به صورت خودکار ابطال گردید";
                            // The userId passed to the senders is this method's argument, which is
                            // 0 in the all-users run, together with the order id.
                            _sms.SendSmsAuto(shopDb.Mobile, sms, userId, shopDb.Id);
                            _mail.SendMailAuto(shopDb.Mail, "تغییر وضعیت خرید", sms, userId, shopDb.Id);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps the deduct-from-stock setting to the status at which stock is taken: 1 at status
        /// 40, 2 at SubmissionPayment, 3 at status 50. Colleague orders use
        /// DeductFromStockColleague, other orders use DeductFromStock. Example: a colleague order
        /// under setting 2 at status 40 returns false.
        /// </summary>
        public bool DecreaseProductInventoryStatus(int status, bool colleague)
        {
            var shopSetting = _db.ShopSettings.FirstOrDefault();
            if (colleague && shopSetting.DeductFromStockColleague == 1 && status == 40)
            {
                return true;
            }
            if (colleague && shopSetting.DeductFromStockColleague == 2 && status == (int)Shop.TheStatus.SubmissionPayment)
            {
                return true;
            }
            if (colleague && shopSetting.DeductFromStockColleague == 3 && status == 50)
            {
                return true;
            }
            // A colleague order that matched none of its own rules stops here, so the general
            // DeductFromStock setting never applies to it.
            if (colleague)
            {
                return false;
            }

            if (shopSetting.DeductFromStock == 1 && status == 40)
            {
                return true;
            }

            if (shopSetting.DeductFromStock == 2 && status == (int)Shop.TheStatus.SubmissionPayment)
            {
                return true;
            }
            if (shopSetting.DeductFromStock == 3 && status == 50)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deducts each active line's Number from its pricing stock and adds it to the product's
        /// Sold count. Nothing is saved; the caller's SaveChanges stores the changes. It returns
        /// false when no active line has a positive Number.
        /// </summary>
        public bool DecreaseProductInventory(int shopId, bool moreOrderAdmin = false)
        {
            // Only lines with Status 0 count. Unavailable lines, which carry status 1, are never
            // deducted.
            var shopProduct = _db.ShopProduct.Where(c => c.ShopId == shopId && c.Status == 0).ToList();
            if (!shopProduct.Any(c => c.Number > 0 && c.Status == 0))
            {
                return false;
            }

            foreach (var item in shopProduct)
            {
                var productPriceDb = _db.ProductPricing.Include(c => c.Product).FirstOrDefault(c =>
                    c.Id == item.ProductPricingId);
                // Without moreOrderAdmin, a line asking for more than the stock returns false.
                // Lines processed before it have already been changed on their tracked entities.
                if ((!moreOrderAdmin && productPriceDb.Number < item.Number))
                {
                    return false;
                }

                // With moreOrderAdmin the stock can go negative: stock 2 with 5 ordered leaves -3,
                // and Sold grows by 5.
                productPriceDb.Number = productPriceDb.Number - item.Number;
                productPriceDb.Product.Sold = productPriceDb.Product.Sold + item.Number;
                // Reaching zero or below sets the pricing status to the
                // ChangingStatusAfterEndInventory setting. The settings row is read again for each
                // such line.
                if (productPriceDb.Number <= 0)
                {
                    productPriceDb.Status = _db.ShopSettings.FirstOrDefault().ChangingStatusAfterEndInventory;
                }
            }
            return true;
        }
        /// <summary>
        /// Says whether stock should be returned at status 50: colleague orders under
        /// DeductFromStockColleague 3, other orders under DeductFromStock 3.
        /// </summary>
        public bool PlusProductInventoryStatus(int status, bool colleague)
        {
            var shopSetting = _db.ShopSettings.FirstOrDefault();
            if (colleague && shopSetting.DeductFromStockColleague == 3 && status == 50)
            {
                return true;
            }

            if (!colleague && shopSetting.DeductFromStock == 3 && status == 50)
            {
                return true;
            }
            // Settings 1 and 2 have no matching return rule here, so they give false at every
            // status.
            return false;
        }
        /// <summary>
        /// Reverses DecreaseProductInventory for the active lines of an order: stock grows and Sold
        /// shrinks by each line's Number. Nothing is saved here, and it returns false when no
        /// active line has a positive Number.
        /// </summary>
        public bool PlusProductInventory(int shopId)
        {
            var shopProduct = _db.ShopProduct.Where(c => c.ShopId == shopId && c.Status == 0).ToList();
            if (!shopProduct.Any(c => c.Number > 0 && c.Status == 0))
            {
                return false;
            }

            foreach (var item in shopProduct)
            {
                var productPriceDb = _db.ProductPricing.Include(c => c.Product).FirstOrDefault(c =>
                    c.Id == item.ProductPricingId);
                // Only a pricing at exactly 0 stock with status 3 is switched back to Enabled
                // before stock is added. Stock 0 returning 2 becomes Enabled with 2, while
                // negative stock keeps its status.
                if (productPriceDb.Number == 0 && productPriceDb.Status == 3)
                {
                    productPriceDb.Status = (int)ProductPricing.TheStatus.Enabled;
                }
                productPriceDb.Number = productPriceDb.Number + item.Number;
                productPriceDb.Product.Sold = productPriceDb.Product.Sold - item.Number;
            }
            return true;
        }
        /// <summary>
        /// Notifies staff when an order's status changes; an unchanged status does nothing. The
        /// status picks which NotificationMangmentSettings rows receive the message. A notification
        /// record is saved for each row, and then each row's chosen channels are sent within its
        /// time window.
        /// </summary>
        public void ShopInformingSellers(int shopId, int status, int statusOld = -100)
        {
            if (statusOld == status)
            {
                return;
            }

            // The order must exist, because its Name goes into the message text.
            Shop model = _db.Shop.FirstOrDefault(c => c.Id == shopId);
            string number = shopId.ToString() + " به نام " + model.Name;

            var users = new List<NotificationMangmentSettings>();
            string title = "";
            string text = "";
            // Each case selects rows whose Section contains either the shared marker used in every
            // case or the section text of that status. Statuses 10 and 15 use the same section and
            // text. Any status without a case leaves the list empty, so nothing is recorded or
            // sent.
            switch (status)
            {
                case 10:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("ثبت فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "سفارش جدید: " + shopId.ToString();
                    text = "سفارش جدیدی با شماره فاکتور " + number + " ثبت شد";
                    break;
                case 15:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("ثبت فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "سفارش جدید: " + shopId.ToString();
                    text = "سفارش جدیدی با شماره فاکتور " + number + " ثبت شد";
                    break;
                case 20:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("تایید کارشناس فروش"))
                        .Include(c => c.User).ToList();
                    title = "تایید کارشناس فروش: " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " توسط کارشناس فروش تایید شد";
                    break;
                case 35:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("در حال تولید"))
                        .Include(c => c.User).ToList();
                    title = "در حال تولید: " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " در حال تولید است";
                    break;
                case 40:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("تایید انبار دار"))
                        .Include(c => c.User).ToList();
                    title = "تایید انبار دار: " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " توسط انبار دار تایید شد";
                    break;
                case 50:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("پرداخت فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "پرداخت فاکتور: " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " پرداخت شد";
                    break;
                case 55:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("تایید فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "تایید فاکتور جهت ارسال : " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " جهت ارسال تایید شد";
                    break;
                case 60:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("ارسال فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "ارسال فاکتور : " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " ارسال شد";
                    break;
                case 65:
                    users = _db.NotificationMangmentSettings.Where(c => c.Section.Contains("همه") || c.Section.Contains("تحویل فاکتور"))
                        .Include(c => c.User).ToList();
                    title = "تحویل فاکتور : " + shopId.ToString();
                    text = " سفارش با شماره فاکتور" + number + " تحویل گردید";
                    break;
            }

            // Every message links to the admin page of this order. The same link is used in the
            // stored record and in the browser notification.
            var link = "/Admin/AShop/ShopFactor?id=" + shopId.ToString();
            if (users.Any())
            {
                foreach (var userItem in users)
                {
                    var notification = new NotificationMangment()
                    {
                        IsNew = true,
                        Checked = false,
                        DateTime = DateTimeOffset.Now,
                        Link = link,
                        Text = text,
                        Title = title,
                        Section = "فروش",
                        UserId = userItem.UserId,
                    };
                    _db.NotificationMangment.Add(notification);
                }
                // The notification records are stored before any external message is sent.
                _db.SaveChanges();
                // The local time becomes an HHmm number, so 14:05 gives 1405. This is compared
                // against each row's TimeForm and TimeTo.
                var time = Convert.ToInt32(System.DateTime.Now.ToString("HH:mm").Replace(":", ""));
                foreach (var userSetting in users)
                {
                    // Both comparisons are strict. At exactly TimeForm or TimeTo nothing is sent,
                    // and a window whose TimeForm is greater than its TimeTo matches no time.
                    // Example: TimeForm 900 and TimeTo 1800 send at 1405.
                    if (userSetting.TimeForm < time && userSetting.TimeTo > time)
                    {
                        if (userSetting.Mail)
                        {
                            _mail.SendMailAuto(userSetting.User.Mail, title, text, userSetting.User.Id);
                        }

                        if (userSetting.Mobile)
                        {
                            _sms.SendSmsAuto(userSetting.User.Mobile, text, userSetting.User.Id);
                        }

                        if (userSetting.Bale)
                        {
                            // Bale messages go to the row's own ChatIdBale, not to the user's
                            // record.
                            _bale.SendMessageId(userSetting.ChatIdBale.ToString(), text);
                        }

                        if (userSetting.BrowserNotifications)
                        {
                            // The browser notification shows the site logo, resized through query
                            // parameters, and opens the order link.
                            _notificationPwa.SendUserId(
                                userSetting.User.Id, title, text, GlobalVariables.LogoWebP + "?q=100&w=512&h=512&oro=false&t=true", link, "", "دیدن فاکتور", link);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns true when the user already has an order at SubmissionPayment or status 15 and
        /// the settings do not allow simultaneous orders. When ShopSameTime, or
        /// ShopSameTimeColleague for colleagues, is on, it always returns false.
        /// </summary>
        public bool FactorStatus(HttpContext httpContext, int userId = 0)
        {
            if (userId == 0)
            {
                // A userId of 0 means the signed-in user from the request.
                userId = _rolesService.UserId(httpContext);
            }

            bool sameflag;
            // The role check runs by user id with no context, so it also works for a userId passed
            // in explicitly.
            if (_rolesService.IsUserInRole("Colleague" , null , userId))
            {
                sameflag = _db.ShopSettings.FirstOrDefault().ShopSameTimeColleague;
            }
            else
            {
                sameflag = _db.ShopSettings.FirstOrDefault().ShopSameTime;
            }
            if (sameflag)
            {
                return false;
            }
            return _db.Shop.Any(c => (c.Status == (int)Shop.TheStatus.SubmissionPayment || c.Status == 15) && c.UserId == userId);
        }

        /// <summary>
        /// Recomputes and saves a whole order. In order, it: syncs the lines with the cart, prices
        /// each line with its product discount, sums the products, applies the invoice discount,
        /// prices shipping, adds services and tax, subtracts or adds transactions, and sets the
        /// status. The order must exist with ShopSendId and UserId set. The "no-Update" defaults
        /// keep the stored invoice and shipping discounts.
        /// </summary>
        public Shop FactorCalculation(int shopId, HttpContext httpContext, bool peyment = false,
            bool updateProductDiscount = false, string factorDiscountCode = "no-Update",
            string sendDiscountCode = "no-Update", int[] servicesId = null, int[] servicesNumber = null)
        {
            // Read once for the LowStockOrder and status rules. Later steps read the row again for
            // TaxRate and the sales status.
            var shopSetting = _db.ShopSettings.FirstOrDefault();

            // The discounts, transactions, lines and shipping method are loaded up front, because
            // every later step reads or replaces them on this tracked order.
            var shop = _db.Shop.Include(c =>c.DiscountFactor).Include(c =>c.DiscountSend).Include(c =>c.UserTransactions).Include(c => c.ShopProduct).Include(c => c.ShopSend)
                  .FirstOrDefault(c => c.Id == shopId);
            // The weight is rebuilt from scratch: each priced line below adds its product weight
            // times its count.
            shop.WeightPackaging = 0;
            Models.User.CartListModel cartList = _cart.Value(httpContext);

            // On payment, cart entries are only added for lines the cart lacks; nothing is
            // removed, so the stored order lines survive even if the cart is empty. Cart.Value
            // never returns null: a request without cart cookies gives an empty list.
            if (peyment)
            {
                foreach (var item in shop.ShopProduct)
                {
                    if (cartList != null && !cartList.CartValue.Any(c => c.PriceId == item.ProductPricingId))
                    {

                        // The stored count and discount code are copied, so the loop below
                        // reprices this line as it stands in the order.
                        cartList.CartValue.Add(new CartValueModel()
                        {
                            PriceId = Convert.ToInt32(item.ProductPricingId),
                            Discount = item.Discount?.CodeDiscount,
                            Number = item.Number,
                        });
                    }

                }
            }
            else
            {
                // When there is no cart, one is built from the order's own lines, so every stored
                // line is repriced unchanged.
                if (cartList == null)
                {
                    cartList = new CartListModel()
                    {
                        CartValue = new List<CartValueModel>()
                    };
                    foreach (var item in shop.ShopProduct)
                    {
                        cartList.CartValue.Add(new CartValueModel()
                        {
                            Number = item.Number,
                            Discount = item.Discount?.CodeDiscount,
                            PriceId = item.ProductPricingId.Value
                        });

                    }
                }
                else
                {
                    // The loop iterates over a copy because lines are removed from
                    // shop.ShopProduct inside it.
                    foreach (var item in shop.ShopProduct.ToList())
                    {
                        // A stored line with no matching cart entry is logged and deleted. It is
                        // also dropped from the loaded collection, which the totals below sum.
                        if (cartList != null && cartList.CartValue.All(c => c.PriceId != item.ProductPricingId))
                        {
                            _helperFile.Log("shop:" + shopId + "  ProductPricingId" + item.ProductPricingId, "/FactorCalculationpeymentRemoveCart.txt");
                            _helperFile.Log("ProductPricingId:" + item.ProductPricingId, "/FactorCalculationpeyment.txt");


                            _db.ShopProduct.Remove(_db.ShopProduct
                                .FirstOrDefault(c => c.Id == item.Id));
                            shop.ShopProduct.Remove(item);
                        }
                    }
                }
            }

            // Add new
            foreach (var item in cartList?.CartValue)
            {
                // Each cart entry either creates a new line, when the order has none for this
                // pricing id, or updates the existing line.
                var shopProductDbF = _db.ShopProduct.Include(c => c.Discount).FirstOrDefault(c =>
                    c.ShopId == shopId && c.ProductPricingId == item.PriceId);

                if (shopProductDbF == null)
                {
                    int num = item.Number;
                    int status = 0;
                    var productPriceDb = _db.ProductPricing.Include(c => c.Product).FirstOrDefault(c =>
                        c.Id == item.PriceId);
                    // A cart entry pointing at an unknown pricing id is skipped; no line is
                    // created for it.
                    if (productPriceDb == null)
                    {
                        continue;
                    }
                    // Hidden or disabled pricing or product keeps the line with Number 0 and
                    // status 1, which leaves it out of every total. Under LowStockOrder 3 this
                    // also flags the whole order with status 90.
                    if (productPriceDb != null && (!productPriceDb.Show || productPriceDb.Status != (int)ProductPricing.TheStatus.Enabled ||
                                                   productPriceDb.Product.Status != (int)Product.TheStatus.Enabled || !productPriceDb.Product.Show))
                    {
                        num = 0;
                        status = 1;

                        if (shopSetting.LowStockOrder == 3)
                        {
                            shop.Status = 90;
                        }
                    }

                    // Stock limits apply only to SalesType 1. Setting 1 trims the count to what is
                    // left (stock 3 for 5 requested gives 3); settings 2 and 3 zero the line. With
                    // setting 1 and no stock at all, no branch matches and the requested count is
                    // kept.
                    if (shop.SalesType == 1 && productPriceDb.Number < item.Number)
                    {
                        if (shopSetting.LowStockOrder == 1 && productPriceDb.Number > 0)
                        {
                            num = productPriceDb.Number;
                        }
                        else if (shopSetting.LowStockOrder == 2)
                        {
                            num = 0;
                            status = 1;
                        }
                        else if (shopSetting.LowStockOrder == 3)
                        {
                            num = 0;
                            status = 1;
                            shop.Status = 90;
                        }
                    }

                    // NumberRequested keeps the cart count, while Number is the count actually
                    // billed.
                    var productTemp = new ShopProduct()
                    {
                        Shop = shop,
                        Title = productPriceDb.Product.Title + " - " + productPriceDb.Title,
                        Number = num,
                        NumberRequested = item.Number,
                        ProductId = productPriceDb.ProductId,
                        AccountingSystemId = productPriceDb.AccountingSystemId,
                        Shelving = productPriceDb.Shelving,
                        ProductPricingId = productPriceDb.Id,
                        Status = status
                    };
                    // Only available lines get weight and prices. A status 1 line keeps its
                    // default price values.
                    if (status == 0)
                    {
                        shop.WeightPackaging += productPriceDb.Product.WeightPackaging * num;
                        long priceTemp;
                        if (!shop.Colleague)
                        {
                            // Colleague orders use the colleague price list; all other orders use
                            // the regular price.
                            priceTemp = productPriceDb.Pricing;
                        }
                        else
                        {
                            priceTemp = productPriceDb.PricingColleague;
                        }
                        // The discount comes from the code stored in the cart entry for this
                        // product.
                        var discount = _discountService.DiscountProduct(shopId,
                            item.Discount, shop.UserId.Value, shop.Colleague, shop.SalesType,0, productPriceDb.Id);
                        Models.User.PriceDiscountModel factorTotal = null;
                        if (discount != null)
                        {

                            // ProductDetailsTotal returns the discounted unit price, the line
                            // totals and the discount totals for num items.
                            factorTotal = _discountService.ProductDetailsTotal(priceTemp, discount, num);
                        }

                        if (factorTotal != null)
                        {
                            productTemp.Discount ??= new ShopProductDiscount()
                            {
                                ShopProduct = productTemp,
                                ShopProductDiscountId = productTemp.Id
                            };
                            productTemp.Discount.CodeDiscount = discount.CodeDiscount;
                            productTemp.Discount.Percent = discount.PercentDiscount;
                            productTemp.Discount.Price = discount.PriceDiscount;
                            productTemp.Discount.Wonderful = discount.Wonderful;
                            productTemp.Discount.MaxAmount = discount.MaxAmount;
                            productTemp.Discount.MaxNumber = discount.MaxNumber;
                            productTemp.Discount.MinCount = discount.MinCount;
                            productTemp.Discount.MinPrice = discount.MinPrice;
                            productTemp.Discount.MaxPrice = discount.MaxPrice;
                            productTemp.Discount.Title = discount.Title;
                            productTemp.Discount.PercentDiscountTotal = factorTotal.PercentDiscountTotal;
                            productTemp.Discount.PriceDiscountTotal = factorTotal.PriceDiscountTotal;
                            // PriceDiscountAll stores the line's whole discount. The product total
                            // later adds it back to get the undiscounted amount.
                            productTemp.Discount.PriceDiscountAll = factorTotal.PriceDiscountEndAll;
                            productTemp.Price = factorTotal.PriceEnd;
                            productTemp.PriceNotDiscount = priceTemp;
                            productTemp.PriceAll = factorTotal.PriceEndAll;
                        }
                        else
                        {
                            if (productTemp.Discount != null)
                            {
                                _db.ShopProductDiscount.RemoveRange(shopProductDbF.Discount);
                            }
                            // Without a discount the line costs unit price times count, so 120,000
                            // for 3 items gives 360,000.
                            productTemp.Price = priceTemp;
                            productTemp.PriceNotDiscount = priceTemp;
                            productTemp.PriceAll = priceTemp * num;
                        }

                    }

                    // The line references the tracked order, so EF Core also places it in
                    // shop.ShopProduct. The totals below therefore include it.
                    _db.ShopProduct.Add(productTemp);
                }
                else
                {
                    // Existing line: the same availability and stock rules apply as for a new
                    // line. A pricing id that no longer exists deletes the stored line.
                    int num = item.Number;
                    int status = 0;
                    var productPriceDb = _db.ProductPricing.Include(c => c.Product).FirstOrDefault(c =>
                        c.Id == item.PriceId);
                    if (productPriceDb == null)
                    {
                        _db.ShopProduct.Remove(shopProductDbF);
                        continue;
                    }

                    if (productPriceDb != null && (!productPriceDb.Show || productPriceDb.Status != (int)ProductPricing.TheStatus.Enabled ||
                                                   productPriceDb.Product.Status != (int)Product.TheStatus.Enabled || !productPriceDb.Product.Show))
                    {
                        num = 0;
                        status = 1;
                        if (shopSetting.LowStockOrder == 3)
                        {
                            shop.Status = 90;
                        }
                    }

                    if (shop.SalesType == 1 && productPriceDb.Number < item.Number)
                    {
                        if (shopSetting.LowStockOrder == 1 && productPriceDb.Number > 0)
                        {
                            num = productPriceDb.Number;
                        }
                        else if (shopSetting.LowStockOrder == 2)
                        {
                            num = 0;
                            status = 1;
                        }
                        else if (shopSetting.LowStockOrder == 3)
                        {
                            num = 0;
                            status = 1;
                            shop.Status = 90;
                        }
                    }


                    // Title, count, accounting id and shelf are refreshed from the current pricing
                    // on every run.
                    shopProductDbF.Title = productPriceDb.Product.Title + " - " + productPriceDb.Title;
                    shopProductDbF.Number = num;
                    shopProductDbF.NumberRequested = item.Number;
                    shopProductDbF.AccountingSystemId = productPriceDb.AccountingSystemId;
                    shopProductDbF.Shelving = productPriceDb.Shelving;
                    shopProductDbF.Status = status;
                    long priceTemp;

                    if (!shop.Colleague)
                    {
                        priceTemp = productPriceDb.Pricing;
                    }
                    else
                    {
                        priceTemp = productPriceDb.PricingColleague;
                    }

                    if (status == 0)
                    {
                        shop.WeightPackaging += productPriceDb.Product.WeightPackaging * num;
                        Models.User.DiscountUserModel discount = null;
                        // With updateProductDiscount, a fresh lookup runs when the line has no
                        // discount, the cart code is empty, or the code differs from the stored
                        // one.
                        if (updateProductDiscount)
                        {
                            if (shopProductDbF.Discount == null || item.Discount == "" ||
                                shopProductDbF.Discount?.CodeDiscount !=
                                item.Discount)
                            {
                                discount = _discountService.DiscountProduct(shopId,
                                    item.Discount, shop.UserId.Value, shop.Colleague, shop.SalesType,0, productPriceDb.Id);
                            }
                        }

                        // Without updateProductDiscount, a stored discount is recomputed for the
                        // current count and price through DiscountProductAgain.
                        if (shopProductDbF.Discount != null &&
                            !updateProductDiscount)
                        {
                            discount = _discountService.DiscountProductAgain(num, priceTemp,
                                shopProductDbF.Id);
                        }

                        Models.User.PriceDiscountModel factorTotal = null;
                        if (discount != null)
                        {
                            factorTotal = _discountService.ProductDetailsTotal(priceTemp, discount, num);
                        }

                        if (factorTotal != null)
                        {
                            // The line's existing discount record is reused when there is one;
                            // otherwise a new record is attached to the line.
                            shopProductDbF.Discount ??= new ShopProductDiscount()
                            {
                                ShopProduct = shopProductDbF,
                                ShopProductDiscountId = shopProductDbF.Id
                            };
                            shopProductDbF.Discount.CodeDiscount = discount.CodeDiscount;
                            shopProductDbF.Discount.Percent = discount.PercentDiscount;
                            shopProductDbF.Discount.Price = discount.PriceDiscount;
                            shopProductDbF.Discount.Wonderful = discount.Wonderful;
                            shopProductDbF.Discount.MaxAmount = discount.MaxAmount;
                            shopProductDbF.Discount.MaxNumber = discount.MaxNumber;
                            shopProductDbF.Discount.MinCount = discount.MinCount;
                            shopProductDbF.Discount.MinPrice = discount.MinPrice;
                            shopProductDbF.Discount.MaxPrice = discount.MaxPrice;
                            shopProductDbF.Discount.Title = discount.Title;
                            shopProductDbF.Discount.PriceDiscountAll = factorTotal.PriceDiscountEndAll;
                            shopProductDbF.Discount.PercentDiscountTotal = factorTotal.PercentDiscountTotal;
                            shopProductDbF.Discount.PriceDiscountTotal = factorTotal.PriceDiscountTotal;
                            shopProductDbF.Price = factorTotal.PriceEnd;
                            shopProductDbF.PriceNotDiscount = priceTemp;
                            shopProductDbF.PriceAll = factorTotal.PriceEndAll;
                        }
                        else
                        {
                            // When no discount applies, the stored discount record is deleted and
                            // the line falls back to list price times count.
                            if (shopProductDbF.Discount != null)
                            {
                                _db.ShopProductDiscount.RemoveRange(shopProductDbF.Discount);
                            }
                            shopProductDbF.Price = priceTemp;
                            shopProductDbF.PriceNotDiscount = priceTemp;
                            shopProductDbF.PriceAll = priceTemp * num;
                        }
                    }
                    else
                    {
                        // An unavailable line is billed at 0 and drops its discount.
                        // PriceNotDiscount still shows the list price.
                        if (shopProductDbF.Discount != null)
                        {
                            _db.ShopProductDiscount.RemoveRange(shopProductDbF.Discount);
                        }
                        shopProductDbF.Price = 0;
                        shopProductDbF.PriceNotDiscount = priceTemp;
                        shopProductDbF.PriceAll = 0;
                    }
                }
            }

            //قیمت نهایی کاربر محصولات
            shop.ProductAmountTotal =
                shop.ShopProduct.Where(c => c.Number > 0 && c.Status == 0).Sum(c => c.PriceAll);
            // The undiscounted total adds each line's stored discount back onto the discounted
            // total: lines worth 360,000 after 40,000 off give 400,000.
            shop.ProductAmountTotalNotDiscount = shop.ProductAmountTotal +
                                                 shop.ShopProduct.Where(c => c.Number > 0 && c.Status == 0 && c.Discount != null)
                                                     .Sum(c => c.Discount.PriceDiscountAll);
            // ProductCount sums only billable lines. It feeds the invoice discount, the per-item
            // shipping charge and the MaxNumber checks.
            shop.ProductCount = shop.ShopProduct.Where(c => c.Number > 0 && c.Status == 0).Sum(c => c.Number);


            //کد تخفیف 
            Models.User.DiscountUserModel discountModelFactor = null;
            // A real code, including an empty one, triggers a fresh lookup when the order has no
            // invoice discount or its stored code differs.
            if (factorDiscountCode != "no-Update")
            {
                if (shop.DiscountFactor == null || factorDiscountCode == "" ||
                    shop.DiscountFactor?.CodeDiscount !=
                    factorDiscountCode)
                {
                    discountModelFactor = _discountService.DiscountFactor(shop.ProductCount, shop.ProductAmountTotal,
                        shopId, factorDiscountCode, shop.UserId.Value, shop.Colleague);
                }
            }

            // The "no-Update" sentinel recomputes the order's stored invoice discount for the
            // current count and total.
            if (shop.DiscountFactor != null && factorDiscountCode == "no-Update")
            {
                discountModelFactor = _discountService.FDiscountFactorAgain(shop.ProductCount, shop.ProductAmountTotal,
                    shop.Id);
            }
            Models.User.PriceDiscountModel factorTotalModelFactor = null;
            if (discountModelFactor != null)
            {
                // The invoice discount is priced on the discounted product total.
                factorTotalModelFactor = _discountService.ProductDetailsTotal(shop.ProductAmountTotal,
                    discountModelFactor, shop.ProductCount, true);
            }

            if (factorTotalModelFactor != null)
            {
                // ProductAmountTotal is replaced below by the discounted amount, so shipping
                // percentages, tax and the final total all use the amount after this discount.
                shop.DiscountFactor ??= new ShopFactorDiscount()
                {
                    Shop = shop,
                    ShopFactorDiscountId = shop.Id
                };
                shop.DiscountFactor.CodeDiscount = discountModelFactor.CodeDiscount;
                shop.DiscountFactor.Percent = factorTotalModelFactor.PercentDiscount;
                shop.DiscountFactor.Price = factorTotalModelFactor.PriceDiscount;
                shop.DiscountFactor.Wonderful = discountModelFactor.Wonderful;
                shop.DiscountFactor.MaxAmount = discountModelFactor.MaxAmount;
                shop.DiscountFactor.MaxNumber = discountModelFactor.MaxNumber;
                shop.DiscountFactor.MinCount = discountModelFactor.MinCount;
                shop.DiscountFactor.MinPrice = discountModelFactor.MinPrice;
                shop.DiscountFactor.MaxPrice = discountModelFactor.MaxPrice;
                shop.DiscountFactor.Title = discountModelFactor.Title;
                shop.DiscountFactor.PercentDiscountTotal = factorTotalModelFactor.PercentDiscountTotal;
                shop.DiscountFactor.PriceDiscountTotal = factorTotalModelFactor.PriceDiscountTotal;
                // قیمت محصولات رو عوض کن
                shop.ProductAmountTotal = factorTotalModelFactor.PriceEnd;
            }
            else
            {
                if (shop.DiscountFactor != null)
                {
                    // With no invoice discount, any stored one is deleted so the order no longer
                    // shows it.
                    _db.ShopFactorDiscount.RemoveRange(shop.DiscountFactor);
                }
            }

            // Shipping is priced on the final weight, count and product total. sendDiscountCode
            // follows the same "no-Update" rule inside PFactorCalculationShopSend.
            var priceShippingCost = FactorCalculationShopSend(shop.ShopSendId.Value, shop.WeightPackaging,
                shop.ProductCount, shop.ProductAmountTotal
                , httpContext,
                shopId, sendDiscountCode, shop.UserId.Value, shop.Colleague);

            // A shipping discount record is only written when shipping has a cost. Zero-cost
            // shipping deletes any stored record.
            if (priceShippingCost.PriceEndNotDiscount > 0)
            {
                shop.DiscountSend ??= new ShopSendDiscount();
                shop.DiscountSend.CodeDiscount = priceShippingCost.CodeDiscount;
                shop.DiscountSend.Percent = priceShippingCost.PercentDiscount;
                shop.DiscountSend.Price = priceShippingCost.PriceDiscount;
                shop.DiscountSend.Wonderful = priceShippingCost.Wonderful;
                shop.DiscountSend.MaxAmount = priceShippingCost.MaxAmount;
                shop.DiscountSend.MaxNumber = priceShippingCost.MaxNumber;
                shop.DiscountSend.MinCount = priceShippingCost.MinCount;
                shop.DiscountSend.MinPrice = priceShippingCost.MinPrice;
                shop.DiscountSend.MaxPrice = priceShippingCost.MaxPrice;
                shop.DiscountSend.Title = priceShippingCost.Title;
                shop.DiscountSend.Shop = shop;
                shop.DiscountSend.ShopSendDiscountId = shop.Id;
                shop.DiscountSend.PercentDiscountTotal = priceShippingCost.PercentDiscountTotal;
                shop.DiscountSend.PriceDiscountTotal = priceShippingCost.PriceDiscountTotal;
            }
            else
            {
                if (shop.DiscountSend != null)
                {
                    _db.ShopSendDiscount.RemoveRange(shop.DiscountSend);
                }
            }

            // ShopSendCost holds the cost after the shipping discount; ShopSendCostNotDiscount
            // holds the full cost.
            shop.ShopSendCost = priceShippingCost.PriceEnd;
            shop.ShopSendCostNotDiscount = priceShippingCost.PriceEndNotDiscount;

            // servicesId and servicesNumber are read as parallel arrays, so servicesNumber must be
            // at least as long. Each call with services adds new ShopServices rows and raises
            // ShopServicesCost; existing service rows are not removed here.
            if (servicesId != null)
                for (int i = 0; i < servicesId.Length; i++)
                {
                    int num = servicesNumber[i];
                    if (num > 0)
                    {
                        // Entries with a zero count, or pointing at a missing or inactive service,
                        // are skipped.
                        var service = _db.Services.FirstOrDefault(c => c.Id == servicesId[i] && c.Active);
                        if (service != null)
                        {
                            // A service line costs its amount times the count, so 50,000 for 2
                            // gives 100,000.
                            var priceTemp = service.Amount * num;

                            _db.ShopServices.Add(new ShopServices()
                            {
                                Amount = service.Amount,
                                Number = num,
                                NumberRequest = num,
                                ShopId = shopId,
                                Title = service.Title,
                                TotalAmount = priceTemp
                            });

                            shop.ShopServicesCost += priceTemp;
                        }

                    }
                }


            // قیمت نهایی کاربر
            shop.ShopAmountTotal = shop.ProductAmountTotal + shop.ShopSendCost + shop.ShopServicesCost;
            // The undiscounted total uses the undiscounted product and shipping amounts plus the
            // same services cost.
            shop.ShopAmountTotalNotDiscount = shop.ProductAmountTotalNotDiscount +
                                              priceShippingCost.PriceEndNotDiscount + shop.ShopServicesCost;

            //مالیات
            shop.Taxes = (shop.ShopAmountTotal * _db.ShopSettings.FirstOrDefault().TaxRate) / 100;
            // Tax is computed on the discounted total and added to both totals. With a 1,000,000
            // total and TaxRate 9, 90,000 is added, making 1,090,000.
            shop.ShopAmountTotal += shop.Taxes;
            shop.ShopAmountTotalNotDiscount += shop.Taxes;
            // The balance starts at the full amount due and is then adjusted by each recorded
            // transaction.
            shop.FinancialBalance = shop.ShopAmountTotal;
            //محاسبه مبلغ فاکتور با احتساب تراکنش های مالی ثبت شده برای آن
            foreach (var userTransaction in shop.UserTransactions)
            {
                // Only transactions in state 2 or 3 count. Type 1 lowers the balance and type 3
                // raises it: a type 1 of 1,000,000 against 1,090,000 leaves 90,000.
                if (userTransaction.Type == 1)
                {
                    if (userTransaction.State == 3 || userTransaction.State == 2)
                    {
                        shop.FinancialBalance = shop.FinancialBalance - userTransaction.Amount;
                    }
                }
                else if (userTransaction.Type == 3)
                {
                    if (userTransaction.State == 3 || userTransaction.State == 2)
                    {
                        shop.FinancialBalance = shop.FinancialBalance + userTransaction.Amount;
                    }
                }
            }

            // Status 90 wins: it is set when a SalesType 1 order has no billable line left, or
            // when LowStockOrder 3 flagged it above. Otherwise a SubmissionPayment order whose
            // balance reached 0 moves to 50.
            if ((shop.SalesType == 1 && !shop.ShopProduct.Any(c => c.Number > 0 && c.Status == 0)) ||
                (shopSetting.LowStockOrder == 3 &&
                 shop.Status == 90))
            {
                _helperFile.Log(" c.Number > 0 && c.Status == 0 shop:" + shopId, "/FactorCalculation.txt");
                shop.Status = 90;
            }
            else if (shop.FinancialBalance == 0 && shop.Status == (int)Shop.TheStatus.SubmissionPayment)
            {
                shop.Status = 50;
            }
            else if (!peyment)
            {
                // Outside the payment flow, an order at status 0 or 10 moves to SubmissionPayment
                // when the matching sales status setting is 2, and to 15 otherwise.
                if (shop.Status == 0 || shop.Status == 10)
                {
                    if ((shop.Colleague && _db.ShopSettings.FirstOrDefault().SalesStatusColleague == 2) ||
                        (!shop.Colleague && _db.ShopSettings.FirstOrDefault().SalesStatus == 2))
                    {
                        shop.Status = (int)Shop.TheStatus.SubmissionPayment;
                    }
                    else
                    {
                        shop.Status = 15;
                    }
                }
            }

            // A single save stores the line changes, deleted discounts, service rows, totals and
            // status together.
            _db.SaveChanges();

            // The order is loaded again with the same includes, so the caller gets it with its
            // discounts, lines and transactions as they were just saved.
            return _db.Shop.Include(c => c.DiscountFactor).Include(c =>c.DiscountSend).Include(c => c.UserTransactions).Include(c => c.ShopProduct).Include(c => c.ShopSend)
                .FirstOrDefault(c => c.Id == shopId);

        }

    }
}
