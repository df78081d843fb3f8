/*
 * Loads master and lookup data and saves roles through SQL Server stored procedures, returning
 * JSON strings. The constructor keeps the Db and reads the current user from the BeanContext
 * singleton under the "userdetail" key. MasterDataByUid and MasterData run the same procedure, one
 * for a given user and one for the user captured at construction. Result tables are named by
 * position so that Newtonsoft serializes the DataSet as an object keyed by those names. When the
 * table count is not the expected one, the methods return an empty JSON array "[]" instead.
 */
using CommonModal.Model;
using Newtonsoft.Json;
using ServiceLayer.src.Interface;
using SpringNet.DbInterface.MsSql.Code;
using SpringNet.DbInterface.MsSql.Interface;
using SpringNet.FactoryContext;
using System;
using System.Collections.Generic;
using System.Data;

namespace ServiceLayer.src.Code
{
    public class MasterService : IMasterService<MasterService>
    {
        private readonly IDb db;
        private BeanContext context;
        /// <summary>
        /// The logged-in user, read once when the service is built. The `as` cast leaves it null
        /// when the stored entry is not a RegistrationModel, and MasterData needs it to be
        /// non-null.
        /// </summary>
        private RegistrationModel registrationModel;
        public MasterService(Db db)
        {
            this.db = db;
            context = BeanContext.GetInstance();
            registrationModel = context.GetCurrentUser("userdetail") as RegistrationModel;
        }

        /// <summary>
        /// Runs sp_GetMasterData for the given user rather than the logged-in one.
        /// </summary>
        public string MasterDataByUid(Guid UserUid)
        {
            string response = null;
            DbParam[] dbParams = { new DbParam(UserUid, typeof(Guid), "@UserUid") };
            DataSet dataSet = db.GetDataset("sp_GetMasterData", dbParams);

            // Names are assigned by position, so the procedure must return its results in the
            // order Stocks, Brands, Catagory, Customer, Vendor, MasterDetail, CurrentUser,
            // ApplicationMenu. A seven-table result, for example, gets no names and "[]" is
            // returned instead.
            if (dataSet.Tables.Count == 8)
            {
                dataSet.Tables[0].TableName = "Stocks";
                dataSet.Tables[1].TableName = "Brands";
                dataSet.Tables[2].TableName = "Catagory";
                dataSet.Tables[3].TableName = "Customer";
                dataSet.Tables[4].TableName = "Vendor";
                dataSet.Tables[5].TableName = "MasterDetail";
                dataSet.Tables[6].TableName = "CurrentUser";
                dataSet.Tables[7].TableName = "ApplicationMenu";

                if (dataSet == null)
                    response = JsonConvert.SerializeObject(new List<string>());
                else
                    response = JsonConvert.SerializeObject(dataSet);
            }
            else
            {
                response = JsonConvert.SerializeObject(new List<string>());
            }
            return response;
        }
        public string MasterData()
        {
            string response = null;
            // Same flow as MasterDataByUid, keyed on the user captured at construction instead of
            // an argument.
            DbParam[] dbParams = { new DbParam(registrationModel.UserUid, typeof(Guid), "@UserUid") };
            DataSet dataSet = db.GetDataset("sp_GetMasterData", dbParams);

            if (dataSet.Tables.Count == 8)
            {
                dataSet.Tables[0].TableName = "Stocks";
                dataSet.Tables[1].TableName = "Brands";
                dataSet.Tables[2].TableName = "Catagory";
                dataSet.Tables[3].TableName = "Customer";
                dataSet.Tables[4].TableName = "Vendor";
                dataSet.Tables[5].TableName = "MasterDetail";
                dataSet.Tables[6].TableName = "CurrentUser";
                dataSet.Tables[7].TableName = "ApplicationMenu";

                if (dataSet == null)
                    response = JsonConvert.SerializeObject(new List<string>());
                else
                    response = JsonConvert.SerializeObject(dataSet);
            }
            else
            {
                response = JsonConvert.SerializeObject(new List<string>());
            }
            return response;
        }
        public string RefreshedStockDataService()
        {
            string response = null;
            DbParam[] dbParams = new DbParam[] { };
            // Sends no parameters, so the refresh is not scoped to any user.
            DataSet dataSet = db.GetDataset("sp_RefreshedStockData", dbParams);

            // Four tables are named by position; any other count gives "[]".
            if (dataSet.Tables.Count == 4)
            {
                dataSet.Tables[0].TableName = "Stocks";
                dataSet.Tables[1].TableName = "Brands";
                dataSet.Tables[2].TableName = "Catagory";
                dataSet.Tables[3].TableName = "MasterDetail";

                if (dataSet == null)
                    response = JsonConvert.SerializeObject(new List<string>());
                else
                    response = JsonConvert.SerializeObject(dataSet);
            }
            else
            {
                response = JsonConvert.SerializeObject(new List<string>());
            }
            return response;
        }
        public string AddUpdateNewRoleService(NewRolesModal newRolesModal)
        {
            DbParam[] dbParams = {
                new DbParam(newRolesModal.PageNames, typeof(string), "@PageNames"),
                new DbParam(newRolesModal.RoleName, typeof(string), "@RoleName"),
            };
            // Returns the message string that ExecuteNonQuery yields for the role save.
            return db.ExecuteNonQuery("sp_AddUpdateNewRole", dbParams, true);
        }

    }
}
