/*
 * Contract for the warehouse section tree and warehouse codes. It covers visibility, ancestor and
 * descendant lookups, breadcrumb and picker titles, and a nested filter tree. Codes are built from
 * a contracting party, the section path and a local code. WarehouseService implements it over
 * DbContextSite, and its recursive methods extend and return the list they are given.
 */
using System.Collections.Generic;
using Models;
using Models.User;

namespace ServiceLayer
{
    public interface IWarehouseService
    {
        bool ShowWarehouseSection(int warehouseSectionId);
        IList<int?> WarehouseSectionChildren(int? id, IList<int?> model);
        IList<int> WarehouseSectionParentId(int? id, IList<int> model);
        List<ComboBoxModel> WarehouseSectionComboBox(int? id);
        IList<SectionTitleModel> WarehouseSectionTitleList(int? id, IList<SectionTitleModel> model);
        string WarehouseSectionTitle(int? id, string title);
        IList<ProductPageSectionUserModel> FillWarehouseSection(IList<ProductPageSectionUserModel> model,
            IList<int> warehouseSectionIdL, int?[] ps, IList<Domain.Warehouse.WarehouseSection> warehouseSection,
            IList<int> warehouseSectionIdLr);

        bool CheekCode(string code, int? contractingId  , int? warehouseSectionId, int id);

        string GenerateSpecialCodeSection(int? sectionId);

        string GenerateInterceptionCodeIn(int detailsId);

        string GenerateInterceptionCodeOut(int detailsId);

        string GenerateCodeComplete(int? sectionId, int? contractingId , string codeLocal);
    }
}
