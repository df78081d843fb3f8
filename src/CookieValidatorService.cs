/*
 * Checks the cookie-authenticated principal against the stored user. The cookie must carry claims,
 * a SerialNumber claim and an integer NameIdentifier, and must belong to an active user whose
 * SerialNumber equals the claim. Any failure rejects the principal and signs the cookie scheme
 * out, while success records the user's last activity.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Domain;
using System.Security.Claims;
using Common;



namespace ServiceLayer
{
    public class CookieValidatorService : ICookieValidatorService
    {
        private readonly IUsersService _usersService;
        public CookieValidatorService(IUsersService usersService)
        {
            _usersService = usersService;
            Common.HelperStatic.CheckArgumentIsNull(_usersService, nameof(usersService));
        }

        public async Task ValidateAsync(CookieValidatePrincipalContext context)
        {
            if (!(context.Principal.Identity is ClaimsIdentity claimsIdentity && claimsIdentity.Claims != null && claimsIdentity.Claims.Any()))
            {
                await handleUnauthorizedRequest(context);
                return; 
            }
            // Changing a user's stored SerialNumber invalidates every cookie issued with the old
            // value at its next check.
            Claim securityStampClaim = claimsIdentity.FindFirst(ClaimTypes.SerialNumber);
            if (securityStampClaim == null)
            {
                await handleUnauthorizedRequest(context);
                return;
            }
            // A missing NameIdentifier claim fails the parse, which rejects the cookie.
            bool isParsed = int.TryParse(claimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value, out int userId);
            if (!isParsed)
            {
                await handleUnauthorizedRequest(context);
                return;
            }
            User user = _usersService.FindUserAsync(userId);
            if (user == null || user.SerialNumber != securityStampClaim.Value || !user.Active)
            {
                await handleUnauthorizedRequest(context);
                return;
            }
            // Reached only after every check passed.
            _usersService.UpdateUserLastActivityDateAsync(userId);
        }

        /// <summary>
        /// RejectPrincipal drops the identity for the current request, while SignOutAsync also
        /// removes the authentication cookie so later requests arrive unauthenticated.
        /// </summary>
        private Task handleUnauthorizedRequest(CookieValidatePrincipalContext context)
        {
            context.RejectPrincipal();
            return context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        } 

    }
}
