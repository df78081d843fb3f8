/*
 * Reads the content-section hierarchy (each section has an optional ParentId and a Show flag)
 * through DbContextSite, and turns it into home-page content lists, visibility checks, breadcrumb
 * lists, dropdown labels and a filter tree. The tree is walked recursively with one query per
 * level: ContentSectionParentId walks up, ContentSectionChildren walks down, and
 * ContentSectionComboBoxTitle builds a child-first label that ContentSectionComboBox and
 * ContentSectionTitle reverse into root-first order. ShowContentSection builds on
 * ContentSectionParentId, so a section counts as visible only when it and every ancestor are
 * shown. Several recursive helpers grow a caller-supplied list in place and return it.
 */
using Common;
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceLayer
{
    public class ContentSectionService : IContentSectionService
    {
        #region Constructor

        private readonly DbContextSite _db;
        private readonly IRolesService _rolesService;

        public ContentSectionService(DbContextSite db, IRolesService rolesService)
        {
            _rolesService = rolesService;

            _db = db;
        }

        #endregion

        #region Section Father Home Page
        public IList<Content> SectionFatherHomePage(int take)
        {
            IList<Content> contentSectionAssigned = new List<Content>();

            // Each flagged, shown section contributes at most take items, ordered by Displayed, so
            // the combined list can hold up to take times the number of such sections.
            foreach (var item in _db.ContentSection.Where(c => c.ViewHomeScreenFathers == true && c.Show == true).ToList())
            {
                foreach (var contentDb in _db.Content
                    .Include(c => c.ContentValues)
                    .Include(c => c.ContentRated)
                    .Include(c => c.ContentSection)
                    .Include(c => c.ContentPictures)
                    .Where(c => c.ContentSectionId == item.Id && c.Show == true)
                    .OrderByDescending(c => c.Displayed)
                    .Take(take)
                    .ToList())
                {
                    contentSectionAssigned.Add(contentDb);
                }
            }

            IList<Content> contentSection = new List<Content>();

            foreach (var item in contentSectionAssigned)
            {
                // The section's own Show flag is already checked above, but a hidden ancestor
                // still excludes its content. ContentSectionId is non-null here because the query
                // matched it against a section Id.
                if (ShowContentSection(item.ContentSectionId.Value))
                    contentSection.Add(item);
            }

            // The final order is by DateTimeDisplayed across all sections, not by the Displayed
            // order used to pick each section's items.
            return contentSection
                .OrderByDescending(c => c.DateTimeDisplayed)
                .ToList();
        }

        #endregion

        #region Show Content Section

        public bool ShowContentSection(int contentSectionId)
        {

            // The list is seeded with the id itself, so the section is checked even when it has no
            // parent. An id with no matching record yields only that id, and since no hidden
            // record is found, the result is true.
            var model = ContentSectionParentId(contentSectionId, new List<int>() { contentSectionId });

            if (model != null)
                foreach (var item in model)
                {
                    var contentSectionDb = _db.ContentSection.FirstOrDefault(x => x.Id == item && x.Show == false);

                    if (contentSectionDb != null)
                        return false;
                }

            return true;
        }

        #endregion

        #region Content Section Children

        public IList<int?> ContentSectionChildren(int? id, IList<int?> model)
        {
            if (id != 0 && id != null)
            {
                var contentSectionDb = _db.ContentSection
                    .Include(c => c.Children)
                    .FirstOrDefault(x => x.Id == id && x.Show == true);
                // Only shown sections are entered and only shown children are added, so a hidden
                // child also cuts off its whole subtree. A missing or hidden starting section
                // returns the list unchanged.
                if (contentSectionDb?.Children != null)
                    foreach (var item in contentSectionDb.Children.Where(c => c.Show == true))
                    {
                        model.Add(item.Id);
                        // Depth-first: each child's id is added before its own descendants, for
                        // example 2, 5, 3 for section 1 with child 2 (whose child is 5) and child
                        // 3.
                        model = ContentSectionChildren(item.Id, model);
                    }
            }

            return model;
        }
        #endregion

        #region Content Section Parent Id

        public IList<int> ContentSectionParentId(int? id, IList<int> model)
        {
            if (id != 0 && id != null)
            {
                var ContentSectionDb = _db.ContentSection.Include(c => c.Parent).FirstOrDefault(x => x.Id == id);
                // An unknown id ends the walk and returns what has been collected so far.
                if (ContentSectionDb == null)
                    return model;
                // Ids are added once only; the check on the parent below also stops the walk if a
                // parent chain loops back on itself.
                if (model.All(c => c != ContentSectionDb.Id))
                {
                    model.Add(ContentSectionDb.Id);
                }

                if (ContentSectionDb.ParentId != null)
                    if (model.All(c => c != ContentSectionDb.ParentId))
                    {
                        model = ContentSectionParentId(ContentSectionDb.ParentId, model);
                    }
            }

            return model;
        }

        #endregion

        #region Content Section ComboBox

        public List<ComboBoxModel> ContentSectionComboBox(int? id)
        {
            IList<ComboBoxModel> model = new List<ComboBoxModel>();
            var contentSections = _db.ContentSection.ToList();
            if (id != null)
            {
                // The section being edited and all its descendants, hidden or not, are removed
                // from the choices, so a section cannot be offered as its own parent or under its
                // own subtree.
                var ids = new List<int?>() { id.Value };
                // ids.Count is re-read on every pass, so ids appended inside the loop are visited
                // too, giving a breadth-first collection of the whole subtree.
                for (var i = 0; i < ids.Count; i++)
                    ids.AddRange(contentSections.Where(c => c.ParentId == ids[i]).Select(c => (int?)c.Id));
                foreach (var item in ids)
                {
                    var ContentSectionDb = contentSections.FirstOrDefault(c => c.Id == item);
                    if (ContentSectionDb != null) contentSections.Remove(ContentSectionDb);
                }
            }

            foreach (var item in contentSections)
            {
                ComboBoxModel comboBoxModel = new ComboBoxModel()
                {
                    Id = item.Id,
                    Title = ContentSectionComboBoxTitle(Convert.ToInt32(item.ParentId), item.Title)
                };
                // The helper returns child-first text such as "B > A" for section B under A. The
                // parts are trimmed and prepended one by one, giving "A > B".
                var titleParts = comboBoxModel.Title?.Split('>');
                comboBoxModel.Title = "";
                if (titleParts != null)
                    foreach (var part in titleParts)
                    {
                        if (comboBoxModel.Title == "")
                            comboBoxModel.Title = part.Trim();
                        else
                            comboBoxModel.Title = part.Trim() + " > " + comboBoxModel.Title;
                    }

                model.Add(comboBoxModel);
            }

            // Sorting by the root-first path places each section directly after its ancestors'
            // labels.
            return model.OrderBy(c => c.Title).ToList();

        }
        #endregion
        #region Content Section ComboBox

        private string ContentSectionComboBoxTitle(int? id, string text)
        {
            string Text = text;
            if (id != 0 && id != null)
            {
                var ContentSectionDb = _db.ContentSection.FirstOrDefault(x => x.Id == id);
                // Appends the parent's title and then recurses through the parent's own parent, so
                // the label runs from the section up to the root.
                Text = Text + " > " + ContentSectionDb.Title;

                foreach (var item in _db.ContentSection.Where(c => c.Id == ContentSectionDb.ParentId).ToList())
                {
                    Text = ContentSectionComboBoxTitle(item.Id, Text);
                }
            }

            return Text;
        }
        #endregion

        #region Content Section Title List

        public IList<SectionTitleModel> ContentSectionTitleList(int? id, IList<SectionTitleModel> model)
        {

            if (id != 0 && id != null)
            {
                IList<SectionTitleModel> titleList = new List<SectionTitleModel>();

                var contentSectionDb = _db.ContentSection.Include(c => c.Parent).FirstOrDefault(x => x.Id == id);

                // Builds a new list with the current section in front of the list received, then
                // recurses to the parent. For C under B under A: (C, []) gives [C], then [B, C],
                // then [A, B, C], i.e. a root-first breadcrumb.
                if (model.All(c => c.Id != contentSectionDb.Id))
                {

                    var titleModel = new SectionTitleModel
                    {
                        TitleLink = contentSectionDb.Title == null ? null : Seo.GenerateSlug(contentSectionDb.Title),
                        Title = contentSectionDb.Title,
                        Id = contentSectionDb.Id,
                    };
                    titleList.Add(titleModel);
                }

                foreach (var item in model)
                {
                    titleList.Add(item);
                }

                if (contentSectionDb.ParentId != null)
                    if (model.All(c => c.Id != contentSectionDb.ParentId))
                    {
                        titleList = ContentSectionTitleList(contentSectionDb.ParentId, titleList);
                    }

                model = titleList;
            }

            return model;
        }

        #endregion

        #region Content Section Title

        public string ContentSectionTitle(int? id, string title)
        {
            string result = ContentSectionComboBoxTitle(id, title);
            // Same reversal as the dropdown, but the parts are not trimmed: "B > A" becomes " A >
            // B ", keeping the spaces next to each separator.
            var parts = result.Split('>');
            result = "";
            foreach (var item in parts)
            {
                if (result == "")
                    result = item;
                else
                    result = item + " > " + result;
            }

            return result;
        }

        #endregion

        #region Fill Content Section
        
        public IList<ContentPageSectionUserModel> FillContentSection(IList<ContentPageSectionUserModel> model,
            IList<int> contentSectionIdL, int?[] ps, IList<ContentSection> contentSection, IList<int> contentSectionIdLr)
        {
            foreach (var item in contentSection)
            {
                // A section is included only if its id is allowed in contentSectionIdL and it has
                // not already been placed as a child, as recorded in contentSectionIdLr.
                if (
                    contentSectionIdL.Any(c => c == item.Id) &&
                    contentSectionIdLr.All(c => c != item.Id)
                    )
                {
                    ContentPageSectionUserModel SectionModel = new()
                    {
                        Id = item.Id,
                        Title = item.Title,
                        ParentId = item.ParentId,
                        Section = new List<ContentPageSectionUserModel>()
                    };
                    // ps holds selected filter ids. A null ps marks nothing.
                    if (ps != null && ps.Any(c => c == item.Id))
                        SectionModel.Filter = true;
                    var children = _db.ContentSection.Where(c => c.ParentId == item.Id).ToList();
                    // Children are loaded without checking Show and are filtered only by the same
                    // id lists, so the tree reflects contentSectionIdL rather than visibility.
                    SectionModel.Section = FillContentSection(new List<ContentPageSectionUserModel>(), contentSectionIdL, ps,
                           children, contentSectionIdLr);
                    foreach (var child in children)
                    {
                        // contentSectionIdLr is shared across the whole recursion. Recording
                        // children after their parent has been built makes later entries for them
                        // in an outer list skip, so each appears only under its parent. A child
                        // listed before its parent is not skipped and is added at the outer level
                        // as well.
                        contentSectionIdLr.Add(child.Id);
                    }
                    model.Add(SectionModel);
                }
            }

            return model;
        }

        #endregion
    }
}
