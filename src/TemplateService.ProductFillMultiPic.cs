/*
 * Builds list-card view models (PostModel) for a set of products, one card per product whose Title
 * is not null, in the input order. For each product it gathers key-category values, a section
 * link, product-level discounts, a detail or group link, the lowest matching variant price, an
 * optional per-variant breakdown, a rotated picture set and an average rating. The filter argument
 * ("-FP1", "-FP2" or "-FP3") controls both which variants set the headline price and which appear
 * in the breakdown. The colleague flag switches between regular and colleague prices, group
 * mappings and discounts. Most values come from separate queries through _db and _discountService
 * issued per product, so cost grows with the number of products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Models;
using Models.User;

namespace ServiceLayer
{
    public partial class TemplateService : ITemplateService
    {
        /// <summary>
        /// Returns an empty list when productDbL has no elements. saleFast set to 0 skips the
        /// per-variant breakdown. orderPicture picks which picture, counted from 1 in Priority
        /// order, becomes the main one, and 0 keeps the first.
        /// </summary>
        public IList<PostModel> ProductFillMultiPic(IList<Product> productDbL, bool colleague, string titleTypeItem,
            HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1",
            int orderPicture = 0)
        {
            IList<PostModel> postL = new List<PostModel>();
            if (productDbL.Any())
            {
                // The user id is resolved once and reused for every discount lookup in the loop.
                int userId = _rolesService.UserId(httpContext);
                foreach (var item in productDbL.Where(c => c.Title != null))
                {
                    // Price starts as an empty string and stays empty unless a priced variant is
                    // found below. Rated starts at 0 and stays there when the product has no
                    // ratings. When the section title is null, the slug is null and SectionLink
                    // ends with "&title=".
                    var modelPost = new PostModel
                    {
                        Category = _db.ProductValues
                            .Where(c => c.ProductId == item.Id && c.ProductSectionFeatures.KeyCategory)
                            .Select(c => c.Value).ToList(),

                        Title = HelperStatic.ReplaceTitleTag(item.Title, titleTypeItem),

                        //دیدگاه
                        Rated = 0,
                        Id = item.Id,

                        Section = item.ProductSection.Title,
                        SectionId = item.ProductSectionId,
                        SectionLink = "/productsection?id=" + item.ProductSectionId + "&title=" +
                                      (item.ProductSection.Title == null
                                          ? null
                                          : Seo.GenerateSlug(item.ProductSection.Title)),
                        //عکس
                        ListPictures = new List<PicturesUserModel>(),
                        Price = "",
                        Discount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount,
                            item.Id),
                        DiscountSend = _discountService.DiscountShopSend(0, 0, userId, colleague),
                    };

                    // The discount factor is looked up only when no product-level discount
                    // applies, so a card carries either Discount or DiscountFactor from this step,
                    // never both.
                    if (modelPost.Discount == null)
                        modelPost.DiscountFactor =
                            _discountService.DiscountFactor(item.Id, userId, colleague);

                    //-------------مسیر ------------
                    if (item.DedicatedPage)
                    {
                        // Products with a dedicated page link straight to it, and the group
                        // lookups below are skipped.
                        modelPost.Link = "/product?id=" + item.Id + "&title=" + item.TitleLink;
                    }
                    else if (!colleague)
                    {
                        // The lowest-Order group whose regular product list holds this product
                        // supplies the link. If no group matches, Link is left unset.
                        var groupProductDb = _db.GroupProduct.OrderBy(c => c.Order)
                            .FirstOrDefault(c => c.ProductIdTemp.Any(e => e.ProductId == item.Id));
                        if (groupProductDb != null)
                            modelPost.Link = HelperStatic.GroupProductLink(groupProductDb.Url, groupProductDb.Id,
                                groupProductDb.TitleEn, groupProductDb.Title);
                    }
                    else
                    {
                        // Colleague views search each group's colleague product list instead, with
                        // the same lowest-Order choice and the same unset Link when nothing
                        // matches.
                        var groupProductDb = _db.GroupProduct.OrderBy(c => c.Order)
                            .FirstOrDefault(c => c.ProductIdTempColleague.Any(e => e.ProductId == item.Id));
                        if (groupProductDb != null)
                            modelPost.Link = HelperStatic.GroupProductLink(groupProductDb.Url, groupProductDb.Id,
                                groupProductDb.TitleEn, groupProductDb.Title);
                    }

                    //------------قیمت--------------
                    DiscountTSProduct summaryPrice = new DiscountTSProduct { Price = 999999999999999999 };
                    // Only products with Status 0 get a headline price. For any other status
                    // summaryPrice keeps its sentinel and Price stays empty.
                    if (item.Status == 0)
                    {
                        // The -FP1/-FP2 branch takes the cheapest shown, active, in-stock variant,
                        // and the -FP3 branch the cheapest shown pre-sale one. With any other
                        // filter value the sentinel price stays and no price is shown.
                        if (filter == "-FP1" || filter == "-FP2")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var pricingC in _db.ProductPricing.Where(c =>
                                             c.ProductId == item.Id && c.Show == true && c.Status == 0 &&
                                             c.Number > 0))
                                {
                                    prices.Add(new DiscountTSProduct
                                    {
                                        Price = pricingC.Pricing,
                                        PriceId = pricingC.Id,
                                    });
                                }

                                // FirstOrDefault returns null when no variant passes the query,
                                // which the null check further down handles.
                                summaryPrice = prices
                                    .OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else if (colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var pricingC in _db.ProductPricing.Where(c =>
                                             c.ProductId == item.Id && c.Show == true && c.Status == 0 &&
                                             c.Number > 0))
                                {
                                    prices.Add(new DiscountTSProduct
                                    {
                                        Price = pricingC.PricingColleague,
                                        PriceId = pricingC.Id,
                                    });
                                }

                                // Same selection as the regular branch, but ranked and reported by
                                // PricingColleague.
                                summaryPrice = prices
                                    .OrderBy(c => c.Price).FirstOrDefault();
                            }
                        }
                        else if (filter == "-FP3")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var pricingC in _db.ProductPricing.Where(c =>
                                             c.ProductId == item.Id && c.Show == true && c.PreSell))
                                {
                                    prices.Add(new DiscountTSProduct
                                    {
                                        Price = pricingC.Pricing,
                                        PriceId = pricingC.Id,
                                    });
                                }

                                // Pre-sale variants are not filtered on stock count or status,
                                // only on Show and PreSell.
                                summaryPrice = prices
                                    .OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else if (colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var pricingC in _db.ProductPricing.Where(c =>
                                             c.ProductId == item.Id && c.Show == true && c.PreSell))
                                {
                                    prices.Add(new DiscountTSProduct
                                    {
                                        Price = pricingC.PricingColleague,
                                        PriceId = pricingC.Id,
                                    });
                                }

                                summaryPrice = prices
                                    .OrderBy(c => c.Price).FirstOrDefault();
                            }
                        }

                        // A price is shown only when a variant was found and its price is not the
                        // sentinel. For example, variants priced 1,200,000 and 950,000 give
                        // summaryPrice 950,000 with that variant's PriceId.
                        if (summaryPrice != null)
                            if (summaryPrice.Price != 999999999999999999)
                            {

                                // The raw price is passed through HelperStatic.RialToTomanFormat
                                // before it is shown.
                                modelPost.Price = HelperStatic.RialToTomanFormat(summaryPrice.Price);
                                if (modelPost.Discount != null)
                                {
                                    // A second, variant-level discount lookup is made with product
                                    // id 0 and the cheapest variant's PriceId, but only when a
                                    // product-level discount exists.
                                    DiscountUserModel priceDiscount =
                                        _discountService.DiscountProduct(userId, colleague,
                                            (int)TypeDiscount.UseDiscount, 0, summaryPrice.PriceId);
                                    if (priceDiscount != null)
                                        modelPost.PriceDiscount = _discountService.ProductDetailsDisplay(
                                            summaryPrice.Price,
                                            priceDiscount);
                                    if (modelPost.PriceDiscount != null)
                                    {
                                        // The discounted end price is shown only when it differs
                                        // from the raw price, so a discount that changes nothing
                                        // adds no second price.
                                        if (summaryPrice.Price != modelPost.PriceDiscount?.PriceEnd)
                                            modelPost.PriceEndDiscount = HelperStatic.RialToTomanFormat(modelPost
                                                .PriceDiscount?.PriceEnd);
                                    }
                                }
                            }
                    }

                    //------------فروشی و مزیدی--------------
                    if (saleFast != 0)
                    {
                        // The breakdown list is created only when saleFast is nonzero, so
                        // otherwise ProductPricing keeps whatever value PostModel gives it by
                        // default.
                        modelPost.ProductPricing =
                            new List<ProductPricingUserModel>();
                        // Whether colleague prices appear in the breakdown depends on the caller's
                        // Colleague role, checked here separately from the colleague parameter.
                        bool inColleagueRole =
                            _rolesService.IsUserInRole("Colleague", httpContext, 0);
                        //ثبت اطلاعات در مدل پست 
                        if (item.Status == 0 || filter == "-FP3")
                        {
                            // Any filter value other than the three handled here leaves the list
                            // empty, so no variants are added. This block reads the product's
                            // loaded ProductPricing collection rather than querying _db.
                            IList<ProductPricing> productPricingL = new List<ProductPricing>();
                            if (filter == "-FP1")
                            {
                                // -FP1 lists every shown variant, including out-of-stock and
                                // inactive ones, ordered by Priority.
                                productPricingL = item.ProductPricing.Where(c => c.Show).OrderBy(c => c.Priority)
                                    .ToList();
                            }
                            else if (filter == "-FP2")
                            {
                                productPricingL = item.ProductPricing.Where(c => c.Show && c.Number >= 1 && c.Status == 0)
                                    .OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP3")
                            {
                                // Pre-sale variants are listed even when the product's own Status
                                // is not 0.
                                productPricingL = item.ProductPricing.Where(c => c.Show && c.PreSell)
                                    .OrderBy(c => c.Priority)
                                    .ToList();
                            }

                            foreach (var productPrice in productPricingL)
                            {
                                // Every listed variant gets id, title, color, pre-sale flag and a
                                // status string.
                                ProductPricingUserModel productPricingUserModel = new ProductPricingUserModel
                                {
                                    Id = productPrice.Id,
                                    Title = productPrice.Title,
                                    Color = productPrice.Color,
                                    PreSell = productPrice.PreSell,
                                    //وضعیت
                                    Status = HelperStatic.StatusReturnString(productPrice.Status),
                                };

                                if (filter == "-FP1" || (filter == "-FP2" && productPrice.Status == 0) ||
                                    filter == "-FP3")
                                {
                                    //تعداد
                                    productPricingUserModel.Number = productPrice.Number;

                                    // The number, regular price and, for users in the Colleague
                                    // role, colleague price are copied.
                                    productPricingUserModel.Pricing =
                                        HelperStatic.RialToTomanFormat(productPrice.Pricing);
                                    if (inColleagueRole)
                                        productPricingUserModel.PricingColleague =
                                            HelperStatic.RialToTomanFormat(productPrice.PricingColleague);

                                    if (modelPost.Discount != null)
                                    {
                                        // The price the discount is applied to follows the
                                        // caller's role, while the discount lookup itself uses the
                                        // colleague parameter.
                                        var pricing = inColleagueRole
                                            ? productPrice.PricingColleague
                                            : productPrice.Pricing;
                                        // Each variant gets its own discount lookup, again gated
                                        // on a product-level discount being present. The discount
                                        // code is copied only when that lookup returns a result.
                                        DiscountUserModel priceDiscount = _discountService.DiscountProduct(userId,
                                            colleague, (int)TypeDiscount.UseDiscount, 0,
                                            productPrice.Id);
                                        if (priceDiscount != null)
                                        {
                                            productPricingUserModel.PriceDiscount = _discountService
                                                .ProductDetailsDisplay(pricing, priceDiscount);
                                            productPricingUserModel.CodeDiscount = priceDiscount.CodeDiscount;
                                        }
                                    }
                                }

                                modelPost.ProductPricing.Add(productPricingUserModel);
                            }
                        }
                    }

                    #region حالت تصاویر

                    // startIndex is the zero-based position of the main picture. Example with 5
                    // pictures: orderPicture 3 gives 2, and orderPicture 9 exceeds the count and
                    // is clamped to 4, the last picture.
                    var startIndex = orderPicture;
                    if (orderPicture > 0)
                    {
                        // Only pictures with a non-null path are counted, the same set the
                        // selections below use. With no such pictures, Math.Max keeps startIndex
                        // at 0.
                        if (orderPicture > _db.ProductPictures.Count(c =>
                                c.ProductId == item.Id && c.Pictures != null))
                        {
                            startIndex = Math.Max(0, _db.ProductPictures.Count(c =>
                                             c.ProductId == item.Id && c.Pictures != null) -
                                         1);
                        }
                        else
                        {
                            startIndex = orderPicture - 1;
                        }
                    }

                    // Pictures are ordered by Priority, and the main one is the picture at
                    // startIndex.
                    var mainPicture = _db.ProductPictures.Where(c =>
                            c.ProductId == item.Id && c.Pictures != null)
                        .OrderBy(c => c.Priority)
                        .Skip(startIndex)
                        .FirstOrDefault();

                    // When the product has no usable picture, the site name and logo stand in so
                    // the card always has an image.
                    if (mainPicture != null)
                    {
                        modelPost.PicturesTitle = mainPicture.Title;
                        modelPost.Pictures = mainPicture.Pictures;
                        modelPost.PicturesWebP = HelperStatic.RenameWebP(mainPicture.Pictures);
                    }
                    else
                    {
                        modelPost.PicturesTitle = GlobalVariables.SiteName;
                        modelPost.Pictures = GlobalVariables.Logo;
                        modelPost.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // The remaining pictures are added in rotated order. First come those after
                    // the main one, then those before it. With 5 pictures and startIndex 2,
                    // ListPictures holds the 4th, 5th, 1st and 2nd.
                    var otherPictures = _db.ProductPictures.Where(c =>
                            c.ProductId == item.Id && c.Pictures != null)
                        .OrderBy(c => c.Priority).Skip(startIndex + 1).ToList();

                    if (otherPictures.Any())
                    {
                        foreach (var picture in otherPictures)
                        {
                            modelPost.ListPictures.Add(new PicturesUserModel
                            {
                                Title = picture.Title,
                                Pictures = picture.Pictures,
                                PicturesWebP = HelperStatic.RenameWebP(picture.Pictures),
                                Video = picture.Video
                            });
                        }
                    }

                    // Take(startIndex) adds the pictures that came before the main one, so
                    // together with the Skip above every picture except the main one appears
                    // exactly once.
                    otherPictures = _db.ProductPictures.Where(c =>
                            c.ProductId == item.Id && c.Pictures != null)
                        .OrderBy(c => c.Priority).Take(startIndex).ToList();
                    if (otherPictures.Any())
                    {
                        foreach (var picture in otherPictures)
                        {
                            modelPost.ListPictures.Add(new PicturesUserModel
                            {
                                Title = picture.Title,
                                Pictures = picture.Pictures,
                                PicturesWebP = HelperStatic.RenameWebP(picture.Pictures),
                                Video = picture.Video
                            });
                        }
                    }

                    #endregion
                    //----------دیدگاه--------------
                    if (_db.ProductRated.Where(c => c.ProductId == item.Id).ToList().Count >
                        0)
                    {
                        // The existence check queries _db, but the sum and count come from the
                        // product's loaded ProductRated collection.
                        var ratingSum = item.ProductRated
                            .Aggregate(0, (current,
                                rating) => current + rating.Ratednumber);
                        // Integer division truncates the average. For example, ratings 4, 5 and 5
                        // sum to 14 and give 14 / 3 = 4.
                        modelPost.Rated = ratingSum / item.ProductRated.Count;
                    }

                    // Each product becomes exactly one card, added in the input order.
                    postL.Add(modelPost);
                }
            }

            return postL;
        }
    }
}
