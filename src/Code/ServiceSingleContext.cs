/*
 * Holds one process-wide connection string behind a lazily created singleton. GetInstance uses
 * double-checked locking so that concurrent first calls share a single instance.
 * GetConnectionString returns null until SetConnectionString is called.
 */
namespace ServiceLayer.src.Code
{
    public class ServiceSingleContext
    {
        private static readonly object _lock = new object();
        private static ServiceSingleContext context = null;
        string CS = null;
        ServiceSingleContext()
        {

        }
        public string GetConnectionString()
        {
            return CS;
        }
        public void SetConnectionString(string CS)
        {
            this.CS = CS;
        }
        public static ServiceSingleContext GetInstance()
        {
            if (context == null)
            {
                lock (_lock)
                {
                    if (context == null)
                        context = new ServiceSingleContext();

                }
            }
            return context;
        }
    }
}
