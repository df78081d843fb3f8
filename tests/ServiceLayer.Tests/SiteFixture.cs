using DataLayer;
using Example;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ServiceLayer.Tests;

/// <summary>
/// A fresh database for one test class, with the services joined as the example joins them.
/// </summary>
public sealed class SiteFixture : IDisposable
{
    public WebApplication App { get; }
    public RequestDelegate Pipeline { get; }

    public SiteFixture()
    {
        App = Site.Build(Site.ConnectionString("servicelayer_test_" + Guid.NewGuid().ToString("N")));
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

    public void Dispose() => ScopeNow.Dispose();
}
