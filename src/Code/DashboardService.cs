/*
 * Fetches the dashboard menu by running a parameterless stored procedure and returns every table
 * it produced as one JSON object, or "[]" when nothing came back.
 */
using Newtonsoft.Json;
using ServiceLayer.src.Interface;
using SpringNet.DbInterface.MsSql.Code;
using SpringNet.DbInterface.MsSql.Interface;
using SpringNet.FactoryContext;
using System.Collections.Generic;
using System.Data;

namespace ServiceLayer.src.Code
{
    public class DashboardService : IDashboardService<DashboardService>
    {
        readonly IDb db;
        readonly BeanContext context;

        public DashboardService(Db db)
        {
            this.db = db;
            context = BeanContext.GetInstance();
        }

        public string GetMenuService()
        {
            string result = null;
           DbParam[] dbParams = null;
            // No parameters are sent, so nothing about the current user reaches the procedure.
            dbParams = new DbParam[] { };
            DataSet reader = db.GetDataset("sp_DashboardMenu", dbParams);
            // A null DataSet and one with no tables both fall back to the empty JSON array.
            if (reader != null && reader.Tables.Count != 0)
            {
                result = JsonConvert.SerializeObject(reader);
            }
            else
            {
                result = JsonConvert.SerializeObject(new List<string>());
            }
            return result;
        }
    }
}
