/*
 * Declares lookups over the content section tree that match those of IWarehouseService:
 * visibility, ancestors and descendants, breadcrumb titles, combo box entries and a nested section
 * tree. It also declares a list of contents for the home page that takes a count.
 */
using System.Collections.Generic;
using Models;
using Models.User;

namespace ServiceLayer
{
    public interface IContentSectionService
    {
        IList<ContentPageSectionUserModel> FillContentSection(IList<ContentPageSectionUserModel> model,
            IList<int> contentSectionIdL, int?[] ps, IList<Domain.ContentSection> contentSection,
            IList<int> contentSectionIdLr);
        IList<int> ContentSectionParentId(int? id , IList<int> model);
        IList<int?> ContentSectionChildren(int? id, IList<int?> model);
        bool ShowContentSection(int contentSectionId);
        IList<SectionTitleModel> ContentSectionTitleList(int? id, IList<SectionTitleModel> model);
        string ContentSectionTitle(int? id, string title);
        IList<Domain.Content> SectionFatherHomePage(int take);
        List<ComboBoxModel> ContentSectionComboBox(int? id);
    }
}
