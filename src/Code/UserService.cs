/*
 * Handles user registration and role lookup through stored procedures, following the same pattern
 * as the other services. The constructor takes the Db and a MasterService, and reads the current
 * user from BeanContext once. Register sends the submitted user's details but takes ShopUid from
 * the logged-in user, so the submitted model's own ShopUid is not used. It returns the procedure's
 * message. GetRoles returns the roles table as JSON under the name Record. FetchRecordService and
 * CheckMobileExists return null.
 */
using CommonModal.Model;
using Newtonsoft.Json;
using ServiceLayer.src.Interface;
using SpringNet.DbInterface.MsSql.Code;
using SpringNet.DbInterface.MsSql.Interface;
using SpringNet.FactoryContext;
using System;
using System.Data;

namespace ServiceLayer.src.Code
{
    public class UserService : IRegistrationService<UserService>
    {
        private readonly IDb db;
        private RegistrationModel registrationModel;
        private readonly BeanContext context;
        private readonly IMasterService<MasterService> masterService;
       

        public UserService( Db db, IMasterService<MasterService> masterService)
        {
            this.db = db;
            context = BeanContext.GetInstance();
            this.masterService = masterService;
            // This is the logged-in user, separate from the _registrationModel argument that
            // Register receives.
            registrationModel = context.GetCurrentUser("userdetail") as RegistrationModel;
        }
        public string Register(RegistrationModel _registrationModel)
        {
            // RoleUid is sent as @AccessUid with the long type.
            DbParam[] dbParams = {
                new DbParam( _registrationModel.UserUid,typeof(Guid),"@UserUid"),
                new DbParam(_registrationModel.RoleUid,typeof(long),"@AccessUid"),
                new DbParam(_registrationModel.FirstName,typeof(string),"@FirstName"),
                new DbParam(_registrationModel.LastName,typeof(string),"@LastName"),
                new DbParam(_registrationModel.MobileNo,typeof(string),"@MobileNo"),
                new DbParam(_registrationModel.EmailId,typeof(string),"@EmailId"),
                new DbParam(_registrationModel.Address,typeof(string),"@Address"),
                new DbParam(_registrationModel.Dob,typeof(DateTime),"@Dob"),
                new DbParam(_registrationModel.Doj,typeof(DateTime),"@Doj"),
                new DbParam(_registrationModel.State,typeof(string),"@State"),
                new DbParam(_registrationModel.City,typeof(string),"@City"),
                new DbParam(_registrationModel.CustBankAccountNo,typeof(string),"@CustBankAccountNo"),
                new DbParam(_registrationModel.IFSCCode,typeof(string),"@IFSCCode"),
                new DbParam(_registrationModel.AlternetNo,typeof(string),"@AlternetNo"),
                new DbParam(_registrationModel.IsAdmin,typeof(bool),"@IsAdmin"),
                new DbParam(registrationModel.ShopUid,typeof(Guid),"@ShopUid"),

                };
            return db.ExecuteNonQuery("sp_Users_InsUpd", dbParams, true);
        }
        public string FetchRecordService(string SearchStr, string SortBy, int PageIndex, int PageSize)
        {
            if (string.IsNullOrEmpty(SearchStr)) SearchStr = "1=1";
            else SearchStr = SearchStr.Replace("__@__", "%"); 
            return null;
        }

        public string CheckMobileExists(string MobileNo)
        {      
            return null;
        }
        public string GetRoles()
        {
            DataSet dataSet = null;
            // The roles procedure takes no parameters.
            DbParam[] dbParams = {

                  };
            dataSet = db.GetDataset("sp_UserRoles_SelFileter", dbParams);
            // The table is renamed only when exactly one comes back. A null DataSet serializes to
            // the JSON text null.
            if (dataSet != null && dataSet.Tables.Count == 1)
            {
                dataSet.Tables[0].TableName = "Record";
            }

            return JsonConvert.SerializeObject(dataSet);
        }
    }
}
