/*
 * Authenticates users and registers shops by calling SQL Server stored procedures through the
 * injected database wrapper. AuthUser maps the login procedure's result tables and opens a session
 * in the shared BeanContext under the "userdetail" key. It then asks the master service for that
 * user's master data. ShopSigupService validates the signup model, splits the full name and
 * derives a short billing code with GenerateBillingCode before calling the shop registration
 * procedure. Results are the strings produced by the database or master service layers, or null
 * when a check fails.
 */
using SpringNet.DbInterface.MsSql.Code;
using SpringNet.DbInterface.MsSql.Interface;
using System;
using System.Data;
using CommonModal.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using ServiceLayer.src.Interface;
using SpringNet.FactoryContext;
using SpringNet.SpringNetModel;
using static SpringNet.SpringNetModel.ServiceResult;
using SpringNet.TableMapper;
using System.Text.RegularExpressions;
using System.Linq;


namespace ServiceLayer.src.Code
{
    public class AuthService : IAuthService<AuthService>
    {
        readonly IDb db;
        readonly BeanContext context;
        /// <summary>
        /// Assigned a new TableAutoMapper inside AuthUser on each login query that returns tables,
        /// rather than injected.
        /// </summary>
        IAutoMapper<TableAutoMapper> autoMapper;
        readonly IMasterService<MasterService> masterService;


        public AuthService(Db db, IMasterService<MasterService> masterService) {
            this.db = db;
            this.masterService = masterService;
            // BeanContext comes from GetInstance, and the session that AuthUser adds is read by
            // the other services in this document through GetCurrentUser("userdetail").
            context = BeanContext.GetInstance();
        }


        public string AuthUser(AuthenticationModel user)
        {
            string result = null;
            string response = null;
            DataSet reader = null;
            DbParam[] dbParams = null;

            dbParams = new DbParam[] {
                new DbParam(user.Username, typeof(string), "@Username"),
                new DbParam(user.Password,typeof(string),"@Password")
            };

            // The first result table must hold the user row and the second the roles and menu
            // rows, because both indexes are read below whenever at least one table came back.
            reader = db.GetDataset("sp_AuthenticateUser", dbParams);

            if (reader != null && reader.Tables != null && reader.Tables.Count != 0)
            {
                autoMapper = new TableAutoMapper();
                List<RolesAndMenu> rolesAndMenu = autoMapper.MapTo<RolesAndMenu>(reader.Tables[1]);
                // AutoMapToObject reports back through the ref result, and the session is opened
                // only when it set result to a non-null value.
                RegistrationModel accessModel = autoMapper.AutoMapToObject(reader.Tables[0], typeof(RegistrationModel), ref result) as RegistrationModel;

                if (result != null) {

                    // The session key joins username, UserUid, password and the current tick
                    // count, so two logins by the same user get different keys; the mapped user is
                    // stored under "userdetail".
                    string securityCode = context.AddNewSession(user.Username + accessModel.UserUid.ToString() + user.Password + System.DateTime.Now.Ticks.ToString(), "userdetail", accessModel);

                    // Master data is fetched only when AddNewSession returned a non-empty code;
                    // otherwise response stays null.
                    if (!string.IsNullOrEmpty(securityCode)) {
                        response = masterService.MasterDataByUid(accessModel.UserUid);
                    }
                }

            }
            return response;
        }

        /// <summary>
        /// Builds a code of up to three characters from the shop name: with several words it takes
        /// each word's uppercased first letter, so "Green Leaf Grocery Store" gives "GLGS", which
        /// is then cut to "GLG". A single word yields its first character in its original case, so
        /// "shop" gives "s".
        /// </summary>
        private string GenerateBillingCode(string ShopName) {

            string BillCode = string.Empty;

            // RemoveEmptyEntries makes repeated spaces harmless, but a name made only of spaces
            // leaves no words, and words[0] below would throw.
            string[] words = ShopName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (words.Count() > 1)
            {
                foreach (string word in words)
                {
                  BillCode += word.Substring(0,1).ToUpper() ;

                    
                }
            }
            else
            {
               BillCode = words[0].Substring(0, 1);
            }

            // Symbols are stripped after the letters are collected, so "A&B Traders" gives "AT",
            // while "&Co Ltd" gives "&L" and then "L".
            BillCode = Regex.Replace(BillCode, "[^0-9a-zA-Z]+", "");

            if (BillCode.Length > 3)
            {
                BillCode = BillCode.Substring(0, 3);
            }

            return BillCode;
        }

