/*
 * Builds the WebApplication the example runs. Settings are merged into configuration in memory,
 * logging is trimmed, and it registers the PostgreSQL DbContextSite, data protection, cookie
 * authentication and every service as scoped. It also writes site-wide values and a new VAPID key
 * pair into static GlobalVariables, so the latest Build call decides them for the whole process,
 * and it puts the redirect rewriter in the pipeline.
 */
using Common;
using DataLayer;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;
using ServiceLayer;
using WebPush;

namespace Example;

/// <summary>
/// Joins the service layer as the web application does: the database, data protection and every
/// service, scoped, and the redirect rules in the request pipeline.
/// </summary>
public static class Site
{
    public static string ConnectionString(string database)
    {
        // The database name is always replaced, even when ServiceLayer_CONNECTION names one. For
        // example, ConnectionString("servicelayer_example") gives the default local host and user
        // with Database=servicelayer_example.
        var builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("ServiceLayer_CONNECTION")
            ?? "Host=localhost;Username=postgres;Password=postgres") { Database = database };
        return builder.ConnectionString;
    }

    public static WebApplication Build(string connectionString, IDictionary<string, string> settings = null)
    {
        var builder = WebApplication.CreateBuilder();
        // A null settings argument becomes an empty dictionary. The in-memory source is added
        // after the default sources, so its keys override theirs.
        builder.Configuration.AddInMemoryCollection(settings ?? new Dictionary<string, string>());
        // Only warnings and above are logged, and EF Core only errors, which keeps SQL logging out
        // of the example's console output.
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Error);
        builder.Services.AddDbContext<DbContextSite>(options => options.UseNpgsql(connectionString));
        builder.Services.AddDataProtection();
        // The validator is resolved from the request's services on every validation, so it runs
        // inside that request's scope with its own DbContextSite.
        builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options =>
            options.Events.OnValidatePrincipal = context =>
                context.HttpContext.RequestServices.GetRequiredService<ICookieValidatorService>().ValidateAsync(context));
        builder.Services.AddScoped<IHelperFile, HelperFile>();
        builder.Services.AddScoped<ISecurityService, SecurityService>();
        builder.Services.AddScoped<ISmsMabna, SmsMabna>();
        builder.Services.AddScoped<IMail, Mail>();
        builder.Services.AddScoped<INotificationPwa, NotificationPwa>();
        builder.Services.AddScoped<IRolesService, RolesService>();
        builder.Services.AddScoped<IUsersService, UsersService>();
        builder.Services.AddScoped<ICookieValidatorService, CookieValidatorService>();
        builder.Services.AddScoped<IProductSectionService, ProductSectionService>();
        builder.Services.AddScoped<IDiscountService, DiscountService>();
        builder.Services.AddScoped<IProductsService, ProductsService>();
        builder.Services.AddScoped<IContentSectionService, ContentSectionService>();
        builder.Services.AddScoped<IContentService, ContentService>();
        builder.Services.AddScoped<IContentCommentsService, ContentCommentsService>();
        builder.Services.AddScoped<IProductCommentsService, ProductCommentsService>();
        builder.Services.AddScoped<IGroupProductCommentsService, GroupProductCommentsService>();
        builder.Services.AddScoped<ISecureCookiesProvider, SecureCookiesProvider>();
        builder.Services.AddScoped<IBaleApi, BaleApi>();
        builder.Services.AddScoped<ICart, Cart>();
        builder.Services.AddScoped<IShopService, ShopService>();
        builder.Services.AddScoped<ITemplateService, TemplateService>();
        builder.Services.AddScoped<IStyleScript, StyleScript>();
        builder.Services.AddScoped<IProtectionProvider, ProtectionProvider>();
        builder.Services.AddScoped<IWarehouseService, WarehouseService>();
        builder.Services.AddScoped<IinjectionService, InjectionService>();

        GlobalVariables.SiteName = "فروشگاه نمونه";
        GlobalVariables.Logo = "/img/logo.png";
        GlobalVariables.LogoWebP = "/img/logo.webp";
        // A new key pair is generated on every Build, so push subscriptions made against an
        // earlier run's public key do not match these keys.
        var vapid = VapidHelper.GenerateVapidKeys();
        GlobalVariables.VAPID_Subject = "mailto:admin@localhost";
        GlobalVariables.VAPID_PublicKey = vapid.PublicKey;
        GlobalVariables.VAPID_PrivateKey = vapid.PrivateKey;

        var app = builder.Build();
        // The rewriter is the middleware Program runs when it invokes the built pipeline on
        // hand-made contexts.
        app.UseRewriter(new RewriteOptions().Add(new RedirectRule()));
        return app;
    }
}
