/*
 * Declares product lookups for listings. Each Include method returns an IQueryable of Product or
 * GroupProduct, so callers can add ordering or paging before the query runs. All of them except
 * GroupProductRelatedInclude take filter and text strings beside a listing-specific key such as
 * templateId, productSectionId or productId.
 */
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;
using System.Linq;

namespace ServiceLayer
{
    public interface IProductsService
    {
        GroupProductUserModel GroupProduct(int id, HttpContext httpContext);
        IQueryable<Product> SuggestionInclude(string filter, string text);
        IQueryable<Product> MoreSoldInclude(string filter, string text);
        IQueryable<Product> MoreDisplayedInclude(string filter, string text);
        IQueryable<Product> AllInclude(string filter, string text);
        IQueryable<Product> NewInclude(string filter, string text);
        IQueryable<Product> SelectedInclude(int templateId, string filter, string text);
        IQueryable<Product> SectionInclude(int productSectionId, string filter, string text);
        IQueryable<Product> DiscountInclude(bool colleague, string filter, string text);
        /// <summary>
        /// This is the only query that takes several ids together with a colleague flag;
        /// DiscountInclude takes the flag alone.
        /// </summary>
        IQueryable<Product> ProductRelatedInclude(int productId, int contentId, int groupProductId, string filter, string text, bool colleague);
        IQueryable<GroupProduct> GroupProductRelatedInclude(int groupProductId, string text);
        /// <summary>
        /// Returns a list of DiscountWonderfulUserModel items, limited by take, rather than a
        /// query.
        /// </summary>
        IList<DiscountWonderfulUserModel> DiscountWonderfulProduct(HttpContext context, int take);
    }
}
