/*
 * Handles stock, category, sales and purchase operations by passing model values to stored
 * procedures through the injected Db, and returns JSON or procedure messages. Like MasterService,
 * the constructor reads the current user from BeanContext once, and that user's UserUid is sent as
 * the admin identifier on writes. A write whose procedure message reports success triggers a
 * reload through MasterService. Category saves then return refreshed stock data, and batch inserts
 * return full master data. Filter methods normalize the search text, sort column and paging before
 * querying, and name result tables by position as Record and RecordCount. Every read and filter
 * method returns an empty string when no usable result comes back.
 */
using CommonModal.Model;
using Newtonsoft.Json;
using ServiceLayer.src.Interface;
using SpringNet.DbInterface.MsSql.Code;
using SpringNet.DbInterface.MsSql.Interface;
using SpringNet.FactoryContext;
using SpringNet.SpringNetModel;
using System;
using System.Collections.Generic;
using System.Data;

namespace ServiceLayer.src.Code
{
    public class StockRegistrationService : IStockRegistrationService<StockRegistrationService>
    {      
        private readonly IDb db;
        /// <summary>
        /// Captured at construction. AddEditStockItemService, CatagoryService and
        /// BatchInsertStocksService dereference it, so a current user must be present when this
        /// service is created.
        /// </summary>
        private RegistrationModel registrationModel;
        /// <summary>
        /// Used after successful writes to reload stock or master data for the response.
        /// </summary>
        private IMasterService<MasterService> masterService;
        private BeanContext context;
        public StockRegistrationService(Db db, IMasterService<MasterService> masterService)
        {
            this.db = db;
            context = BeanContext.GetInstance();
            registrationModel = context.GetCurrentUser("userdetail") as RegistrationModel;
            this.masterService = masterService;
        }

