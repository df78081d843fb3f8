/*
 * Declares queries over the product section hierarchy: walking to parent and child ids, building
 * titles and combo box items, and filling page section models.
 */
using Common;
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.User;

namespace ServiceLayer
{
    public interface IProductSectionService
    {
        /// <summary>
        /// Each walking method takes a nullable id together with a list of the same type it
        /// returns.
        /// </summary>
        IList<int> ProductSectionParentId(int? id, IList<int> model);
        IList<int?> ProductSectionChildren(int? id, IList<int?> model);
        bool ShowProductSection(int productSectionId);
        List<ComboBoxModel> ProductSectionComboBox(int? id);
        string ProductSectionTitle(int? id, string title);
        IList<SectionTitleModel> ProductSectionTitleList(int? id, IList<SectionTitleModel> model);
        /// <summary>
        /// The fill method takes the page models, two id lists, a nullable id array and the
        /// ProductSection records, and returns the page model list type.
        /// </summary>
        IList<ProductPageSectionUserModel> FillProductSection(IList<ProductPageSectionUserModel> model, IList<int> productSectionIdL, int?[] ps, IList<ProductSection> productSection, IList<int> productSectionIdLr);
    }
}
