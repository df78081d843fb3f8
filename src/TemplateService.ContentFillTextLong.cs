/*
 * Turns content entities into PostModel cards for display, skipping any item whose Title is null.
 * For each item it runs separate database queries for key-category values, the chosen picture and
 * whether ratings exist, while section data and rating values come from the entity's navigation
 * properties. The picture is picked by ascending Priority at position orderPicture, clamped to the
 * last available picture, with the site logo as fallback.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Models.User;

namespace ServiceLayer
{
  public partial class TemplateService : ITemplateService
  {
    #region ContentFillTextLong

    public IList<PostModel> ContentFillTextLong(IList<Domain.Content> contentDbL, string titleTypeItem,
      int orderPicture)
    {
      IList<PostModel> list = [];
      // An empty input yields an empty list, never null.
      if (contentDbL.Any())
      {
        //content
        foreach (Domain.Content item in contentDbL.Where(c => c.Title != null))
        {
          PostModel postModelItem = new()
          {
            Category = _db.ContentValues
              .Where(c => c.ContentId == item.Id && c.ContentSectionFeatures.KeyCategory)
              .Select(c =>
                c.Value
              ).ToList(),
            Details = HelperStatic.RemoveImgText(HelperStatic.TextPostReplace(item.Text)),
            Link = "/content?id=" + item.Id + "&title=" + item.TitleLink,
            Title = HelperStatic.ReplaceTitleTag(item.TitleShort, titleTypeItem, "fOne fs-15",
              "data-toggle='tooltip' title='" + System.Net.WebUtility.HtmlEncode(item.Title) + "'"),
            Rated = 0,
            Id = item.Id,
            Section = item.ContentSection.Title,
            SectionId = item.ContentSectionId,
            SectionLink = "/contentsection?id=" + item.ContentSectionId + "&title=" +
                          item.ContentSection.Title?.GenerateSlug()
          };
          // Clamping example: with orderPicture 3 and two pictures, 3 >= 2 so the index becomes 1,
          // the last picture; with no pictures it becomes Math.Max(0, -1) = 0 and the lookup below
          // finds nothing.
          var pictureIndex = orderPicture;
          if (orderPicture > 0)
          {
            if (
              orderPicture >= _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null)
            )
            {
              pictureIndex = Math.Max(0, _db.ContentPictures.Count(c => c.ContentId == item.Id && c.Pictures != null) - 1);
            }
          }

          ContentPictures mainPicture = _db.ContentPictures.Where(c => c.ContentId == item.Id && c.Pictures != null)
            .OrderBy(c => c.Priority).Skip(pictureIndex).FirstOrDefault();
          if (mainPicture != null)
          {
            postModelItem.PicturesTitle = mainPicture.Title;
            postModelItem.Pictures = mainPicture.Pictures;
            postModelItem.PicturesWebP = mainPicture.Pictures.RenameWebP();
          }
          else
          {
            postModelItem.PicturesTitle = GlobalVariables.SiteName;
            postModelItem.Pictures = GlobalVariables.Logo;
            postModelItem.PicturesWebP = GlobalVariables.LogoWebP;
          }

          // The check counts rows in the database, but the average is taken over item.ContentRated
          // with integer division, so ratings 5, 4, 4 give 13 / 3 = 4.
          if (_db.ContentRated.Where(c => c.ContentId == item.Id).ToList().Count > 0)
          {
            var rateItem = item.ContentRated.Aggregate(0, (current, rating) =>
              current + rating.Ratednumber);
            postModelItem.Rated = rateItem / item.ContentRated.Count;
          }

          list.Add(postModelItem);
        }
      }

      return list;
    }

    #endregion
  }
}
