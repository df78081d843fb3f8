/*
 * Drives the users service through a simulated browser whose cookie jar carries from one request
 * to the next. Login signs in through the service, and NextRequest authenticates a follow-up
 * request with the kept cookie. Both must call Keep, or later requests see stale cookies. The
 * tests cover login results, the claims issued, the per-request cookie check, and password resets
 * sent by SMS and mail.
 */
using System.Security.Claims;
using Domain;
using Example;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models;

namespace ServiceLayer.Tests;

public class UsersServiceTests : SiteTest
{
    private readonly Browser _browser = new();

    public UsersServiceTests(SiteFixture site) : base(site)
    {
        // The constructor runs for every test, so this guard seeds the default SMS and mail
        // connections once per database. The password tests need them to send, and mail goes to
        // the port that Outside exposes.
        if (!Db.ConnectionsSms.Any())
        {
            Db.Add(new ConnectionsSms { Active = true, DefaultItem = true, Number = "3000", UserName = "shop", Password = "secret" });
            Db.Add(new ConnectionsMail { Active = true, DefaultItem = true, MailAddress = "shop@localhost", Password = "secret", Host = "localhost", Port = Outside.SmtpPort });
            Db.SaveChanges();
        }
    }

    private string Login(string mobile, string password, string returnUrl = null)
    {
        var context = _browser.Request(Site.App.Services, "/login");
        var result = context.Get<IUsersService>().Login(new LoginModel { UserName = mobile, Password = password, ReturnUrl = returnUrl }, context);
        _browser.Keep(context);
        return result;
    }

    /// <summary>
    /// Authenticating a /profile request runs the cookie validation. Keeping the response
    /// afterwards picks up any cookie it renewed or cleared.
    /// </summary>
    private async Task<(AuthenticateResult Result, HttpContext Context)> NextRequest()
    {
        var context = _browser.Request(Site.App.Services, "/profile");
        var result = await context.AuthenticateAsync();
        _browser.Keep(context);
        return (result, context);
    }

    [Fact]
    public async Task CreatedUserSignsInWithClaimsAndWrongOrInactiveAreRefused()
    {
        var mobile = NewMobile();
        var user = Get<IRolesService>().CreateUser(mobile, "Pass-1", "Sara", "Ahmadi", "sara@localhost", "001", "", cash: 500);
        Db.Add(new Administrator { Id = user.Id, Shop = true });
        var inactive = Get<IRolesService>().CreateUser(NewMobile(), "Pass-2", "Ali", "Rad", null, "002", "", active: false);
        Db.SaveChanges();

        // A wrong password and an unknown mobile both give "h", and an inactive user with the
        // right password gives "g". None of the three sets a cookie.
        Assert.Equal("h", Login(mobile, "Pass-x"));
        Assert.Equal("h", Login(NewMobile(), "Pass-1"));
        Assert.Equal("g", Login(inactive.Mobile, "Pass-2"));
        Assert.Empty(_browser.Cookies);
        // A protocol-relative return URL falls back to "/", while the local path /cart is returned
        // unchanged.
        Assert.Equal("/", Login(mobile, "Pass-1", "//elsewhere.example"));
        Assert.Equal("/cart", Login(mobile, "Pass-1", "/cart"));

        var (result, _) = await NextRequest();
        Assert.True(result.Succeeded);
        var claims = result.Principal.Claims.ToLookup(c => c.Type, c => c.Value);
        Assert.Equal(user.Id.ToString(), claims[ClaimTypes.NameIdentifier].Single());
        Assert.Equal(mobile, claims[ClaimTypes.Name].Single());
        Assert.Equal("sara@localhost", claims[ClaimTypes.Email].Single());
        Assert.Equal("/img/user/user.jpg", claims[ClaimTypes.Uri].Single());
        Assert.Equal("Sara Ahmadi", claims["DisplayName"].Single());
        // Cash is carried as text, so 500 becomes "500".
        Assert.Equal("500", claims["Cash"].Single());
        Assert.Equal(user.SerialNumber, claims[ClaimTypes.SerialNumber].Single());
        Assert.Equal(["Shop", "Mangment"], claims[ClaimTypes.Role]);
    }