        public string AddEditStockItemService(Stock stock)
        {
            DataSet dataSet = null;
            // @StockParentUid is always sent as null from here. Every other value comes from the
            // stock model, except @AdminUid, which comes from the logged-in user.
            DbParam[] dbParams =
                {
                new DbParam(stock.StockUid, typeof(Guid), "@StockUid"),
                new DbParam(null, typeof(Guid), "@StockParentUid"),
                new DbParam(stock.ItemName, typeof(string), "@ItemName"),
                new DbParam(stock.Brand, typeof(string), "@Brand"),
                new DbParam(stock.BrandUid, typeof(Guid), "@BrandUid"),
                new DbParam(stock.SerialNumber, typeof(string), "@SerialNumber"),
                new DbParam(stock.Catagory, typeof(string), "@Catagory"),
                new DbParam(stock.CatagoryUid, typeof(Guid), "@CatagoryUid"),
                new DbParam(stock.VendorUid, typeof(Guid), "@VendorUid"),
                new DbParam(stock.Quantity, typeof(int), "@Quantity"),
                new DbParam(stock.AvailableQuantity, typeof(int), "@AvailableQuantity"),
                new DbParam(stock.ActualPrice, typeof(double), "@ActualPrice"),
                new DbParam(stock.SellingPrice, typeof(double), "@SellingPrice"),
                new DbParam(stock.MRP, typeof(double), "@MRP"),
                new DbParam(stock.Discount, typeof(int), "@Discount"),
                new DbParam(stock.ExpiredOn, typeof(DateTime), "@ExpiredOn"),
                new DbParam(registrationModel.UserUid, typeof(string), "@AdminUid"),
                };

            string returnMessage = "";
            // This GetDataset overload fills returnMessage with the procedure's message as well as
            // returning the result sets.
            dataSet = db.GetDataset("sp_Stocks_InsUpd", dbParams, true, ref returnMessage);

            // Tables are named only when the message is exactly "Record inserted successfully" and
            // three tables come back. Any other outcome, such as a differently worded message,
            // serializes the DataSet with whatever names it already has. A null DataSet serializes
            // to the JSON text null.
            if (returnMessage == "Record inserted successfully" && dataSet.Tables.Count == 3)
            {
                dataSet.Tables[0].TableName = "Stocks";
                dataSet.Tables[1].TableName = "Brands";
                dataSet.Tables[2].TableName = "Catagory";
            }
            return JsonConvert.SerializeObject(dataSet);
        }
        public string CatagoryService(CatagoryWithTaxes catagoryWithTaxes)
        {
            string returnMessage = string.Empty;
            // Validation runs before any database call. An invalid model leaves returnMessage
            // empty, so the success check below fails and an empty string is returned.
            ServiceResult serviceResult = context.ValidateModal<CatagoryWithTaxes>(catagoryWithTaxes);
            if (serviceResult.IsValidModal == true)
            {
                DbParam[] dbParams =
                {
                new DbParam(catagoryWithTaxes.CatagoryUid, typeof(Guid), "@CatagoryUid"),
                new DbParam(catagoryWithTaxes.ParentCatagoryUid, typeof(Guid), "@ParentCatagoryUid"),
                new DbParam(catagoryWithTaxes.CatagoryName, typeof(string), "@CatagoryName"),
                new DbParam(catagoryWithTaxes.Description, typeof(string), "@Description"),
                new DbParam(catagoryWithTaxes.SGSTValue, typeof(double), "@SGSTValue"),
                new DbParam(catagoryWithTaxes.IGSTValue, typeof(double), "@IGSTValue"),
                new DbParam(catagoryWithTaxes.CGSTValue, typeof(double), "@CGSTValue"),
                new DbParam(catagoryWithTaxes.CGstUid, typeof(Guid), "@CGstUid"),
                new DbParam(catagoryWithTaxes.IGstUid, typeof(Guid), "@IGstUid"),
                new DbParam(catagoryWithTaxes.SGstUid, typeof(Guid), "@SGstUid"),
                new DbParam(registrationModel.UserUid, typeof(Guid), "@AdminUid"),
                };
                returnMessage = db.ExecuteNonQuery("sp_CatagoryWithTaxes_AddUpdate", dbParams, true);
            }
            // This is a case-insensitive match on "successfully". On success, the plain message is
            // replaced by the refreshed stock JSON (four named tables, or "[]"). Otherwise the
            // procedure's own message is returned unchanged.
            if (returnMessage != null && returnMessage.ToLower().Contains("successfully"))
            {
                returnMessage = masterService.RefreshedStockDataService();
            }
            return returnMessage;
        }
        public string BatchInsertStocksService(List<StockBatchData> stockBatchDatas)
        {
            string returnMessage = string.Empty;
            int rowIndex = 0;
            
            // Stamps each item before conversion with a zero-based RowIndex and the admin Uid.
            // Three items, for example, get 0, 1 and 2. This changes the caller's objects in
            // place.
            foreach (StockBatchData item in stockBatchDatas)
            {
                item.RowIndex = rowIndex++;         
                item.AdminUid = registrationModel.UserUid;
            }
            // The list becomes a DataSet whose first table is sent whole as the @BulkData
            // parameter.
            DataSet dataSet = context.ConvertToDataSet<StockBatchData>(stockBatchDatas, null);
            DbParam[] dbParams =
               {
                new DbParam(dataSet.Tables[0], null, "@BulkData"),
                };
            DataSet ds = db.GetDataset("sp_BulkCtxAndItemDetail_BulkInsUpd", dbParams, true, ref returnMessage);
            // Needs the exact text "Successfully Inserted", whose wording and casing differ from
            // the other procedures' messages. Each check has to match the text of its own
            // procedure.
            if (returnMessage == "Successfully Inserted") returnMessage = masterService.MasterData();
            else returnMessage = "";
            return returnMessage;
        }
    
