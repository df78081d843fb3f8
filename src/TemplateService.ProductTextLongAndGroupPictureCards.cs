/*
 * Builds the PostModel card lists that templates render, one card per product or group product
 * whose Title is set; input order is kept and an empty input gives an empty list.
 * ProductFillTextLong combines text, a section link, discount data from _discountService, a
 * lowest-price summary, optional per-variant pricing, one picture and an average rating, all read
 * through _db per product. The three group product methods share the link, title and rating steps
 * and differ only in pictures: none, one chosen picture, or a chosen picture plus the rest in
 * rotated order. The picture and rating steps are repeated in each method, so a change to one copy
 * usually belongs in the others.
 */
using Domain;
using Microsoft.AspNetCore.Http;
using DataLayer;
using Models.User;
using Models;
using Common;
using static Common.GlobalVariables;
using static Common.Seo;
using static Common.HelperStatic;
using Microsoft.EntityFrameworkCore;


namespace ServiceLayer;

public partial class TemplateService : ITemplateService
{
	/// <summary>
	/// filter decides which variants count: -FP1 and -FP2 price from visible, active variants with
	/// stock, and -FP3 from visible presale ones; any other value leaves Price empty and the
	/// variant list empty. colleague switches the summary price to PricingColleague and group links
	/// to the colleague product sets. saleFast of 0 skips the variant list, and orderPicture is a
	/// zero-based picture position clamped to the last picture.
	/// </summary>
	public IList<PostModel> ProductFillTextLong(IList<Product> productDbL, bool colleague, string titleTypeItem,
	HttpContext? httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0)
	{
		IList<PostModel> postL = new List<PostModel>();
		if (productDbL.Any())
		{
			// userId is resolved once and reused by every discount lookup in the loop.
			int userId = _rolesService.UserId(httpContext);

			foreach (var item in productDbL.Where(c=>c.Title != null))
			{
				// Category collects the values of features flagged KeyCategory. In SectionLink a
				// null section title leaves the title parameter empty, since concatenating null
				// adds nothing. Price starts as an empty string and is replaced only once a priced
				// variant is found below.
				PostModel localPostModel = new()
				{
					Category = _db.ProductValues.Where(c=>c.ProductId == item.Id && c.ProductSectionFeatures.KeyCategory)
				.Select(c=>c.Value).ToList(),
					Details = RemoveImgText(TextPostReplace(item.Text)),
				Title = ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15"),
				Rated = 0, Id = item.Id, Section = item.ProductSection.Title, SectionId = item.ProductSectionId, SectionLink = "/productsection?id=" + item.ProductSectionId + "&title=" + (item.ProductSection.Title == null ? null : GenerateSlug(item.ProductSection.Title)),Price = ""};


				// Discount is the product-level discount; when it is null no variant discount
				// prices are computed further down and DiscountFactor is fetched instead.
				localPostModel.Discount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, item.Id);
				//دریافت مقدار ارسال
				localPostModel.DiscountSend = _discountService.DiscountShopSend(0, 0, userId, colleague);

				//دریافت تخفیف من باب موارد دیگر

				if (localPostModel.Discount == null)
				{
					localPostModel.DiscountFactor = _discountService.DiscountFactor(item.Id, userId, colleague);
				}

				// A product with its own page links there; otherwise it links to the first group
				// product by Order whose product set (ProductIdTemp, or ProductIdTempColleague for
				// colleagues) contains it. With no such group, Link is left unset.
				if (item.DedicatedPage)
				{
					localPostModel.Link = $"/product?id={item.Id.ToString()}&title=" + item.TitleLink;
				}
				else
				{
					if (!colleague)
					{
						var groupProduct = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c =>
						c.ProductIdTemp.Any(e => e.ProductId == item.Id));
						if (groupProduct != null)
						{
							localPostModel.Link = GroupProductLink(groupProduct.Url, groupProduct.Id,
								groupProduct.TitleEn, groupProduct.Title);
						}
					}
					else
					{

						var groupProduct = _db.GroupProduct.OrderBy(c => c.Order).FirstOrDefault(c =>
						c.ProductIdTempColleague.Any(e => e.ProductId == item.Id));
						if (groupProduct != null)
						{
							localPostModel.Link = GroupProductLink(groupProduct.Url, groupProduct.Id,
								groupProduct.TitleEn, groupProduct.Title);
						}
					}
				}

				// Starts at a sentinel far above any real price. It survives when Status is not 0
				// or filter matches no branch, and the check below treats it as no price.
				var productPricingMin = new DiscountTSProduct() { Price = 999999999999999999 };
				if (item.Status == 0)
				{

					if (filter == "-FP1" || filter == "-FP2")
					{
						if (!colleague)
						{
							IList<DiscountTSProduct> productPricing = new List<DiscountTSProduct>();
							// Lowest retail price among visible, active variants with stock;
							// PriceId keeps the variant so its own discount can be looked up
							// afterwards.
							foreach (var productPricingValue in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.Status == 0 && c.Number > 0))
							{
								productPricing.Add(new DiscountTSProduct() { Price = productPricingValue.Pricing, PriceId = productPricingValue.Id });
							}
							productPricingMin = productPricing.OrderBy(c => c.Price).FirstOrDefault();
						}
						else
						{
							IList<DiscountTSProduct> productPricing = new List<DiscountTSProduct>();
							foreach (var productPricingValue in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.Status == 0 && c.Number > 0))
							{
								productPricing.Add(new DiscountTSProduct() { Price = productPricingValue.PricingColleague, PriceId = productPricingValue.Id });
							}
							productPricingMin = productPricing.OrderBy(c => c.Price).FirstOrDefault();
						}
					}
					else if (filter == "-FP3")
					{
						if (!colleague)
						{
							IList<DiscountTSProduct> productPricing = new List<DiscountTSProduct>();
							// Presale variants are taken without any stock or Status check.
							foreach (var productPricingValue in
								_db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.PreSell))
							{
								productPricing.Add(new DiscountTSProduct
								{
									Price = productPricingValue.Pricing,
									PriceId = productPricingValue.Id
								});
							}
							productPricingMin = productPricing.OrderBy(c => c.Price).FirstOrDefault();
						}
						else
						{
							IList<DiscountTSProduct> productPricing = new List<DiscountTSProduct>();
							foreach (var productPricingValue in _db.ProductPricing.Where(c => c.ProductId == item.Id && c.Show == true && c.PreSell))
							{
								productPricing.Add(new DiscountTSProduct() { Price = productPricingValue.PricingColleague, PriceId = productPricingValue.Id });
							}
							productPricingMin = productPricing.OrderBy(c => c.Price).FirstOrDefault();
						}
					}
					
					// A price is shown only when an in-stock, visible, active variant exists, or
					// under -FP3 a visible presale one.
					// Otherwise Price stays an empty string and no discount prices are set.
					if (productPricingMin != null && productPricingMin.Price != 999999999999999999)
					{
						localPostModel.Price = RialToTomanFormat(productPricingMin.Price);
						if (localPostModel.Discount != null)
						{
							// The discount is queried again for the cheapest variant by its
							// PriceId, with product id 0, and applied to that variant's price.
							var priceDiscount =
							_discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, 0, productPricingMin.PriceId);
							if (priceDiscount != null)
							{
								localPostModel.PriceDiscount = _discountService.ProductDetailsDisplay(productPricingMin.Price, priceDiscount, 1, false);
							}

							if (localPostModel.PriceDiscount != null)
							{
								// PriceEndDiscount is set only when the end price differs from the
								// base price, so an unchanged price is not shown twice.
								if (productPricingMin.Price != localPostModel.PriceDiscount?.PriceEnd)
								{
									localPostModel.PriceEndDiscount = RialToTomanFormat(localPostModel.PriceDiscount.PriceEnd);
								}
							}
						}
					}

				}

				// Variant rows are built only when saleFast is non-zero. roleColleague comes from
				// the user's role rather than the colleague argument; it decides whether colleague
				// prices are shown and used for discounts, while the discount lookup itself still
				// receives colleague.
				if (saleFast != 0)
				{
					localPostModel.ProductPricing = new List<ProductPricingUserModel>();
					var roleColleague = _rolesService.IsUserInRole("Colleague", httpContext, 0);
					// Unlike the price summary, -FP3 lists presale variants even when the product
					// Status is not 0.
					if (item.Status == 0 || filter == "-FP3")
					{
						IList<ProductPricing> productPricingL = new List<ProductPricing>();
						// -FP1 lists every visible variant, including inactive or out-of-stock
						// ones, -FP2 only visible active ones with stock, -FP3 visible presale
						// ones, each ordered by Priority. These read the loaded
						// item.ProductPricing collection rather than querying _db.
						if (filter == "-FP1")
						{
							productPricingL = item.ProductPricing.Where(c => c.Show).OrderBy(c => c.Priority).ToList();
						}
						else if (filter == "-FP2")
						{
							productPricingL = item.ProductPricing.Where(c => c.Show && c.Number >= 1 && c.Status == 0).OrderBy(c => c.Priority).ToList();
						}
						else if (filter == "-FP3")
						{
							productPricingL = item.ProductPricing.Where(c => c.Show && c.PreSell).OrderBy(c => c.Priority).ToList();
						}

						foreach (var productPrice in productPricingL)
						{
							var productPricingUserModel = new ProductPricingUserModel
							{
								Id = productPrice.Id,
								Title = productPrice.Title,
								Color = productPrice.Color,
								PreSell = productPrice.PreSell,
								Status = StatusReturnString(productPrice.Status)
							};
							if (filter == "-FP1" || (filter == "-FP2" && productPrice.Status == 0) || filter == "-FP3")
							{
								productPricingUserModel.Number = productPrice.Number;
								productPricingUserModel.Pricing = RialToTomanFormat(productPrice.Pricing);
								if (roleColleague)
								{
									productPricingUserModel.PricingColleague = RialToTomanFormat(productPrice.PricingColleague);
								}

								if (localPostModel.Discount != null)
								{
									// The discounted figure starts from the retail or colleague
									// price according to roleColleague, and the discount is looked
									// up by variant id with product id 0.
									long pricing;
									if (!roleColleague)
									{
										pricing = productPrice.Pricing;
									}
									else
									{
										pricing = productPrice.PricingColleague;
									}

									var priceDiscount = _discountService.DiscountProduct(userId, colleague, (int)TypeDiscount.UseDiscount, 0, productPrice.Id);
									if (priceDiscount != null)
									{
										productPricingUserModel.PriceDiscount = _discountService.ProductDetailsDisplay(pricing, priceDiscount, 1, false);
									}
								}
							}
							localPostModel.ProductPricing.Add(productPricingUserModel);
						}
					}
				}

				// A positive orderPicture is clamped to the last picture that has a file: with 3
				// pictures, 1 selects the second by Priority and 5 selects the third. With no
				// pictures the index becomes 0, nothing is found and the site logo is used.
				var pictureIndex = orderPicture;
				if (orderPicture > 0)
				{
					pictureIndex = orderPicture >= _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null)
					? Math.Max(0, _db.ProductPictures.Count(c => c.ProductId == item.Id && c.Pictures != null) - 1)
					: orderPicture;
				}

				var productPictures = _db.ProductPictures.Where(c => c.ProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(pictureIndex).FirstOrDefault();
				if (productPictures != null)
				{
					localPostModel.PicturesTitle = productPictures.Title;
					localPostModel.Pictures = productPictures.Pictures;
					localPostModel.PicturesWebP = RenameWebP(productPictures.Pictures);
				}
				else
				{
					localPostModel.PicturesTitle = GlobalVariables.SiteName;
					localPostModel.Pictures = GlobalVariables.Logo;
					localPostModel.PicturesWebP = GlobalVariables.LogoWebP;
				}

				// The database count guards the average, but the average itself uses the loaded
				// ProductRated collection with integer division, so ratings 4, 5 and 5 give 14 / 3
				// = 4. With no ratings Rated stays 0.
				if (_db.ProductRated.Where(c => c.ProductId == item.Id).ToList().Count > 0)
				{
					var calculateRated = item.ProductRated.Aggregate(0, (current, rating) => current + rating.Ratednumber);
					localPostModel.Rated = calculateRated / item.ProductRated.Count;
				}

				postL.Add(localPostModel);
			}
		}

		return postL;
	}

	/// <summary>
	/// Text-only group cards: link, title and average rating, with no picture fields set.
	/// </summary>
	public IList<PostModel> GroupProductFillNotPic(IList<GroupProduct> groupProductDbL, string titleTypeItem)
	{
		IList<PostModel> postL = new List<PostModel>();
		if (groupProductDbL.Any())
		{

			foreach (var item in groupProductDbL.Where(c=>c.Title != null))
			{
				PostModel localPostModel = new()
				{
					Link = GroupProductLink(item.Url, item.Id, item.TitleEn, item.Title),
					Title = ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15"),
					Rated = 0,
					Id = item.Id
				};

				if (_db.GroupProductRated.Where(c => c.GroupProductId == item.Id).ToList().Count > 0)
				{
					var calculateRated = item.GroupProductRated.Aggregate(0, (current, rating) => current + rating.RatedNumber);
					localPostModel.Rated = calculateRated / item.GroupProductRated.Count;
				}

				postL.Add(localPostModel);
			}
		}

		return postL;
	}

	/// <summary>
	/// Same as the text-only group cards plus one picture chosen by orderPicture, zero-based and
	/// clamped as in ProductFillTextLong, falling back to the site logo and name.
	/// </summary>
	public IList<PostModel> GroupProductFillSinglePic(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture)
	{
		IList<PostModel> postL = new List<PostModel>();
		if (groupProductDbL.Any())
		{

			foreach (var item in groupProductDbL.Where(c => c.Title != null))
			{
				PostModel localPostModel = new()
				{
					Link = GroupProductLink(item.Url, item.Id, item.TitleEn, item.Title),
					Title = ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15"),
					Rated = 0,
					Id = item.Id
				};
				var pictureIndex = orderPicture;
				if (orderPicture > 0)
				{
					pictureIndex = orderPicture >= _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null)
					? Math.Max(0, _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null) - 1)
					: orderPicture;
				}
				var groupProductPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority)
				.Skip(pictureIndex).FirstOrDefault();
				if (groupProductPictures != null)
				{
					localPostModel.PicturesTitle = groupProductPictures.Title;
					localPostModel.Pictures = groupProductPictures.Pictures;
					localPostModel.PicturesWebP = RenameWebP(groupProductPictures.Pictures);
				}
				else
				{
					localPostModel.PicturesTitle = GlobalVariables.SiteName;
					localPostModel.Pictures = GlobalVariables.Logo;
					localPostModel.PicturesWebP = GlobalVariables.LogoWebP;
				}
				if (_db.GroupProductRated.Where(c => c.GroupProductId == item.Id).ToList().Count > 0)
				{
					var calculateRated = item.GroupProductRated.Aggregate(0, (current, rating) => current + rating.RatedNumber);
					localPostModel.Rated = calculateRated / item.GroupProductRated.Count;
				}

				postL.Add(localPostModel);
			}
		}

		return postL;
	}

	/// <summary>
	/// Group cards with a main picture and a gallery. Unlike the other methods, orderPicture is
	/// one-based here: 0 and 1 both pick the first picture, 2 the second, and values above the
	/// count pick the last.
	/// </summary>
	public IList<PostModel> GroupProductFillMultiPic(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture)
	{
		IList<PostModel> postL = new List<PostModel>();
		if (groupProductDbL.Any())
		{

			foreach (var item in groupProductDbL.Where(c => c.Title != null))
			{
				PostModel localPostModel = new()
				{
					Link = GroupProductLink(item.Url, item.Id, item.TitleEn, item.Title),
					Title = ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15"),
					Rated = 0,
					Id = item.Id,
					ListPictures = new List<PicturesUserModel>()
				};

				var pictureIndex = orderPicture;
				if (orderPicture > 0)
				{
					// With 3 pictures, orderPicture 3 gives index 2 through orderPicture - 1, and
					// 4 also gives index 2 through the clamp; with none, the index is 0 and the
					// logo is used.
					pictureIndex = orderPicture >
										  _db.GroupProductPictures.Count(c =>
										   c.GroupProductId == item.Id && c.Pictures != null)
					? Math.Max(0, _db.GroupProductPictures.Count(c =>
										   c.GroupProductId == item.Id && c.Pictures != null) - 1)
					: orderPicture - 1;
				}
				var groupProductPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority)
					.Skip(pictureIndex).FirstOrDefault();
				if (groupProductPictures != null)
				{
					localPostModel.PicturesTitle = groupProductPictures.Title;
					localPostModel.Pictures = groupProductPictures.Pictures;
					localPostModel.PicturesWebP = RenameWebP(groupProductPictures.Pictures);
				}
				else
				{
					localPostModel.PicturesTitle = GlobalVariables.SiteName;
					localPostModel.Pictures = GlobalVariables.Logo;
					localPostModel.PicturesWebP = GlobalVariables.LogoWebP;
				}

				// ListPictures holds every picture except the main one, in rotated order: first
				// those after it by Priority, then those before it. With pictures A, B, C, D and
				// index 1 the main picture is B and the list is C, D, A. Video is copied only into
				// these gallery entries.
				var otherPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null)
					.OrderBy(c => c.Priority).Skip(pictureIndex + 1).ToList();
				if (otherPictures.Any())
				{
					foreach (var picture in otherPictures)
					{
						localPostModel.ListPictures.Add(new PicturesUserModel { Title = picture.Title, Pictures = picture.Pictures, PicturesWebP = RenameWebP(picture.Pictures), Video = picture.Video });
					}
				}

				otherPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null)
					.OrderBy(c => c.Priority).Take(pictureIndex).ToList();

				if (otherPictures.Any())
				{
					foreach (var picture in otherPictures)
					{
						localPostModel.ListPictures.Add(new PicturesUserModel
						{ Title = picture.Title, Pictures = picture.Pictures, PicturesWebP = RenameWebP(picture.Pictures), Video = picture.Video });
					}
				}

				// Same integer rating average as the other methods; with no ratings Rated stays 0.
				if (_db.GroupProductRated.Where(c => c.GroupProductId == item.Id).ToList().Count > 0)
				{
					var calculateRated = item.GroupProductRated.Aggregate(0, (current, rating) => current + rating.RatedNumber);
					localPostModel.Rated = calculateRated / item.GroupProductRated.Count;
				}

				postL.Add(localPostModel);
			}
		}

		return postL;
	}

}
