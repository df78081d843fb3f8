/*
 * Keeps a shopping cart as three parallel pipe-delimited lists (price ids, quantities, discount
 * codes) in secure cookies, alongside sales type, shop id, shop discount code and a Unix
 * timestamp. For a logged-in user, the same data is mirrored into one CartTemp row keyed by user
 * id. Add merges requested items into the stored lists and rewrites both stores. Display picks the
 * freshest source (cookies, a supplied model, or the CartTemp row) and prices every line with
 * per-item and order discounts. DisplayDetails adds tax on top of Display. Remove and RemoveAll
 * edit or clear both stores, and the mutators report "t" or "f".
 */
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8621
namespace ServiceLayer;

public class Cart : ICart
{
    /// <summary>
    /// Every cart value lives in a cookie through this provider, so cookie keys must match exactly
    /// across all methods here.
    /// </summary>
    private readonly ISecureCookiesProvider _secureCookiesProvider;
    private readonly DbContextSite _db;
    private readonly IProductsService _productService;
    private readonly IRolesService _rolesService;
    private readonly IDiscountService _discountService;
    public Cart(DbContextSite db, IRolesService rolesService, ISecureCookiesProvider secureCookiesProvider, IProductsService productsService, IDiscountService discountService)
    {
        _secureCookiesProvider = secureCookiesProvider;
        Common.HelperStatic.CheckArgumentIsNull(_secureCookiesProvider, nameof(secureCookiesProvider));

        _rolesService = rolesService;
        Common.HelperStatic.CheckArgumentIsNull(_rolesService, nameof(rolesService));

        _discountService = discountService;
        Common.HelperStatic.CheckArgumentIsNull(_discountService, nameof(discountService));

        _productService = productsService;
        Common.HelperStatic.CheckArgumentIsNull(_productService, nameof(productsService));

        _db = db;
    }

