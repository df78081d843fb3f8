/*
 * Contract for stock items: adding or editing, filtered pages of items, stock, sold and purchase
 * records, record-detail updates, batch insert, categories with taxes, and credit records for sold
 * and purchased items. Each method returns a string.
 */
using CommonModal.Model;
using System.Collections.Generic;

namespace ServiceLayer.src.Interface
{
    public interface IStockRegistrationService<T>
    {
        string AddEditStockItemService(Stock stock);

        /// <summary>
        /// The filtered pages here take search, sort, page index and page size, the same inputs as
        /// the registration paging.
        /// </summary>
        string GetItemByFilter(string SearchStr, string SortBy, int PageIndex, int PageSize);

        string GetStockDetailService(string StockUid);

        string GetStocksDetailByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize);

        /// <summary>
        /// Unlike the other pages, sold items also take a flag to pick credit records.
        /// </summary>
        string GetSoldItemsByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize, bool IsCredit);

        string UpdateSoldItemDetailService(ItemDetail soldItemDetail);

        string UpdatePurchasesRecordDetailService(ItemDetail soldItemDetail);

        /// <summary>
        /// Takes a whole list, so many stock rows go in through one call.
        /// </summary>
        string BatchInsertStocksService(List<StockBatchData> stockBatchDatas);

        string CatagoryService(CatagoryWithTaxes catagoryWithTaxes);

        string CreditRecordService(string SoldItemUid);

        string PurchesCreditRecordService(string SoldItemUid);

        string GetPurchaseItemsByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize);
    }
}
