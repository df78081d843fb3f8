/*
 * Gives every test class its own site and database, and every test its own service scope.
 * SiteFixture builds the application with a GUID-named connection, creates the database, compiles
 * the middleware pipeline and drops the database on disposal. SiteTest is created anew for each
 * test; it opens a scope, exposes that scope's DbContextSite and services, and disposes the scope
 * afterwards.
 */
using DataLayer;
using Example;
using Microsoft.AspNetCore.Builder;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Stubs;

namespace ServiceLayer.Tests;

/// <summary>
/// A fresh database for one test class, with the services joined as the example joins them.
/// </summary>
public sealed class SiteFixture : IDisposable
{
    /// <summary>
    /// The stub servers start once per process and every fixture shares them, so all test classes
    /// send SMS, mail, Bale and push traffic to the same stub servers.
    /// </summary>
    private static readonly Lazy<OutsideServers> SharedOutside = new(() =>
    {
        var servers = OutsideServers.StartAsync().GetAwaiter().GetResult();
        servers.UseFromThisProcess();
        return servers;
    });

    public OutsideServers Outside => SharedOutside.Value;
    public WebApplication App { get; }
    public RequestDelegate Pipeline { get; }

    public SiteFixture()
    {
        App = Site.Build(Site.ConnectionString("servicelayer_test_" + Guid.NewGuid().ToString("N")),
            new Dictionary<string, string> { ["Bale:BaseAddress"] = Outside.HttpUrl, ["Bale:Token"] = "test-bot" });
        // Casting to IApplicationBuilder and building yields the middleware chain as a
        // RequestDelegate that tests call directly, without a server.
        Pipeline = ((IApplicationBuilder)App).Build();
        using var scope = Scope();
        scope.ServiceProvider.GetRequiredService<DbContextSite>().Database.EnsureCreated();
    }

    public IServiceScope Scope() => App.Services.CreateScope();

    public void Dispose()
    {
        using var scope = Scope();
        scope.ServiceProvider.GetRequiredService<DbContextSite>().Database.EnsureDeleted();
    }
}

public abstract class SiteTest : IClassFixture<SiteFixture>, IDisposable
{
    protected readonly SiteFixture Site;
    protected readonly IServiceScope ScopeNow;
    protected readonly DbContextSite Db;

    protected SiteTest(SiteFixture site)
    {
        Site = site;
        ScopeNow = site.Scope();
        Db = ScopeNow.ServiceProvider.GetRequiredService<DbContextSite>();
    }

    protected T Get<T>() => ScopeNow.ServiceProvider.GetRequiredService<T>();

    protected OutsideServers Outside => Site.Outside;

    protected static HttpContext SignedIn(int userId, HttpContext context = null)
    {
        context ??= new DefaultHttpContext();
        // Id 0 gives an identity with no authentication type, which counts as not signed in. Any
        // other id carries a NameIdentifier claim under the Cookies scheme.
        context.User = new ClaimsPrincipal(userId == 0 ? new ClaimsIdentity() : new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId.ToString())], "Cookies"));
        return context;
    }

    protected static string NewMobile() => "0912" + Random.Shared.Next(1000000, 9999999);

    public void Dispose() => ScopeNow.Dispose();
}
