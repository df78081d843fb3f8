/*
 * Contract for goods work: recording sold items, adding unregistered customers, filtered stock
 * pages, cancelling items, purchases and new items, and invoices by date or bill number; each
 * result is a string.
 */
using CommonModal.Model;
using System;
using System.Collections.Generic;

namespace ServiceLayer.src.Interface
{
    public interface IGoodsService<T>
    {
        string InsertSoldItemService(UserSoldItem userSoldItem);

        string UnregisteredCustomerService(RegistrationModel registrationModel);

        string FetchStockFilteredDataService(string SearchStr, string SortBy, int PageIndex, int PageSize);

        /// <summary>
        /// Takes a list, so several items can be cancelled in one call.
        /// </summary>
        string CancelItem(List<CanceledItem> canceledItem);

        string InsertMultiPurchaseItemService(PurchaseModal purchaseModal);

        string AddNewItemsService(PurchaseModal purchaseModal);

        string GetInvoiceService(DateTime InvoiceDate);

        string GetInvoiceDetailService(string BillNo);
    }
}
