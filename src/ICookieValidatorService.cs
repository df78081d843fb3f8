/*
 * Declares an asynchronous check run on the principal during ASP.NET Core cookie authentication.
 */
using Common;
using DataLayer;
using Models.User;

namespace ServiceLayer
{
    public interface ICookieValidatorService
    {
    System.Threading.Tasks.Task ValidateAsync(Microsoft.AspNetCore.Authentication.Cookies.CookieValidatePrincipalContext context);
    }
}
