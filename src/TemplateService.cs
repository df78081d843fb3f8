/*
 * Builds view data for product and content pages from the site database. TemplatePicturesToText
 * loads the ordered pictures and videos of one group product, product or content item.
 * TemplateTextConvert turns that list into HTML boxes that replace numbered markers in a text, so
 * the list order decides which box each marker gets. ProductFillNotPic turns product entities into
 * card models with category values, links, discounts, lowest price and per-variant pricing. For
 * each product it runs several queries on the shared context and asks the discount and roles
 * services about the current user.
 */
using DataLayer;
using Domain;
using Models.User;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Common;
using Microsoft.EntityFrameworkCore;


namespace ServiceLayer
{
    public partial class TemplateService: ITemplateService
    {
        /// <summary>
        /// Shared database context; every query in the methods below runs through it, including
        /// several per product inside ProductFillNotPic's loop.
        /// </summary>
        private readonly DbContextSite _db;
        private readonly IRolesService _rolesService;
        private readonly IDiscountService _discountService;

        /// <summary>
        /// Each dependency is stored and then passed to HelperStatic.CheckArgumentIsNull under its
        /// parameter name.
        /// </summary>
        public TemplateService(DbContextSite db, IRolesService rolesService, IDiscountService discountService)
        {
            _db = db;
            HelperStatic.CheckArgumentIsNull(_db, nameof(db));
            _rolesService = rolesService;
            HelperStatic.CheckArgumentIsNull(_rolesService, nameof(rolesService));
            _discountService = discountService;
            HelperStatic.CheckArgumentIsNull(_discountService, nameof(discountService));
        }

        /// <summary>
        /// Only the first nonzero id among gId, pId and cId is used, in that order: gId=0, pId=5,
        /// cId=9 loads product 5's pictures. When all of them are zero, an empty list is returned
        /// without any query. Rows with neither a picture nor a video are dropped, and the rest are
        /// ordered by Priority, so list positions line up with the [picN] markers.
        /// </summary>
        public IList<TemplatePicturesModel> TemplatePicturesToText(int gId = 0, int pId = 0, int cId = 0, int tId = 0)
        {
            IQueryable<TemplatePicturesModel> pictures;
            if (gId != 0)
                pictures = _db.GroupProductPictures.Where(c => c.GroupProductId == gId && (c.Pictures != null || c.Video != null)).OrderBy(c => c.Priority)
                    .Select(c => new TemplatePicturesModel { Title = c.Title, Pictures = c.Pictures, Video = c.Video });
            else if (pId != 0)
                pictures = _db.ProductPictures.Where(c => c.ProductId == pId && (c.Pictures != null || c.Video != null)).OrderBy(c => c.Priority)
                    .Select(c => new TemplatePicturesModel { Title = c.Title, Pictures = c.Pictures, Video = c.Video });
            else if (cId != 0)
                pictures = _db.ContentPictures.Where(c => c.ContentId == cId && (c.Pictures != null || c.Video != null)).OrderBy(c => c.Priority)
                    .Select(c => new TemplatePicturesModel { Title = c.Title, Pictures = c.Pictures, Video = c.Video });
            else
                return new List<TemplatePicturesModel>();
            // The query runs here. PicturesWebP is then filled in memory from each Pictures value
            // via HelperStatic.RenameWebP, including for entries that carry a video.
            var model = pictures.ToList();
            foreach (var picture in model)
                picture.PicturesWebP = HelperStatic.RenameWebP(picture.Pictures);
            return model;
        }

