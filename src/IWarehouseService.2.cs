using DataLayer;
using Microsoft.EntityFrameworkCore;
using Common;
using Models;
using Domain.Warehouse;
using Models.User;

namespace ServiceLayer
{
    /// <summary>
    /// Builds warehouse codes and works on the warehouse section tree the same way product sections
    /// do.
    /// </summary>
    public interface IWarehouseService
    {
        string GenerateSpecialCodeSection(int? sectionId);
        /// <summary>
        /// Checks that code is unique within the contracting party and section, leaving out the
        /// record with this id.
        /// </summary>
        bool CheekCode(string code, int? contractingId, int? warehouseSectionId, int id);
        /// <summary>
        /// The full code is made from the section code, the contracting party and the local code.
        /// </summary>
        string GenerateCodeComplete(int? sectionId, int? contractingId, string codeLocal);
        /// <summary>
        /// Entry and exit codes come from the same details record.
        /// </summary>
        string GenerateInterceptionCodeIn(int detailsId);
        string GenerateInterceptionCodeOut(int detailsId);
        /// <summary>
        /// Fills the list passed in with ancestor ids, the same way ProductSectionParentId does.
        /// </summary>
        IList<int> WarehouseSectionParentId(int? id, IList<int> model);
        IList<int?> WarehouseSectionChildren(int? id, IList<int?> model);
        bool ShowWarehouseSection(int warehouseSectionId);
        List<ComboBoxModel> WarehouseSectionComboBox(int? id);
        string WarehouseSectionTitle(int? id, string title);
        IList<SectionTitleModel> WarehouseSectionTitleList(int? id, IList<SectionTitleModel> model);
        IList<ProductPageSectionUserModel> FillWarehouseSection(IList<ProductPageSectionUserModel> model, IList<int> warehouseSectionIdL, int?[] ps, IList<WarehouseSection> warehouseSection, IList<int> warehouseSectionIdLr);
    }
}
