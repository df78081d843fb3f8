/*
 * Builds one listing card per titled product for a product grid, returning them in input order.
 * Each card gets key-category values, discounts, a link, a cheapest price chosen by the filter
 * code, optional per-variant pricing rows when saleFast is non-zero, one picture chosen by
 * position, and an average rating. The user id is resolved once and shared by every discount call.
 * Each product triggers its own database queries, so the cost grows with the size of the list.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Models;
using Common;
using Models.User;
namespace ServiceLayer
{
    public partial class TemplateService : ITemplateService
    {
        public IList<PostModel> ProductFillSinglePic(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0)
        {
            IList<PostModel> model = new List<PostModel>();
            // An empty input list returns an empty result without resolving the user or touching
            // the database.
            if (productDbL.Any())
            {
                // Resolved once here; every discount lookup below reuses this id for all products.
                var userId = _rolesService.UserId(httpContext);
                // Products without a title are skipped, so the result can hold fewer cards than
                // the input.
                foreach (var item in productDbL.Where(c => c.Title != null))
                {
                    // Only feature values whose section feature is flagged KeyCategory become the
                    // card's categories.
                    List<string> categories = [.. _db.ProductValues.Where(c => c.ProductId == item.Id && c.ProductSectionFeatures.KeyCategory).Select(c => c.Value)];
                    // Price starts as an empty string, so a card with no eligible variant shows no
                    // price. item.ProductSection must be loaded here, because its Title is read
                    // directly. A null section title leaves the slug part of SectionLink empty.
                    PostModel postModel = new PostModel
                    {
                        Category = categories,
                        Title = HelperStatic.ReplaceTitleTag(item.Title,titleTypeItem,"fOne fs-15",""),
                        Rated = 0,
                        Id = item.Id,
                        Section = item.ProductSection.Title,
                        SectionId = item.ProductSectionId,
                        SectionLink = "/productsection?id=" + item.ProductSectionId + "&title=" + (item.ProductSection.Title == null ? null : Seo.GenerateSlug(item.ProductSection.Title)),
                        Price = "",
                        Discount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, item.Id),
                        DiscountSend = _discountService.DiscountShopSend(0, 0, userId, colleague),
                    };
                    // The discount factor is fetched only when no direct product discount applies.
                    if (postModel.Discount == null)
                    {
                        postModel.DiscountFactor = _discountService.DiscountFactor(item.Id, userId, colleague);
                    }

                    // A dedicated page links straight to the product. Otherwise the link comes
                    // from the lowest-Order group that lists this product, using the colleague
                    // list for colleagues. If no group matches, Link stays unset.
                    if (item.DedicatedPage)
                    {
                        postModel.Link = "/product?id=" + item.Id + "&title=" + item.TitleLink;
                    }
                    else
                    {
                        if (!colleague)
                        {
                            var groupProduct = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c => c.ProductIdTemp.Any(e => e.ProductId == item.Id));
                            if (groupProduct != null)
                                postModel.Link = HelperStatic.GroupProductLink(groupProduct.Url, groupProduct.Id, groupProduct.TitleEn, groupProduct.Title);
                        }
                        else
                        {
                            var groupProduct = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c => c.ProductIdTempColleague.Any(e => e.ProductId == item.Id));
                            if (groupProduct != null)
                                postModel.Link = HelperStatic.GroupProductLink(groupProduct.Url, groupProduct.Id, groupProduct.TitleEn, groupProduct.Title);
                        }
                    }
                    // The sentinel stays in place when the filter is none of -FP1, -FP2 or -FP3,
                    // so no price is shown. FirstOrDefault on an empty variant list sets lowestPrice to
                    // null instead. The check before the price is set covers both cases.
                    var lowestPrice = new DiscountTSProduct { Price = 999999999999999999 };

                    // Only products with status 0 get a cheapest price. The list considers
                    // variants that are shown, have status 0 and have a stock number above zero,
                    // or under -FP3 the shown pre-sale ones.
                    if (item.Status == 0)
                    {
                        // -FP1 and -FP2 share the same price query. They differ only in which
                        // variant rows are built further down.
                        if (filter == "-FP1" || filter == "-FP2")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var price in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.Status == 0 && c.Number >0))
                                {
                                    prices.Add(new DiscountTSProduct { Price = price.Pricing, PriceId = price.Id });
                                }
                                // FirstOrDefault returns null when no variant qualifies, which the
                                // check before the price is set catches.
                                lowestPrice = prices.OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var price in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.Status == 0 && c.Number > 0))
                                {
                                    prices.Add(new DiscountTSProduct { Price = price.PricingColleague, PriceId = price.Id });
                                }
                                lowestPrice = prices.OrderBy(c => c.Price).FirstOrDefault();
                            }


                        }
                        else if (filter == "-FP3")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var price in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.PreSell))
                                {
                                    prices.Add(new DiscountTSProduct { Price = price.Pricing, PriceId = price.Id });
                                }
                                lowestPrice = prices.OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> prices = new List<DiscountTSProduct>();
                                foreach (var price in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.PreSell))
                                {
                                    prices.Add(new DiscountTSProduct { Price = price.PricingColleague, PriceId = price.Id });
                                }
                                lowestPrice = prices.OrderBy(c => c.Price).FirstOrDefault();
                            }
                        }

                        // For example, eligible variants priced 500000 and 300000 give 300000,
                        // which is formatted into Price.
                        if (lowestPrice != null && lowestPrice.Price != 999999999999999999)
                        {
                            postModel.Price = HelperStatic.RialToTomanFormat(lowestPrice.Price);
                            if (postModel.Discount != null)
                            {
                                // The discount is looked up again by the cheapest variant's id,
                                // with product id 0, so the discounted price reflects that exact
                                // variant.
                                var priceDiscount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, 0, lowestPrice.PriceId);
                                if (priceDiscount!=null)
                                    postModel.PriceDiscount = _discountService.ProductDetailsDisplay(lowestPrice.Price, priceDiscount, 1, false);
                                // PriceEndDiscount is set only when the discounted end price
                                // differs from the list price, so a zero-effect discount shows no
                                // second price.
                                if(postModel.PriceDiscount!=null)
                                if (lowestPrice.Price != postModel.PriceDiscount?.PriceEnd)
                                {
                                    postModel.PriceEndDiscount = postModel.PriceDiscount == null ? null : HelperStatic.RialToTomanFormat(postModel.PriceDiscount.PriceEnd);
                                }
                            }
                        }

                    }

                    // A saleFast value of 0 skips variant rows entirely, and ProductPricing stays
                    // null in that case.
                    if (saleFast != 0)
                    {
                        postModel.ProductPricing = new List<ProductPricingUserModel>();
                        
                        
                        // This role check is separate from the colleague parameter. It decides
                        // whether PricingColleague is filled and which base price the row discount
                        // uses, while colleague is still what gets passed to the discount service.
                        var colleagueUser = _rolesService.IsUserInRole("Colleague", httpContext);
                        // Under -FP3, pre-sale variants are listed even when the product's own
                        // status is not 0.
                        if (item.Status == 0 || filter == "-FP3")
                        {
                            IList<ProductPricing> productPricing = new List<ProductPricing>();
                            // These lists come from the product's loaded ProductPricing
                            // collection, not from a fresh query, and are ordered by Priority. Any
                            // other filter value leaves the list empty, so the card gets an empty
                            // row list.
                            if (filter == "-FP1")
                            {
                                productPricing = item.ProductPricing.Where(c => c.Show).OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP2")
                            {
                                productPricing = item.ProductPricing.Where(c => c.Show && c.Number >=1 && c.Status == 0).OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP3")
                            {
                                productPricing = item.ProductPricing.Where(c => c.Show && c.PreSell).OrderBy(c=>c.Priority).ToList();
                            }
                            
                            foreach (var productPrice in productPricing)
                            {
                                var productPricingUserModel = new ProductPricingUserModel()
                                {
                                    Id = productPrice.Id,
                                    Title = productPrice.Title,
                                    Color = productPrice.Color,
                                    PreSell = productPrice.PreSell,
                                    Status = Common.HelperStatic.StatusReturnString(productPrice.Status),
                                };
                                // Only rows passing this check receive stock count, prices and
                                // discount. The others keep just their id, title, color, pre-sale
                                // flag and status text.
                                if (filter == "-FP1" || (filter == "-FP2" && productPrice.Status == 0) || filter == "-FP3")
                                { 
                                    productPricingUserModel.Number = productPrice.Number;
                                    productPricingUserModel.Pricing = HelperStatic.RialToTomanFormat(productPrice.Pricing);
                                    if (colleagueUser)
                                    {
                                        productPricingUserModel.PricingColleague = HelperStatic.RialToTomanFormat(productPrice.PricingColleague);
                                    }


                                    if (postModel.Discount != null)
                                    {
                                        // Colleague-role users have their discount computed on the
                                        // colleague price. Everyone else uses the regular price.
                                        var pricing = !colleagueUser ? productPrice.Pricing : productPrice.PricingColleague;
                                        var priceDiscount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, 0, productPrice.Id);
                                        if (priceDiscount != null)
                                            productPricingUserModel.PriceDiscount = _discountService.ProductDetailsDisplay(pricing, priceDiscount, 1, false);
                                    }
                                }
                                postModel.ProductPricing.Add(productPricingUserModel);

                            }
                        }
                    }

                    // A requested position past the end is clamped to the last picture. For
                    // example, orderPicture 5 with 3 pictures gives index 2. With no pictures,
                    // Max(0, -1) gives 0, and the lookup below finds nothing.
                    var pictureOrder = orderPicture;
                    if (orderPicture > 0)
                        if (orderPicture >= _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null))
                            pictureOrder = Math.Max(0, _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null) - 1);
                    // Pictures with null content are excluded both from the count and from the
                    // ordered lookup, so the clamp and the skip use the same set.
                    var picture = _db.ProductPictures.Where(c => c.ProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(pictureOrder).FirstOrDefault();
  
                    if (picture != null)
                    {
                        postModel.PicturesTitle = picture.Title;
                        postModel.Pictures = picture.Pictures;
                        postModel.PicturesWebP = HelperStatic.RenameWebP(picture.Pictures);
                    }
                    else
                    {
                        // With no usable picture, the site name and logo stand in so the card
                        // always has an image.
                        postModel.PicturesTitle = GlobalVariables.SiteName;
                        postModel.Pictures = GlobalVariables.Logo;
                        postModel.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // The database count decides whether rated rows exist. The average itself is
                    // taken from the product's loaded ProductRated collection.
                    if (_db.ProductRated.Where(c => c.ProductId == item.Id).ToList().Count > 0)
                    {
                        var rate = item.ProductRated.Aggregate(0, (current, rating) => current + rating.Ratednumber);
                        // Integer division truncates, so ratings 4 and 5 give 9 / 2 = 4. Without
                        // ratings, Rated keeps its initial 0.
                        postModel.Rated = rate / item.ProductRated.Count;
                    }
                    model.Add(postModel);
                }

            }

            // Cards appear in the same order as the titled products in the input.
            return model;
        }

    }
}