        /// <summary>
        /// Each marker [pic1], [pic2]... in the text becomes the picture of that place in the list,
        /// in a box of the styleClassBox class.
        /// </summary>
        public string TemplateTextConvert(string text, IList<TemplatePicturesModel> templatePictures, string styleClassBox)
        {
            // The marker number is the index plus one: entry 0 replaces [pic1] and entry 2
            // replaces [pic3]. Every occurrence of a marker is replaced. Markers with a number
            // beyond the list count stay in the text unchanged.
            for (int i = 0; i < templatePictures.Count; i++)
            {
                var picture = templatePictures[i];
                // The title is HTML-encoded before it goes into the title or alt attribute.
                var title = System.Net.WebUtility.HtmlEncode(picture.Title);
                // When an entry has both a video and a picture, the video box is used. A picture
                // box offers the WebP file as a source, with the original file in the img as
                // fallback.
                var box = picture.Video != null
                    ? $"<div class='{styleClassBox}'><video controls src='{picture.Video}' title='{title}'></video></div>"
                    : $"<div class='{styleClassBox}'><picture><source srcset='{picture.PicturesWebP}' type='image/webp'><img src='{picture.Pictures}' alt='{title}'></picture></div>";
                // A null text stays null through the null-conditional call while the loop runs
                // over the remaining entries.
                text = text?.Replace($"[pic{i + 1}]", box);
            }

            return text;
        }

