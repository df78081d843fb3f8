/*
 * Derives a user's role names and numeric access levels from the User row's Colleague flag and the
 * boolean flags on its related Administrator record, and creates users. Role checks resolve the
 * user id from the NameIdentifier claim, load the user with Administrator, and map flags to names.
 * FindUserRolesAsync, IsUserInRole and FindUsersInRoleAsync each apply the same mapping, so a new
 * role must be added to all three. CreateUser saves the user before sending SMS and mail so the
 * stored Id can be passed to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Common;
using DataLayer;
using Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Domain;

namespace ServiceLayer;

public class RolesService : IRolesService
{
    #region Constructor
    private readonly DbContextSite _db;
    private readonly ISecurityService _securityService;
    private readonly IMail _mail;
    private readonly ISmsMabna _sms;
    /// <summary>
    /// Each dependency is assigned and then passed to HelperStatic.CheckArgumentIsNull. The mail
    /// sender, SMS sender and security service are used only by CreateUser.
    /// </summary>
    public RolesService(DbContextSite db, IMail mail, ISmsMabna sms, ISecurityService securityService)
    {
        _db = db;
        HelperStatic.CheckArgumentIsNull(_db, nameof(_db));
        _securityService = securityService;
        HelperStatic.CheckArgumentIsNull(_securityService, nameof(securityService));
        _mail = mail;
        HelperStatic.CheckArgumentIsNull(_mail, nameof(mail));
        _sms = sms;
        HelperStatic.CheckArgumentIsNull(_sms, nameof(sms));

    }

    #endregion

    /// <summary>
    /// Runs synchronously and returns an empty list for an unknown id, or for a user with neither
    /// Colleague nor an Administrator record. Names are added in a fixed order, and the composite
    /// ones need two flags: a user whose Administrator has only Comment and Content gets
    /// CommentContent, Content and Mangment, in that order.
    /// </summary>
    public IList<RoleModel> FindUserRolesAsync(int userId)
    {

        User? user = _db.User
            .Include(c => c.Administrator)
            .Where(c => c.Id == userId)
            .FirstOrDefault();
        IList<RoleModel> role = new List<RoleModel>();
        if (user != null)
        {
            if (user.Colleague)
            {
                role.Add(new RoleModel { Name = "Colleague" });
            }
            if (user.Administrator != null)
            {
                if (user.Administrator.AdminMain)
                {
                    role.Add(new RoleModel { Name = "AdminMain" });
                }

                if (user.Administrator.Admin)
                {
                    role.Add(new RoleModel { Name = "Admin" });
                }

                if (user.Administrator.Shop)
                {
                    role.Add(new RoleModel { Name = "Shop" });
                }
                if (user.Administrator.Comment && user.Administrator.Product)
                {
                    role.Add(new RoleModel { Name = "CommentProduct" });
                }
                if (user.Administrator.Comment && user.Administrator.Content)
                {
                    role.Add(new RoleModel { Name = "CommentContent" });
                }
                if (user.Administrator.FormMakerGet)
                {
                    role.Add(new RoleModel { Name = "FormMakerGet" });
                }
                if (user.Administrator.Notification)
                {
                    role.Add(new RoleModel { Name = "Notification" });
                }
                if (user.Administrator.Content)
                {
                    role.Add(new RoleModel { Name = "Content" });
                }
                if (user.Administrator.Product)
                {
                    role.Add(new RoleModel { Name = "Product" });
                }
                // Mangment is granted by any of eleven flags; InjectionManagement or ShopCreate
                // alone does not grant it. A user with only Comment gets Mangment alone, since
                // Comment has no role of its own.
                if (user.Administrator.Developer || user.Administrator.Injection || user.Administrator.Warehouse || user.Administrator.Shop || user.Administrator.Notification || user.Administrator.Product || user.Administrator.Content || user.Administrator.FormMakerGet || user.Administrator.AdminMain || user.Administrator.Admin || user.Administrator.Comment)
                {
                    role.Add(new RoleModel { Name = "Mangment" });
                }

                if (user.Administrator.Developer)
                {
                    role.Add(new RoleModel { Name = "Developer" });
                }
                if (user.Administrator.Warehouse)
                {
                    role.Add(new RoleModel { Name = "Warehouse" });
                }
                if (user.Administrator.Injection)
                {
                    role.Add(new RoleModel { Name = "Injection" });
                }
                if (user.Administrator.InjectionManagement)
                {
                    role.Add(new RoleModel { Name = "InjectionManagement" });
                }

                if (user.Administrator.ShopCreate)
                {
                    role.Add(new RoleModel { Name = "ShopCreate" });
                }
            }
        }
        return role;
    }


    /// <summary>
    /// A null context, a non-claims identity or an absent claim feeds null to Convert.ToInt32,
    /// which returns 0. A non-numeric claim value throws FormatException.
    /// </summary>
    public int UserId(HttpContext httpContext)
    {
        var claimsIdentity = httpContext?.User.Identity as ClaimsIdentity;
        return Convert.ToInt32(claimsIdentity?.FindFirst(ClaimTypes.NameIdentifier)?.Value);
    }
    public User? User(HttpContext httpContext)
    {
        var claimsIdentity = httpContext?.User.Identity as ClaimsIdentity;
        var userId = Convert.ToInt32(claimsIdentity?.FindFirst(ClaimTypes.NameIdentifier)?.Value);
        // The read is untracked, so changes to the returned entity are not saved by this context.
        // Anonymous callers query id 0 and get null unless a row with that id exists.
        return _db.User.AsNoTracking().Where(c => c.Id == userId).FirstOrDefault();
    }

    public string User_FnameLname(int? userId)
    {
        // Null, zero or negative ids and unknown users return an empty string; otherwise the names
        // are joined by one space.
        if (userId != null && userId > 0)
        {
            User? user = _db.User.AsNoTracking().Where(c => c.Id == userId).FirstOrDefault();
            if (user != null)
            {
                return user.FName + " " + user.LName;
            }
        }
        return "";
    }


    /// <summary>
    /// Returns the Mobile field as the user name, with the same empty-string rules as
    /// User_FnameLname.
    /// </summary>
    public string UserName(int? userId)
    {
        if (userId != null && userId > 0)
        {
            User? user = _db.User.AsNoTracking().Where(c => c.Id == userId).FirstOrDefault();
            if (user != null)
            {
                return user.Mobile;
            }
        }
        return "";
    }
    public string User_FnameLnameMobile(int? userId)
    {
        if (userId != null && userId > 0)
        {
            User? user = _db.User.AsNoTracking().Where(c => c.Id == userId).FirstOrDefault();
            if (user != null)
            {
                // The format is first name, a space, last name, a hyphen, then mobile.
                return user.FName + " " + user.LName + "-" + user.Mobile;
            }
        }
        return "";
    }


    public string User_FnameLnamePersonalCode(int? userId)
    {
        if (userId != null && userId > 0)
        {
            User? user = _db.User.AsNoTracking().Include(user => user.Personnel).Where(c => c.Id == userId).FirstOrDefault();
            if (user != null)
            {
                var data = user.FName + " " + user.LName;
                // Personnel is included in the query; without a Personnel row the code is omitted
                // and no hyphen is added.
                if (user.Personnel != null)
                {
                    data = data + "-" + user.Personnel.PersonnelCode;
                }
                return data;
            }
        }
        return "";
    }



    /// <summary>
    /// The defaults create an active, non-colleague user with zero cash and a default picture path.
    /// SerialNumber is a fresh GUID in N format, 32 hex digits without hyphens.
    /// </summary>
    public User CreateUser(string mobile, string password, string fName, string lName, string mail, string nationalCode,
        string reagentCode, bool colleague = false, bool active = true, string pictures = "/img/user/user.jpg", long cash = 0)
    {
        var user = new User()
        {
            Mobile = mobile,
            FName = fName,
            LName = lName,
            Mail = mail,
            NationalCode = nationalCode,
            Pictures = pictures,
            Colleague = colleague,
            Cash = cash,
            Active = active,
            ReagentCode = reagentCode,
            SerialNumber = Guid.NewGuid().ToString("N"),
        };
        // The per-user key is the two names plus a five-character value from
        // GenerateRandom.GenerateOtp. It is stored encrypted with a fixed key and salt, while the
        // password is encrypted with the plain key, so reading the password back needs the stored
        // key decrypted first.
        string key = user.FName + user.LName + GenerateRandom.GenerateOtp("Aans", 5);
        user.Key = _securityService.Encrypt(key, "HASH_KEY_PLACEHOLDER", "SALT_PLACEHOLDER");
        user.Password = _securityService.Encrypt(password, key, "SALT_PLACEHOLDER");
        _db.User.Add(user);
        // Saving first lets user.Id hold the stored key before it is passed to the SMS and mail
        // senders below.
        _db.SaveChanges();

        // The message carries the names, mobile and password, and it goes to the mobile by SMS and
        // to the mail address by mail.
        var text = user.FName + " " + user.LName + " عزیز : حساب کاربری با اطلاعات زیر برای شما ایجاد شد. " +
                   "نام کاربری:" + mobile + "رمز عبور:" + password;
        _sms.SendSmsAuto(mobile, text, user.Id);
        _mail.SendMailAuto(mail, "مشخصات حساب کاربری", text, user.Id);

        return user;
    }
    /// <summary>
    /// Builds a list of numeric levels: 1 always, and 2 only when the claim yields id 0. For an id
    /// that exists it adds 3, then 4 if Colleague, 5 if Mangment, and 6 if either. A non-zero id
    /// with no user row gives just [1], and a colleague with no admin flags gives [1, 3, 4, 6].
    /// claimsIdentity is dereferenced directly and must not be null.
    /// </summary>
    public IList<int> Access(HttpContext httpContext, ClaimsIdentity claimsIdentity)
    {
        var userId = Convert.ToInt32(claimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value);
        IList<int> roles = new List<int>();
        roles.Add(1);
        if (userId == 0)
        {
            roles.Add(2);
        }
        else if (_db.User.Any(c => c.Id == userId))
        {
            roles.Add(3);
            if (_db.User.Any(c => c.Id == userId && c.Colleague == true))
            {
                roles.Add(4);
            }
            if (IsUserInRole("Mangment", null, userId))
            {
                roles.Add(5);
            }
            // دوستان معتمد
            if (IsUserInRole("Mangment", null, userId) || _db.User.Any(c => c.Id == userId && c.Colleague == true))
            {
                // Level 6 is the union of the conditions for 4 and 5. Both are queried again here,
                // and each IsUserInRole call reloads the user.
                roles.Add(6);
            }
        }

        return roles;
    }

    /// <summary>
    /// When userId is 0 the id comes from the context's claim, so a null context or an anonymous
    /// user ends up querying id 0. roleName is compared with ordinal, case-sensitive equality, and
    /// an unknown name returns false. Each call runs its own database query.
    /// </summary>
    public bool IsUserInRole(string roleName, HttpContext? httpContext = null, int userId = 0)
    {
        if (userId == 0)
        {
            userId = UserId(httpContext);
        }
        User? user = _db.User
            .Include(c => c.Administrator)
            .Where(c => c.Id == userId)
            .FirstOrDefault();
        if (user != null)
        {
            if (roleName == "Colleague" && user.Colleague == true)
            {
                return true;
            }
            if (user.Administrator != null)
            {
                if (roleName == "AdminMain" && user.Administrator.AdminMain == true)
                {
                    return true;
                }

                if (roleName == "Admin" && user.Administrator.Admin == true)
                {
                    return true;
                }
                if (roleName == "Shop" && user.Administrator.Shop == true)
                {
                    return true;
                }
                if (roleName == "CommentContent" && user.Administrator.Comment == true && user.Administrator.Content == true)
                {
                    return true;
                }
                if (roleName == "CommentProduct" && user.Administrator.Comment == true && user.Administrator.Product == true)
                {
                    return true;
                }
                if (roleName == "FormMakerGet" && user.Administrator.FormMakerGet == true)
                {
                    return true;
                }
                if (roleName == "Notification" && user.Administrator.Notification == true)
                {
                    return true;
                }
                if (roleName == "Content" && user.Administrator.Content == true)
                {
                    return true;
                }
                if (roleName == "Product" && user.Administrator.Product == true)
                {
                    return true;
                }
                if (roleName == "Warehouse" && user.Administrator.Warehouse == true)
                {
                    return true;
                }
                if (roleName == "Injection" && user.Administrator.Injection == true)
                {
                    return true;
                }
                if (roleName == "InjectionManagement" && user.Administrator.InjectionManagement == true)
                {
                    return true;
                }
                // Uses the same eleven flags as FindUserRolesAsync in a different order, so any
                // administrative flag passes except InjectionManagement or ShopCreate alone.
                if (roleName == "Mangment")
                {
                    if (user.Administrator.Developer || user.Administrator.Injection || user.Administrator.Warehouse || user.Administrator.Product || user.Administrator.Content || user.Administrator.Notification || user.Administrator.FormMakerGet || user.Administrator.Comment || user.Administrator.AdminMain || user.Administrator.Shop || user.Administrator.Admin)
                    {
                        return true;
                    }
                }
                if (roleName == "Developer" && user.Administrator.Developer)
                {
                    return true;
                }
                if (roleName == "ShopCreate" && user.Administrator.ShopCreate)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Loads every user with Administrator into memory and filters there, so the cost grows with
    /// the whole User table. Because roleName can equal only one name, at most one branch matches
    /// per user and no user is added twice. An unknown name returns an empty list.
    /// </summary>
    public async Task<IList<User>> FindUsersInRoleAsync(string roleName)
    {
        var allUser = await _db.User.Include(c => c.Administrator).ToListAsync().ConfigureAwait(false);
        IList<User> users = new List<User>();
        foreach (var user in allUser)
        {

            if (roleName == "Colleague" && user.Colleague == true)
            {
                users.Add(user);
            }
            if (user.Administrator != null)
            {
                if (roleName == "AdminMain" && user.Administrator.AdminMain == true)
                {
                    users.Add(user);
                }

                if (roleName == "Admin" && user.Administrator.Admin == true)
                {
                    users.Add(user);
                }
                if (roleName == "Shop" && user.Administrator.Shop == true)
                {
                    users.Add(user);
                }
                if (roleName == "CommentContent" && user.Administrator.Comment == true && user.Administrator.Content == true)
                {
                    users.Add(user);
                }
                if (roleName == "CommentProduct" && user.Administrator.Comment == true && user.Administrator.Product == true)
                {
                    users.Add(user);
                }
                if (roleName == "FormMakerGet" && user.Administrator.FormMakerGet == true)
                {
                    users.Add(user);
                }
                if (roleName == "Notification" && user.Administrator.Notification == true)
                {
                    users.Add(user);
                }
                if (roleName == "Content" && user.Administrator.Content == true)
                {
                    users.Add(user);
                }
                if (roleName == "Product" && user.Administrator.Product == true)
                {
                    users.Add(user);
                }
                if (roleName == "Warehouse" && user.Administrator.Warehouse == true)
                {
                    users.Add(user);
                }
                if (roleName == "Injection" && user.Administrator.Injection == true)
                {
                    users.Add(user);
                }
                if (roleName == "InjectionManagement" && user.Administrator.InjectionManagement == true)
                {
                    users.Add(user);
                }
                // Any change to the flags that grant Mangment must be made here, in IsUserInRole
                // and in FindUserRolesAsync.
                if (roleName == "Mangment")
                {
                    if (user.Administrator.Developer || user.Administrator.Injection || user.Administrator.Warehouse || user.Administrator.Product || user.Administrator.Content || user.Administrator.Notification || user.Administrator.FormMakerGet || user.Administrator.Comment || user.Administrator.Shop || user.Administrator.AdminMain || user.Administrator.Admin)
                    {
                        users.Add(user);
                    }
                }
                if (roleName == "Developer" && user.Administrator.Developer)
                {
                    users.Add(user);
                }
                if (roleName == "ShopCreate" && user.Administrator.ShopCreate)
                {
                    users.Add(user);
                }
            }
        }
        return users;
    }
}
