/*
 * Declares account operations: finding a user by credentials or by id, reading a serial number,
 * starting forgot-password or new-account flows by user name, recording activity, and logging in
 * from a LoginModel with the request context.
 */
using Common;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using Models;

namespace ServiceLayer
{
    public interface IUsersService
    {
        string GetSerialNumberAsync(int userId);
        /// <summary>
        /// FindUserAsync is overloaded by credentials or by id, and both forms return a User
        /// directly.
        /// </summary>
        User FindUserAsync(string username, string password);
        User FindUserAsync(int userId);
        string ForgotPassword(string userName);
        string NewAccount(string userName);
        void UpdateUserLastActivityDateAsync(int userId);
        string Login(LoginModel loginUser, HttpContext httpContext);
    }
}
