/*
 * Builds Entity Framework queries over Content for site listings: suggested items, most displayed,
 * newest, items tied to a template, items in a section, and items related to a content, product or
 * product group. Each method starts from the shared DbContextSite and eager-loads the navigations
 * its listing needs. It keeps only content whose own Show flag, section and up to six levels of
 * section ancestors are shown, then narrows the result by optional search text split into words.
 * The queries are returned unexecuted, so they run when the caller enumerates them against the
 * same context. SectionInclude and ContentRelatedInclude run lookups first and can return null
 * instead of a query.
 */
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
namespace ServiceLayer
{
    /// <summary>
    /// Holds the context and the section service for its lifetime; every method here only reads,
    /// and nothing is saved through it.
    /// </summary>
    public class ContentService : IContentService
    {
        private readonly DbContextSite _db;
        /// <summary>
        /// Used only by SectionInclude to obtain the section ids to match.
        /// </summary>
        private readonly IContentSectionService _contentSectionService;
        public ContentService(DbContextSite db, IContentSectionService contentSectionService)
        {
            _contentSectionService = contentSectionService;
            _db = db;

        }
        /// <summary>
        /// Returns visible content flagged as Suggestion, newest DateTimeDisplayed first,
        /// optionally narrowed by search words; ordering before the Where still keeps that order in
        /// the final query.
        /// </summary>
        public IQueryable<Content> SuggestionInclude(string text)
        {
            IQueryable<Content> entities = null;

            // The nested filter walks up the section chain: at each level the ancestor must either
            // be missing, which ends the walk, or be shown and pass the next level. For a section
            // whose parent is shown and whose grandparent is hidden, level two fails its Show test
            // and the grandparent is not null, so the item drops out; a section with no parent
            // passes at once. Ancestors above the sixth are not checked.
            entities = _db.Content
                 .Include(c => c.ContentRated)
                 .Include(c => c.ContentPictures)
                 .Include(c => c.ContentValues)
                 .Include(c => c.ContentSection)
                 .OrderByDescending(c => c.DateTimeDisplayed)
                 .Where
                     (c => c.Suggestion
                     && c.Show
                     && c.ContentSection.Show
                     && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                     && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                     && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                     && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                     && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                     && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                     || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                     || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                     || (c.ContentSection.Parent.Parent.Parent == null))
                     || (c.ContentSection.Parent.Parent == null))
                     || (c.ContentSection.Parent == null))
                     );
            // With no search text the query keeps every visible suggestion; otherwise each word
            // adds one more Where, so a content must match all words, each in at least one of
            // Title, Tags, TextIntro or any ContentValues value.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                // Underscores, dots and hyphens become spaces before splitting, so "red-car.big"
                // gives the words red, car and big; Split(' ') keeps empty entries, so a doubled
                // space also adds an empty word as a filter.
                string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                // Each iteration has its own item variable, so each deferred Where keeps its own
                // word rather than the last one.
                foreach (string item in words)
                {
                    // Fields and words are both lowered, so the match ignores case.
                    entities = entities.Where
                        (c =>
                            c.Title.ToLower().Contains(item)
                            || c.Tags.ToLower().Contains(item)
                            || c.TextIntro.ToLower().Contains(item)
                            || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                        );
                }

            }
            // Nothing has run against the database yet; the query executes when the caller
            // enumerates it.
            return entities;
        }

        /// <summary>
        /// Same visibility and search rules as SuggestionInclude, without the Suggestion flag,
        /// ordered by Displayed descending.
        /// </summary>
        public IQueryable<Content> MoreDisplayedInclude(string text)
        {
            // ContentValues is not eager-loaded here, yet the search filter may still reference it
            // because the condition is translated into the query; the returned items simply come
            // without their values loaded.
            IQueryable<Content> entities = _db.Content
               .Include(c => c.ContentRated)
               .Include(c => c.ContentSection)
               .Include(c => c.ContentPictures)
               .Where
                   (c => c.Show == true
                   && c.ContentSection.Show
                   && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                   && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                   && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent == null))
                   || (c.ContentSection.Parent == null))
                   )
               .OrderByDescending(c => c.Displayed);
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in words)
                {
                    // Words combine with AND as in SuggestionInclude: "blue shirt" keeps an item
                    // with blue in its Title and shirt in its Tags, but not one containing only
                    // blue.
                    entities = entities.Where
                        (c =>
                            c.Title.ToLower().Contains(item)
                            || c.Tags.ToLower().Contains(item)
                            || c.TextIntro.ToLower().Contains(item)
                            || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                        );
                }

            }
            return entities;
        }

        /// <summary>
        /// Same filters as MoreDisplayedInclude but ordered by DateTimeDisplayed descending, so the
        /// latest displayed dates come first; ContentValues is likewise not loaded.
        /// </summary>
        public IQueryable<Content> NewInclude(string text)
        {
            IQueryable<Content> entities = _db.Content
               .Include(c => c.ContentRated)
               .Include(c => c.ContentSection)
               .Include(c => c.ContentPictures)
               .Where
                   (c => c.Show == true
                   && c.ContentSection.Show
                   && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                   && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                   && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                   && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent.Parent == null))
                   || (c.ContentSection.Parent.Parent == null))
                   || (c.ContentSection.Parent == null))
                   )
               .OrderByDescending(c => c.DateTimeDisplayed);
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in words)
                {
                    entities = entities.Where
                        (c =>
                            c.Title.ToLower().Contains(item)
                            || c.Tags.ToLower().Contains(item)
                            || c.TextIntro.ToLower().Contains(item)
                            || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                        );
                }

            }
            return entities;
        }

        /// <summary>
        /// Returns visible content attached to the given template; no ordering is applied, so the
        /// order is left to the database unless the caller sorts.
        /// </summary>
        public IQueryable<Content> SelectedInclude(int templateId, string text)
        {
            // A content linked to this template only through rows with Show false, or linked only
            // to other templates, is excluded; several matching rows still yield the content once
            // because Any is used.
            IQueryable<Content> entities = _db.Content
                .Include(c => c.ContentRated)
                .Include(c => c.ContentPictures)
                .Include(c => c.ContentValues)
                .Include(c => c.ContentSection)
                .Where
                    (c => c.TemplateContent.Any(e => e.TemplateId == templateId && e.Show)
                    && c.Show
                    && c.ContentSection.Show
                    && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                    && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                    && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                    && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                    && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                    && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                    || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                    || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                    || (c.ContentSection.Parent.Parent.Parent == null))
                    || (c.ContentSection.Parent.Parent == null))
                    || (c.ContentSection.Parent == null))
                    );
            // Same word splitting and AND matching as SuggestionInclude.
            if (!Common.HelperStatic.IsNullOrEmpty(text))
            {
                string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                foreach (var item in words)
                {
                    entities = entities.Where
                        (c =>
                            c.Title.ToLower().Contains(item)
                            || c.Tags.ToLower().Contains(item)
                            || c.TextIntro.ToLower().Contains(item)
                            || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                        );
                }
            }
            return entities;
        }

        /// <summary>
        /// Returns visible content whose section id is in the list from the section service, or
        /// null when the section does not exist or is hidden, so callers must tell null apart from
        /// an empty result.
        /// </summary>
        public IQueryable<Content> SectionInclude(int contentSectionId, string text)
        {
            // This existence check runs against the database immediately, unlike the returned
            // query.
            if (_db.ContentSection.Any(c => c.Show == true && c.Id == contentSectionId))
            {
                // The list passed in already holds contentSectionId; the ids that come back are
                // the only sections accepted, and each item must still pass the ancestor
                // visibility test below.
                IList<int?> contentSectionListId = _contentSectionService.ContentSectionChildren(contentSectionId, [contentSectionId]);
                // No ordering is applied here.
                IQueryable<Content> entities = _db.Content
                   .Include(c => c.ContentRated)
                   .Include(c => c.ContentPictures)
                   .Include(c => c.ContentValues)
                   .Include(c => c.ContentSection)
                   .Where
                       (c => contentSectionListId.Contains(c.ContentSectionId) && c.Show
                       && c.ContentSection.Show
                       && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                       && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                       && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent == null))
                       || (c.ContentSection.Parent == null))
                       );
                if (!Common.HelperStatic.IsNullOrEmpty(text))
                {
                    string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                    foreach (var item in words)
                    {
                        entities = entities.Where
                            (c =>
                                c.Title.ToLower().Contains(item)
                                || c.Tags.ToLower().Contains(item)
                                || c.TextIntro.ToLower().Contains(item)
                                || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                            );
                    }

                }
                return entities;
            }
            return null;
        }
        /// <summary>
        /// Collects related content ids from one source chosen in priority order: contentId if
        /// positive, else productId, else groupProductId; the other ids are ignored. For example
        /// contentId 0, productId 5 and groupProductId 9 use only product 5's links.
        /// </summary>
        public IQueryable<Content> ContentRelatedInclude(int productId, int groupProductId, int contentId, string text)
        {
            IQueryable<Content> entities = null;
            // May hold duplicates; they are harmless because the final query only tests
            // membership.
            IList<int> contentIdL = new List<int>();
            if (contentId > 0)
            {
                // FirstOrDefault runs now and loads both relation lists, because a relation row
                // can name this content on either side.
                Content content = _db.Content
                    .Include(c => c.ContentRelatedFirst)
                    .Include(c => c.ContentRelatedSecond)
                    .FirstOrDefault(c => c.Id == contentId);
                if (content != null)
                {
                    // Where this content is first, its partner is the second id, and the reverse
                    // in the next loop; .Value throws InvalidOperationException if a row's partner
                    // id is null.
                    foreach (ContentRelated item in content.ContentRelatedFirst)
                    {
                        contentIdL.Add(item.ContentSecondId.Value);
                    }
                    foreach (ContentRelated item in content.ContentRelatedSecond)
                    {
                        contentIdL.Add(item.ContentFirstId.Value);
                    }
                }
            }
            else if (productId > 0)
            {
                // A missing product, or one without related rows, leaves the list empty.
                Product product = _db.Product
                     .Include(c => c.ProductContentRelated)
                     .FirstOrDefault(c => c.Id == productId);
                if (product != null && product.ProductContentRelated != null)
                {
                    foreach (ProductContentRelated item in product?.ProductContentRelated)
                    {
                        // As with content relations, .Value throws if a row's ContentId is null.
                        contentIdL.Add(item.ContentId.Value);
                    }
                }
            }
            else if (groupProductId > 0)
            {
                // Same handling as the product branch, using the group's related rows.
                GroupProduct groupProduct = _db.GroupProduct
                    .Include(c => c.GroupProductContentRelated)
                    .FirstOrDefault(c => c.Id == groupProductId);
                if (groupProduct != null && groupProduct.GroupProductContentRelated != null)
                {
                    foreach (GroupProductContentRelated item in groupProduct?.GroupProductContentRelated)
                    {
                        contentIdL.Add(item.ContentId.Value);
                    }
                }
            }
            // When no ids were collected, because every id was zero or below, the record was
            // missing or it had no relations, the method returns null rather than an empty query.
            if (contentIdL.Any())
            {
                // Related items that are hidden or sit in a hidden section drop out silently; the
                // same word filters as SuggestionInclude follow, with newest DateTimeDisplayed
                // first.
                entities = _db.Content
                   .Include(c => c.ContentRated)
                   .Include(c => c.ContentPictures)
                   .Include(c => c.ContentValues)
                   .Include(c => c.ContentSection)
                   .OrderByDescending(c => c.DateTimeDisplayed)
                   .Where
                       (c => contentIdL.Contains(c.Id) && c.Show
                       && c.ContentSection.Show
                       && (c.ContentSection.Parent != null && c.ContentSection.Parent.Show
                       && (c.ContentSection.Parent.Parent != null && c.ContentSection.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Show
                       && (c.ContentSection.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Show
                       && ((c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent != null && c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent.Show) || (c.ContentSection.Parent.Parent.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent.Parent == null))
                       || (c.ContentSection.Parent.Parent == null))
                       || (c.ContentSection.Parent == null))
                       );
                if (!Common.HelperStatic.IsNullOrEmpty(text))
                {
                    string[] words = text.ToLower().Replace("_", " ").Replace(".", " ").Replace("-", " ").Split(' ');
                    foreach (var item in words)
                    {
                        entities = entities.Where
                            (c =>
                                c.Title.ToLower().Contains(item)
                                || c.Tags.ToLower().Contains(item)
                                || c.TextIntro.ToLower().Contains(item)
                                || (c.ContentValues != null && c.ContentValues.Any(g => g.Value.ToLower().Contains(item)))
                            );
                    }
                }
            }
            return entities;
        }
    }
}
