/*
 * Answers questions about the tree of product sections in DbContextSite's ProductSection set,
 * where each row points to its parent through ParentId and carries a Show flag. Recursive helpers
 * walk upward (ProductSectionParentId, ProductSectionTitleList, ProductSectionComboBoxTitle) or
 * downward (ProductSectionChildren, FillProductSection), issuing a query for each node visited.
 * ShowProductSection builds on the upward id walk. ProductSectionComboBox and ProductSectionTitle
 * build on the title walk, which yields "child > parent > root" strings that they reverse into
 * root-first order.
 */
using System.Linq.Expressions;
using Common;
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.User;

namespace ServiceLayer;

public class ProductSectionService : IProductSectionService
    {

        private readonly DbContextSite _db;

        public ProductSectionService(DbContextSite db)
        {
            _db = db;
        }

        public bool ShowProductSection(int productSectionId)
        {
            // The list is seeded with the section itself, so a hidden section or any hidden
            // ancestor makes the result false. An id with no row yields true.
            var result = ProductSectionParentId(productSectionId, new List<int> { productSectionId });
            if (result != null)
                foreach (var item in result)
                    if (_db.ProductSection.Any(x => x.Id == item && x.Show == false))
                        return false;
            return true;
        }

        public IList<int?> ProductSectionChildren(int? id, IList<int?> model)
        {
            // Only visible sections are expanded. A hidden start returns model unchanged, and a
            // hidden child is neither added nor descended into, so its whole subtree is left out.
            // Ids are appended depth-first.
            if (id != 0 && id != null)
            {
                var productSectionDb = _db.ProductSection
                    .Include(c => c.Children)
                    .FirstOrDefault(x => x.Id == id && x.Show == true);
                if (productSectionDb?.Children != null)
                    foreach (var child in productSectionDb.Children.Where(c => c.Show))
                    {
                        model.Add(child.Id);
                        model = ProductSectionChildren(child.Id, model);
                    }
            }

            return model;
        }

        public IList<int> ProductSectionParentId(int? id, IList<int> model)
        {
            // Zero, null or an id with no row ends the walk and returns model as given.
            if (id != 0 && id != null)
            {
                var productSectionDb = _db.ProductSection.Include(c => c.Parent).FirstOrDefault(x => x.Id == id);
                if (productSectionDb == null)
                    return model;
                // An id already in model is not added twice, which lets callers seed the list with
                // the start id.
                if (model.All(c => c != productSectionDb.Id))
                {
                    model.Add(productSectionDb.Id);
                }

                // The walk stops at a root or at a parent already collected, so a ParentId loop
                // ends instead of recursing forever.
                if (productSectionDb.ParentId != null && model.All(c => c != productSectionDb.ParentId))
                {
                    model = ProductSectionParentId(productSectionDb.ParentId, model);
                }
            }

            return model;
        }

        public List<ComboBoxModel> ProductSectionComboBox(int? id)
        {
            IList<ComboBoxModel> model = new List<ComboBoxModel>();
            var productSectionDb = _db.ProductSection.ToList();
            if (id != null)
            {
                // The chosen section and all its descendants, hidden or not, are dropped from the
                // choices.
                var ps = new List<int?>() { id.Value };
                // The index loop re-reads ps.Count, so ids appended during the loop are scanned in
                // turn, breadth first. A foreach over ps would throw once the list grew.
                for (var i = 0; i < ps.Count; i++)
                    ps.AddRange(productSectionDb.Where(c => c.ParentId == ps[i]).Select(c => (int?)c.Id));
                foreach (var item in ps)
                {
                    var section = productSectionDb.FirstOrDefault(c => c.Id == item);
                    if (section != null)
                        productSectionDb.Remove(section);
                }
            }

            foreach (var section in productSectionDb)
            {
                // Convert.ToInt32 turns a null ParentId into 0, which ProductSectionComboBoxTitle
                // treats as having no parent, so a root keeps just its own title.
                ComboBoxModel sectionAddModel = new ComboBoxModel()
                {
                    Id = section.Id,
                    Title = ProductSectionComboBoxTitle(Convert.ToInt32(section.ParentId), section.Title)
                };
                // The child-first title is reversed and trimmed. For example, "Phones >
                // Electronics" splits into "Phones " and " Electronics" and comes out as
                // "Electronics > Phones".
                var titleParts = sectionAddModel.Title?.Split('>');
                sectionAddModel.Title = "";
                if (titleParts != null)
                    foreach (var part in titleParts)
                    {
                        if (sectionAddModel.Title == "")
                            sectionAddModel.Title = part.Trim();
                        else
                            sectionAddModel.Title = part.Trim() + " > " + sectionAddModel.Title;
                    }

                model.Add(sectionAddModel);
            }

            return model.OrderBy(c => c.Title).ToList();
        }

        private string ProductSectionComboBoxTitle(int? id, string text)
        {
            // id is the parent of the section titled text. Each call appends that parent's title
            // and recurses with the parent's own parent, so a section under B under root A gives
            // "text > B > A".
            var title = text;
            if (id != 0 && id != null)
            {
                var productSectionDb = _db.ProductSection.FirstOrDefault(x => x.Id == id);
                title = title + " > " + productSectionDb.Title;
                var productSections = _db.ProductSection.Where(c => c.Id == productSectionDb.ParentId).ToList();
                foreach (var productSection in productSections)
                    title = ProductSectionComboBoxTitle(productSection.Id, title);
            }

            return title;
        }

        public IList<SectionTitleModel> ProductSectionTitleList(int? id, IList<SectionTitleModel> model)
        {
            // Builds a breadcrumb ordered from root to the start section. Each call puts the
            // current section in front of the entries it received, then recurses on the parent.
            // For C under B under root A, [C] becomes [B, C] and then [A, B, C].
            if (id != 0 && id != null)
            {
                IList<SectionTitleModel> titleList = new List<SectionTitleModel>();
                var productSectionDb = _db.ProductSection.Include(c => c.Parent).FirstOrDefault(x => x.Id == id);
                if (productSectionDb != null)
                {
                    if (model.All(c => c.Id != productSectionDb.Id))
                    {
                        SectionTitleModel titleModel = new SectionTitleModel
                        {
                            TitleLink = productSectionDb.Title?.GenerateSlug(),
                            Title = productSectionDb.Title,
                            Id = productSectionDb.Id
                        };
                        titleList.Add(titleModel);
                    }

                    foreach (var entry in model)
                    {
                        titleList.Add(entry);
                    }

                    // The stop test checks the list received rather than titleList, so recursion
                    // ends at a root or at a parent already present.
                    if (productSectionDb?.ParentId != null && model.All(c => c.Id != productSectionDb.ParentId))
                    {
                        titleList = ProductSectionTitleList(productSectionDb.ParentId, titleList);
                    }

                    model = titleList;
                }
            }

            return model;
        }

        public string ProductSectionTitle(int? id, string title)
        {
            // As in ProductSectionComboBoxTitle, id is the parent's id and title is the section's
            // own title.
            var result = ProductSectionComboBoxTitle(id, title);
            var parts = result.Split('>');
            result = "";
            // Blank parts are dropped. Unlike in ProductSectionComboBox, parts are not trimmed, so
            // the spaces around each '>' stay in the result.
            foreach (var part in parts.Where(c => c.Trim() != ""))
            {
                if (result == "")
                    result = part;
                else
                    result = part + " > " + result;
            }

            return result;
        }

        public IList<ProductPageSectionUserModel> FillProductSection(IList<ProductPageSectionUserModel> model,
            IList<int> productSectionIdL, int?[] ps, IList<ProductSection> productSection, IList<int> productSectionIdLr)
        {
            // Only sections listed in productSectionIdL and not yet in productSectionIdLr become
            // nodes. A node is marked with Filter when its id appears in ps.
            foreach (var item in productSection)
            {
                if (productSectionIdL.Any(c => c == item.Id) &&
                    productSectionIdLr.All(c => c != item.Id))
                {
                    ProductPageSectionUserModel sectionModel = new ProductPageSectionUserModel
                    {
                        Id = item.Id,
                        Title = item.Title,
                        ParentId = item.ParentId,
                        Section = new List<ProductPageSectionUserModel>()
                    };
                    if (ps != null && ps.Any(c => c == item.Id))
                        sectionModel.Filter = true;
                    // Children are loaded from the database rather than taken from productSection,
                    // and are built by the same rules.
                    var productSectionChildren = _db.ProductSection.Where(c => c.ParentId == item.Id).ToList();
                    sectionModel.Section = FillProductSection(new List<ProductPageSectionUserModel>(), productSectionIdL, ps,
                        productSectionChildren, productSectionIdLr);
                    // The caller's productSectionIdLr is updated only after the children are
                    // built, so a child that appears later in the outer list is not added again at
                    // that level. With outer list [A, B] and B under A, B is nested under A and
                    // then skipped.
                    foreach (var child in productSectionChildren)
                        productSectionIdLr.Add(child.Id);
                    model.Add(sectionModel);
                }
            }

            return model;
        }
    }