    /// <summary>
    /// Stores the id under its own cookie key, separate from the cart lists; any exception from the
    /// provider is reported as "f".
    /// </summary>
    public string AddFactorIdLast(HttpContext context, int id)
    {
        try
        {
            _secureCookiesProvider.Add(context, "factorIdLast", id.ToString());
            return "t";
        }
        catch (Exception)
        {
            return "f";
        }
    }
    public int ValueFactorIdLast(HttpContext context)
    {
        // A missing cookie gives a null string, which Convert.ToInt32 turns into 0; a non-numeric
        // value throws here because nothing catches it.
        return Convert.ToInt32(_secureCookiesProvider.GetValue(context, "factorIdLast"));
    }
    public string RemoveFactorIdLast(HttpContext context)
    {
        try
        {
            _secureCookiesProvider.Remove(context, "factorIdLast");
            return "t";
        }
        catch (Exception)
        {
            return "f";
        }
    }
    /// <summary>
    /// Returns "t" after writing the merged cart, "f" if any step throws, and also "f" without
    /// touching anything when model.Number is null.
    /// </summary>
    public string Add(HttpContext context, AddCartModel model)
    {
        try
        {
            IList<AddListCartModel> listNew = new List<AddListCartModel>();
            if (model.Number != null)
            {
                // With RemoveAll set, the stored cart is not loaded, so the requested items
                // replace the whole cart instead of merging into it.
                if (!model.RemoveAll)
                {
                    // Each list is written with a trailing "|", so "5|7|" splits into
                    // ["5","7",""]; the empty last element is skipped by the Length check below.
                    string[] priceIdOld = _secureCookiesProvider.GetValue(context, "priceId")?.Split("|");
                    string[] numberOld = _secureCookiesProvider.GetValue(context, "productNumber")?.Split("|");
                    string[] discountOld = _secureCookiesProvider.GetValue(context, "productDiscount")?.Split("|");

                    // Blank or zero shop context in the request falls back to the values already
                    // in the cookies, so adding an item does not reset the shop, sales type or
                    // code.
                    if (string.IsNullOrEmpty(model.ShopDiscountCode))
                    {
                        model.ShopDiscountCode = _secureCookiesProvider.GetValue(context, "shopDiscountCode");
                    }
                    if (model.ShopId == 0)
                    {
                        model.ShopId = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "shopId")));
                    }
                    if (model.SalesType == 0)
                    {
                        model.SalesType = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "salesType")));
                    }

                    for (int i = 0; i < priceIdOld?.Length; i++)
                    {
                        if (priceIdOld[i].Length != 0)
                        {
                            int priceIdInt = Convert.ToInt32(priceIdOld[i]);
                            // The three lists are indexed in parallel; if one is shorter, indexing
                            // throws and the catch returns "f".
                            int numberInt = Convert.ToInt32(numberOld[i]);
                            string discount = discountOld[i];

                            listNew.Add(new AddListCartModel
                            {
                                Discount = discount,
                                Number = numberInt, 
                                PriceId = priceIdInt
                            });
                        }
                    }
                }
                // Request entry i pairs Number[i] with PriceId[i] and Discount[i]; empty, zero or
                // negative quantities are skipped.
                for (int i = 0; i < model.Number.Length; i++)
                {
                    if (!string.IsNullOrEmpty(model.Number[i]))
                    {
                        int add = Convert.ToInt32(model.Number[i]);
                        if (add > 0)
                        {
                            int priceIdint = Convert.ToInt32(model.PriceId[i]);
                            string? discount = model.Discount[i];

                            // Only a price row that is shown and enabled, whose product is also
                            // shown and enabled, can enter the cart; otherwise the entry is
                            // silently dropped.
                            ProductPricing? priceDb = _db.ProductPricing.FirstOrDefault(c => c.Id == priceIdint && c.Show == true && c.Status == (int)ProductPricing.TheStatus.Enabled && c.Product.Status == (int)Product.TheStatus.Enabled && c.Product.Show == true);
                            if (priceDb != null)
                            {
                                // Because && binds tighter than ||, sales type 11 passes
                                // regardless of PreSell, while type 2 needs PreSell and type 1
                                // needs stock above zero; the role check together with the first
                                // ShopSettings flag bypasses all three conditions.
                                if ((_rolesService.IsUserInRole("ShopCreate", context) && _db.ShopSettings.FirstOrDefault().ShopCreateMoreOrderAdmin) ||
                                    (model.SalesType == 1 && priceDb.Number > 0) ||
                                    ((model.SalesType == 11 || model.SalesType == 2 && priceDb.PreSell)))
                                {
                                    AddListCartModel? old = listNew.FirstOrDefault(c => c.PriceId == priceIdint);
                                    if (old == null)
                                    {
                                        // Types 2 and 11 take the requested quantity as is;
                                        // otherwise it is capped at stock, e.g. stock 3 with add 5
                                        // stores 3. A capped value of 0 is still stored, and
                                        // Display skips lines with quantity 0.
                                        if (priceDb.Number >= add || model.SalesType == 2 || model.SalesType == 11)
                                        {
                                            listNew.Add(new AddListCartModel
                                            {
                                                Discount = discount,
                                                Number = add, 
                                                PriceId = priceIdint
                                            });
                                        }
                                        else
                                        {
                                            listNew.Add(new AddListCartModel
                                            {
                                                Discount = discount,
                                                Number = priceDb.Number, 
                                                PriceId = priceIdint
                                            });
                                            listNew.Remove(old);
                                        }
                                    }
                                    else if (old != null)
                                    {
                                        // Adds to the existing quantity, e.g. old 2 plus add 3
                                        // gives 5, capped to stock 4 unless the type is 2 or 11.
                                        if (priceDb.Number >= old.Number + add || model.SalesType == 2 || model.SalesType == 11)
                                        {
                                            listNew.Add(new AddListCartModel
                                            {
                                                Discount = discount,
                                                Number = old.Number + add, 
                                                PriceId = priceIdint
                                            });
                                        }
                                        else
                                        {
                                            listNew.Add(new AddListCartModel
                                            {
                                                Discount = discount,
                                                Number = priceDb.Number, 
                                                PriceId = priceIdint
                                            });
                                        }

                                        // The old entry is removed after the merged one is
                                        // appended, so a merged line moves to the end of the cart
                                        // order.
                                        listNew.Remove(old);
                                    }
                                }
                            }
                        }
                    }
                }
                // Each item is appended with a trailing "|", so an empty cart serialises to "" and
                // every reader must skip empty elements.
                string priceId = "";
                string productNumber = "";
                string discounts = "";

                foreach (AddListCartModel item in listNew)
                {
                    discounts = discounts + item.Discount + "|";
                    priceId = priceId + item.PriceId.ToString() + "|";
                    productNumber = productNumber + item.Number.ToString() + "|";
                }
                int userId = _rolesService.UserId(context);
                // The same instant is saved in CartTemp and, as Unix seconds, in the dateTimeCart
                // cookie; Display compares the two to spot a cart changed in another session.
                DateTimeOffset now = DateTime.Now;

                if (userId > 0)
                {
                    // Deleting every row for the user before inserting leaves exactly one CartTemp
                    // row per user, which the FirstOrDefault lookups elsewhere depend on.
                    _db.CartTemp.RemoveRange(_db.CartTemp.Where(c => c.UserId == userId));
                    _db.CartTemp.Add(new CartTemp
                    {
                        DateTime = now, 
                        UserId = userId, 
                        PriceId = priceId, 
                        ProductNumber = productNumber,
                        ProductDiscount = discounts, 
                        SalesType = (int)model.SalesType, 
                        ShopId = model.ShopId,
                        ShopDiscountCode = Common.HelperStatic.ReplaceNullText(model.ShopDiscountCode)
                    });
                    _db.SaveChanges();
                }

                // Cookies are written only after SaveChanges succeeds; if saving throws, neither
                // store changes and "f" is returned.
                _secureCookiesProvider.Add(context, "priceId", priceId);
                _secureCookiesProvider.Add(context, "productNumber", productNumber);
                _secureCookiesProvider.Add(context, "productDiscount", discounts);
                _secureCookiesProvider.Add(context, "salesType", model.SalesType.ToString());
                _secureCookiesProvider.Add(context, "shopId", model.ShopId.ToString());
                _secureCookiesProvider.Add(context, "shopDiscountCode", Common.HelperStatic.ReplaceNullText(model.ShopDiscountCode));
                _secureCookiesProvider.Add(context, "dateTimeCart", now.ToUnixTimeSeconds().ToString());
                return "t";
            }
        }
        catch (Exception )
        {
            return "f";
        }



        return "f";
    }
    /// <summary>
    /// Sources in priority order: the supplied model, only when no priceId cookie exists; the
    /// CartTemp row, when the user is logged in and the cookie is missing or its timestamp differs
    /// from the row; otherwise the cookies. The chosen source is copied back to the cookies.
    /// </summary>
    public DisplayCartModel Display(HttpContext context, bool colleague, DisplayCartAddModel? model = null)
    {
        DisplayCartModel display = new()
        {
            DisplayCartListModels = new List<DisplayCartListModel>(),
        };
        long weight = 0;
        long total = 0;

        int userId = _rolesService.UserId(context);
        int salesType = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "salesType")));
        int shopId = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "shopId")));
        string? shopDiscountCode = _secureCookiesProvider.GetValue(context, "shopDiscountCode");

        string[] priceIdOld = _secureCookiesProvider.GetValue(context, "priceId")?.Split("|");
        string[] numberOld = _secureCookiesProvider.GetValue(context, "productNumber")?.Split("|");
        string[] discountOld = _secureCookiesProvider.GetValue(context, "productDiscount")?.Split("|");
        string? dateTimeCart = _secureCookiesProvider.GetValue(context, "dateTimeCart");
        // Null when the user has no CartTemp row; otherwise the row's timestamp as Unix seconds,
        // in the same format as the dateTimeCart cookie.
        string? dateTimeCartDb = _db.CartTemp.FirstOrDefault(c => c.UserId == userId)?.DateTime.ToUnixTimeSeconds().ToString();

        // The model's strings are persisted as received, exactly as Add would write them; each
        // item is checked against the price table only when priced in the loop below.
        if (model != null && priceIdOld == null)
        {
            priceIdOld = model.PriceId?.Split("|");
            numberOld = model.Number?.Split("|");
            discountOld = model.Discount?.Split("|");
            salesType = model.SalesType;
            shopId = model.ShopId;
            shopDiscountCode = model.ShopDiscountCode;
            DateTimeOffset now = DateTime.Now;

            if (userId > 0)
            {
                _db.CartTemp.RemoveRange(_db.CartTemp.Where(c => c.UserId == userId));
                _db.CartTemp.Add(new CartTemp
                {
                    DateTime = now, 
                    UserId = userId, 
                    PriceId = model.PriceId, 
                    ProductNumber = model.Number,
                    ProductDiscount = model.Discount, 
                    SalesType = model.SalesType, 
                    ShopId = model.ShopId,
                    ShopDiscountCode = Common.HelperStatic.ReplaceNullText(model.ShopDiscountCode)
                });
                _db.SaveChanges();
            }

            _secureCookiesProvider.Add(context, "priceId", model.PriceId);
            _secureCookiesProvider.Add(context, "productNumber", model.Number);
            _secureCookiesProvider.Add(context, "productDiscount", model.Discount);
            _secureCookiesProvider.Add(context, "salesType", model.SalesType.ToString());
            _secureCookiesProvider.Add(context, "shopId", model.ShopId.ToString());
            _secureCookiesProvider.Add(context, "shopDiscountCode", Common.HelperStatic.ReplaceNullText(model.ShopDiscountCode));
            _secureCookiesProvider.Add(context, "dateTimeCart", now.ToUnixTimeSeconds().ToString());
        }
        else if (userId > 0 && (priceIdOld == null || dateTimeCartDb == null || dateTimeCart != dateTimeCartDb))
        {
            CartTemp? cartTemp = _db.CartTemp.FirstOrDefault(c => c.UserId == userId);
            if (cartTemp != null)
            {
                priceIdOld = cartTemp.PriceId?.Split("|");
                numberOld = cartTemp.ProductNumber?.Split("|");
                discountOld = cartTemp.ProductDiscount?.Split("|");
                salesType = cartTemp.SalesType;
                shopId = cartTemp.ShopId;
                shopDiscountCode = cartTemp.ShopDiscountCode;
                _secureCookiesProvider.Add(context, "priceId", cartTemp.PriceId);
                _secureCookiesProvider.Add(context, "productNumber", cartTemp.ProductNumber);
                _secureCookiesProvider.Add(context, "productDiscount", cartTemp.ProductDiscount);
                _secureCookiesProvider.Add(context, "salesType", cartTemp.SalesType.ToString());
                _secureCookiesProvider.Add(context, "shopId", cartTemp.ShopId.ToString());
                _secureCookiesProvider.Add(context, "shopDiscountCode", cartTemp.ShopDiscountCode);
                _secureCookiesProvider.Add(context, "dateTimeCart", cartTemp.DateTime.ToUnixTimeSeconds().ToString());
            }
            else
            {
                // No stored row means no cart, so both the local lists and every cart cookie are
                // cleared and the loop below produces an empty display.
                salesType = 0;
                shopId = 0;
                shopDiscountCode = null;
                priceIdOld = null;
                numberOld = null;
                discountOld = null;
                _secureCookiesProvider.Remove(context, "priceId");
                _secureCookiesProvider.Remove(context, "productNumber");
                _secureCookiesProvider.Remove(context, "productDiscount");
                _secureCookiesProvider.Remove(context, "shopDiscountCode");
                _secureCookiesProvider.Remove(context, "shopId");
                _secureCookiesProvider.Remove(context, "salesType");
                _secureCookiesProvider.Remove(context, "dateTimeCart");
            }
        }

        // Id is set to the index i in the split list, which is the index Remove expects, so a
        // display row can be deleted without looking up its price id.
        for (int i = 0; i < priceIdOld?.Length; i++)
        {
            if (priceIdOld[i].Length != 0)
            {
                int priceId = Convert.ToInt32(priceIdOld[i]);
                int numberInt = Convert.ToInt32(numberOld[i]);
                string discount = discountOld[i];
                if (numberInt > 0)
                {
                    ProductPricing? productPricingDbF = _db.ProductPricing.FirstOrDefault(c => c.Id == priceId
                                            && c.Show == true && c.Status == (int)ProductPricing.TheStatus.Enabled && c.Product.Status == (int)Product.TheStatus.Enabled && c.Product.Show == true);
                    if (productPricingDbF != null)
                    {
                        // For sales type 1, the shown quantity is capped at current stock, e.g. 5
                        // requested with 2 in stock displays 2; the cookie keeps 5.
                        if (productPricingDbF != null && productPricingDbF.Number < numberInt && salesType == 1)
                        {
                            numberInt = productPricingDbF.Number;
                        }
                        Domain.Product? productDb = _db.Product.Include(c => c.ProductPictures).FirstOrDefault(c => c.Id == productPricingDbF.ProductId);
                        DisplayCartListModel productFinal = new()
                        {
                            Title = productDb.Title + " - " + productPricingDbF.Title,
                            TitleLink = productDb.Title != null ? Common.Seo.GenerateSlug(productDb.Title) : null,
                            Number = numberInt, 
                            PriceId = productPricingDbF.Id, 
                            ProductId = productDb.Id, 
                            Discount = discount,
                            Id = i
                        };

                        weight = weight + (productPricingDbF.Product.WeightPackaging * numberInt);


                        // The picture with the lowest Priority is shown, with a WebP variant; a
                        // product without pictures falls back to the global logo.
                        if (productDb.ProductPictures.MinBy(c => c.Priority) != null)
                        {
                            productFinal.Pic = productDb.ProductPictures.OrderBy(c => c.Priority).FirstOrDefault().Pictures;
                            productFinal.PicWebP = Common.HelperStatic.RenameWebP(productDb.ProductPictures.OrderBy(c => c.Priority).FirstOrDefault().Pictures);
                        }
                        else
                        {
                            productFinal.Pic = Common.GlobalVariables.Logo;
                        }

                        long unitPrice, totalPrice;
                        // A colleague sees PricingColleague instead of Pricing for both the unit
                        // price and the line total.
                        if (!colleague)
                        {
                            unitPrice = productPricingDbF.Pricing;
                            totalPrice = productPricingDbF.Pricing * numberInt;
                        }
                        else
                        {
                            unitPrice = productPricingDbF.PricingColleague;
                            totalPrice = productPricingDbF.PricingColleague * numberInt;
                        }

                        // Price always shows the undiscounted line total; the discounted figure,
                        // if any, goes into PricingDiscount.
                        productFinal.Price = Common.HelperStatic.RialToTomanFormat(totalPrice);

                        // Passing 0 and priceId scopes the discount to this single line. Example:
                        // unit 100 times 3 is 300; if the service yields 270, total grows by 270
                        // and the line shows the service's code; if it yields 300, the discount is
                        // cleared.
                        DiscountUserModel? discountModel = _discountService.DiscountProduct(shopId, discount, userId, colleague, salesType, 0, priceId);

                        if (discountModel != null)
                        {
                            long totalDiscountNumber = _discountService.ProductDetailsTotalLong(unitPrice, discountModel, numberInt);
                            if (totalPrice != totalDiscountNumber)
                            {
                                total = total + totalDiscountNumber;
                                productFinal.PricingDiscount = Common.HelperStatic.RialToTomanFormat(totalDiscountNumber);
                                productFinal.Discount = discountModel.CodeDiscount;
                            }
                            else
                            {
                                total = total + totalPrice;
                                productFinal.Discount = null;
                            }
                        }
                        else
                        {
                            total = total + totalPrice;
                            productFinal.Discount = null;
                        }
                        display.Number = display.Number + numberInt;
                        display.DisplayCartListModels.Add(productFinal);
                    }
                }
            }
        }
        // PriceEndNotDiscount excludes only the order-level discount; per-item discounts are
        // already inside total.
        display.SalesType = salesType;
        display.PriceEndNotDiscount = Common.HelperStatic.RialToTomanFormat(total);
        display.PriceEnd = Common.HelperStatic.RialToTomanFormat(total);
        display.PriceEndLong = total;
        display.WeightPackaging = weight;
        display.ShopId = shopId;
        // The order-level discount is attempted only for a non-empty priced cart.
        if (total > 0)
        {
            Shop? shop = null;
            if (shopId > 0)
            {
                shop = _db.Shop.Include(c => c.DiscountFactor).FirstOrDefault(c => c.Id == shopId);
            }

            DiscountUserModel? discountModel = null;
            // A new order discount is computed unless the shop exists, has a DiscountFactor and
            // the cookie code matches its CodeDiscount; in that case the shop's stored discount is
            // reapplied from its saved product count and amount.
            if (shopId == 0 || (shop == null || (shop.DiscountFactor == null || shopDiscountCode == "" || shop.DiscountFactor?.CodeDiscount != shopDiscountCode)))
            {
                discountModel = _discountService.DiscountFactor(display.Number, total, shopId, shopDiscountCode, userId, colleague);
            }
            else if (shop.DiscountFactor != null)
            {
                discountModel = _discountService.FDiscountFactorAgain(shop.ProductCount, shop.ProductAmountTotal, shop.DiscountFactor.ShopFactorDiscountId);
            }

            if (discountModel != null)
            {
                // The cookie code is kept while the discount leaves the total unchanged, and is
                // replaced by the service's code once it lowers it. Example: total 1000 discounted
                // to 900 gives PriceEndLong 900 and PriceDiscountTotalLong 100.
                display.DiscountCode = shopDiscountCode;
                long totalDiscountNumber = _discountService.ProductDetailsTotalLong(total, discountModel, display.Number, true);
                if (totalDiscountNumber != total)
                {
                    display.DiscountCode = discountModel.CodeDiscount;
                    display.PriceEnd = Common.HelperStatic.RialToTomanFormat(totalDiscountNumber);
                    display.PriceEndLong = totalDiscountNumber;

                    display.PriceDiscountTotalLong = total - totalDiscountNumber;
                    display.PriceDiscountTotal = Common.HelperStatic.RialToTomanFormat(display.PriceDiscountTotalLong);
                }
            }
            else
            {
                // With no applicable order discount, the stored shop code is dropped so it is not
                // re-sent on the next display.
                _secureCookiesProvider.Remove(context, "shopDiscountCode");
            }
        }

        return display;
    }
    /// <summary>
    /// Takes every figure from Display, so the side effects of Display (cookie and CartTemp
    /// refresh) also happen here.
    /// </summary>
    public DisplayDetailsCartModel DisplayDetails(HttpContext context, bool colleague, DisplayCartAddModel? model = null)
    {
        var cartModel = Display(context, colleague, model);
        DisplayDetailsCartModel cart = new()
        {
            PriceEndNotDiscount = cartModel.PriceEndNotDiscount,
            PriceDiscountTotal = cartModel.PriceDiscountTotal,
            PriceEnd = cartModel.PriceEnd,
            PriceDiscountTotalLong = cartModel.PriceDiscountTotalLong,
            PriceEndLong = cartModel.PriceEndLong,
            Number = cartModel.Number,
            DisplayCartListModels = cartModel.DisplayCartListModels,
            DiscountCode = cartModel.DiscountCode,
            Factor = cartModel.Factor,
            SalesType = cartModel.SalesType,
            WeightPackaging = cartModel.WeightPackaging,
        };

        // The percentage is taken over the total before the order discount, e.g. 900 plus 100
        // gives 1000 with 100 off.
        cart.PercentDiscountTotal = Common.HelperStatic.PercentDiscountAll((cart.PriceEndLong + cart.PriceDiscountTotalLong),
            cart.PriceDiscountTotalLong).ToString();


        ShopSettings shopSet = _db.ShopSettings.FirstOrDefault();
        // Tax uses integer division on the first ShopSettings row, truncating, e.g. 12345 at rate
        // 9 gives 111105 / 100 = 1111; FinancialBalance is tax plus PriceEndLong.
        long taxes = (cart.PriceEndLong * shopSet.TaxRate) / 100;
        cart.Taxes = Common.HelperStatic.RialToTomanFormat(taxes);
        cart.FinancialBalance = Common.HelperStatic.RialToTomanFormat(taxes + cart.PriceEndLong);

        return cart;
    }
    public bool CartStatus(HttpContext context)
    {
        // Split never returns an empty array, so this is true whenever the priceId cookie exists,
        // including the empty string Remove leaves after deleting the last item.
        string[]? priceIdOld = _secureCookiesProvider.GetValue(context, "priceId")?.Split("|");

        if (priceIdOld != null && priceIdOld.Any())
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Reads the cookies only: no CartTemp sync, stock cap or price lookup, so quantities may
    /// differ from what Display shows.
    /// </summary>
    public CartListModel Value(HttpContext context)
    {
        CartListModel cartList = new()
        {
            CartValue = new List<CartValueModel>(),
            ShopId = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "shopId"))),
            SalesType = Convert.ToInt32(Common.HelperStatic.ReplaceNullTextToZero(_secureCookiesProvider.GetValue(context, "salesType"))),
            ShopDiscountCode = _secureCookiesProvider.GetValue(context, "shopDiscountCode")
        };

        string[]? priceIdOld = _secureCookiesProvider.GetValue(context, "priceId")?.Split("|");
        string[]? numberOld = _secureCookiesProvider.GetValue(context, "productNumber")?.Split("|");
        string[]? discountOld = _secureCookiesProvider.GetValue(context, "productDiscount")?.Split("|");

        for (int i = 0; i < priceIdOld?.Length; i++)
        {
            if (priceIdOld[i].Length != 0)
            {
                int priceId = Convert.ToInt32(priceIdOld[i]);
                int number = Convert.ToInt32(numberOld[i]);
                string discount = discountOld[i];

                cartList.CartValue.Add(new CartValueModel
                {
                    Number = number,
                    Discount = discount,                    PriceId = priceId
                });
            }
        }

        return cartList;
    }
    /// <summary>
    /// id is the list index, as set in the Id of Display's rows. Example: "5|7|9|" with id 1
    /// becomes "5|9|"; a missing priceId or productNumber cookie throws and returns "f".
    /// </summary>
    public string Remove(HttpContext context, int id)
    {
        try
        {
            string[] priceIdOldF = _secureCookiesProvider.GetValue(context, "priceId").Split("|");
            string[] numberOldF = _secureCookiesProvider.GetValue(context, "productNumber").Split("|");
            string[] discountOldF = _secureCookiesProvider.GetValue(context, "productDiscount")?.Split("|");
            string priceIdNew = "";
            string productNumberNew = "";
            string discountNew = "";
            for (int i = 0; i < priceIdOldF.Length; i++)
            {
                if (i != id && priceIdOldF[i].Length != 0)
                {
                    priceIdNew = priceIdNew + priceIdOldF[i] + "|";
                    productNumberNew = productNumberNew + numberOldF[i] + "|";
                    discountNew = discountNew + discountOldF[i] + "|";
                }
            }
            int userId = _rolesService.UserId(context);
            DateTimeOffset now = DateTime.Now;

            if (userId > 0)
            {
                // Only an existing CartTemp row is updated; none is created, and sales type, shop
                // id and shop code are left unchanged in both stores.
                CartTemp? cart = _db.CartTemp.FirstOrDefault(c => c.UserId == userId);

                if (cart != null)
                {
                    cart.DateTime = now;
                    cart.PriceId = priceIdNew;
                    cart.ProductNumber = productNumberNew;
                    cart.ProductDiscount = discountNew;
                }

                _db.SaveChanges();
            }

            _secureCookiesProvider.Add(context, "priceId", priceIdNew);
            _secureCookiesProvider.Add(context, "productNumber", productNumberNew);
            _secureCookiesProvider.Add(context, "productDiscount", discountNew);
            // The timestamp written here matches the one stored on the row, so Display will not
            // treat the edited cookie cart as out of date.
            _secureCookiesProvider.Add(context, "dateTimeCart", now.ToUnixTimeSeconds().ToString());

            return "t";
        }
        catch (Exception)
        {
            return "f";
        }
    }
    /// <summary>
    /// Deletes the user's CartTemp rows and every cart cookie; the factorIdLast cookie is not
    /// touched.
    /// </summary>
    public string RemoveAll(HttpContext context)
    {
        try
        {
            int userId = _rolesService.UserId(context);

            if (userId > 0)
            {
                _db.CartTemp.RemoveRange(_db.CartTemp.Where(c => c.UserId == userId));
                _db.SaveChanges();
            }

            _secureCookiesProvider.Remove(context, "priceId");
            _secureCookiesProvider.Remove(context, "productNumber");
            _secureCookiesProvider.Remove(context, "productDiscount");
            _secureCookiesProvider.Remove(context, "shopDiscountCode");
            _secureCookiesProvider.Remove(context, "shopId");
            _secureCookiesProvider.Remove(context, "salesType");
            _secureCookiesProvider.Remove(context, "dateTimeCart");

            return "t";
        }
        catch (Exception)
        {
            return "f";
        }
    }
}
