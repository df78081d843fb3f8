/*
 * Contract for running the SQL script, authenticating a user and signing up a shop; each returns a
 * string.
 */
using CommonModal.Model;

namespace ServiceLayer.src.Interface
{
    public interface IAuthService<T>
    {
        string RunSqlScript();
        string AuthUser(AuthenticationModel user);

        string ShopSigupService(ShopRegistrationModal shopRegistrationModal);
    }
}