    [Fact]
    public async Task CookieCheckPassesCurrentUserAndRejectsChangedInactiveOrMissing()
    {
        var mobile = NewMobile();
        var user = Get<IRolesService>().CreateUser(mobile, "Pass-1", "Sara", "Ahmadi", null, "001", "");
        Login(mobile, "Pass-1");
        // Backdating LastLoggedIn lets the check below prove that a passing cookie check stamps a
        // fresh time.
        user.LastLoggedIn = DateTimeOffset.UtcNow.AddHours(-1);
        Db.SaveChanges();

        Assert.True((await NextRequest()).Result.Succeeded);
        // Clearing the tracker makes the query read the row instead of the tracked entity that
        // still holds the backdated value.
        Db.ChangeTracker.Clear();
        Assert.True(Db.User.Single(c => c.Id == user.Id).LastLoggedIn > DateTimeOffset.UtcNow.AddMinutes(-1));

        // The direct update bypasses the tracked entity. Once the stored serial differs from the
        // cookie's, authentication fails and the response expires the cookie, which empties the
        // jar.
        await Db.User.Where(c => c.Id == user.Id).ExecuteUpdateAsync(c => c.SetProperty(u => u.SerialNumber, "changed"));
        var (rejected, context) = await NextRequest();
        Assert.False(rejected.Succeeded);
        Assert.Contains(".AspNetCore.Cookies=;", context.Response.Headers.SetCookie.ToString());
        Assert.Empty(_browser.Cookies);

        // A fresh login restores a valid cookie, so only the inactive flag causes the next
        // refusal.
        Login(mobile, "Pass-1");
        await Db.User.Where(c => c.Id == user.Id).ExecuteUpdateAsync(c => c.SetProperty(u => u.Active, false));
        Assert.False((await NextRequest()).Result.Succeeded);

        // Hand-made cookies with no user id, or with id 999999 that names no user, must be refused
        // as well.
        foreach (var claims in new[] { [new Claim(ClaimTypes.SerialNumber, "x")], new[] { new Claim(ClaimTypes.NameIdentifier, "999999"), new Claim(ClaimTypes.SerialNumber, "x") } })
        {
            var signIn = _browser.Request(Site.App.Services);
            await signIn.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
            _browser.Keep(signIn);
            Assert.False((await NextRequest()).Result.Succeeded);
        }
    }

    [Fact]
    public void PasswordResetAndNewAccountSendTheNewPasswordThatThenSignsIn()
    {
        var users = Get<IUsersService>();
        var mobile = NewMobile();
        var user = Get<IRolesService>().CreateUser(mobile, "Pass-1", "Sara", "Ahmadi", mobile + "@localhost", "001", "");
        var serial = user.SerialNumber;

        // Both jobs run in turn on one user. Each message is cut at its own marker text, and the
        // nine characters after it are the new password.
        foreach (var (job, words) in new (Func<string, string>, string)[] { (users.ForgotPassword, "کلمه عبور جدید شما "), (users.NewAccount, " و رمز عبور:") })
        {
            Assert.Equal("t", job(mobile));
            var password = Outside.Sms.Last(c => c.To == mobile).Message.Split(words)[1][..9];
            Assert.Matches("^[a-z][0-9]{8}$", password);
            Assert.Contains(password, Outside.Mail.Last(c => c.To.Contains(mobile + "@localhost")).Body);
            Db.ChangeTracker.Clear();
            // Each job must change the serial number that the cookie check compares. serial is
            // reassigned inside the assert, so the next pass compares against this pass's value.
            Assert.NotEqual(serial, serial = Db.User.Single(c => c.Id == user.Id).SerialNumber);
            // The old password then fails, while the new one logs in and returns "/".
            Assert.Equal("h", Login(mobile, "Pass-1"));
            Assert.Equal("/", Login(mobile, password));
        }

        // An unknown mobile still gets "t".
        Assert.Equal("t", users.ForgotPassword(NewMobile()));
    }
}