        /// <summary>
        /// Returns one card per product whose Title is not null, in input order. colleague selects
        /// the colleague price column and the colleague group table. saleFast other than 0 adds the
        /// variant list. filter decides which pricing rows count. Passing an empty list returns an
        /// empty list.
        /// </summary>
        public IList<PostModel> ProductFillNotPic(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext? httpContext = null,int saleFast = 1,string filter = "-FP1")
        {
            IList<PostModel> productList = new List<PostModel>();

            if (productDbL.Any())
            {
                // The user id is resolved once and reused for every discount lookup in the loop.
                var userId = _rolesService.UserId(httpContext);
                foreach (var item in productDbL.Where(c => c.Title != null))
                {
                    // Category holds the values of this product's features whose section feature
                    // is flagged KeyCategory, so it costs one query per product. When the section
                    // title is null, SectionLink ends with an empty title parameter. Price starts
                    // as an empty string and stays so when no price is found.
                    var model = new PostModel()
                    {
                        Category = _db.ProductValues.Where(c => c.ProductId == item.Id && c.ProductSectionFeatures.KeyCategory == true).Select(c => c.Value).ToList(),
                        Title = HelperStatic.ReplaceTitleTag(item.Title, titleTypeItem,"fOne fs-15"),
                        Rated = 0,
                        Id = item.Id,
                        Section = item.ProductSection.Title,
                        SectionId = item.ProductSectionId,
                        SectionLink = "/productsection?id=" + item.ProductSectionId + "&title=" + (item.ProductSection.Title == null ? null : Common.Seo.GenerateSlug(item.ProductSection.Title)),
                        Price = "",
                        Discount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, item.Id),
                        DiscountSend = _discountService.DiscountShopSend(0, 0, userId, colleague)

                    };
                    // DiscountFactor is fetched only when no product-level discount applies.
                    if (model.Discount == null)
                    {
                        model.DiscountFactor = _discountService.DiscountFactor(item.Id, userId, colleague);
                    }
                    // Products with a dedicated page link to it directly. Other products link to
                    // the lowest-Order group product listing them, in ProductIdTemp or, for
                    // colleagues, in ProductIdTempColleague. If no such group exists, Link stays
                    // unset.
                    if (item.DedicatedPage == true)
                    {
                        model.Link = "/product?id=" + item.Id + "&title=" + item.TitleLink;
                    }
                    else
                    {
                        if (!colleague)
                        {
                            var groupProduct = _db.GroupProduct.OrderBy(c => c.Order)
                                .FirstOrDefault(c => c.ProductIdTemp.Any(e => e.ProductId == item.Id));
                            if (groupProduct != null)
                            {
                                model.Link = HelperStatic.GroupProductLink(groupProduct.Url,
                                    groupProduct.Id, groupProduct.TitleEn, groupProduct.Title);
                            }
                        }
                        else
                        {
                            var groupProduct = _db.GroupProduct.OrderBy(c => c.Order)
                                .FirstOrDefault(c =>
                                    c.ProductIdTempColleague.Any(e => e.ProductId == item.Id));
                            if (groupProduct != null)
                            {
                                model.Link = HelperStatic.GroupProductLink(groupProduct.Url,
                                    groupProduct.Id, groupProduct.TitleEn, groupProduct.Title);
                            }
                        }
                    }
                    // Seeds the lowest price with a sentinel. If filter is none of -FP1, -FP2 or
                    // -FP3, this value survives and the check below leaves Price empty.
                    DiscountTSProduct? discountTsProduct = new DiscountTSProduct()
                    {
                        Price = 999999999999999999L
                    };
                    // The lowest price is computed only for products with Status 0. Under -FP1 or
                    // -FP2, a row must be shown, have status 0 and have Number above zero. Under
                    // -FP3, a row must be shown and on pre-sale, with no stock or status check.
                    // Colleagues are priced by PricingColleague.
                    if (item.Status == 0)
                    {
                        if (filter == "-FP1" || filter == "-FP2")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> discountTsProductL = new List<DiscountTSProduct>();
                                foreach (var productPrice in _db.ProductPricing.Where(c => c.ProductId == item.Id
                                                && c.Show == true
                                                && c.Status == 0
                                                && c.Number > 0))
                                {
                                    discountTsProductL.Add(new DiscountTSProduct()
                                    {
                                        Price = productPrice.Pricing,
                                        PriceId = productPrice.Id
                                    });
                                }

                                // OrderBy is stable, so ties keep query order: prices 500, 300,
                                // 300 pick the first 300 row, and its PriceId is used for the
                                // discount lookup below.
                                discountTsProduct = discountTsProductL.OrderBy(c => c.Price)
                                    .FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> discountTsProductL = new List<DiscountTSProduct>();
                                foreach (var productPrice in _db.ProductPricing.Where(c => c.ProductId == item.Id
                                                && c.Show == true
                                                && c.Status == 0
                                                && c.Number > 0))
                                {
                                    discountTsProductL.Add(new DiscountTSProduct()
                                    {
                                        Price = productPrice.PricingColleague,
                                        PriceId = productPrice.Id
                                    });
                                }

                                discountTsProduct = discountTsProductL.OrderBy(c => c.Price)
                                    .FirstOrDefault();
                            }
                        }
                        else if (filter == "-FP3")
                        {
                            if (!colleague)
                            {
                                IList<DiscountTSProduct> discountTsProductL = new List<DiscountTSProduct>();
                                foreach (var productPrice in _db.ProductPricing.Where(c => c.ProductId == item.Id
                                                && c.Show == true
                                                && c.PreSell))
                                {
                                    discountTsProductL.Add(new DiscountTSProduct()
                                    {
                                        Price = productPrice.Pricing,
                                        PriceId = productPrice.Id
                                    });
                                }

                                discountTsProduct = discountTsProductL.OrderBy(c => c.Price).FirstOrDefault();
                            }
                            else
                            {
                                IList<DiscountTSProduct> discountTsProductL = new List<DiscountTSProduct>();
                                foreach (var productPrice in _db.ProductPricing.Where(c => c.ProductId == item.Id
                                                && c.Show == true
                                                && c.PreSell))
                                {
                                    discountTsProductL.Add(new DiscountTSProduct()
                                    {
                                        Price = productPrice.PricingColleague,
                                        PriceId = productPrice.Id
                                    });
                                }

                                discountTsProduct = discountTsProductL.OrderBy(c => c.Price).FirstOrDefault();
                            }

                        }


                        // The lowest price is null when no pricing row is shown, has status 0 and
                        // has Number above zero (under -FP3: is shown and pre-sale). Both null and
                        // the untouched sentinel mean no price is shown.
                        if (discountTsProduct != null && discountTsProduct.Price != 999999999999999999L)
                        {
                            // The stored price is passed through HelperStatic.RialToTomanFormat
                            // for display.
                            model.Price = HelperStatic.RialToTomanFormat(discountTsProduct.Price);
                            if (model.Discount != null)
                            {
                                // This second lookup passes product id 0 and the cheapest row's
                                // PriceId, so it asks for a discount on that variant. It runs only
                                // when a product-level discount was found above.
                                var priceDiscount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount,
                                    0, discountTsProduct.PriceId);
                                if (priceDiscount != null)
                                {
                                    model.PriceDiscount = _discountService.ProductDetailsDisplay(
                                        discountTsProduct.Price, priceDiscount);
                                }

                                // PriceEndDiscount is set only when the discount changes the
                                // price. An end price equal to the base price shows no second
                                // figure.
                                if (model.PriceDiscount != null &&
                                    discountTsProduct.Price != model.PriceDiscount?.PriceEnd)
                                {
                                    model.PriceEndDiscount = model.PriceDiscount == null
                                        ? null
                                        : HelperStatic.RialToTomanFormat(model.PriceDiscount.PriceEnd);
                                }
                            }
                        }
                    }

