/*
 * Declares queries that return contents as IQueryable, so callers can add filters before the query
 * runs: suggested, new, most displayed, by template, by section and related.
 */
using System.Linq;

namespace ServiceLayer
{
    public interface IContentService
    {
        IQueryable<Domain.Content> SuggestionInclude(string text);
        IQueryable<Domain.Content> NewInclude(string text);
        IQueryable<Domain.Content> MoreDisplayedInclude(string text);

        IQueryable<Domain.Content> SelectedInclude(int templateId, string text);

        IQueryable<Domain.Content> SectionInclude(int contentSectionId, string text);

        IQueryable<Domain.Content> ContentRelatedInclude(int productId, int groupProductId, int contentId, string text);
    }
}
