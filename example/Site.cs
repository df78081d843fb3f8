using DataLayer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using ServiceLayer;

namespace Example;

/// <summary>
/// Joins the service layer as the web application does: the database, data protection and every
/// service, scoped, and the redirect rules in the request pipeline.
/// </summary>
public static class Site
{
    public static string ConnectionString(string database)
    {
        var builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("ServiceLayer_CONNECTION")
            ?? "Host=localhost;Username=postgres;Password=postgres") { Database = database };
        return builder.ConnectionString;
    }

    public static WebApplication Build(string connectionString)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddDbContext<DbContextSite>(options => options.UseNpgsql(connectionString));
        builder.Services.AddDataProtection();
        builder.Services.AddScoped<IProtectionProvider, ProtectionProvider>();
        builder.Services.AddScoped<IWarehouseService, WarehouseService>();
        builder.Services.AddScoped<IinjectionService, InjectionService>();

        var app = builder.Build();
        app.UseRewriter(new RewriteOptions().Add(new RedirectRule()));
        return app;
    }
}