        public string UpdateSoldItemDetailService(ItemDetail soldItemDetail)
        {
            string returnMessage = string.Empty;
            // ItemUid is sent as @RecordUid together with the paid and due amounts.
            DbParam[] dbParams =
               {
                new DbParam(soldItemDetail.ItemUid, typeof(Guid), "@RecordUid"),
                new DbParam(soldItemDetail.AmountPaid, typeof(double), "@PaidAmount"),
                new DbParam(soldItemDetail.AmountDue, typeof(double), "@DueAmount")
                };
            string message = "";
            DataSet dataSet = db.GetDataset("sp_SoldItems_UpdateEntry", dbParams, true, ref message);
            // The JSON is returned only when the message is exactly "Updated Successfully" and the
            // first table has rows. The procedure is expected to return a second table as well,
            // which is named RecordCount.
            if (message == "Updated Successfully")
            {
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    dataSet.Tables[0].TableName = "Record";
                    dataSet.Tables[1].TableName = "RecordCount";
                    returnMessage = JsonConvert.SerializeObject(dataSet);
                }
                else returnMessage = "";
            }
            else
            {
                returnMessage = "";
            }
            return returnMessage;
        }
        /// <summary>
        /// Same flow as UpdateSoldItemDetailService, but it runs the purchase-entry procedure.
        /// </summary>
        public string UpdatePurchasesRecordDetailService(ItemDetail soldItemDetail)
        {
            string returnMessage = string.Empty;
            DbParam[] dbParams =
               {
                new DbParam(soldItemDetail.ItemUid, typeof(Guid), "@RecordUid"),
                new DbParam(soldItemDetail.AmountPaid, typeof(double), "@PaidAmount"),
                new DbParam(soldItemDetail.AmountDue, typeof(double), "@DueAmount")
                };
            string message = "";
            DataSet dataSet = db.GetDataset("sp_PurchaseItems_UpdateEntry", dbParams, true, ref message);
            if (message == "Updated Successfully")
            {
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    dataSet.Tables[0].TableName = "Record";
                    dataSet.Tables[1].TableName = "RecordCount";
                    returnMessage = JsonConvert.SerializeObject(dataSet);
                }
                else returnMessage = "";
            }
            else
            {
                returnMessage = "";
            }
            return returnMessage;
        }
        public string CreditRecordService(string SoldItemUid)
        {
            string returnMessage = string.Empty;
            // The string Uid is sent with the Guid type. Any non-empty first table is serialized
            // without renaming, so the tables keep the names the Db layer gave them.
            DbParam[] dbParams =
               {
                new DbParam(SoldItemUid, typeof(Guid), "@RecordUid")
                };
            DataSet dataSet = db.GetDataset("sp_CreditRecord_GetByUid", dbParams);
            if (dataSet != null && dataSet.Tables.Count>0 && dataSet.Tables[0].Rows.Count > 0)
                returnMessage = JsonConvert.SerializeObject(dataSet);
            else returnMessage = "";
            return returnMessage;
        }
        public string PurchesCreditRecordService(string SoldItemUid)
        {
            string returnMessage = string.Empty;
            DbParam[] dbParams =
               {
                new DbParam(SoldItemUid, typeof(Guid), "@RecordUid")
                };
            // Runs the same procedure as CreditRecordService, so both methods return the same
            // result for the same Uid.
            DataSet dataSet = db.GetDataset("sp_CreditRecord_GetByUid", dbParams);
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                returnMessage = JsonConvert.SerializeObject(dataSet);
            else returnMessage = "";
            return returnMessage;
        }
        public string GetSoldItemsByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize, bool IsCredit)
        {
            string returnMessage = string.Empty;
            string procName = string.Empty;
            // IsCredit picks the procedure and is also passed as @IsCredit.
            if (IsCredit)
                procName = "sp_SoldItems_SelFileter";            
            else
                procName = "sp_SoldItems_NoDueSelFileter";            
            // An empty search becomes "1=1", which matches every row. Otherwise each "__@__"
            // placeholder becomes a "%" wildcard, so "ItemName like '__@__pen__@__'" becomes
            // "ItemName like '%pen%'".
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            if (string.IsNullOrEmpty(SortBy)) SortBy = "ItemUid";// Default Column to be sorted by 
            // A negative PageIndex becomes 0, and a PageSize below 5 is reset to 10 rather than 5.
            // A size of 3 therefore becomes 10, while 5 stays 5.
            if (PageIndex < 0) PageIndex = 0;
            if (PageSize < 5) PageSize = 10;
            DbParam[] dbParams =
               {
                new DbParam(SearchStr, typeof(string), SearchStr.Length, "@SearchStr"),
                new DbParam(SortBy, typeof(string), SortBy.Length, "@SortBy"),
                new DbParam(PageIndex, typeof(int), "@PageIndex"),
                new DbParam(PageSize, typeof(int), "@PageSize"),
                new DbParam(IsCredit, typeof(bool), "@IsCredit"),
                };
            string message = null;
            DataSet dataSet =  db.GetDataset(procName, dbParams,false,ref message);
            // This check does not look at row counts, so a search with no matches still returns
            // JSON with an empty Record table.
            if (dataSet != null && dataSet.Tables.Count>0)
            {
                dataSet.Tables[0].TableName = "Record";
                dataSet.Tables[1].TableName = "RecordCount";
                returnMessage = JsonConvert.SerializeObject(dataSet);
            }
            else returnMessage = "";
            return returnMessage;
        }
        public string GetPurchaseItemsByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            string returnMessage = string.Empty;            
            // Applies the same search, sort and paging normalization as the sold-items filter,
            // with ItemUid as the default sort column.
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            if (string.IsNullOrEmpty(SortBy)) SortBy = "ItemUid";// Default Column to be sorted by 
            if (PageIndex < 0) PageIndex = 0;
            if (PageSize < 5) PageSize = 10;
            DbParam[] dbParams =
               {
                new DbParam(SearchStr, typeof(string), SearchStr.Length, "@SearchStr"),
                new DbParam(SortBy, typeof(string), SortBy.Length, "@SortBy"),
                new DbParam(PageIndex, typeof(int), "@PageIndex"),
                new DbParam(PageSize, typeof(int), "@PageSize"),
                };
            string message = null;
            DataSet dataSet = db.GetDataset("sp_PurchesItems_SelFileter", dbParams, false, ref message);
            // Unlike the sold-items filter, this one requires at least one matching row; with no
            // matches it returns an empty string.
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                dataSet.Tables[0].TableName = "Record";
                dataSet.Tables[1].TableName = "RecordCount";
                returnMessage = JsonConvert.SerializeObject(dataSet);
            }
            else returnMessage = "";
            return returnMessage;
        }
        
        
        public string GetItemByFilter(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            string returnMessage = string.Empty; 
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            // The default sort column here is ItemName.
            if (string.IsNullOrEmpty(SortBy)) SortBy = "ItemName";// Default Column to be sorted by 
            if (PageIndex < 0) PageIndex = 0;
            if (PageSize < 5) PageSize = 10;
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            DbParam[] dbParams =
              {
                new DbParam(SearchStr, typeof(string), SearchStr.Length, "@SearchStr"),
                new DbParam(SortBy, typeof(string), SortBy.Length, "@SortBy"),
                new DbParam(PageIndex, typeof(int), "@PageIndex"),
                new DbParam(PageSize, typeof(int), "@PageSize"),
                  };
            string message = null;
            DataSet dataSet = db.GetDataset("sp_Purchasetems_SelFileter", dbParams, false, ref message);
            // JSON is returned only when there are exactly two tables and the first has rows.
            if (dataSet != null && dataSet.Tables.Count == 2 && dataSet.Tables[0].Rows.Count > 0)
            {
                dataSet.Tables[0].TableName = "Record";
                dataSet.Tables[1].TableName = "RecordCount";
                returnMessage = JsonConvert.SerializeObject(dataSet);
            }
            else returnMessage = "";

            return returnMessage;
        }
        public string GetStockDetailService(String StockUid)
        {
            string returnMessage = string.Empty;
            DbParam[] dbParams =
               {
                new DbParam(StockUid, typeof(Guid), "@StockUid")
                };
            DataSet dataSet = db.GetDataset("sp_Stock_ItemByUid", dbParams);
            // The result must be exactly one non-empty table, which is named Record.
            if (dataSet != null && dataSet.Tables.Count == 1 && dataSet.Tables[0].Rows.Count > 0)
            {
                dataSet.Tables[0].TableName = "Record";
                returnMessage = JsonConvert.SerializeObject(dataSet);
            }
            else returnMessage = "";
                return returnMessage;
        }
        public string GetStocksDetailByFilterService(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            string returnMessage = string.Empty;
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            // The default sort column here is StockUid.
            if (string.IsNullOrEmpty(SortBy)) SortBy = "StockUid";// Default Column to be sorted by 
            if (PageIndex < 0) PageIndex = 0;
            if (PageSize < 5) PageSize = 10;
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            DbParam[] dbParams =
              {
                new DbParam(SearchStr, typeof(string), SearchStr.Length, "@SearchStr"),
                new DbParam(SortBy, typeof(string), SortBy.Length, "@SortBy"),
                new DbParam(PageIndex, typeof(int), "@PageIndex"),
                new DbParam(PageSize, typeof(int), "@PageSize"),
                  };
            string message = null;
            DataSet dataSet = db.GetDataset("sp_StocksDetail_SelFileter", dbParams, false, ref message);
            // Like GetItemByFilter, this needs exactly two tables and at least one row in the
            // first.
            if (dataSet != null && dataSet.Tables.Count == 2 && dataSet.Tables[0].Rows.Count > 0)
            {
                dataSet.Tables[0].TableName = "Record";
                dataSet.Tables[1].TableName = "RecordCount";
                returnMessage = JsonConvert.SerializeObject(dataSet);
            }
            else returnMessage = "";

            return returnMessage;
        }
    }
}
