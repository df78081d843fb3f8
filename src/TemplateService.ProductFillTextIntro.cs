/*
 * Builds the list of product cards (PostModel) shown in product listings from a list of products,
 * skipping any product without a title. For each product it queries the database and the discount
 * service for key-category values, a link, the lowest qualifying price, an optional per-variant
 * pricing list, one picture and an average rating. The colleague flag selects colleague prices and
 * colleague group membership, and the filter string picks which pricing rows count: "-FP1" and
 * "-FP2" use in-stock rows and "-FP3" uses pre-sell rows. The product-level Discount is set when
 * the card is created, and later steps check it before asking for discounts on individual pricing
 * rows.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Common;
using Models.User;
using DataLayer;
using Domain;
using System;
using System.Collections.Generic;
using Models;

namespace ServiceLayer
{
    public partial class TemplateService : ITemplateService
    {
        #region ProductFillTextIntro
        /// <summary>
        /// Any saleFast other than 0 fills the per-variant pricing list. orderPicture is a
        /// zero-based position among the product's pictures in Priority order, clamped to the last
        /// picture.
        /// </summary>
        public IList<PostModel> ProductFillTextIntro(IList<Product> productDbL, bool colleague,
        string titleTypeItem, HttpContext httpContext = null
        , int saleFast = 1, string filter = "-FP1", int orderPicture = 0)
        {
            // An empty input list skips all work and returns an empty list.
            IList<PostModel> fillTextIntro = new List<PostModel>();
            if (productDbL.Any())
            {
                // The user id is read once and reused for every discount lookup in the loop.
                var userId = _rolesService.UserId(httpContext);
                // The null-title filter keeps ReplaceTitleTag below from being called on a null
                // title.
                foreach (var item in productDbL.Where(c => c.Title != null))
                {
                    // Section and SectionLink read item.ProductSection directly, so it must be
                    // loaded for every product. Price starts empty and stays empty unless a
                    // qualifying price is found below.
                    var postModel = new PostModel
                    {
                        Category = _db.ProductValues.Where(c => c.ProductId == item.Id && c.ProductSectionFeatures.KeyCategory).Select(c => c.Value).ToList(),
                        Details = item.TextIntro,
                        Title = item.Title.ReplaceTitleTag(titleTypeItem, "fOne fs-15", ""),
                        Rated = 0,
                        Id = item.Id,
                        Section = item.ProductSection.Title,
                        SectionId = item.ProductSectionId,
                        SectionLink = "/productsection?id=" + item.ProductSectionId + "&title=" + item.ProductSection.Title?.GenerateSlug(),
                        Price = string.Empty,
                        Discount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, item.Id, 0),
                        DiscountSend = _discountService.DiscountShopSend(0, 0, userId, colleague),
                    };

                    // A discount factor is fetched only when the product has no direct discount.
                    if (postModel.Discount == null) postModel.DiscountFactor = _discountService.DiscountFactor(item.Id, userId, colleague);
                    //لینک مرتبط با
                    if (item.DedicatedPage)
                        postModel.Link = "/product?id=" + item.Id + "&title=" + item.TitleLink;
                    else
                    {
                        // General users and colleagues are matched through different group
                        // membership collections. When several groups contain the product, the one
                        // with the lowest Order wins. If none does, Link stays unset.
                        if (!colleague)
                        {
                            //گروه های انتخاب شده در کاربر عمومی
                            //دریافت لینک مرتبط
                            //بزرگترین گروه انتخاب شده
                            var groupDb = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c => c.ProductIdTemp.Any(e => e.ProductId == item.Id));
                            if (groupDb != null)
                            {
                                postModel.Link = groupDb.Url.GroupProductLink(groupDb.Id, groupDb.TitleEn, groupDb.Title);
                            }
                        }
                        else
                        {
                            //گروه های انتخاب شده در کاربر همکار
                            //دریافت لینک مرتبط
                            //بزرگترین گروه انتخاب شده
                            var groupDb = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c => c.ProductIdTempColleague.Any(e => e.ProductId == item.Id));
                            if (groupDb != null)
                            {
                                postModel.Link = groupDb.Url.GroupProductLink(groupDb.Id, groupDb.TitleEn, groupDb.Title);
                            }
                        }
                    }

                    // Starts at a sentinel far above any real price. The check below treats both this
                    // sentinel and a null result as "no price to show".
                    var pricingMin = new DiscountTSProduct { Price = 999999999999999999 };

                    #region Product Pricing
                    // Only products with Status 0 get a card price. Any other status leaves Price
                    // empty.
                    if (item.Status == 0)
                    {
                        // "-FP1" and "-FP2" share the same candidate rows: shown, Status 0 and at
                        // least one unit in stock. A filter other than the three known values
                        // leaves the sentinel in place, so no price is shown.
                        if (filter == "-FP1" || filter == "-FP2")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> list = new List<DiscountTSProduct>();
                                foreach (var pr in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show && c.Status == 0 && c.Number > 0))
                                {
                                    list.Add(new DiscountTSProduct { Price = pr.Pricing, PriceId = pr.Id });
                                }

                                // The cheapest row wins and carries its PriceId. For example, rows
                                // priced 500000 and 300000 give 300000. With no matching rows,
                                // FirstOrDefault returns null.
                                pricingMin = list.OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> list = new List<DiscountTSProduct>();
                                foreach (var pr in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show && c.Status == 0 && c.Number > 0))
                                {
                                    list.Add(new DiscountTSProduct { Price = pr.PricingColleague, PriceId = pr.Id });
                                }

                                // Same selection as above, but ranked by the colleague price.
                                pricingMin = list.OrderBy(c => c.Price).FirstOrDefault();
                            }
                        }
                        else if (filter == "-FP3")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> list = new List<DiscountTSProduct>();
                                // Pre-sell rows qualify whatever their stock count or status.
                                foreach (var pr in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show && c.PreSell))
                                {
                                    list.Add(new DiscountTSProduct { Price = pr.Pricing, PriceId = pr.Id });
                                }

                                pricingMin = list.OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> list = new List<DiscountTSProduct>();
                                foreach (var pr in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show && c.PreSell))
                                {
                                    list.Add(new DiscountTSProduct { Price = pr.PricingColleague, PriceId = pr.Id });
                                }

                                pricingMin = list.OrderBy(c => c.Price).FirstOrDefault();
                            }
                        }

                        // Both a null result and the untouched sentinel mean no price to show.
                        if (pricingMin != null && pricingMin.Price != 999999999999999999)
                        {
                            // The stored price is in rials and is formatted as toman for display.
                            postModel.Price = pricingMin.Price.RialToTomanFormat();
                            // A discount for the chosen pricing row is only requested when the
                            // product already has a product-level discount. The product id 0 and
                            // the row's PriceId make the lookup row-specific.
                            if (postModel.Discount != null)
                            {
                                var postPricingIdDiscount = _discountService.DiscountProduct
                                    (userId, colleague, (int)TypeDiscount.UseDiscount, 0, pricingMin.PriceId);
                                if (postPricingIdDiscount != null)
                                {
                                    postModel.PriceDiscount = _discountService.ProductDetailsDisplay
                                        (pricingMin.Price, postPricingIdDiscount, 1);
                                }

                                if (postModel.PriceDiscount != null)
                                {
                                    // The end price is shown only when the discount actually
                                    // changes the price, so an ineffective discount adds no second
                                    // figure.
                                    if (
                                        pricingMin.Price != postModel.PriceDiscount?.PriceEnd
                                        )
                                    {
                                        postModel.PriceEndDiscount =
                                            postModel.PriceDiscount?.PriceEnd.RialToTomanFormat();
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region فروش ویژه

                    // With saleFast 0, postModel.ProductPricing stays null rather than empty.
                    if (saleFast != 0)
                    {
                        postModel.ProductPricing = new List<ProductPricingUserModel>();
                        // The role check is separate from the colleague argument. The role decides
                        // whether colleague prices are shown and which price a row discount is
                        // based on, while the argument is what the discount service receives.
                        var inColleagueRole = _rolesService.IsUserInRole("Colleague", httpContext);
                        //نمایش همه همین الان
                        if (item.Status == 0 || filter == "-FP3")
                        {
                            IList<ProductPricing> productPricings = new List<ProductPricing>();
                            // "-FP1" lists every shown variant, including ones out of stock or
                            // with another status, in Priority order.
                            if (filter == "-FP1")
                            {
                                productPricings = item.ProductPricing.Where(c => c.Show).OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP2")
                            {
                                // "-FP2" narrows the list to shown variants with stock and Status
                                // 0.
                                productPricings = item.ProductPricing.Where(c => c.Show && c.Number >= 1 && c.Status == 0).OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP3")
                            {
                                // "-FP3" lists shown pre-sell variants, and the enclosing check
                                // lets this run even when the product's Status is not 0.
                                productPricings = item.ProductPricing.Where(c => c.Show && c.PreSell).OrderBy(c => c.Priority).ToList();
                            }

                            foreach (var productPricing in productPricings)
                            {
                                // Identity, color, pre-sell flag and a status label are always
                                // filled. Numbers and prices are added only when the condition
                                // below holds.
                                var productPricingUserModel = new ProductPricingUserModel
                                {
                                    Id = productPricing.Id,
                                    Title = productPricing.Title,
                                    Color = productPricing.Color,
                                    PreSell = productPricing.PreSell,
                                    Status = productPricing.Status.StatusReturnString()
                                };

                                if (filter == "-FP1" || (filter == "-FP2" && productPricing.Status == 0) || filter == "-FP3")
                                {
                                    productPricingUserModel.Number = productPricing.Number;
                                    productPricingUserModel.Pricing = productPricing.Pricing.RialToTomanFormat();
                                    if (inColleagueRole) // if not for colleague user,assigned null
                                        productPricingUserModel.PricingColleague = productPricing.PricingColleague.RialToTomanFormat();
                                    if (postModel.Discount != null)
                                    {
                                        // The discount is computed against the price this viewer
                                        // would pay: the colleague price for users in the
                                        // Colleague role, otherwise the regular price.
                                        var price = !inColleagueRole ? productPricing.Pricing : productPricing.PricingColleague;

                                        var postPricingIdDiscount = _discountService.DiscountProduct
                                            (userId, colleague, (int)TypeDiscount.UseDiscount, 0, productPricing.Id);
                                        if (postPricingIdDiscount != null)
                                        {
                                            productPricingUserModel.PriceDiscount = _discountService.ProductDetailsDisplay
                                                (price, postPricingIdDiscount, 1);
                                        }
                                    }
                                }


                                // Variants are added in Priority order, matching the list built
                                // above.
                                postModel.ProductPricing.Add(productPricingUserModel);
                            }

                        }
                    }
                    #endregion

                    // For example, orderPicture 5 with 3 pictures gives index 2, the last one.
                    // With no pictures the index becomes 0, the query below finds nothing, and the
                    // site logo is used.
                    var indexNumberPic = orderPicture;
                    if (orderPicture > 0)
                    {
                        if (orderPicture >= _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null))
                        {
                            indexNumberPic = Math.Max(0, _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null) - 1);
                        }
                    }

                    // Rows without a picture path are excluded here, in the same way as in the
                    // count above, so the clamped index always fits the rows this query returns.
                    var productPicturesDb = _db.ProductPictures.Where(c => c.ProductId == item.Id && c.Pictures != null)
                        .OrderBy(c => c.Priority).Skip(indexNumberPic)
                        .FirstOrDefault();

                    if (productPicturesDb != null)
                    {
                        postModel.PicturesTitle = productPicturesDb.Title;
                        postModel.Pictures = productPicturesDb.Pictures;
                        // The WebP path is derived from the stored picture path rather than read
                        // from the database.
                        postModel.PicturesWebP = productPicturesDb.Pictures.RenameWebP();
                    }

                    else
                    {
                        // The fallback uses the site name and logo so the card always has an
                        // image.
                        postModel.PicturesTitle = GlobalVariables.SiteName;
                        postModel.Pictures = GlobalVariables.Logo;
                        postModel.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // The check counts ratings in the database, but the average is computed from
                    // the product's loaded ProductRated collection.
                    if (_db.ProductRated.Where(c => c.ProductId == item.Id).ToList().Count > 0)
                    {
                        var ratingSum = item.ProductRated.Aggregate(0,
                            (current, rating) => current + rating.Ratednumber);

                        // This is integer division and truncates. For example, ratings 4, 5 and 5
                        // sum to 14, and 14 / 3 gives 4.
                        postModel.Rated = ratingSum / item.ProductRated.Count;
                    }

                    fillTextIntro.Add(postModel);
                }
            }
            // Cards come back in the input order, minus untitled products.
            return fillTextIntro;
        }

        #endregion
    }
}
