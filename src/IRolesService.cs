/*
 * Declares user and role lookups: resolving the current user or their id from an HttpContext,
 * formatting names for a nullable user id, creating users, and checking roles and access.
 */
using System.Security.Claims;
using Common;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace ServiceLayer
{
    public interface IRolesService
    {
        IList<Models.RoleModel> FindUserRolesAsync(int userId);
        int UserId(HttpContext httpContext);
        User User(HttpContext httpContext);
        string UserName(int? userId);
        string User_FnameLname(int? userId);
        string User_FnameLnameMobile(int? userId);
        string User_FnameLnamePersonalCode(int? userId);
        /// <summary>
        /// Only mobile through reagentCode are required. A new user otherwise defaults to not
        /// colleague, active, the default picture path and zero cash.
        /// </summary>
        User CreateUser(string mobile, string password, string fName, string lName,
                   string mail, string nationalCode, string reagentCode,
                    bool colleague = false,
                    bool active = true,
                    string pictures = "/img/user/user.jpg",
                   long cash = 0);
        IList<int> Access(HttpContext httpContext, ClaimsIdentity claimsIdentity);
        /// <summary>
        /// Both httpContext and userId are optional, defaulting to null and 0, so the caller
        /// chooses which one identifies the user.
        /// </summary>
        bool IsUserInRole(string roleName, HttpContext httpContext = null, int userId = 0);
        Task<IList<User>> FindUsersInRoleAsync(string roleName);
    }
}