                    // With saleFast 0, ProductPricing stays null. The role check here is separate
                    // from the colleague parameter: it decides whether colleague prices are shown
                    // and which price is discounted.
                    if (saleFast != 0)
                    {
                        model.ProductPricing = new List<ProductPricingUserModel>();
                        bool inColleagueRole = _rolesService.IsUserInRole("Colleague", httpContext);
                        // Variants are listed for Status 0 products, or for any product under
                        // -FP3. Any other filter value leaves the list empty but not null.
                        if (item.Status == 0 || filter == "-FP3")
                        {
                            IList<ProductPricing> productPricingL = new List<ProductPricing>();
                            if (filter == "-FP1")
                            {
                                // -FP1 lists every shown variant, even those out of stock or not
                                // at status 0.
                                productPricingL = item.ProductPricing.Where(c => c.Show).OrderBy(c => c.Priority).ToList();
                            }
                            else if(filter == "-FP2")
                            {
                                productPricingL = item.ProductPricing.Where(c => c.Show && c.Number >= 1 && c.Status == 0).OrderBy(c => c.Priority).ToList();
                            }
                            else if (filter == "-FP3")
                            {
                                productPricingL = item.ProductPricing.Where(c => c.Show && c.PreSell == true).OrderBy(c => c.Priority).ToList();
                            }
                            foreach (var productPrice in productPricingL)
                            {
                                var productPricingUserModel = new ProductPricingUserModel()
                                {
                                    Id = productPrice.Id,
                                    Title = productPrice.Title,
                                    Color = productPrice.Color,
                                    PreSell = productPrice.PreSell,
                                    Status = HelperStatic.StatusReturnString(productPrice.Status)
                                };
                                // -FP2 rows were already filtered to Status 0 and -FP1 and -FP3
                                // pass directly, so every listed variant gets its stock count and
                                // prices here.
                                if (filter == "-FP1" || (filter == "-FP2" && productPrice.Status == 0) || filter == "-FP3")
                                {
                                    productPricingUserModel.Number = productPrice.Number;
                                    productPricingUserModel.Pricing = HelperStatic.RialToTomanFormat(productPrice.Pricing);

                                    if (inColleagueRole)
                                    {
                                        productPricingUserModel.PricingColleague =
                                            HelperStatic.RialToTomanFormat(productPrice.PricingColleague);
                                    }

                                    if (model.Discount != null)
                                    {
                                        // The price to discount follows the user's role, while the
                                        // discount lookup itself uses the colleague parameter and
                                        // the variant id with product id 0.
                                        var pricing = inColleagueRole == false ? productPrice.Pricing : productPrice.PricingColleague;
                                        var variantDiscount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, 0,
                                            productPrice.Id);
                                        if (variantDiscount != null)
                                        {
                                            productPricingUserModel.PriceDiscount =
                                                _discountService.ProductDetailsDisplay(pricing, variantDiscount);
                                        }
                                    }
                                }

                                model.ProductPricing.Add(productPricingUserModel);
                            }
                        }
                    }

                
                    // Whether a rating exists is decided by a database count. The average is then
                    // taken over the product's loaded ProductRated collection with integer
                    // division: ratings 5, 4, 4 give 13 / 3 = 4.
                    if (_db.ProductRated.Where(c=>c.ProductId == item.Id).ToList().Count>0)
                    {
                        var ratingSum = item.ProductRated.Aggregate(0, (current, rating) => current + rating.Ratednumber);
                        model.Rated = ratingSum / item.ProductRated.Count;
                    }
                    // A card is added even when it has no price or link.
                    productList.Add(model);
                }
            }
            return productList;
        }

    }
}
