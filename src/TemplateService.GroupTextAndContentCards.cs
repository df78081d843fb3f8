/*
 * Builds lists of PostModel cards for page templates from group products and content items, one
 * card per input item whose Title is not null. Each method copies fields from the item, then
 * queries the _db context for that item's pictures, ratings and category values, and falls back to
 * the site logo when no picture is found. The methods differ in which text goes into Details and
 * in how pictures are picked. ContentFillMultiPic also collects the item's other pictures into a
 * rotated gallery list. The methods share only the _db context and the static helpers, and none of
 * them depends on another being called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataLayer;
using Domain;
using DNTPersianUtils.Core;
using Models.User;

namespace ServiceLayer
{
    public partial class TemplateService : ITemplateService
    {
        /// <summary>
        /// Maps group products to cards whose Details is the product's TextIntro. An empty input
        /// list gives an empty result. Items with a null Title are skipped, so the result can be
        /// shorter than the input.
        /// </summary>
        public IList<PostModel> GroupProductFillTextIntro(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((groupProductDbL.Any()))
            {
                foreach (var item in groupProductDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    tmpTemplateD.Link = HelperStatic.GroupProductLink(item.Url, item.Id, item.TitleEn, item.Title);
                    tmpTemplateD.Details = item.TextIntro;
                    // titleTypeItem is passed unchanged to ReplaceTitleTag together with the fixed
                    // classes fOne fs-15, so the caller controls that argument for every card in
                    // the list.
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15");
                    // Rated starts at 0 and stays 0 when the product has no ratings.
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    // Here orderPicture is a zero-based index into the product's pictures ordered
                    // by Priority, and an index at or past the end is clamped to the last picture.
                    // Example: orderPicture 5 with 3 pictures gives 5 >= 3, so the index becomes
                    // 2. orderPicture 1 with 3 pictures stays 1, which is the second picture. With
                    // no pictures the index becomes 0 and the lookup below finds nothing.
                    var tmpOrderPicture = orderPicture;
                    if (orderPicture > 0)
                    {
                        // The count applies the same filter as the lookup below, a matching
                        // product id and a non-null Pictures value. Because of this, the clamped
                        // index points to an existing row whenever the product has any usable
                        // picture.
                        if (orderPicture >= _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null))
                        {
                            tmpOrderPicture = Math.Max(0, _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null) - 1);
                        }
                    }

                    // Ordering by Priority before Skip is what gives the index its meaning.
                    // FirstOrDefault returns null when no usable picture exists at that position.
                    var tmpGroupProductPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture).FirstOrDefault();
                    if (tmpGroupProductPictures != null)
                    {
                        tmpTemplateD.PicturesTitle = tmpGroupProductPictures.Title;
                        tmpTemplateD.Pictures = tmpGroupProductPictures.Pictures;
                        tmpTemplateD.PicturesWebP = HelperStatic.RenameWebP(tmpGroupProductPictures.Pictures);
                    }
                    else
                    {
                        // With no picture, the card shows the site logo and its WebP variant, and
                        // the site name serves as the picture title, so every card still gets an
                        // image.
                        tmpTemplateD.PicturesTitle = GlobalVariables.SiteName;
                        tmpTemplateD.Pictures = GlobalVariables.Logo;
                        tmpTemplateD.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // The check that ratings exist runs as a query against the GroupProductRated
                    // table, but the average is taken from the product's own GroupProductRated
                    // collection. The division is integer division and truncates. Example: ratings
                    // 4 and 5 sum to 9, and 9 / 2 gives 4.
                    if (_db.GroupProductRated.Where(c => c.GroupProductId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.GroupProductRated.Aggregate(0, (current, rating) => (current + rating.RatedNumber));
                        tmpTemplateD.Rated = sum / item.GroupProductRated.Count;
                    }

                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }
        /// <summary>
        /// Builds the same cards as GroupProductFillTextIntro, except that Details carries the
        /// product's full Text after it passes through two helpers.
        /// </summary>
        public IList<PostModel> GroupProductFillTextLong(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((groupProductDbL.Any()))
            {
                foreach (var item in groupProductDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    tmpTemplateD.Link = HelperStatic.GroupProductLink(item.Url, item.Id, item.TitleEn, item.Title);
                    // TextPostReplace runs first, and RemoveImgText then works on its output.
                    // Swapping the two calls would change what each helper receives.
                    tmpTemplateD.Details = HelperStatic.RemoveImgText(HelperStatic.TextPostReplace(item.Text));
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.Title, titleTypeItem, "fOne fs-15");
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    // Uses the same zero-based clamping as GroupProductFillTextIntro: an index
                    // equal to or greater than the picture count falls back to the last picture,
                    // and zero pictures gives index 0.
                    var tmpOrderPicture = orderPicture;
                    if (orderPicture > 0)
                    {
                        if (orderPicture >= _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null))
                        {
                            tmpOrderPicture = Math.Max(0, _db.GroupProductPictures.Count(c => c.GroupProductId == item.Id && c.Pictures != null) - 1);
                        }
                    }

                    var tmpGroupProductPictures = _db.GroupProductPictures.Where(c => c.GroupProductId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture).FirstOrDefault();
                    if (tmpGroupProductPictures != null)
                    {
                        tmpTemplateD.PicturesTitle = tmpGroupProductPictures.Title;
                        tmpTemplateD.Pictures = tmpGroupProductPictures.Pictures;
                        tmpTemplateD.PicturesWebP = HelperStatic.RenameWebP(tmpGroupProductPictures.Pictures);
                    }
                    else
                    {
                        // Logo fallback used when the product has no picture with a non-null
                        // Pictures value.
                        tmpTemplateD.PicturesTitle = GlobalVariables.SiteName;
                        tmpTemplateD.Pictures = GlobalVariables.Logo;
                        tmpTemplateD.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // Integer average of the product's ratings, truncated. For example, ratings 3,
                    // 4 and 4 sum to 11, and 11 / 3 gives 3.
                    if (_db.GroupProductRated.Where(c => c.GroupProductId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.GroupProductRated.Aggregate(0, (current, rating) => (current + rating.RatedNumber));
                        tmpTemplateD.Rated = sum / item.GroupProductRated.Count;
                    }

                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }

        /// <summary>
        /// Builds content cards with no picture lookup at all. Details holds the display date
        /// instead of any text, and the title is shown short with the full version in a tooltip.
        /// </summary>
        public IList<PostModel> ContentFillNotPic(IList<Content> contentDbL, string titleTypeItem)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((contentDbL.Any()))
            {
                foreach (var item in contentDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    // Category gets the Value of each ContentValues row for this item whose
                    // section feature has KeyCategory set, so an item can end up with several
                    // category labels or with none.
                    tmpTemplateD.Category = _db.ContentValues.Where(c => c.ContentId == item.Id && c.ContentSectionFeatures.KeyCategory).Select(c => c.Value).ToList();
                    // The item's id and TitleLink are appended to the content path as they are,
                    // without URL encoding.
                    tmpTemplateD.Link = "/content?id=" + item.Id + "&title=" + item.TitleLink;
                    // The visible text is TitleShort, and the full Title goes into a single-quoted
                    // title attribute. HtmlEncode first escapes quotes, including the single
                    // quote, along with angle brackets and ampersands.
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.TitleShort, titleTypeItem,"fOne fs-15","data-toggle='tooltip' title='"+System.Net.WebUtility.HtmlEncode(item.Title)+"'");
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    tmpTemplateD.Section = item.ContentSection.Title;
                    tmpTemplateD.SectionId = item.ContentSectionId;
                    // If the section title is null, ?. yields null and the concatenation treats it
                    // as empty, so the link ends with an empty title value.
                    tmpTemplateD.SectionLink = "/contentsection?id=" + item.ContentSectionId + "&title=" + item.ContentSection.Title?.GenerateSlug();

                    // Details holds the display date formatted by ToPersianDateTextify from
                    // DNTPersianUtils.Core.
                    tmpTemplateD.Details = item.DateTimeDisplayed.ToPersianDateTextify();

                    // As in the other card builders, the check that ratings exist queries the
                    // ContentRated table, while the truncated average comes from the item's
                    // ContentRated collection. Ratednumber values are summed into an int before
                    // the division.
                    if (_db.ContentRated.Where(c => c.ContentId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.ContentRated.Aggregate(0, (current, rating) => (current + rating.Ratednumber));
                        tmpTemplateD.Rated = sum / item.ContentRated.Count;
                    }
                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }
        /// <summary>
        /// Builds content cards with one picture picked by a zero-based orderPicture. Like
        /// ContentFillNotPic, Details carries the display date.
        /// </summary>
        public IList<PostModel> ContentFillSinglePic(IList<Content> contentDbL, string titleTypeItem, int orderPicture)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((contentDbL.Any()))
            {
                foreach (var item in contentDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    tmpTemplateD.Category = _db.ContentValues.Where(c => c.ContentId == item.Id && c.ContentSectionFeatures.KeyCategory).Select(c => c.Value).ToList();
                    tmpTemplateD.Link = "/content?id=" + item.Id + "&title=" + item.TitleLink;
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.TitleShort, titleTypeItem, "fOne fs-15", "data-toggle='tooltip' title='" + System.Net.WebUtility.HtmlEncode(item.Title) + "'");
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    tmpTemplateD.Section = item.ContentSection.Title;
                    tmpTemplateD.SectionId = item.ContentSectionId;
                    tmpTemplateD.SectionLink = "/contentsection?id=" + item.ContentSectionId + "&title=" + item.ContentSection.Title?.GenerateSlug();
                    tmpTemplateD.Details = item.DateTimeDisplayed.ToPersianDateTextify();


                    // The index is zero-based and clamped to the last picture. Example:
                    // orderPicture 2 with 2 pictures becomes index 1. A value of 0 always selects
                    // the first picture by Priority.
                    var tmpOrderPicture = orderPicture;
                    if (orderPicture > 0)
                    {
                        if (orderPicture >= _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null))
                        {
                            tmpOrderPicture = Math.Max(0, _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null) - 1);
                        }
                    }

                    // Null when the item has no picture with a non-null Pictures value, which
                    // sends the card to the logo fallback below.
                    var tmpContentPictures = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture).FirstOrDefault();
                    if (tmpContentPictures != null)
                    {
                        tmpTemplateD.PicturesTitle = tmpContentPictures.Title;
                        tmpTemplateD.Pictures = tmpContentPictures.Pictures;
                        tmpTemplateD.PicturesWebP = HelperStatic.RenameWebP(tmpContentPictures.Pictures);
                    }
                    else
                    {
                        tmpTemplateD.PicturesTitle = GlobalVariables.SiteName;
                        tmpTemplateD.Pictures = GlobalVariables.Logo;
                        tmpTemplateD.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // Truncated integer average over the item's ContentRated collection, run only
                    // when the table holds at least one rating for the item.
                    if (_db.ContentRated.Where(c => c.ContentId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.ContentRated.Aggregate(0, (current, rating) => (current + rating.Ratednumber));
                        tmpTemplateD.Rated = sum / item.ContentRated.Count;
                    }

                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }
        /// <summary>
        /// Builds content cards with a main picture plus a gallery of every other picture. Unlike
        /// the other methods, orderPicture counts from 1 here, and Details is never set.
        /// </summary>
        public IList<PostModel> ContentFillMultiPic(IList<Content> contentDbL, string titleTypeItem, int orderPicture)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((contentDbL.Any()))
            {
                foreach (var item in contentDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    tmpTemplateD.Category = _db.ContentValues.Where(c => c.ContentId == item.Id && c.ContentSectionFeatures.KeyCategory).Select(c => c.Value).ToList();
                    tmpTemplateD.Link = "/content?id=" + item.Id + "&title=" + item.TitleLink;
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.TitleShort, titleTypeItem, "fOne fs-15", "data-toggle='tooltip' title='" + System.Net.WebUtility.HtmlEncode(item.Title) + "'");
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    tmpTemplateD.Section = item.ContentSection.Title;
                    tmpTemplateD.SectionId = item.ContentSectionId;
                    tmpTemplateD.SectionLink = "/contentsection?id=" + item.ContentSectionId + "&title=" + item.ContentSection.Title?.GenerateSlug();


                    // ListPictures is created empty before any lookups, so it is an empty list
                    // rather than null when the item has no pictures.
                    tmpTemplateD.ListPictures = new List<PicturesUserModel>();

                    // Values from 1 up to the picture count map to index orderPicture - 1. Values
                    // above the count clamp to the last index, and 0 selects the first picture.
                    // With 3 pictures, orderPicture 2 gives index 1, 3 gives 2 through the else
                    // branch, and 7 gives 2 through the clamp.
                    var tmpOrderPicture = orderPicture;
                    if (orderPicture > 0)
                    {
                        // The comparison is > rather than >= because the value is one-based. A
                        // value equal to the count is still in range and goes through the else
                        // branch.
                        if (orderPicture > _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null))
                        {
                            tmpOrderPicture = Math.Max(0, _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null) - 1);
                        }
                        else tmpOrderPicture = orderPicture - 1;
                    }

                    var tmpMainContentPictures = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture).FirstOrDefault();
                    if (tmpMainContentPictures != null)
                    {
                        tmpTemplateD.PicturesTitle = tmpMainContentPictures.Title;
                        tmpTemplateD.Pictures = tmpMainContentPictures.Pictures;
                        tmpTemplateD.PicturesWebP = HelperStatic.RenameWebP(tmpMainContentPictures.Pictures);
                    }
                    else
                    {
                        tmpTemplateD.PicturesTitle = GlobalVariables.SiteName;
                        tmpTemplateD.Pictures = GlobalVariables.Logo;
                        tmpTemplateD.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // The gallery lists the pictures around the main one in rotated order: first
                    // those after it, then those before it. With pictures A, B, C, D by Priority
                    // and index 1, the main picture is B and ListPictures becomes C, D, A. The
                    // main picture itself is never added to the gallery.
                    var tmpPicturesItem = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture + 1).ToList();
                    if (tmpPicturesItem.Any())
                    {
                        foreach (var tmpContentPictures in tmpPicturesItem)
                        {
                            // Each gallery entry also copies Video from the picture row, which the
                            // single main picture fields do not carry.
                            tmpTemplateD.ListPictures.Add(new PicturesUserModel()
                            {
                                Title = tmpContentPictures.Title,
                                Pictures = tmpContentPictures.Pictures,
                                PicturesWebP = HelperStatic.RenameWebP(tmpContentPictures.Pictures),
                                Video = tmpContentPictures.Video

                            });
                        }
                    }
                    // Take(tmpOrderPicture) fetches the pictures that come before the main one.
                    // With index 0 it returns nothing, so the gallery holds only the later
                    // pictures, in Priority order.
                    tmpPicturesItem = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Take(tmpOrderPicture).ToList();
                    if (tmpPicturesItem.Any())
                    {
                        foreach (var tmpContentPictures in tmpPicturesItem)
                        {
                            tmpTemplateD.ListPictures.Add(new PicturesUserModel()
                            {
                                Title = tmpContentPictures.Title,
                                Pictures = tmpContentPictures.Pictures,
                                PicturesWebP = HelperStatic.RenameWebP(tmpContentPictures.Pictures),
                                Video = tmpContentPictures.Video

                            });
                        }
                    }
                    // Truncated integer average of the item's ratings. Example: 5, 5 and 4 sum to
                    // 14, and 14 / 3 gives 4.
                    if (_db.ContentRated.Where(c => c.ContentId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.ContentRated.Aggregate(0, (current, rating) => (current + rating.Ratednumber));
                        tmpTemplateD.Rated = sum / item.ContentRated.Count;
                    }

                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }
        /// <summary>
        /// Builds content cards with the intro text as Details and one picture picked by a
        /// zero-based orderPicture, the same picking rule as ContentFillSinglePic.
        /// </summary>
        public IList<PostModel> ContentFillTextIntro(IList<Content> contentDbL, string titleTypeItem, int orderPicture)
        {
            IList<PostModel> postModelL = new List<PostModel>();
            if ((contentDbL.Any()))
            {
                foreach (var item in contentDbL.Where(c => c.Title != null))
                {
                    var tmpTemplateD = new PostModel();
                    // Category collects the values whose section feature has KeyCategory set, as
                    // in the other content card builders.
                    tmpTemplateD.Category = _db.ContentValues.Where(c => c.ContentId == item.Id && c.ContentSectionFeatures.KeyCategory).Select(c => c.Value).ToList();
                    tmpTemplateD.Details = item.TextIntro;
                    tmpTemplateD.Link = "/content?id=" + item.Id + "&title=" + item.TitleLink;
                    tmpTemplateD.Title = HelperStatic.ReplaceTitleTag(item.TitleShort, titleTypeItem, "fOne fs-15", "data-toggle='tooltip' title='" + System.Net.WebUtility.HtmlEncode(item.Title) + "'");
                    tmpTemplateD.Rated = 0;
                    tmpTemplateD.Id = item.Id;

                    tmpTemplateD.Section = item.ContentSection.Title;
                    tmpTemplateD.SectionId = item.ContentSectionId;
                    tmpTemplateD.SectionLink = "/contentsection?id=" + item.ContentSectionId + "&title=" + item.ContentSection.Title?.GenerateSlug();

                    // A zero-based index at or past the picture count clamps to the last picture.
                    // With no pictures it becomes 0, and the lookup then returns null.
                    var tmpOrderPicture = orderPicture;
                    if (orderPicture > 0)
                    {
                        if (orderPicture >= _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null))
                        {
                            tmpOrderPicture = Math.Max(0, _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null) - 1);
                        }
                    }

                    var tmpContentPictures = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null).OrderBy(c => c.Priority).Skip(tmpOrderPicture).FirstOrDefault();
                    if (tmpContentPictures != null)
                    {
                        tmpTemplateD.PicturesTitle = tmpContentPictures.Title;
                        tmpTemplateD.Pictures = tmpContentPictures.Pictures;
                        tmpTemplateD.PicturesWebP = HelperStatic.RenameWebP(tmpContentPictures.Pictures);
                    }
                    else
                    {
                        // Site logo fallback for items without a usable picture.
                        tmpTemplateD.PicturesTitle = GlobalVariables.SiteName;
                        tmpTemplateD.Pictures = GlobalVariables.Logo;
                        tmpTemplateD.PicturesWebP = GlobalVariables.LogoWebP;
                    }

                    // Integer average of the item's ratings, truncated. It is computed only when
                    // the ContentRated table has a row for this item, and otherwise Rated keeps
                    // its initial 0.
                    if (_db.ContentRated.Where(c => c.ContentId == item.Id).ToList().Count > 0)
                    {
                        int sum = item.ContentRated.Aggregate(0, (current, rating) => (current + rating.Ratednumber));
                        tmpTemplateD.Rated = sum / item.ContentRated.Count;
                    }

                    postModelL.Add(tmpTemplateD);
                }

            }
            return postModelL;
        }
    }
}
