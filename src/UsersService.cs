/*
 * Handles user accounts: looking users up, checking a password by decrypting the stored one,
 * issuing a freshly generated password by SMS and mail, and signing users in with a persistent
 * authentication cookie. Lookups return a blank User instead of null, and Login tells a failed
 * lookup from an inactive account by its Id of 0. Login chains the credential check,
 * CreateCookieClaims, which pulls role names from the roles service, and
 * UpdateUserLastActivityDateAsync. The stored Password can only be read back with the user's Key,
 * so ForgotPassword and NewAccount rewrite both together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Common;
using DataLayer;
using Domain;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Models;

namespace ServiceLayer
{
  public class UsersService : IUsersService

  {
    private readonly DbContextSite _db;
    private readonly ISecurityService _securityService;
    private readonly ISmsMabna _sms;
    private readonly IConfiguration _configuration;
    private readonly IRolesService _rolesService;
    private readonly IMail _mail;
    private readonly INotificationPwa _notificationPwa;

    public UsersService(DbContextSite db, ISecurityService securityService, ISmsMabna sms, IMail mail,
      INotificationPwa notificationPwa, IConfiguration configuration, IRolesService rolesService)
    {
      _rolesService = rolesService;
      HelperStatic.CheckArgumentIsNull(_rolesService, "rolesService");
      _mail = mail;
      HelperStatic.CheckArgumentIsNull(_mail, "mail");
      _notificationPwa = notificationPwa;
      HelperStatic.CheckArgumentIsNull(_notificationPwa, "notificationPwa");
      _db = db;
      HelperStatic.CheckArgumentIsNull(_db, "_db");
      _securityService = securityService;
      HelperStatic.CheckArgumentIsNull(_securityService, "_securityService");
      _sms = sms;
      HelperStatic.CheckArgumentIsNull(_sms, "sms");
      _configuration = configuration;
      HelperStatic.CheckArgumentIsNull(_configuration, "configuration");
    }

    /// <summary>
    /// Administrator is loaded eagerly because Login reads its SendSms flag; an unknown id gives a
    /// new User rather than null.
    /// </summary>
    public User FindUserAsync(int userId)
    {
      User user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == userId);
      if (user != null)
      {
        return user;
      }

      return new User();
    }

    /// <summary>
    /// Mirrors the encryption in ForgotPassword: the Key is decrypted with the fixed key and salt
    /// to recover the per-user key, which then decrypts the trimmed Password for an exact
    /// comparison with the input.
    /// </summary>
    public User FindUserAsync(string username, string password)
    {
      User user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Mobile == username);

      if (user != null)
      {
        if (_securityService.Decrypt(user.Password.Trim(),
              _securityService.Decrypt(user.Key, "HASH_KEY_PLACEHOLDER", "SALT_PLACEHOLDER"), "SALT_PLACEHOLDER") == password)
        {
          return user;
        }
      }

      return new User();
    }



    /// <summary>
    /// SerialNumber is replaced with a new GUID whenever ForgotPassword or NewAccount issues a
    /// password, and is copied into the cookie's SerialNumber claim.
    /// </summary>
    public string GetSerialNumberAsync(int userId)
    {
      User user = FindUserAsync(userId);
      return user.SerialNumber;
    }

    public string ForgotPassword(string userName)
    {
      try
      {
        User user = _db.User.FirstOrDefault(c => c.Mobile == userName);
        if (user != null)
        {

          // The new password is one GenerateOtp character followed by eight more; the per-user key
          // is the full name plus five random characters, and both are saved before any message
          // goes out so the sent password already works.
          string codeActive = GenerateRandom.GenerateOtp("a", 1) + GenerateRandom.GenerateOtp("N", 8);
          string codeKey = user.FName + user.LName + GenerateRandom.GenerateOtp("Aans", 5);
          user.Key = _securityService.Encrypt(codeKey, "HASH_KEY_PLACEHOLDER", "SALT_PLACEHOLDER");
          user.Password = _securityService.Encrypt(codeActive, codeKey, "SALT_PLACEHOLDER");
          user.SerialNumber = Guid.NewGuid().ToString("N");
          _db.SaveChanges();
          string message = user.FName + " " + user.LName + " عزیز : کلمه عبور جدید شما " + codeActive;
          _sms.SendSmsAuto(user.Mobile, message, user.Id, 0);
          _mail.SendMailAuto(user.Mail, "بازیابی رمز عبور", message, user.Id, 0);
        }

        // Returns "t" whether or not a user matched the mobile number; "f" only when something in
        // the block throws.
        return "t";
      }
      catch (Exception e)
      {
        return "f";
      }
    }

    /// <summary>
    /// Same reset sequence as ForgotPassword, for a user row that already exists with this mobile
    /// number; only the message, which also carries the mobile number, and the mail subject differ.
    /// </summary>
    public string NewAccount(string userName)
    {
      try
      {
        User user = _db.User.FirstOrDefault(c => c.Mobile == userName);
        if (user != null)
        {

          string codeActive = GenerateRandom.GenerateOtp("a", 1) + GenerateRandom.GenerateOtp("N", 8);
          string codeKey = user.FName + user.LName + GenerateRandom.GenerateOtp("Aans", 5);
          user.Key = _securityService.Encrypt(codeKey, "HASH_KEY_PLACEHOLDER", "SALT_PLACEHOLDER");
          user.Password = _securityService.Encrypt(codeActive, codeKey, "SALT_PLACEHOLDER");
          user.SerialNumber = Guid.NewGuid().ToString("N");
          _db.SaveChanges();
          string message = user.FName + " " + user.LName + " عزیز :حساب کاربری شما با شماره موبایل:" + user.Mobile + " و رمز عبور:" + codeActive + " ایجاد شد ";
          _sms.SendSmsAuto(user.Mobile, message, user.Id, 0);
          _mail.SendMailAuto(user.Mail, "اطلاعات حساب کاربری", message, user.Id, 0);
        }

        return "t";
      }
      catch (Exception e)
      {
        return "f";
      }
    }

    public string Login(LoginModel loginUser, HttpContext httpContext)
    {
      User user = FindUserAsync(loginUser.UserName, loginUser.Password);

      // Failure signs out any existing cookie first; "h" means no user or a wrong password (blank
      // User with Id 0), "g" a matching but inactive account.
      if ((user == null) || user.Active == false)
      {
        // wrong result
        httpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme).GetAwaiter().GetResult();

        if (user.Id == 0)
        {
          return "h";
        }

        return "g";
      }
      else
      {
        // Cookie lifetime comes from LoginCookieExpirationDays, 30 days when the setting is
        // absent; the async sign-in is waited on synchronously.
        var loginCookieExpirationDays = _configuration.GetValue<int>("LoginCookieExpirationDays", 30);
        var principal = CreateCookieClaims(user);
        httpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal,
          new AuthenticationProperties
          {
            IsPersistent = true,
            IssuedUtc = DateTimeOffset.UtcNow,
            ExpiresUtc = DateTimeOffset.UtcNow.AddDays(loginCookieExpirationDays)
          }).GetAwaiter().GetResult();
        UpdateUserLastActivityDateAsync(user.Id);
        // Welcome SMS, mail and push notification go only to users with an Administrator row whose
        // SendSms is set.
        if (user.Administrator != null)
        {
          if (user.Administrator.SendSms)
          {
            var message = user.FName + " " + user.LName + " عزیز : خوش آمدید ";
            _sms.SendSmsAuto(user.Mobile, message, user.Id, 0);
            _mail.SendMailAuto(user.Mail, "ورود به سایت", message, user.Id, 0);
            _notificationPwa.SendUserId(user.Id, "ورود به سایت", message, user.Pictures + "?q=100&w=512&h=512&oro=false&t=true", "/", "",
              "مشاهده سایت", "/");
          }
        }


        // A ReturnUrl is honored only if it stays on this site; anything else sends the user to
        // the root.
        if (loginUser.ReturnUrl != null && IsLocalUrl(loginUser.ReturnUrl))
        {
          return loginUser.ReturnUrl;
        }
        else
        {
          return "/";
        }
      }
    }


    private static bool IsLocalUrl(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        return false;
      }

      if (url[0] == '/')
      {
        return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
      }

      if (url.Length > 1 && url[0] == '~' && url[1] == '/')
      {
        return url.Length == 2 || (url[2] != '/' && url[2] != '\\');
      }

      return false;
    }

    private ClaimsPrincipal CreateCookieClaims(User user)
    {
      var cookieClaimsIdentity = new ClaimsIdentity(CookieAuthenticationDefaults.AuthenticationScheme);

      // The Claim constructor rejects a null value, so a missing Mail becomes an empty string;
      // Mobile, Pictures and SerialNumber are passed unchanged and so must be set.
      string mail = user.Mail != null ? user.Mail : "";
      cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
      cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.Name, user.Mobile));
      cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.Email, mail));
      cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.Uri, user.Pictures));
      cookieClaimsIdentity.AddClaim(new Claim("DisplayName", user.FName + " " + user.LName));
      cookieClaimsIdentity.AddClaim(new Claim("Cash", user.Cash.ToString()));
      cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.SerialNumber, user.SerialNumber));
      // One Role claim is added per role name returned for the user.
      IList<RoleModel> roleModels = _rolesService.FindUserRolesAsync(user.Id);
      foreach (var roleModel in roleModels)
      {
        cookieClaimsIdentity.AddClaim(new Claim(ClaimTypes.Role, roleModel.Name));
      }

      return new ClaimsPrincipal(cookieClaimsIdentity);
    }

    public void UpdateUserLastActivityDateAsync(int userId)
    {
      User user = FindUserAsync(userId);

      // Writes are throttled: a user active one minute ago is left unchanged, while one last seen
      // three minutes ago, or never, gets the current UTC time saved.
      if (user.LastLoggedIn != null)
      {
        TimeSpan updateInterval = TimeSpan.FromMinutes(2);
        DateTimeOffset currentTimestamp = DateTimeOffset.UtcNow;
        var timeElapsedSinceLastUpdated = currentTimestamp.Subtract(user.LastLoggedIn.Value);

        if (timeElapsedSinceLastUpdated < updateInterval)
        {
          return;
        }
      }

      user.LastLoggedIn = DateTimeOffset.UtcNow;
      _db.SaveChanges();
    }
  }
}
