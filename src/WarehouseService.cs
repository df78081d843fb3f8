/*
 * Reads the WarehouseSection tree through DbContextSite to check visibility, list ancestors and
 * descendants, build path titles and picker entries, and compose warehouse codes. Sections link
 * upward by ParentId, and most methods climb or descend that link recursively with one query per
 * level. The private title helper builds titles child first, so callers reverse them, while
 * CodeComplete prepends to get root-first codes. A full code is the contracting party's company
 * id, then the section codes, then the local code, and CheekCode tests whether it is unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataLayer;
using Domain.Warehouse;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.User;

namespace ServiceLayer
{
    public class WarehouseService : IWarehouseService
    {
        private readonly DbContextSite _db;

        public WarehouseService(DbContextSite db)
        {
            _db = db;
        }

        /// <summary>
        /// False when the section or any of its ancestors has Show false, so hiding a section hides
        /// its whole subtree. An id not in the table yields true.
        /// </summary>
        public bool ShowWarehouseSection(int warehouseSectionId)
        {
            var ids = WarehouseSectionParentId(warehouseSectionId, new List<int> { warehouseSectionId });
            if (ids != null)
                foreach (var id in ids)
                    if (_db.WarehouseSection.Any(x => x.Id == id && x.Show == false))
                        return false;
            return true;
        }

        /// <summary>
        /// Adds visible descendants depth first. The start section must itself be shown, and a
        /// hidden child is skipped together with its subtree. For example, 5 with children 6 and 8,
        /// and 9 under 6, adds 6, 9, 8 if the children come back in that order.
        /// </summary>
        public IList<int?> WarehouseSectionChildren(int? id, IList<int?> model)
        {
            if (id != 0 && id != null)
            {
                var section = _db.WarehouseSection.Include(c => c.Children)
                    .FirstOrDefault(x => x.Id == id && x.Show == true);
                if (section?.Children != null)
                    foreach (var warehouseSectionDb in section.Children.Where(c => c.Show))
                    {
                        model.Add(warehouseSectionDb.Id);
                        model = WarehouseSectionChildren(warehouseSectionDb.Id, model);
                    }
            }

            return model;
        }

        /// <summary>
        /// Collects the section and its ancestors, nearest first, into the list passed in: 7 under
        /// root 3, started with [7], gives [7, 3]. An unknown id leaves the list as it was passed.
        /// </summary>
        public IList<int> WarehouseSectionParentId(int? id, IList<int> model)
        {
            if (id != 0 && id != null)
            {
                var warehouseSectionDb = _db.WarehouseSection.Include(c => c.Parent)
                    .FirstOrDefault(x => x.Id == id);
                if (warehouseSectionDb == null)
                    return model;
                // Only the first visit to a section is added, and recursion stops once the parent
                // is already in the list, so a cycle in ParentId cannot loop forever.
                if (model.All(c => c != warehouseSectionDb.Id))
                    model.Add(warehouseSectionDb.Id);
                if (warehouseSectionDb.ParentId != null &&
                    model.All(c => c != warehouseSectionDb.ParentId)) model = WarehouseSectionParentId(warehouseSectionDb.ParentId, model);
            }

            return model;
        }

        /// <summary>
        /// Returns every section except id and its subtree, each titled by its path from the root
        /// and sorted by that path, so children follow their parents. A null id excludes nothing.
        /// </summary>
        public List<ComboBoxModel> WarehouseSectionComboBox(int? id)
        {
            IList<ComboBoxModel> model = new List<ComboBoxModel>();
            var warehouseSectionDbL = _db.WarehouseSection.ToList();
            // The chosen section and its whole subtree, hidden or not, are taken out, so a section
            // cannot be offered as its own parent or put under its own descendant.
            var ids = new List<int?> { id };
            // Breadth-first walk: ids grows as the loop runs, and the loop ends when no new
            // children are found.
            for (var i = 0; id != null && i < ids.Count; i++)
                ids.AddRange(warehouseSectionDbL.Where(c => c.ParentId == ids[i]).Select(c => (int?)c.Id));
            if (id != null)
                foreach (var item in ids)
                {
                    var warehouseSectionDb = warehouseSectionDbL.FirstOrDefault(c => c.Id == item);
                    if (warehouseSectionDb != null) warehouseSectionDbL.Remove(warehouseSectionDb);
                }

            foreach (var warehouseSectionDb in warehouseSectionDbL)
            {
                var modelL = new ComboBoxModel
                {
                    Id = warehouseSectionDb.Id,
                    Title = WarehouseSectionComboBoxTitle(Convert.ToInt32(warehouseSectionDb.ParentId),
                        warehouseSectionDb.Title)
                };
                // The helper gives the path child first, e.g. "Shelf > Room > Store"; trimming and
                // prepending each piece yields "Store > Room > Shelf".
                var modelTitle = modelL.Title?.Split('>');
                modelL.Title = "";
                if (modelTitle != null)
                    foreach (var title in modelTitle)
                        if (modelL.Title == "")
                            modelL.Title = title.Trim();
                        else
                            modelL.Title = title.Trim() + " > " + modelL.Title;
                model.Add(modelL);
            }

            return model.OrderBy(c => c.Title).ToList();
        }

        /// <summary>
        /// Appends the title of id, then the title of each ancestor, to text: text "Shelf" with id
        /// Room under Store gives "Shelf &gt; Room &gt; Store". The id must exist; 0 or null
        /// returns text unchanged.
        /// </summary>
        private string WarehouseSectionComboBoxTitle(int? id, string text)
        {
            var textTitle = text;
            if (id != 0 && id != null)
            {
                var warehouseSectionDb = _db.WarehouseSection.FirstOrDefault(x => x.Id == id);
                textTitle = textTitle + " > " + warehouseSectionDb.Title;
                foreach (var warehouseSection in _db.WarehouseSection.Where(c => c.Id == warehouseSectionDb.ParentId)
                             .ToList())
                    textTitle = WarehouseSectionComboBoxTitle(warehouseSection.Id, textTitle);
            }

            return textTitle;
        }

        /// <summary>
        /// Returns breadcrumbs root first: each level puts its own entry before the list passed in,
        /// then recurses on the parent. For 7 under root 3 with an empty list, level 7 gives [7]
        /// and level 3 gives [3, 7].
        /// </summary>
        public IList<SectionTitleModel> WarehouseSectionTitleList(int? id, IList<SectionTitleModel> model)
        {
            if (id != 0 && id != null)
            {
                IList<SectionTitleModel> modelL = new List<SectionTitleModel>();
                var warehouseSectionDb = _db.WarehouseSection.Include(c => c.Parent)
                    .FirstOrDefault(x => x.Id == id);
                if (warehouseSectionDb != null && model.All(c => c.Id != warehouseSectionDb.Id))
                {
                    var modelAdd = new SectionTitleModel();
                    modelAdd.TitleLink = warehouseSectionDb.Title?.GenerateSlug();
                    modelAdd.Title = warehouseSectionDb.Title;
                    modelAdd.Id = warehouseSectionDb.Id;
                    modelL.Add(modelAdd);
                }

                foreach (var modelParent in model) modelL.Add(modelParent);
                if (warehouseSectionDb?.ParentId != null &&
                    model.All(c => c.Id != warehouseSectionDb.ParentId)) modelL = WarehouseSectionTitleList(warehouseSectionDb.ParentId, modelL);
                model = modelL;
            }

            return model;
        }

        /// <summary>
        /// Builds the same path as the picker title, but blank pieces are dropped and pieces are
        /// not trimmed. With an empty title, the leading blank piece falls away and the result is
        /// the path of id itself.
        /// </summary>
        public string WarehouseSectionTitle(int? id, string title)
        {
            var warehouseSectionTitle = WarehouseSectionComboBoxTitle(id, title);
            var modelTitle = warehouseSectionTitle.Split('>');
            warehouseSectionTitle = "";
            foreach (var titleL in modelTitle.Where(c => c.Trim() != ""))
                if (warehouseSectionTitle == "")
                    warehouseSectionTitle = titleL;
                else
                    warehouseSectionTitle = titleL + " > " + warehouseSectionTitle;
            return warehouseSectionTitle;
        }

        /// <summary>
        /// Nests the sections in warehouseSection whose ids are in warehouseSectionIdL and not yet
        /// in warehouseSectionIdLr, loading each node's children from the database. Ids in ps,
        /// which may be null, set Filter. Each node's child ids then go into the caller's
        /// warehouseSectionIdLr, so later entries of the same list don't repeat them at this level.
        /// </summary>
        public IList<ProductPageSectionUserModel> FillWarehouseSection(IList<ProductPageSectionUserModel> model,
            IList<int> warehouseSectionIdL, int?[] ps, IList<Domain.Warehouse.WarehouseSection> warehouseSection,
            IList<int> warehouseSectionIdLr)
        {
            foreach (var item in warehouseSection)
                if (warehouseSectionIdL.Any(c => c == item.Id) &&
                    warehouseSectionIdLr.All(c => c != item.Id))
                {
                    var modelL = new ProductPageSectionUserModel
                    {
                        Id = item.Id,
                        Title = item.Title,
                        ParentId = item.ParentId,
                        Section = new List<ProductPageSectionUserModel>()
                    };
                    if (ps != null && ps.Any(c => c == item.Id)) modelL.Filter = true;
                    var warehouseSectionL = _db.WarehouseSection.Where(c => c.ParentId == item.Id).ToList();
                    modelL.Section = FillWarehouseSection(new List<ProductPageSectionUserModel>(), warehouseSectionIdL,
                        ps, warehouseSectionL, warehouseSectionIdLr);
                    foreach (var section in warehouseSectionL) warehouseSectionIdLr.Add(section.Id);
                    model.Add(modelL);
                }

            return model;
        }
        
        /// <summary>
        /// True means the code is free. Only with positive section and party ids and a non-empty
        /// code is the full code looked up among the Warehouse rows other than id. A null id fails
        /// the lifted &gt; test and skips the check.
        /// </summary>
        public bool CheekCode(string code, int? contractingId, int? warehouseSectionId, int id)
        {
            if (warehouseSectionId > 0 && contractingId > 0 && !code.IsNullOrEmpty())
            {
                var codeComplete = GenerateCodeComplete(warehouseSectionId, contractingId, code);
                return _db.Warehouse.FirstOrDefault(c => c.Code == codeComplete && c.Id != id) == null;
            }  
            return true;
        }
        
        public string GenerateSpecialCodeSection(int? sectionId)
        {
            return CodeComplete(sectionId, "");
        }

        /// <summary>
        /// Loads the detail together with its item's warehouse in one query; detailsId must exist.
        /// The warehouse's full code gets the detail id appended, so "12ABC7" and 45 give
        /// "12ABC745".
        /// </summary>
        public string GenerateInterceptionCodeIn(int detailsId)
        {
            var details = _db.WarehouseInItemDetails.Include(c => c.WarehouseInItem).ThenInclude(c => c.WarehouseIn)
                .Include(c => c.WarehouseInItem).ThenInclude(c => c.Warehouse)
                .FirstOrDefault(c => c.Id == detailsId);
            var code = GenerateCodeComplete(details.WarehouseInItem.Warehouse.WarehouseSectionId,
                        details.WarehouseInItem.Warehouse.OwnerContractingPartyId ,
                        details.WarehouseInItem.Warehouse.Code);
            return code + detailsId;
        }
        
        /// <summary>
        /// Same as the incoming version, over the outgoing detail tables.
        /// </summary>
        public string GenerateInterceptionCodeOut(int detailsId)
        {
            var details = _db.WarehouseOutItemDetails.Include(c => c.WarehouseOutItem).ThenInclude(c => c.WarehouseOut)
                .Include(c => c.WarehouseOutItem).ThenInclude(c => c.Warehouse)
                .FirstOrDefault(c => c.Id == detailsId);
            var code = GenerateCodeComplete(details.WarehouseOutItem.Warehouse.WarehouseSectionId,
                        details.WarehouseOutItem.Warehouse.OwnerContractingPartyId , 
                        details.WarehouseOutItem.Warehouse.Code);
            return code + detailsId;
        }

        /// <summary>
        /// Company id 12, section codes A, B, C from the root, and local code 7 give "12ABC7". When
        /// no party is found, the null prefix adds nothing to the string.
        /// </summary>
        public string GenerateCodeComplete(int? sectionId, int? contractingId, string codeLocal)
        {
            var code = CodeComplete(sectionId, "");
            var contracting = _db.ContractingParty.Find(contractingId);
            return contracting?.ContractingPartyCompanyId + code + codeLocal;
        }

        /// <summary>
        /// Prepends each SpecialCode while climbing, so the root ends up first: Shelf "C" under
        /// Room "B" under Store "A" turns "" into "C", then "BC", then "ABC".
        /// </summary>
        private string CodeComplete(int? id, string code)
        {
            if ( id != 0 && id != null)
            {
                var  warehouseSection = _db.WarehouseSection.FirstOrDefault(x => x.Id == id);
                code = warehouseSection.SpecialCode + code;
                foreach (var warehouseSectionItem in _db.WarehouseSection.Where(c => c.Id == warehouseSection.ParentId)
                             .ToList())
                    code = CodeComplete(warehouseSectionItem.Id, code);
            }

            return code;
        }
    }
}
