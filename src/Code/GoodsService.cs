/*
 * Handles sales billing, purchases, stock search, cancellations and invoice lookup for the admin
 * whose RegistrationModel was in the BeanContext "userdetail" session when the service was built.
 * Item lists are turned into a DataSet through context.ConvertToDataSet, and its first table is
 * passed as a table-valued parameter alongside scalar DbParams. Selling an item first derives a
 * bill number from the current sold-item count. DataSets are returned as JSON with renamed tables,
 * while ExecuteNonQuery status strings are themselves serialised, so callers receive a quoted JSON
 * string or "null".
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
    public class GoodsService : IGoodsService<GoodsService>
    {
        readonly IDb db;
        RegistrationModel registrationModel;
        readonly BeanContext context;

        public GoodsService(Db db)
        {
            this.db = db;
            context = BeanContext.GetInstance();
            registrationModel = context.GetCurrentUser("userdetail") as RegistrationModel;
        }

        /// <summary>
        /// Builds a bill number from the user's InVoiceNo prefix, zero padding and the sold-item
        /// total, where the padding fills the total up to the length of the BillingCodeCount
        /// setting. With the default "100000" (six characters) and a total of 42, the padding is
        /// four zeros and the suffix is "000042". A total as long as the setting or longer gets no
        /// padding.
        /// </summary>
        private string InvoiceNumber()
        {
            string invoiceNumber = "";

            string HardCodeForBillNo = context.AppSettingValue("BillingCodeCount");


            string total = "";
            DbParam[] dbParams = new DbParam[]
            {
            };
            DataSet reader = db.GetDataset("sp_SoldItems_Count", dbParams);
            // The procedure must return at least one table, since Tables[0] is read before its row
            // count is checked; only the first row's Total column is used.
            if (reader != null && reader.Tables[0].Rows.Count > 0)
                total = reader.Tables[0].Rows[0]["Total"].ToString();

            if (total != null && total != "")
            {
                int totalLength = total.Length;
                if (string.IsNullOrEmpty(HardCodeForBillNo)) HardCodeForBillNo = "100000";
                int HardCodeLength = HardCodeForBillNo.Length;
                int paddingLength = 0;
                if (HardCodeForBillNo.Length > totalLength)
                {
                    int DifferenceCount = HardCodeLength - totalLength;
                    // A substring of DifferenceCount characters always has length DifferenceCount,
                    // so paddingLength equals the length gap.
                    paddingLength = HardCodeForBillNo.Substring(0, DifferenceCount).Length;
                }
                int zeroCount = 0;
                string zeroPadding = "";
                while (zeroCount < paddingLength)
                {
                    zeroPadding += "0";
                    zeroCount++;
                }
                invoiceNumber = registrationModel.InVoiceNo + zeroPadding + total;
            }
            // When no count came back, the tick count of the current time is used as the bill
            // number instead.
            if (string.IsNullOrEmpty(invoiceNumber)) invoiceNumber = DateTime.Now.Ticks.ToString();
            return invoiceNumber;
        }

        /// <summary>
        /// Returns null when the sale carries no customer model; otherwise it returns the bill as
        /// JSON, or "[]".
        /// </summary>
        public string InsertSoldItemService(UserSoldItem userSoldItem)
        {
            string result = null;
            DataSet reader = null;
            DbParam[] dbParams = null;

            if (userSoldItem.registrationModel != null)
            {
                // The bill number is computed before the items are inserted, so it reflects the
                // count of previously sold items.
                string BillNo = InvoiceNumber();

                reader = context.ConvertToDataSet<BulkInsertSoldItemRecords>(userSoldItem.soldItemRecords, null);

                // Nothing is inserted when the item list converts to an empty table or when no
                // bill number was produced.
                if (reader.Tables[0] != null && reader.Tables[0].Rows.Count > 0 && !string.IsNullOrEmpty(BillNo))
                {
                    // Customer fields come from the sale's own registrationModel, while @AdminUid
                    // comes from the user captured at construction.
                    dbParams = new DbParam[]{
                      new DbParam(reader.Tables[0], null, "@ItemTable"),
                      new DbParam(userSoldItem.registrationModel.CustomerUid, typeof(Guid), "@CustomerUid"),
                      new DbParam(userSoldItem.registrationModel.FullName, typeof(string), "@CustomerName"),
                      new DbParam(userSoldItem.registrationModel.MobileNo, typeof(string), "@MobileNo"),
                      new DbParam(userSoldItem.registrationModel.AlternetNo, typeof(string), "@AlternetNo"),
                      new DbParam(userSoldItem.registrationModel.EmailId, typeof(string), "@EmailId"),
                      new DbParam(userSoldItem.registrationModel.AadaharNo, typeof(string), "@AadharNo"),
                      new DbParam(userSoldItem.registrationModel.GSTNo, typeof(string), "@GSTINNo"),
                      new DbParam(userSoldItem.registrationModel.Address, typeof(string), "@Address"),
                      new DbParam(userSoldItem.registrationModel.ShopName, typeof(string), "@ShopName"),
                      new DbParam(userSoldItem.registrationModel.ShopAddress, typeof(string), "@ShopAddress"),
                      new DbParam(BillNo,typeof(string),"@BillNo"),
                      new DbParam(registrationModel.UserUid,typeof(Guid),"@AdminUid")
                 };

                    string ErrMsg = null;
                    DataSet resultSet = db.GetDataset("sp_SoldItems_InsUpd", dbParams,true, ref ErrMsg);
                    // The insert counts as done only when ErrMsg equals exactly "successfull" and
                    // three tables come back; these are renamed so the JSON has BillDetail,
                    // ShopDetail and CustomerDetail keys.
                    if (ErrMsg == "successfull" && resultSet != null && resultSet.Tables.Count == 3)
                    {

                        resultSet.Tables[0].TableName = "BillDetail";
                        resultSet.Tables[1].TableName = "ShopDetail";
                        resultSet.Tables[2].TableName = "CustomerDetail";
                        result = JsonConvert.SerializeObject(resultSet);

                    }

                    else
                    {
                        result = JsonConvert.SerializeObject(new List<string>());
                    }
                }
                else
                {
                    result = JsonConvert.SerializeObject(new List<string>());
                }
            }
            return result;
        }

        public string UnregisteredCustomerService(RegistrationModel registrationModel)
        {
            string result = null;
            DbParam[] dbParams = null;
            string CustomerName = registrationModel.FirstName + " " + registrationModel.LastName;
            dbParams = new DbParam[]{
                new DbParam(registrationModel.UserUid,typeof(Guid),"@UnregisteredCustomerUid"),
                new DbParam(CustomerName,typeof(string),"@CustomerName"),
                new DbParam(registrationModel.MobileNo,typeof(string),"@MobileNo"),
                new DbParam(registrationModel.AlternetNo,typeof(string),"@AlternetNo"),
                new DbParam(registrationModel.EmailId,typeof(string),"@EmailId"),
                new DbParam(registrationModel.AadaharNo,typeof(string),"@AadharNo"),
                new DbParam(registrationModel.GSTNo,typeof(string),"@GSTINNo"),
                new DbParam(registrationModel.Address,typeof(string),"@Address"),
                new DbParam(registrationModel.ShopName,typeof(string),"@ShopName"),
                new DbParam(registrationModel.ShopAddress,typeof(string),"@ShopAddress"),
                new DbParam(registrationModel.AdminId,typeof(Guid),"@AdminUid")
            };
            result = db.ExecuteNonQuery("sp_UnregisteredCustomer_InsUpd", dbParams, true);

            // Serialising a string yields a quoted JSON string, and a null result becomes the text
            // "null".
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns "null" when the model is null, fails ValidateModal or has no item rows, since
        /// result is never set in those cases.
        /// </summary>
        public string InsertMultiPurchaseItemService(PurchaseModal purchaseModal)
        {
            string result = null;
            DataSet reader = null;
            DbParam[] dbParams = null;

            if (purchaseModal != null)
            {
                ServiceResult valid = context.ValidateModal<PurchaseModal>(purchaseModal);

                if (valid.IsValidModal)
                {
                    reader = context.ConvertToDataSet<PurchaseItemDetail>(purchaseModal.purchaseItemDetails, null);

                    if (reader != null && reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0)
                    {
                        dbParams = new DbParam[]{
                      new DbParam(reader.Tables[0], null, "@ItemTable"),
                      new DbParam(purchaseModal.CustomerUid, typeof(string), "@CustomerUid"),
                      new DbParam(purchaseModal.BillNo,typeof(string),"@BillNo"),
                      new DbParam(purchaseModal.PaidAmount,typeof(double),"@AmountPaid"),
                      new DbParam(purchaseModal.DueAmount,typeof(double),"@AmountDue"),
                      new DbParam(purchaseModal.VehicleNo,typeof(string),"@VehicleNo"),
                      new DbParam(purchaseModal.TransportName,typeof(string),"@TransportationName"),
                      new DbParam(registrationModel.UserUid,typeof(Guid),"@AdminUid"),

                 };

                        result = db.ExecuteNonQuery("sp_PurchaseItems_InsUpd", dbParams, true);
                    }
                }
            }
            return JsonConvert.SerializeObject(result);
        }

        public string AddNewItemsService(PurchaseModal purchaseModal)
        {
            string result = null;
            DataSet reader = null;
            DbParam[] dbParams = null;

            if (purchaseModal != null)
            {
                reader = context.ConvertToDataSet<PurchaseItemDetail>(purchaseModal.purchaseItemDetails, null);

                if (reader != null && reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0)
                {
                    dbParams = new DbParam[]{
                      new DbParam(reader.Tables[0], null, "@ItemTable"),                      
                      new DbParam(purchaseModal.CustomerUid, typeof(Guid), "@VendorUid"),
                      new DbParam(registrationModel.UserUid,typeof(Guid),"@AdminUid"),

                 };

                    result = db.ExecuteNonQuery("sp_AddNewItems_InsUpd", dbParams, true);
                }
            }
            return JsonConvert.SerializeObject(result);
        }

        public string FetchStockFilteredDataService(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            string result = string.Empty;
            // Uses the same search normalisation as the customer list, where empty becomes "1=1"
            // and "__@__" becomes "%". No paging defaults apply here, so the caller's index and
            // size go through unchanged.
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%");
            if (string.IsNullOrEmpty(SortBy)) SortBy = "StockUid";

            // The two string parameters carry an explicit size equal to the length of their value.
            DbParam[] dbParams = new DbParam[]{
                new DbParam(SearchStr,typeof(string),SearchStr.Length,"@SearchStr"),
                new DbParam(SortBy,typeof(string),SortBy.Length,"@SortBy"),
                new DbParam(PageIndex,typeof(int),"@PageIndex"),
                new DbParam(PageSize,typeof(int),"@PageSize")
            };

            string ErrMsg = null;
            DataSet reader = db.GetDataset("sp_Stock_Filter", dbParams, false, ref ErrMsg);

            // An empty stock result returns "" rather than the "[]" used elsewhere.
            if (reader != null && reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0)
            {
                reader.Tables[0].TableName = "Record";
                result = JsonConvert.SerializeObject(reader);
            }
            else
                result = "";


            return result;
        }

        /// <summary>
        /// Numbers the items 1, 2, 3 in list order and stamps each with the admin's UserUid and the
        /// current time. The items are then converted to a table named "CanceledItems".
        /// </summary>
        public string CancelItem(List<CanceledItem> canceledItem)
        {
            int RowIndex = 1;
            foreach (var item in canceledItem)
            {
               item.RowIndex = RowIndex++;
                item.AdminUid = registrationModel.UserUid;
                item.RefundedDate = System.DateTime.Now;
            }

            string ErrMsg = null;
            DataSet reader = context.ConvertToDataSet<CanceledItem>(canceledItem, "CanceledItems");

            // The procedure runs only when at least one item was given; the return value is the
            // procedure's message through ErrMsg, or null when nothing ran.
            if (reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0)
            {
                DbParam[] dbParams = new DbParam[]{
                        new DbParam(reader.Tables[0], null, "@CancelingItemTable")
                    };
                DataSet reader1 = db.GetDataset("sp_CancelingItems_InsUpd", dbParams, true, ref ErrMsg);

            }

            return ErrMsg;
        }

        public string GetInvoiceDetailService(string BillNo)
        {
            // This message is returned for an empty bill number or when the procedure does not
            // return exactly three tables.
            string result = "Invalid Bill number";

            if (!string.IsNullOrEmpty(BillNo))
            {

                // The admin filter here uses the captured user's AdminId, whereas the other
                // methods send its UserUid.
                DbParam[] dbParams = new DbParam[]{
                    new DbParam(BillNo,typeof(string),"@BillNo"),
                     new DbParam(registrationModel.AdminId,typeof(Guid),"@AdminUId")
                    };

                DataSet resultSet = db.GetDataset("sp_SoldItem_GetInvoice", dbParams);

                if (resultSet != null && resultSet.Tables.Count == 3)
                {

                    resultSet.Tables[0].TableName = "BillDetail";
                    resultSet.Tables[1].TableName = "ShopDetail";
                    resultSet.Tables[2].TableName = "CustomerDetail";
                    result = JsonConvert.SerializeObject(resultSet);
                }
            }
            return result;
        }

        public string GetInvoiceService(DateTime InvoiceDate)
        {
            // Returned unless the procedure gives back at least one table; the first table is
            // renamed so its rows appear under "BillNumbers".
            string result = "Invalid date selected";
            DbParam[] dbParams = new DbParam[]{
                    new DbParam(InvoiceDate,typeof(DateTime),"@BillDate"),
                     new DbParam(registrationModel.UserUid,typeof(Guid),"@AdminUId")
                    };

            DataSet resultSet = db.GetDataset("sp_SoldItem_GetInvoiceNo", dbParams);

            if (resultSet != null && resultSet.Tables.Count > 0)
            {

                resultSet.Tables[0].TableName = "BillNumbers";
                result = JsonConvert.SerializeObject(resultSet);
            }


            return result;
        }
    }
}
