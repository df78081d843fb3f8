/*
 * Keeps the Db instance passed to its constructor in a public field.
 */
using SpringNet.DbInterface.MsSql.Code;
namespace ServiceLayer.src.Code
{
   public class StabilizeDbConnection
    {
        public Db db=null;

        public StabilizeDbConnection (Db db)
        {
            this.db = db;
        }
    }
}
