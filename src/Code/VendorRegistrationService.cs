/*
 * Registers vendors and pages through them using stored procedures on the injected database, and
 * both methods return strings. Register sends the model's fields with the current user's id as
 * admin; on a success message it returns the master service's data instead. FetchRecordService
 * fills in defaults for filter, sort and paging, then returns the two result tables as JSON. The
 * current user is read once, when the service is built.
 */
using SpringNet.DbInterface.MsSql.Interface;
using CommonModal.Model;
using ServiceLayer.src.Code;
using ServiceLayer.src.Interface;
using SpringNet.DbInterface.MsSql.Code;
using System;
using System.Data;
using SpringNet.FactoryContext;
namespace ServiceLayer.src.Code
{
    public partial class VendorRegistrationService : IRegistrationService<VendorRegistrationService>
    {
        private readonly IDb db;
        private BeanContext context;
        private readonly IMasterService<MasterService> masterService;
        /// <summary>
        /// Current user taken from the bean context at construction; Register reads its UserUid for
        /// every call.
        /// </summary>
        RegistrationModel registrationModel;
        public VendorRegistrationService(Db db, IMasterService<MasterService> masterService)
        {
            this.db = db;
            context = BeanContext.GetInstance();
            this.masterService = masterService;
            // The `as` cast gives null if nothing, or something other than a RegistrationModel, is
            // stored under "userdetail". Register then fails when it reads UserUid, so a user must
            // be in context before this service is created.
            registrationModel = context.GetCurrentUser("userdetail") as RegistrationModel;
        }


        public string Register(RegistrationModel _registrationModel)
        {
            string result = null;

            // Bank account number and IFSC code are each sent twice, under two parameter names.
            // @IsClient is fixed to false for this vendor path.
            DbParam[] dbparam =
            {
                new DbParam(_registrationModel.CustomerUid,typeof(string),"@CustomerUid"),
                new DbParam(_registrationModel.FirstName,typeof(string),"@FirstName"),
                new DbParam(_registrationModel.LastName,typeof(string),"@LastName"),
                new DbParam(_registrationModel.Gender,typeof(bool),"@Gender"),
                new DbParam(_registrationModel.MobileNo,typeof(string),"@MobileNo"),
                new DbParam(_registrationModel.AlternetNo,typeof(string),"@AlternetMobileNo"),
                new DbParam(_registrationModel.PhoneNo,typeof(string),"@PhoneNo"),
                new DbParam(_registrationModel.EmailId,typeof(string),"@EmailId"),
                new DbParam(_registrationModel.ShopName,typeof(string),"@ShopName"),
                new DbParam(_registrationModel.Address,typeof(string),"@FullAddress"),
                new DbParam(_registrationModel.LicenseNo,typeof(string),"@LicenseNo"),
                new DbParam(_registrationModel.GSTNo,typeof(string),"@GSTNo"),
                new DbParam(_registrationModel.AadaharNo,typeof(string),"@AadharNo"),
                new DbParam(_registrationModel.State,typeof(string),"@State"),
                new DbParam(_registrationModel.City,typeof(string),"@City"),
                new DbParam(_registrationModel.Pincode,typeof(string),"@Pincode"),
                new DbParam(_registrationModel.CustBankAccountNo,typeof(string),"@CustBankAccountNo"),
                new DbParam(_registrationModel.IFSCCode,typeof(string),"@IFSCCode"),
                new DbParam(_registrationModel.SiteUrl,typeof(string),"@SiteUrl"),
                new DbParam(_registrationModel.ImagePath,typeof(string),"@ImagePath"),
                new DbParam(_registrationModel.IsPremium,typeof(bool),"@IsPremium"),
                new DbParam(registrationModel.UserUid, typeof(Guid), "@AdminId"),
                new DbParam(false,typeof(bool),"@IsClient"),
                new DbParam(_registrationModel.Dob,typeof(DateTime),"@Dob"),
                new DbParam(_registrationModel.CustBankAccountNo,typeof(string),"@AccountNo"),
                new DbParam(_registrationModel.BankName,typeof(string),"@BankName"),
                new DbParam(_registrationModel.IFSCCode,typeof(string),"@Ifsc"),
                new DbParam(_registrationModel.Branch,typeof(string),"@Branch")

            };

            // The procedure's reply is a status string, and it is checked for success below.
            result = db.ExecuteNonQuery("sp_Customer_InsUpd", dbparam, true);


            if (result != null)
            {
                // Case-sensitive text match. A reply containing "successfully" is replaced by the
                // master-data string, any other reply becomes "", and a null reply stays null.
                if (result.IndexOf("successfully") != -1)
                    result = masterService.MasterData();
                else result = "";
            }

            return result;
        }

        /// <summary>
        /// Builds a paged, filtered list; for example a call with "", "", -3, 0 runs with "1=1",
        /// "CustomerUid", 0 and 10.
        /// </summary>
        public string FetchRecordService(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            // The search text goes to the procedure as a condition; "1=1" holds for every row, so
            // an empty search filters nothing. The "__@__" marker in client text is turned into
            // the SQL LIKE wildcard "%".
            if (string.IsNullOrEmpty(SearchStr))
                SearchStr = "1=1";
            else
                SearchStr = SearchStr.Replace("__@__", "%");

            if (string.IsNullOrEmpty(SortBy))
                SortBy = "CustomerUid";
            // Any index of zero or below becomes 0, and a page size of zero or below becomes 10.
            if (!(PageIndex > 0))
                PageIndex = 0;
            if (!(PageSize > 0))
                PageSize = 10;

            string result = null;

            DbParam[] dbParams = {
                new DbParam(SearchStr,typeof(string),"@SearchStr"),
                new DbParam(SortBy,typeof(string),"@SortBy"),
                new DbParam(PageIndex,typeof(int),"@PageIndex"),
                new DbParam(PageSize,typeof(int),"@PageSize"),
                new DbParam(false,typeof(int),"@IsClient")
            };

            DataSet ds = db.GetDataset("sp_Customer_SelFileter", dbParams);

            // Only a result with exactly two tables is used. The names become the JSON keys, so
            // callers read "Record" for rows and "RecordCount" for the total.
            if (ds != null && ds.Tables.Count == 2)
            {
                ds.Tables[0].TableName = "Record";
                ds.Tables[1].TableName = "RecordCount";
                result = Newtonsoft.Json.JsonConvert.SerializeObject(ds);

            }
            else { result = Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.List<string>()); }

            return result;
        }

        public string CheckMobileExists(string MobileNo) { return null; }
    }
}
