/*
 * Checks how the roles service reads the signed-in user from claims and formats user names from
 * the database. It also checks how the service derives role names and access numbers from a user's
 * Colleague flag and Administrator record. Each test inserts users directly through Db and saves
 * them before calling the service.
 */
using System.Security.Claims;
using Domain;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer.Tests;

public class RolesServiceTests(SiteFixture site) : SiteTest(site)
{
    /// <summary>
    /// The optional Administrator and Personnel records are saved together with the user, so the
    /// role and name lookups find the related rows.
    /// </summary>
    private User AddUser(string fName, bool colleague = false, Administrator administrator = null, Personnel personnel = null)
    {
        var user = new User { Mobile = NewMobile(), FName = fName, LName = "Rad", Active = true, Colleague = colleague, Administrator = administrator, Personnel = personnel };
        Db.Add(user);
        Db.SaveChanges();
        return user;
    }

    [Fact]
    public void SignedInUserAndNames()
    {
        var roles = Get<IRolesService>();
        var user = AddUser("Sara", personnel: new Personnel { PersonnelCode = "P-17" });
        var plain = AddUser("Ali");

        Assert.Equal(user.Id, roles.UserId(SignedIn(user.Id)));
        // A context with no claims yields 0 as the user id and null as the user.
        Assert.Equal(0, roles.UserId(new DefaultHttpContext()));
        Assert.Equal("Sara", roles.User(SignedIn(user.Id)).FName);
        Assert.Null(roles.User(new DefaultHttpContext()));
        Assert.Equal(user.Mobile, roles.UserName(user.Id));
        Assert.Equal("Sara Rad", roles.User_FnameLname(user.Id));
        Assert.Equal("Sara Rad-" + user.Mobile, roles.User_FnameLnameMobile(user.Id));
        Assert.Equal("Sara Rad-P-17", roles.User_FnameLnamePersonalCode(user.Id));
        // Without a Personnel record, the personnel-code form falls back to first and last name
        // alone, with no trailing dash.
        Assert.Equal("Ali Rad", roles.User_FnameLnamePersonalCode(plain.Id));
        Assert.Equal("", roles.User_FnameLname(null));
        Assert.Equal("", roles.UserName(999999));
    }

    [Fact]
    public async Task RolesFollowTheAdministratorFlags()
    {
        var roles = Get<IRolesService>();
        var writer = AddUser("Writer", administrator: new Administrator { Comment = true, Content = true });
        var injector = AddUser("Injector", administrator: new Administrator { Injection = true });
        var colleague = AddUser("Colleague", colleague: true);
        // Users from earlier tests in this class share the database, so ids below writer.Id are
        // dropped and the rest are sorted before comparing.
        async Task<int[]> InRole(string role) => [.. (await roles.FindUsersInRoleAsync(role)).Select(c => c.Id).Where(c => c >= writer.Id).Order()];

        // The Comment and Content flags give CommentContent, Content and Mangment, and Injection
        // gives Mangment and Injection. Both administrators get Mangment, while the colleague, who
        // has no Administrator record, does not.
        Assert.Equal(["CommentContent", "Content", "Mangment"], roles.FindUserRolesAsync(writer.Id).Select(c => c.Name));
        Assert.Equal(["Mangment", "Injection"], roles.FindUserRolesAsync(injector.Id).Select(c => c.Name));
        Assert.Equal(["Colleague"], roles.FindUserRolesAsync(colleague.Id).Select(c => c.Name));
        Assert.True(roles.IsUserInRole(CustomRoles.CommentContent, SignedIn(writer.Id)));
        Assert.False(roles.IsUserInRole(CustomRoles.CommentProduct, userId: writer.Id));
        Assert.True(roles.IsUserInRole(CustomRoles.Mangment, userId: injector.Id));
        Assert.False(roles.IsUserInRole(CustomRoles.Mangment, userId: colleague.Id));
        Assert.Equal([injector.Id], await InRole(CustomRoles.Injection));
        Assert.Equal([colleague.Id], await InRole(CustomRoles.Colleague));
        Assert.Equal([writer.Id, injector.Id], await InRole(CustomRoles.Mangment));
    }

    [Fact]
    public void AccessGrowsWithSignInColleagueAndStaff()
    {
        var roles = Get<IRolesService>();
        int[] Access(int id) => [.. roles.Access(null, (ClaimsIdentity)SignedIn(id).User.Identity)];

        // Expected access numbers: anonymous gets 1 and 2, and a signed-in user swaps 2 for 3.
        // Colleague adds 4 and 6, and an Administrator with Product adds 5 and 6. An id with no
        // user keeps only 1.
        Assert.Equal([1, 2], roles.Access(null, new ClaimsIdentity()));
        Assert.Equal([1, 3], Access(AddUser("Plain").Id));
        Assert.Equal([1, 3, 4, 6], Access(AddUser("Colleague", colleague: true).Id));
        Assert.Equal([1, 3, 5, 6], Access(AddUser("Staff", administrator: new Administrator { Product = true }).Id));
        Assert.Equal([1], Access(999999));
    }
}
