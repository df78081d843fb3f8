/*
 * Builds the product listing queries, a group-product page model and a list of highlighted
 * discounts for a shop site, all read through the injected DbContextSite. Most list methods share
 * one shape: a filter string picks one of three predicates, and each predicate keeps only shown
 * products whose section chain is shown. The query is then sorted by a column that depends on the
 * method, and optional search words narrow it further. These methods return an IQueryable that has
 * not run yet, so the caller decides paging and when the database is hit; some of them return null
 * instead of a query when nothing can match. GroupProduct and DiscountWonderfulProduct instead run
 * their queries at once and return filled models, the latter with help from the roles, section and
 * discount services.
 */
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models.User;
using System;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace ServiceLayer
{
    /// <summary>
    /// Keeps no state besides the injected services, so each call depends only on its arguments,
    /// the current time and the database; all calls on one instance share the same DbContextSite.
    /// </summary>
    public class ProductsService : IProductsService
    {
        /// <summary>
        /// Source of every query in this class; the list methods build queries on it that run only
        /// when the caller enumerates them, so the context must still be alive at that point.
        /// </summary>
        private readonly DbContextSite _db;
        /// <summary>
        /// Supplies the current user id and the Colleague role check that DiscountWonderfulProduct
        /// relies on.
        /// </summary>
        private readonly IRolesService _rolesService;
        /// <summary>
        /// Gives SectionInclude the ids of descendant sections and gives DiscountWonderfulProduct
        /// its per-product section visibility check.
        /// </summary>
        private readonly IProductSectionService _productSectionService;
        /// <summary>
        /// Turns a lowest price and a discount's limits into the discounted figures shown by
        /// DiscountWonderfulProduct.
        /// </summary>
        private readonly IDiscountService _discountService;
        private readonly IWebHostEnvironment _hostingEnvironment;

        /// <summary>
        /// Receives its collaborators through constructor injection and only stores them; no query
        /// runs here.
        /// </summary>
        public ProductsService(DbContextSite db, IWebHostEnvironment hostingEnvironment, IRolesService rolesService,
            IProductSectionService productSectionService, IDiscountService discountService)
        {
            _discountService = discountService;
            _productSectionService = productSectionService;
            _rolesService = rolesService;
            _db = db;
            _hostingEnvironment = hostingEnvironment;
            // Only the hosting environment goes through the argument check, and it does so after
            // every field is already assigned; the other dependencies are stored as passed in.
            Common.HelperStatic.CheckArgumentIsNull(_hostingEnvironment, nameof(hostingEnvironment));
        }

        /// <summary>
        /// Loads one group product by id and turns it into the page model, or returns null when no
        /// group passes the visibility rule below. Besides copying fields, it fills a missing intro
        /// from the body text and works out which template places surround the page and which
        /// front-end features those places need.
        /// </summary>
        public GroupProductUserModel GroupProduct(int id, HttpContext httpContext)
        {
            // The group must be shown and its display time must already have passed. No match
            // returns null.
            var group = _db.GroupProduct.Include(c => c.GroupProductRated).FirstOrDefault(c => c.Show && c.Id == id && c.DateTimeDisplayed < DateTimeOffset.UtcNow);
            if (group == null)
                return null;
            // The model is filled field by field from the loaded group; related rated data is
            // loaded with the group by the Include above.
            var model = new GroupProductUserModel();
            model.Id = group.Id;
            model.Title = group.Title;
            model.TitleEn = group.TitleEn;
            // The public link comes from GroupProductLink, which receives the stored Url together
            // with the id and both titles.
            model.Url = Common.HelperStatic.GroupProductLink(group.Url, group.Id, group.TitleEn, group.Title);
            model.Tags = group.Tags;
            model.TextIntro = group.TextIntro;
            // Takes the picture of the lowest-Priority row among this group's pictures, skipping
            // rows whose picture is null; when no such row exists the model's Pictures stays null.
            // The query filters by the id argument, which equals group.Id at this point.
            model.Pictures = _db.GroupProductPictures.Where(c => c.GroupProductId == id && c.Pictures != null).OrderBy(c => c.Priority).FirstOrDefault()?.Pictures;
            model.DateTimeEdit = group.DateTimeEdit.ToString();
            // A null or empty intro is replaced by the body text with its HTML tags removed by
            // DeletTagHtml and then passed to SubstringTo with a length of 160, giving listings a
            // short summary taken from the body.
            if (string.IsNullOrEmpty(model.TextIntro))
            {
                model.TextIntro = Common.HelperStatic.SubstringTo(Common.HelperStatic.DeletTagHtml(group.Text), 160);
            }

            // Default values for the four template places. placeTop is also the key for the
            // TemplatePage lookup, and placeDown is never replaced, while the header, footer and
            // address bar can be overridden by that page row.
            int placeTop = -320, placeDown = -321, placeHeader = -691, placeFooter = -701;
            // Starts from the global address-bar setting; the page row below can replace it.
            var addressBar = Common.GlobalVariables.AddressBar;
            // Only the first TemplatePage row whose Page equals placeTop is consulted; with no
            // such row the defaults above stay in force.
            var templatePage = _db.TemplatePage.FirstOrDefault(c => c.Page == placeTop);
            if (templatePage != null)
            {
                placeHeader = templatePage.Header;
                placeFooter = templatePage.Footer;
                // The page's address bar wins only when it is positive or exactly -10010; zero and
                // every other negative value keep the global setting. For example AddressBar 0
                // keeps the global value, while AddressBar 5 replaces it with 5.
                if (templatePage.AddressBar > 0 || templatePage.AddressBar == -10010)
                {
                    addressBar = templatePage.AddressBar;
                }
            }
            // Each of the seven flags is its own Any query over active templates in active rows
            // placed in one of the four places, so building this object costs seven database round
            // trips. Form's condition is Product's condition with DisplayMode 11 added as a
            // further alternative, so Form is true whenever Product is true. The numeric Type and
            // DisplayMode codes are matched as they stand.
            model.TemplateBundleConfig = new TemplateBundleConfig()
            {
                AddressBar = addressBar,
                Place = placeTop,
                PlaceHeader = placeHeader,
                PlaceFooter = placeFooter,
                Form = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && (c.DisplayMode == 11 || c.Type == 29 || c.AdditionalData8 != "-AS0") && c.Active),
                ReCaptcha = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active
                && ((c.Type == 2 && c.TemplateFormMaker.Any(b => b.Type == 0 && b.Active)) || ((new[] { 3, 4, 5, 9, 400, 401, 402, 801 }).Contains(c.Type) && c.Category)) && c.Active),
                DatePicker = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && c.Type == 2 && c.Active && c.TemplateFormMaker.Any(b => (new[] { 12, 13, 14 }).Contains(b.Type) && b.Active)),
                KendoUi = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && c.Active && (c.Type == 400 || (c.Type == 2 && c.TemplateFormMaker.Any(b => (new[] { 16, 17, 5, 6, 7, 32 }).Contains(b.Type) && b.Active)))),
                Tags = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && c.Type == 2 && c.Active && c.TemplateFormMaker.Any(b => b.Type == 33 && b.Active)),
                Product = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && (c.Type == 29 || c.AdditionalData8 != "-AS0") && c.Active),
                Content = _db.Template.Any(c => (c.TemplateRow.TemplateBlock.Place == placeTop || c.TemplateRow.TemplateBlock.Place == placeDown || c.TemplateRow.TemplateBlock.Place == placeHeader || c.TemplateRow.TemplateBlock.Place == placeFooter) && c.TemplateRow.Active && c.Type == 39 && c.Active),
            };
            // The model comes back with every flag already evaluated; nothing in it is deferred.
            return model;
        }

        /// <summary>
        /// Returns the suggested-products query: only rows with Suggestion set, sorted by OrderView
        /// from highest to lowest. The filter picks the predicate, the text narrows it, and the
        /// query is returned without running.
        /// </summary>
        public IQueryable<Product> SuggestionInclude(string filter, string text)
        {
            // Every branch below assigns this, so the method returns a query in every case, never
            // null.
            IQueryable<Product> all = null;
            // Filter "-FP1" applies only the visibility rule; "-FP2" also demands an enabled
            // product with a shown, enabled pricing row whose Number is above zero; any other
            // value, null included, falls to the last branch, which demands a shown pricing row
            // marked PreSell.
            if (filter == "-FP1")
            {
                // The nested condition walks the section chain: the product's own section must be
                // shown, and each ancestor must be shown until a null Parent ends the chain. It
                // checks at most six ancestor levels, so anything above the sixth is not looked
                // at. For example a product whose section is shown but whose grandparent section
                // is hidden is dropped. The Includes load ratings, pictures, values, section and
                // pricing rows with each product once the query runs.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.Suggestion && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // Same includes and visibility rule as the first branch; the added terms keep only
                // products whose Status is Enabled and that have at least one pricing row that is
                // shown, enabled and has Number greater than zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.Suggestion && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Fallback branch: the visibility rule plus at least one shown pricing row flagged
                // PreSell; the product's own Status is not tested here.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.Suggestion && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // Search text is split on spaces, underscores, dots and hyphens. Each word must match,
            // case-insensitively, in title, tags, intro or any product value, so words are ANDed.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                // For example "Red_Shirt-XL" becomes the words "red", "shirt" and "xl". Two
                // separators in a row leave an empty word, and because any text contains the empty
                // string such a word narrows almost nothing.
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                // Each pass adds another Where, so the word conditions combine with AND; since C#
                // 5 the foreach variable is new on every pass, so each Where keeps its own word
                // rather than the last one.
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // Nothing has run yet; the Includes, ordering and filters execute when the caller
            // enumerates or pages the result.
            return all;
        }

        /// <summary>
        /// Best-seller list built with the same three filter variants and word search as
        /// SuggestionInclude, but without the Suggestion requirement and sorted by Sold, highest
        /// first.
        /// </summary>
        public IQueryable<Product> MoreSoldInclude(string filter, string text)
        {
            // Each branch assigns a query, so callers never receive null from this method.
            IQueryable<Product> all = null;
            if (filter == "-FP1")
            {
                // "-FP1": visibility only, meaning the shown flag on the product and on its
                // section chain up to six ancestors.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Sold)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // "-FP2": adds an Enabled product status and at least one shown, enabled pricing
                // row whose Number is above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Sold)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Any other filter: the visibility rule plus a shown pricing row flagged PreSell.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Sold)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // Words are split and applied exactly as in SuggestionInclude, each word adding its
            // own Where to the query.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // Returned without running; the Sold ordering set first stays in effect after the
            // later Where calls.
            return all;
        }

        /// <summary>
        /// Most-viewed list sorted by Displayed from highest to lowest; apart from the sort column
        /// it is built like MoreSoldInclude.
        /// </summary>
        public IQueryable<Product> MoreDisplayedInclude(string filter, string text)
        {
            // Assigned in every branch, so the result is never null.
            IQueryable<Product> all = null;
            if (filter == "-FP1")
            {
                // Visibility rule only, with no pricing or status condition.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Displayed)
                     .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // Visibility rule, Enabled product status and a shown, enabled pricing row whose
                // Number is above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Displayed)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Visibility rule and at least one shown pricing row marked PreSell.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.Displayed)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // Optional word search; when the helper reports the text as empty, the query is
            // returned without any word filter.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // The query is returned unexecuted, so paging by the caller is applied in the
            // database.
            return all;
        }

        /// <summary>
        /// General product list sorted by OrderView, with no membership condition beyond the filter
        /// variant and the search words.
        /// </summary>
        public IQueryable<Product> AllInclude(string filter, string text)
        {
            // Every branch assigns this, so a query is always returned.
            IQueryable<Product> all = null;
            if (filter == "-FP1")
            {
                // Only products, and sections along their chain, that are shown.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                     .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // Adds product status Enabled and a usable pricing row: one that is shown, enabled
                // and has Number above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Requires at least one shown pricing row with PreSell set; product status is not
                // tested.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // Search words narrow the list; every word must appear in the title, tags, intro or
            // one of the product's values.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // Still an unexecuted query; the caller's enumeration runs it.
            return all;
        }

        /// <summary>
        /// Newest-products list, newest display time first. It applies the same filters as
        /// AllInclude.
        /// </summary>
        public IQueryable<Product> NewInclude(string filter, string text)
        {
            // Assigned in each branch; only the sort column, DateTimeDisplayed, differs from
            // AllInclude.
            IQueryable<Product> all = null;
            if (filter == "-FP1")
            {
                // Visibility rule only. Products whose display time lies in the future are not
                // excluded by this query, unlike the single group in GroupProduct.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.DateTimeDisplayed)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // "-FP2" variant: the visibility rule, Enabled status and a shown, enabled pricing
                // row with Number above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.DateTimeDisplayed)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Default variant: the visibility rule and a shown pricing row marked PreSell.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.DateTimeDisplayed)
                    .Where(c => c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // The same word search as the other list methods, applied after the filter variant is
            // chosen.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // Returned unexecuted, with the newest display time first.
            return all;
        }

        /// <summary>
        /// Products attached to one template through TemplateProduct rows with Show set, sorted by
        /// OrderView; a product linked to the template only by a hidden row is left out.
        /// </summary>
        public IQueryable<Product> SelectedInclude(int templateId, string filter, string text)
        {
            // Each branch below assigns a query, so the method does not return null.
            IQueryable<Product> all = null;
            if (filter == "-FP1")
            {
                // Template link plus the visibility rule; no pricing condition in this variant.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                     .Where(c => c.TemplateProduct.Any(e => e.TemplateId == templateId && e.Show) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // Template link, visibility rule, Enabled status and a shown, enabled pricing row
                // whose Number is above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.TemplateProduct.Any(e => e.TemplateId == templateId && e.Show) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Template link, visibility rule and a shown PreSell pricing row.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => c.TemplateProduct.Any(e => e.TemplateId == templateId && e.Show) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }



            // Word search narrows the template's products further; each word adds its own Where.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // The template's products come back as an unexecuted query ordered by OrderView.
            return all;
        }

        /// <summary>
        /// Products of a section and of the sections below it, or null when the section does not
        /// exist or is hidden.
        /// </summary>
        public IQueryable<Product> SectionInclude(int productSectionId, string filter, string text)
        {
            // Stays null when the section check below fails, so callers must handle a null result
            // rather than an empty query.
            IQueryable<Product> all = null;
            // The requested section itself must exist and be shown; the shown state of its
            // ancestors is checked per product by the visibility rule.
            if (_db.ProductSection.Any(c => c.Show && c.Id == productSectionId))
            {
                // The list handed to the section service starts with the section's own id, and its
                // result is used with Contains, so products in any returned section qualify; the
                // own id is also compared directly in the predicate.
                var productSectionListId = _productSectionService.ProductSectionChildren(productSectionId, new List<int?>() { productSectionId });
                // The same three filter variants as the other list methods apply inside the
                // section check.
                if (filter == "-FP1")
                {
                    // Membership in the section or its returned descendants, plus the visibility
                    // rule, which still drops products whose own section or any ancestor up to six
                    // levels up is hidden.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                     .Where(c => (c.ProductSectionId == productSectionId || productSectionListId.Contains(c.ProductSectionId)) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
                }
                else if (filter == "-FP2")
                {
                    // Section membership, visibility rule, Enabled status and a shown, enabled
                    // pricing row whose Number is above zero.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => (c.ProductSectionId == productSectionId || productSectionListId.Contains(c.ProductSectionId)) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
                }
                else
                {
                    // Section membership, visibility rule and a shown PreSell pricing row.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => (c.ProductSectionId == productSectionId || productSectionListId.Contains(c.ProductSectionId)) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
                }
                // Word search runs only inside the section branch, so a missing or hidden section
                // yields null whatever the text.
                if (!Common.HelperStatic.IsNullOrEmpty(text))
                {
                    var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                    foreach (var item in textL)
                    {
                        all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                    }
                }
            }

            // Null for a missing or hidden section; otherwise an unexecuted query ordered by
            // OrderView.
            return all;
        }

        /// <summary>
        /// Products on home-page discounts that are currently running, either named directly by a
        /// discount or lying under a discounted section. The colleague flag decides which
        /// audience-limited discounts count.
        /// </summary>
        public IQueryable<Product> DiscountInclude(bool colleague, string filter, string text)
        {
            // DateTimeOffset values compare by instant, so taking the local Now here and UtcNow
            // elsewhere selects the same moment.
            IQueryable<Product> all = null; DateTimeOffset? now = DateTimeOffset.Now;
            // A discount counts while now lies inside its window, both ends inclusive, and while
            // it is active and shown on home; results are ordered by Priority ascending.
            IQueryable<Discount> discountL = _db.Discount.OrderBy(c => c.Priority).Where(c => c.FromDateTime <= now && c.ToDateTime >= now && c.Active == true && c.ShowOnHome == true).OrderBy(c => c.Priority);

            // Colleagues lose discounts reserved for plain users, and everyone else loses
            // discounts reserved for colleagues.
            if (colleague)
            {
                discountL = discountL.Where(c => c.JustUser == false);
            }
            else
            {
                discountL = discountL.Where(c => c.JustColleague == false);
            }
            var discountIdL = discountL.Select(c => c.Id).ToList();

            // Both lists are later used with Contains, which becomes an IN list in the product
            // query.
            IList<int?> discountId = new List<int?>(), discountSectionId = new List<int?>();
            // ToList runs the discount query, then one DiscountSection query per discount collects
            // the ids of its shown sections. A section named by two discounts is added twice,
            // which does not change the Contains test.
            foreach (var item in discountL.ToList())
            {
                discountId.Add(item.Id);
                var discountSectionL = _db.DiscountSection.Where(c => c.DiscountId == item.Id && c.ProductSection.Show);
                foreach (var discountSection in discountSectionL)
                {
                    discountSectionId.Add(discountSection.ProductSectionId);
                }
            }

            // The filter variants match those of the other list methods; only the discount
            // condition is new.
            if (filter == "-FP1")
            {
                // A product qualifies through a DiscountProduct row for any collected discount, or
                // when its section, parent, grandparent or great-grandparent section is a
                // discounted one. For example a discount on section 2 reaches a product in section
                // 9 whose parent is 5 and whose grandparent is 2. The visibility rule still
                // applies.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => (c.DiscountProduct.Any(e => discountId.Contains(e.DiscountId)) || (discountSectionId.Contains(c.ProductSectionId) || discountSectionId.Contains(c.ProductSection.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.Parent.ParentId))) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
            }
            else if (filter == "-FP2")
            {
                // Discount condition, visibility rule, Enabled status and a shown, enabled pricing
                // row whose Number is above zero.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => (c.DiscountProduct.Any(e => discountId.Contains(e.DiscountId)) || (discountSectionId.Contains(c.ProductSectionId) || discountSectionId.Contains(c.ProductSection.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.Parent.ParentId))) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
            }
            else
            {
                // Discount condition, visibility rule and a shown pricing row marked PreSell.
                all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => (c.DiscountProduct.Any(e => discountId.Contains(e.DiscountId)) || (discountSectionId.Contains(c.ProductSectionId) || discountSectionId.Contains(c.ProductSection.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.ParentId) || discountSectionId.Contains(c.ProductSection.Parent.Parent.ParentId))) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
            }

            // The word search narrows the discounted products the same way as the other lists.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in textL)
                {
                    all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                }
            }

            // Always a query here, ordered by OrderView; it stays empty when no discount is
            // running.
            return all;
        }

        /// <summary>
        /// Products related to one source: a product, else a group product, else a content item,
        /// chosen by the first of those ids that is above zero, in that order. Returns null when no
        /// related ids are found.
        /// </summary>
        public IQueryable<Product> ProductRelatedInclude(int productId, int contentId, int groupProductId, string filter, string text, bool colleague)
        {
            IQueryable<Product> all = null;

            // Collects the related product ids; Contains on this list later limits the product
            // query.
            IList<int?> productIdL = new List<int?>();
            if (productId > 0)
            {
                // Relations are stored as pairs, so both directions are read. For example if
                // product 5 has the pairs (5, 7) and (3, 5), the ids collected are 7 and 3. An
                // unknown product id gives no ids.
                var product = _db.Product.Include(c => c.ProductRelatedFirst).Include(c => c.ProductRelatedSecond).FirstOrDefault(c => c.Id == productId);
                foreach (var item in product?.ProductRelatedFirst ?? Enumerable.Empty<ProductRelated>())
                {
                    productIdL.Add(item.ProductSecondId.Value);
                }
                foreach (var item in product?.ProductRelatedSecond ?? Enumerable.Empty<ProductRelated>())
                {
                    productIdL.Add(item.ProductFirstId.Value);
                }
            }
            else if (groupProductId > 0)
            {
                // For a group product the ids come from rows stored per group; colleagues read the
                // colleague table, everyone else the plain one.
                if (colleague)
                {
                    productIdL = _db.ProductIdTempColleague.Where(c => c.GroupProductId == groupProductId).Select(c => c.ProductId).ToList();
                }
                else
                {
                    productIdL = _db.ProductIdTemp.Where(c => c.GroupProductId == groupProductId).Select(c => c.ProductId).ToList();
                }
            }
            else if (contentId > 0)
            {
                // Content items list related products through ProductContentRelated; a missing
                // content item or an empty relation leaves the list empty.
                var content = _db.Content.Include(c => c.ProductContentRelated).FirstOrDefault(c => c.Id == contentId);
                if (content != null && content.ProductContentRelated != null)
                {
                    foreach (var item in content != null ? content.ProductContentRelated : null)
                    {
                        productIdL.Add(item.ProductId.Value);
                    }
                }
            }

            // With no ids the method skips every branch and returns null.
            if (productIdL.Any())
            {
                if (filter == "-FP1")
                {
                    // Related ids plus the visibility rule, sorted by OrderView.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing)
                    .OrderByDescending(c => c.OrderView)
                    .Where(c => productIdL.Contains(c.Id) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)));
                }
                else if (filter == "-FP2")
                {
                    // Related ids, visibility rule, Enabled status and a shown, enabled pricing
                    // row whose Number is above zero.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => productIdL.Contains(c.Id) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                          ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.Status == (int)Product.TheStatus.Enabled && c.ProductPricing.Any(e => e.Show && e.Number > 0 && e.Status == (int)ProductPricing.TheStatus.Enabled));
                }
                else
                {
                    // Related ids, visibility rule and a shown PreSell pricing row.
                    all = _db.Product.Include(c => c.ProductRated).Include(c => c.ProductPictures).Include(c => c.ProductValues).Include(c => c.ProductSection).Include(c => c.ProductPricing).OrderByDescending(c => c.OrderView)
                    .Where(c => productIdL.Contains(c.Id) && c.Show && c.ProductSection.Show
                     && ((c.ProductSection.Parent != null && c.ProductSection.Parent.Show &&
                      ((c.ProductSection.Parent.Parent != null && c.ProductSection.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Show &&
                      ((c.ProductSection.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Show &&
                        ((c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ProductSection.Parent.Parent.Parent.Parent.Parent.Parent == null)))
                       || (c.ProductSection.Parent.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent.Parent == null)))
                      || (c.ProductSection.Parent.Parent == null)))
                      || (c.ProductSection.Parent == null)) && c.ProductPricing.Any(e => e.Show && e.PreSell));
                }
                // Word search narrows the related products further.
                if (!Common.HelperStatic.IsNullOrEmpty(text))
                {
                    var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                    foreach (var item in textL)
                    {
                        all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item) || (c.ProductValues != null && c.ProductValues.Any(g => g.Value.ToLower().Contains(item))));
                    }
                }
            }

            // Null when no related ids were found; otherwise an unexecuted query.
            return all;
        }

        /// <summary>
        /// Group products related in either direction to the given group, newest display time
        /// first, optionally narrowed by words.
        /// </summary>
        public IQueryable<GroupProduct> GroupProductRelatedInclude(int groupProductId, string text)
        {
            IQueryable<GroupProduct> all = null;

            // Ids of related groups, later turned into an IN list.
            IList<int> groupProductIdL = new List<int>();
            // Reads both sides of the pairs: from pairs where the group is first it takes the
            // second id, and from pairs where it is second it takes the first. For example pairs
            // (4, 9) and (2, 4) give 9 and 2 for group 4. A missing group gives no ids.
            var groupProduct = _db.GroupProduct.Include(c => c.GroupProductRelatedFirst).Include(c => c.GroupProductRelatedSecond).FirstOrDefault(c => c.Id == groupProductId);
            foreach (var item in groupProduct?.GroupProductRelatedFirst ?? Enumerable.Empty<GroupProductRelated>())
            {
                groupProductIdL.Add(item.GroupProductSecondId.Value);
            }
            foreach (var item in groupProduct?.GroupProductRelatedSecond ?? Enumerable.Empty<GroupProductRelated>())
            {
                groupProductIdL.Add(item.GroupProductFirstId.Value);
            }

            // Without related ids no query is built and null is returned.
            if (groupProductIdL.Any())
            {
                // Only the Show flag is required here; the display-time condition that
                // GroupProduct applies to a single group is not part of this query.
                all = _db.GroupProduct.Include(c => c.GroupProductRated).Include(c => c.GroupProductPictures).OrderByDescending(c => c.DateTimeDisplayed)
                    .Where(c => groupProductIdL.Contains(c.Id) && c.Show);
                // The word search covers title, tags and intro only; product values are not
                // searched for group products.
                if (!Common.HelperStatic.IsNullOrEmpty(text))
                {
                    var textL = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                    foreach (var item in textL)
                    {
                        all = all.Where(c => c.Title.ToLower().Contains(item) || c.Tags.ToLower().Contains(item) || c.TextIntro.ToLower().Contains(item));
                    }
                }
            }

            // Null when the group has no relations, otherwise an unexecuted query.
            return all;
        }

        /// <summary>
        /// Builds the highlighted-discount entries for the current user: first one entry per
        /// eligible discounted product, then one per discounted section, and returns at most take
        /// of them. Unlike the list methods it runs its queries immediately and returns a list.
        /// </summary>
        public IList<DiscountWonderfulUserModel> DiscountWonderfulProduct(HttpContext context, int take)
        {
            // The user id feeds both the used-discount check and the favorite lookup.
            var userId = _rolesService.UserId(context);
            // Colleagues are priced with colleague prices and lose discounts limited to plain
            // users.
            bool isInRoleColleague = _rolesService.IsUserInRole("Colleague", context);
            DateTimeOffset? now = DateTimeOffset.Now;

            // Current discounts flagged Wonderful, with an inclusive time window, materialized at
            // once so the audience filter below runs in memory.
            var discountL = _db.Discount.Where(c => c.FromDateTime <= now && c.ToDateTime >= now && c.Active == true && c.Wonderful == true).OrderBy(c => c.Priority).ToList();
            // Same audience rule as DiscountInclude, applied to the loaded list.
            if (isInRoleColleague)
            {
                discountL = discountL.Where(c => c.JustUser == false).ToList();
            }
            else
            {
                discountL = discountL.Where(c => c.JustColleague == false).ToList();
            }

            // Discounts that survive the single-use check below.
            IList<Discount> discount = new List<Discount>();
            foreach (var item in discountL)
            {
                // For discounts that are not Disposable no shop is looked up, and this newly
                // created Shop is what the test below inspects.
                Shop shop = new Shop();
                // A Disposable discount is dropped once this user has any shop containing a
                // product bought with a discount of the same CodeDiscount; the match is by code,
                // so another discount sharing that code also counts.
                if (item.Disposable)
                {
                    shop = _db.Shop.FirstOrDefault(c => c.UserId == userId && c.ShopProduct.Any(ed => ed.Discount.CodeDiscount == item.CodeDiscount));
                }
                // No earlier shop was found for this discount, so it is still offered to this
                // user.
                if (shop == null || shop.Id == 0)
                {
                    discount.Add(item);
                }
            }

            // Product entries are added first and section entries after them.
            IList<DiscountWonderfulUserModel> models = new List<DiscountWonderfulUserModel>();
            // Discounts are taken highest Priority first, the reverse of the query's ascending
            // order.
            foreach (var item in discount.OrderByDescending(c => c.Priority))
            {
                // Linked products must be shown, enabled and have at least one shown, enabled
                // pricing row, newest display time first; ToList below runs this query once per
                // discount.
                var discountProductL = _db.DiscountProduct.Include(c => c.Product).Where(c => c.DiscountId == item.Id && c.Product.Show == true && c.Product.Status == (int)Product.TheStatus.Enabled && c.Product.ProductPricing.Any(d => d.Show == true && d.Status == (int)ProductPricing.TheStatus.Enabled)).OrderByDescending(c => c.Product.DateTimeDisplayed);
                foreach (var discountProduct in discountProductL.ToList())
                {
                    // Skips products whose section, or one of its ancestors, is hidden according
                    // to the section service, and products without a section.
                    if (discountProduct.Product.ProductSectionId != null && _productSectionService.ShowProductSection(discountProduct.Product.ProductSectionId.Value))
                    {
                        // The end time is shown as the wall-clock time at the offset it was stored
                        // with: the UTC time plus that offset. For example an end stored at +03:30
                        // gets 210 minutes added to its UTC time.
                        var finalDate = item.ToDateTime.Value;
                        var date = finalDate.UtcDateTime;
                        var clientTimeOffset = finalDate.Offset;
                        var dateTime = date.AddMinutes(clientTimeOffset.TotalMinutes);
                        // The section title comes from a separate query per product and feeds both
                        // the display name and the slug.
                        var section = _db.ProductSection.FirstOrDefault(c => c.Id == discountProduct.Product.ProductSectionId).Title;
                        // Price fields start as empty strings and are filled only when a price is
                        // found below. Favorite runs one more query per product for this user. In
                        // the date format, "/" and ":" are the current culture's date and time
                        // separators.
                        DiscountWonderfulUserModel model = new DiscountWonderfulUserModel()
                        {
                            Priority = item.Priority,
                            DiscountTitle = item.Title,
                            CodeDiscount = item.CodeDiscount,
                            ToDateTime = dateTime.ToString("MM/dd/yyyy HH:mm:ss"),
                            Pictures = item.Pictures,
                            PicturesWebP = Common.HelperStatic.RenameWebP(item.Pictures),
                            ProductId = discountProduct.ProductId,
                            TitleLink = discountProduct.Product.TitleLink,
                            Title = discountProduct.Product.Title,
                            Section = section,
                            SectionTitle = section != null ? Common.Seo.GenerateSlug(section) : null,
                            SectionId = discountProduct.Product.ProductSectionId,
                            Favorite = _db.UserFavoriteProduct.Any(c => c.ProductId == discountProduct.ProductId && c.UserId == _rolesService.UserId(context)),
                            ProductPrice = "",
                            ProductPriceDiscount = "",
                        };
                        // Seed for the minimum: it is placed at the front of the price sequence,
                        // so Min never sees an empty sequence, and the value survives only when
                        // the product has no shown, enabled pricing row.
                        long pricing = 999999999999999999;
                        // Prices are computed only for enabled products; otherwise the price
                        // fields keep their empty strings.
                        if (discountProduct.Product.Status == (int)Product.TheStatus.Enabled)
                        {
                            if (!isInRoleColleague)
                            {
                                // Because the first operand is an array, this is the in-memory
                                // Concat, so the pricing query runs and Min is taken in memory.
                                // For example rows priced 1200000 and 950000 give 950000; plain
                                // users are priced by Pricing.
                                pricing = new[] { pricing }.Concat(_db.ProductPricing.Where(c => c.ProductId == discountProduct.ProductId && c.Show && c.Status == (int)ProductPricing.TheStatus.Enabled)
                                    .Select(item2 => item2.Pricing)).Min();
                            }
                            else
                            {
                                // Colleagues are priced by PricingColleague, taking the lowest
                                // value among the same rows.
                                pricing = new[] { pricing }.Concat(_db.ProductPricing.Where(c => c.ProductId == discountProduct.ProductId && c.Show && c.Status == (int)ProductPricing.TheStatus.Enabled)
                                    .Select(item2 => item2.PricingColleague)).Min();
                            }
                            // Only a real price is passed on; while the seed is still in place the
                            // price fields stay empty.
                            if (pricing != 999999999999999999)
                            {
                                // Copies the discount's limits into the model that the discount
                                // service expects.
                                Models.User.DiscountUserModel discountUserModel = new Models.User.DiscountUserModel
                                {
                                    PercentDiscount = item.PercentDiscount,
                                    PriceDiscount = item.PriceDiscount,
                                    MaxAmount = item.MaxAmount,
                                    MinPrice = item.MinPrice,
                                    MaxPrice = item.MaxPrice,
                                    MaxNumber = item.MaxNumber,
                                    MinCount = item.MinCount
                                };
                                // The discount service turns the lowest price and these limits
                                // into the end price, the total percent and the total discount
                                // amount shown to the user.
                                var priceDisplay = _discountService.ProductDetailsDisplay(pricing, discountUserModel);
                                // Both prices go through RialToTomanFormat for display; the raw
                                // numbers are not kept in the model.
                                model.ProductPrice = Common.HelperStatic.RialToTomanFormat(pricing);
                                model.ProductPriceDiscount = Common.HelperStatic.RialToTomanFormat(priceDisplay.PriceEnd);
                                // The percent is copied as the service returns it, while the
                                // discount amount is formatted like the prices.
                                model.PercentDiscount = priceDisplay.PercentDiscountTotal;
                                model.PriceDiscount = Common.HelperStatic.RialToTomanFormat(priceDisplay.PriceDiscountTotal);
                            }
                        }
                        // Picture order: the discount's own picture, then the product's picture
                        // row with the lowest Priority, then the site logo.
                        if (string.IsNullOrEmpty(model.Pictures))
                        {
                            var pictures = _db.ProductPictures.Where(c => c.ProductId == discountProduct.ProductId && c.Pictures != null).OrderBy(c => c.Priority).FirstOrDefault();
                            if (pictures != null)
                            {
                                model.Pictures = pictures.Pictures;
                                model.PicturesWebP = Common.HelperStatic.RenameWebP(pictures.Pictures);
                            }
                            else
                            {
                                // No product picture exists, so both picture fields fall back to
                                // the site logo.
                                model.Pictures = Common.GlobalVariables.Logo;
                                model.PicturesWebP = Common.GlobalVariables.LogoWebP;
                            }
                        }

                        // Only products whose section passed the service check reach this point
                        // and get an entry.
                        models.Add(model);
                    }
                }
            }

            // Second pass over the same discounts, highest Priority first, adding entries for
            // discounted sections after all product entries.
            foreach (var item in discount.OrderByDescending(c => c.Priority))
            {
                // Shown sections of the discount, highest section Priority first; the shown state
                // of their ancestors is not checked for these entries.
                var discountSectionL = _db.DiscountSection.Include(c => c.ProductSection).Where(c => c.DiscountId == item.Id && c.ProductSection.Show).OrderByDescending(c => c.ProductSection.Priority);
                foreach (var discountSection in discountSectionL.ToList())
                {
                    // Same end-time conversion as for product entries: UTC time plus the stored
                    // offset.
                    var finalDate = item.ToDateTime.Value;
                    var date = finalDate.UtcDateTime;
                    var clientTimeOffset = finalDate.Offset;
                    var dateTime = date.AddMinutes(clientTimeOffset.TotalMinutes);
                    // Section entries carry no product id or product price; they show the
                    // discount's own PriceDiscount, formatted, and its PercentDiscount.
                    DiscountWonderfulUserModel model = new DiscountWonderfulUserModel()
                    {
                        Priority = item.Priority,
                        DiscountTitle = item.Title,
                        CodeDiscount = item.CodeDiscount,
                        ToDateTime = dateTime.ToString("MM/dd/yyyy HH:mm:ss"),
                        Pictures = item.Pictures,
                        PicturesWebP = Common.HelperStatic.RenameWebP(item.Pictures),
                        Section = discountSection.ProductSection.Title,
                        SectionTitle = discountSection.ProductSection.Title != null ? Common.Seo.GenerateSlug(discountSection.ProductSection.Title) : null,
                        SectionId = discountSection.ProductSectionId,
                        ProductPrice = "",
                        PriceDiscount = Common.HelperStatic.RialToTomanFormat(item.PriceDiscount),
                        PercentDiscount = item.PercentDiscount
                    };
                    // Without a discount picture the logo is used; sections get no picture lookup
                    // of their own.
                    if (string.IsNullOrEmpty(model.Pictures))
                    {
                        model.Pictures = Common.GlobalVariables.Logo;
                        model.PicturesWebP = Common.GlobalVariables.LogoWebP;
                    }

                    // Section entries are appended in discount order, then section order.
                    models.Add(model);
                }
            }

            // Product entries come first, so section entries appear only when there are fewer than
            // take product entries. For example take 10 with 12 product entries returns products
            // only; take 0 or less returns an empty list.
            return models.Take(take).ToList();
        }
    }
}
