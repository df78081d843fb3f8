/*
 * Entity Framework Core context for the site's database. Each DbSet is a table, and
 * ConfigureConventions stores every DateTimeOffset in UTC. OnModelCreating sets the relationships
 * given explicitly: shared-key one-to-ones, section trees, paired first/second links, and shop
 * discounts. EF calls both overrides itself when it builds the model, so nothing here is called by
 * hand.
 */
using Domain;
using Domain.Pi;
using Domain.Warehouse;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace DataLayer;

public class DbContextSite : DbContext
{
    /// <summary>
    /// Provider and connection settings come only through options; the context sets none itself.
    /// </summary>
    public DbContextSite(DbContextOptions<DbContextSite> options) : base(options)
    {
    }

    /// <summary>
    /// By EF's default convention each table takes its DbSet's name. Types reached only through
    /// navigations or OnModelCreating, such as ContentRelated or DiscountUser, still join the model
    /// without a set here.
    /// </summary>
    public DbSet<User> User { get; set; }
    public DbSet<ConnectionsSms> ConnectionsSms { get; set; }
    public DbSet<SmsSendAuto> SmsSendAuto { get; set; }
    public DbSet<MemberNewsLettersSms> MemberNewsLettersSms { get; set; }
    public DbSet<ConnectionsMail> ConnectionsMail { get; set; }
    public DbSet<MailSendAuto> MailSendAuto { get; set; }
    public DbSet<MemberNewsLettersMail> MemberNewsLettersMail { get; set; }
    public DbSet<UserBrowserNotifications> UserBrowserNotifications { get; set; }
    public DbSet<BrowserNotifications> BrowserNotifications { get; set; }
    public DbSet<Product> Product { get; set; }
    public DbSet<ProductPricing> ProductPricing { get; set; }
    public DbSet<ProductPictures> ProductPictures { get; set; }
    public DbSet<ProductSection> ProductSection { get; set; }
    public DbSet<ProductIdTemp> ProductIdTemp { get; set; }
    public DbSet<ProductIdTempColleague> ProductIdTempColleague { get; set; }
    public DbSet<UserFavoriteProduct> UserFavoriteProduct { get; set; }
    public DbSet<GroupProduct> GroupProduct { get; set; }
    public DbSet<GroupProductPictures> GroupProductPictures { get; set; }
    public DbSet<Content> Content { get; set; }
    public DbSet<ContentSection> ContentSection { get; set; }
    public DbSet<ContentComments> ContentComments { get; set; }
    public DbSet<ProductComments> ProductComments { get; set; }
    public DbSet<GroupProductComments> GroupProductComments { get; set; }
    public DbSet<Template> Template { get; set; }
    public DbSet<ScriptEditor> ScriptEditor { get; set; }
    public DbSet<StyleEditor> StyleEditor { get; set; }
    public DbSet<ProductValues> ProductValues { get; set; }
    public DbSet<ProductRated> ProductRated { get; set; }
    public DbSet<GroupProductRated> GroupProductRated { get; set; }
    public DbSet<ContentValues> ContentValues { get; set; }
    public DbSet<ContentPictures> ContentPictures { get; set; }
    public DbSet<ContentRated> ContentRated { get; set; }
    public DbSet<TemplatePage> TemplatePage { get; set; }
    public DbSet<Discount> Discount { get; set; }
    public DbSet<DiscountProduct> DiscountProduct { get; set; }
    public DbSet<DiscountSection> DiscountSection { get; set; }
    public DbSet<Shop> Shop { get; set; }
    public DbSet<ShopProduct> ShopProduct { get; set; }
    public DbSet<ShopSettings> ShopSettings { get; set; }
    public DbSet<ShopSend> ShopSend { get; set; }
    public DbSet<ShopSendCost> ShopSendCost { get; set; }
    public DbSet<ShopSendCostPackaging> ShopSendCostPackaging { get; set; }
    public DbSet<Services> Services { get; set; }
    public DbSet<ShopServices> ShopServices { get; set; }
    public DbSet<CartTemp> CartTemp { get; set; }
    public DbSet<CartShop> CartShop { get; set; }
    public DbSet<NotificationMangmentSettings> NotificationMangmentSettings { get; set; }
    public DbSet<NotificationMangment> NotificationMangment { get; set; }
    public DbSet<ShopProductDiscount> ShopProductDiscount { get; set; }
    public DbSet<ShopFactorDiscount> ShopFactorDiscount { get; set; }
    public DbSet<ShopSendDiscount> ShopSendDiscount { get; set; }
    public DbSet<WarehouseSection> WarehouseSection { get; set; }
    public DbSet<Warehouse> Warehouse { get; set; }
    public DbSet<ContractingParty> ContractingParty { get; set; }
    public DbSet<WarehouseInItemDetails> WarehouseInItemDetails { get; set; }
    public DbSet<WarehouseOutItemDetails> WarehouseOutItemDetails { get; set; }
    public DbSet<PiProduct> PiProduct { get; set; }
    public DbSet<PiProductPackaging> PiProductPackaging { get; set; }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Both the plain and the nullable DateTimeOffset are listed, so every date property of
        // every entity gets the converter with no per-property setup.
        configurationBuilder.Properties<DateTimeOffset>().HaveConversion<UtcDateTimeOffsetConverter>();
        configurationBuilder.Properties<DateTimeOffset?>().HaveConversion<UtcDateTimeOffsetConverter>();
    }

    /// <summary>
    /// Private because only the conventions above use it.
    /// </summary>
    private class UtcDateTimeOffsetConverter : ValueConverter<DateTimeOffset, DateTimeOffset>
    {
        /// <summary>
        /// Writing moves the value to UTC: 12:00 at +03:30 is stored as 08:30 at +00:00. Reading
        /// returns the stored value as is, so loaded times carry a zero offset.
        /// </summary>
        public UtcDateTimeOffsetConverter() : base(c => c.ToUniversalTime(), c => c)
        {
        }
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Shared-key one-to-one: the dependent's own Id is its foreign key to User, so an
        // Administrator or Personnel row takes the id of an existing User.
        modelBuilder.Entity<User>().HasOne(c => c.Administrator).WithOne().HasForeignKey<Administrator>(c => c.Id);
        modelBuilder.Entity<User>().HasOne(c => c.Personnel).WithOne().HasForeignKey<Personnel>(c => c.Id);
        // Self-references that make trees of sections, where Children lists the sections whose
        // ParentId is this Id. For ContentSection, ParentId is nullable, so a root has none.
        modelBuilder.Entity<ProductSection>().HasOne(c => c.Parent).WithMany(c => c.Children).HasForeignKey(c => c.ParentId);
        modelBuilder.Entity<ContentSection>().HasOne(c => c.Parent).WithMany(c => c.Children).HasForeignKey(c => c.ParentId);
        // ContentRelated has two navigations to Content, so each is tied to its own collection
        // explicitly. A pair stored one way shows in only one of the two collections, so the full
        // related list needs both.
        modelBuilder.Entity<ContentRelated>().HasOne(c => c.ContentFirst).WithMany(c => c.ContentRelatedFirst).HasForeignKey(c => c.ContentFirstId);
        modelBuilder.Entity<ContentRelated>().HasOne(c => c.ContentSecond).WithMany(c => c.ContentRelatedSecond).HasForeignKey(c => c.ContentSecondId);
        // The same first/second pairing for products.
        modelBuilder.Entity<ProductRelated>().HasOne(c => c.ProductFirst).WithMany(c => c.ProductRelatedFirst).HasForeignKey(c => c.ProductFirstId);
        modelBuilder.Entity<ProductRelated>().HasOne(c => c.ProductSecond).WithMany(c => c.ProductRelatedSecond).HasForeignKey(c => c.ProductSecondId);
        // The same first/second pairing for group products; both keys are nullable.
        modelBuilder.Entity<GroupProductRelated>().HasOne(c => c.GroupProductFirst).WithMany(c => c.GroupProductRelatedFirst).HasForeignKey(c => c.GroupProductFirstId);
        modelBuilder.Entity<GroupProductRelated>().HasOne(c => c.GroupProductSecond).WithMany(c => c.GroupProductRelatedSecond).HasForeignKey(c => c.GroupProductSecondId);
        // Shop is the principal, and the discount row's own key column holds the shop's key. As a
        // one-to-one, EF puts a unique index on that column, so a shop has at most one factor and
        // one send discount.
        modelBuilder.Entity<Shop>().HasOne(c => c.DiscountFactor).WithOne(c => c.Shop).HasForeignKey<ShopFactorDiscount>(c => c.ShopFactorDiscountId);
        modelBuilder.Entity<Shop>().HasOne(c => c.DiscountSend).WithOne(c => c.Shop).HasForeignKey<ShopSendDiscount>(c => c.ShopSendDiscountId);
        // The same one-to-one for a shop product and its discount.
        modelBuilder.Entity<ShopProduct>().HasOne(c => c.Discount).WithOne(c => c.ShopProduct).HasForeignKey<ShopProductDiscount>(c => c.ShopProductDiscountId);
        // Warehouse sections form a tree, like product and content sections.
        modelBuilder.Entity<WarehouseSection>().HasOne(c => c.Parent).WithMany(c => c.Children)
            .HasForeignKey(c => c.ParentId);
    }
}
