/*
 * Declares how templates turn domain records into PostModel lists for display. Products, group
 * products and contents each get five fill variants: no picture, single picture, multiple
 * pictures, intro text and long text. Two helpers gather template pictures and convert template
 * text.
 */
using Common;
using Models;
using Models.User;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace ServiceLayer
{
    public interface ITemplateService
    {
        /// <summary>
        /// All four ids default to 0, so a call may pass any subset of them.
        /// </summary>
        IList<TemplatePicturesModel> TemplatePicturesToText(int gId = 0, int pId = 0, int cId = 0, int tId = 0);
        /// <summary>
        /// Takes a TemplatePicturesModel list, the type TemplatePicturesToText returns, together
        /// with a style class for the box.
        /// </summary>
        string TemplateTextConvert(string text, IList<TemplatePicturesModel> templatePictures, string styleClassBox);

        /// <summary>
        /// Only the product fills take colleague, an optional HttpContext, saleFast defaulting to 1
        /// and filter defaulting to "-FP1". ProductFillNotPic alone has no orderPicture, which
        /// defaults to 0 in the other four.
        /// </summary>
        IList<PostModel> ProductFillNotPic(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1");
        IList<PostModel> ProductFillSinglePic(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0);
        IList<PostModel> ProductFillMultiPic(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0);
        IList<PostModel> ProductFillTextIntro(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0);
        IList<PostModel> ProductFillTextLong(IList<Product> productDbL, bool colleague, string titleTypeItem, HttpContext httpContext = null, int saleFast = 1, string filter = "-FP1", int orderPicture = 0);

        /// <summary>
        /// Group product fills take only the records and a title type; every variant except NotPic
        /// also requires orderPicture, with no default.
        /// </summary>
        IList<PostModel> GroupProductFillNotPic(IList<GroupProduct> groupProductDbL, string titleTypeItem);
        IList<PostModel> GroupProductFillSinglePic(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> GroupProductFillMultiPic(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> GroupProductFillTextIntro(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> GroupProductFillTextLong(IList<GroupProduct> groupProductDbL, string titleTypeItem, int orderPicture);

        /// <summary>
        /// Content fills have the same shape as group product fills, with orderPicture required in
        /// every variant except ContentFillNotPic.
        /// </summary>
        IList<PostModel> ContentFillNotPic(IList<Content> contentDbL, string titleTypeItem);
        IList<PostModel> ContentFillSinglePic(IList<Content> contentDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> ContentFillMultiPic(IList<Content> contentDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> ContentFillTextIntro(IList<Content> contentDbL, string titleTypeItem, int orderPicture);
        IList<PostModel> ContentFillTextLong(IList<Content> contentDbL, string titleTypeItem, int orderPicture);
    }
}