        /// <summary>
        /// Sends a fixed CREATE TABLE statement to the database wrapper and returns whatever status
        /// string it gives back.
        /// </summary>
        public string RunSqlScript()
        {


            string script = "CREATE TABLE SAMPLEDYNAMICTABLE(RowIndex int, Data Varchar(50))";
            return db.RunSqlScript(script);
        }

        public string ShopSigupService(ShopRegistrationModal shopRegistrationModal)
        {
            string jsonResult = null;
            DbParam[] dbParams = null;
            // An invalid model skips everything, and the method returns null.
            ServiceResult valid = context.ValidateModal<ShopRegistrationModal>(shopRegistrationModal);
            if (valid.IsValidModal)
            {

                if (!string.IsNullOrEmpty(shopRegistrationModal.Password) && !string.IsNullOrEmpty(shopRegistrationModal.ConfirmPassword) && shopRegistrationModal.Password.Equals(shopRegistrationModal.ConfirmPassword))
                {

                    string FirstName = null;
                    string LastName = null;
                    if (!string.IsNullOrEmpty(shopRegistrationModal.FullName))
                    {
                        string[] Names = shopRegistrationModal.FullName.Split(' ');
                        if (Names.Length > 1)
                        {


                            FirstName = Names[0].Trim();
                            // Aggregate rebuilds everything after the first word: for "John Paul
                            // Smith" the first step sees x "John", which equals FirstName, and
                            // returns "Paul"; the next step joins them into "Paul Smith".
                            LastName = Names.Aggregate((x, y) => { if (FirstName == x) return y; else return x + " " + y; }).Trim();
                        }
                        else
                        {
                            // A one-word name becomes FirstName, and LastName stays null.
                            FirstName = shopRegistrationModal.FullName;

                        }
                    }

                    string billCode = GenerateBillingCode(shopRegistrationModal.ShopName);
                    // The shop's access level is always sent as 1 in @AccessUid.
                    dbParams = new DbParam[] {
                     new DbParam(shopRegistrationModal.ShopUid, typeof(Guid), "@ShopUid"),
                     new DbParam(shopRegistrationModal.UserName, typeof(string), "@Username"),
                        new DbParam(FirstName, typeof(string), "@FirstName"),
                        new DbParam(LastName, typeof(string), "@LastName"),
                        new DbParam(shopRegistrationModal.Password, typeof(string), "@Password"),
                        new DbParam(shopRegistrationModal.ShopName, typeof(string), "@ShopName"),
                        new DbParam(shopRegistrationModal.MobileNo, typeof(string), "@MobileNo"),
                        new DbParam(billCode, typeof(string), "@BillCode"),
                        new DbParam(shopRegistrationModal.Address, typeof(string), "@Address"),
                        new DbParam(shopRegistrationModal.ShopPhoneNo, typeof(string), "@ShopPhoneNo"),
                        new DbParam(shopRegistrationModal.EmailId, typeof(string), "@EmailId"),
                        new DbParam(shopRegistrationModal.AlternetNo, typeof(string), "@AlternetNo"),
                         new DbParam(1, typeof(long), "@AccessUid")
                    };
                    jsonResult = db.ExecuteNonQuery("sp_RegisterNewShop", dbParams, true);
                }
                else {

                    // This message is returned instead of a procedure result when either password
                    // is empty or the two differ.
                    jsonResult = "Password and ConfirmPassword is not matching";
                }
                 

            }
            return jsonResult;
        }

    }
}
